/*
 * Keeps the name of each tab page as a string constant, so code can refer to a page through one
 * shared value instead of repeating literals.
 */
namespace MigrationMain
{
    public static class TabPagesName
    {
        public const string DefaultLoginTabPage = "defaultLoginTabPage";
        public const string ImpersonateUserLoginTabPage = "impersonateLoginTabPage";
        public const string LinkedAccountsTabPage = "linkedAccountsTabPage";
        public const string FinishTabPage = "finishPage";
        public const string ErrorTabPage = "errorTabPage";
        public const string ProgressPage = "progressTabPage";
        public const string ProgressAndResultsClientFilesPage = "progressAndResults";
        public const string ProgressAndResultsOptionsPage = "progressAndResultsReturnOptions";
        public const string ImportResultsTabPage = "importResultsTabPage";
        /// <summary>
        /// This value is capitalised and lacks the suffix most others carry, so it must be used
        /// exactly as written.
        /// </summary>
        public const string MigrationErrorTabPage = "MigrationError";
    }
}
