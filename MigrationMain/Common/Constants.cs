/*
 * Holds fixed English text as compile-time constants in two static classes: one for log messages
 * about running, updating and migrating, and one for the labels of the two upload types.
 */
namespace MigrationMain.Common
{
    public static class LogStrings
    {
        public const string RunApp = "the application has run";
        public const string UpdatingApp = "updating to new version";
        public const string CloseApp = "the application is closed";

        public const string ReadingBackups = "reading backup files";
        public const string ClearingFolder = "clearing folder with backup files";
        public const string DecryptingFiles = "decrypting files";

        public const string ExportingClients = "exporting clients";

        public const string ProblemDuringMigration = "a problem occured during migration";
        public const string InvalidCredentialsError = "unable to login with provided credentials";
        public const string InternalSitesError = "this call uses internal solbenor sites, you must have vpn running";
        public const string ClientExportError = "failed to export client";

        /// <summary>
        /// Ends with a dash separator, so it reads as a prefix for text appended after it.
        /// </summary>
        public const string CopyLogsToPathError = "additional log file is probably corrupted, key='CopyLogsToPath' - ";
    }

    /// <summary>
    /// Display labels for the two kinds of upload.
    /// </summary>
    public static class UploadTypeConstants
    {
        public const string ClientFiles = "Client Files";
        public const string ReturnOptions = "Return Options";
    }
}
