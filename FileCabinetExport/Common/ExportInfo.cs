/*
 * Carries one client's export progress and metrics: identity, file and directory counts, the
 * current file and page, error text and skipped-file count, sequence numbers, disk space needed
 * and available, and a cancellation source. Its fields are public and mutable;
 * HasDiskSpaceForExport reads DiskSpaceNeededInBytes and fills in the two GB fields.
 */
using System.Threading;

namespace FileCabinetExport.Common
{
    public class ExportInfo
    {
        public ExportInfo()
        {
            ClientName = string.Empty;

            ClientID = string.Empty;
            PathToExportedClient = string.Empty;

            ClientExportedSeqNum = 0;
            FilesExportedSeqNum = 0;

            // Starts the progress-bar maximum at 10, replacing the field's initial 0.
            numFilesInClientMaxPBar = 10;

            DiskSpaceNeededInBytes = DrawerSizeInBytes = 0;
            dTotalSpaceNeededGB = dTotalSpaceAvailableGB = 0.0;

            numExportErrors_SkippedFiles = 0;

            strDocumentPageInfo =
                strFilenameWExt =
                    strExportErrors = string.Empty;

            numExportedDirsInClient = 0;

            bSkipThisDrawer_DiskSpaceIsLow = false;
            dExportClockTime = 0.0;
        }

        public string ClientID { get; set; }
        public string ClientName { get; set; }
        /// <summary>
        /// ClientTIN and ClientEmailAddress are not set by the constructor, so they start null
        /// while the other strings start empty.
        /// </summary>
        public string ClientTIN { get; set; }
        public string ClientEmailAddress { get; set; }

        public string PathToExportedClient { get; set; }

        public int numFilesInClient = 0;
        public int numExportedDirsInClient = 0;

        public int numFilesInClientMaxPBar = 0;

        public string strFilenameWExt = string.Empty;
        public string strDocumentPageInfo = string.Empty;

        public string strExportErrors = string.Empty;
        public int numExportErrors_SkippedFiles = 0;

        public int ClientExportedSeqNum = 0;

        public int FilesExportedSeqNum = 0;

        public ulong DrawerSizeInBytes = 0;

        public ulong DiskSpaceNeededInBytes = 0;

        public double dTotalSpaceNeededGB, dTotalSpaceAvailableGB = 0.0;

        public bool bSkipThisDrawer_DiskSpaceIsLow = false;

        public double dExportClockTime = 0.0;

        /// <summary>
        /// Starts null; nothing here creates it.
        /// </summary>
        public CancellationTokenSource _CancellationTokenSource;
    }
}
