/*
 * Holds one client's export state: Id, upload flag, error details, export path and drawer size.
 */
namespace FileCabinetExport.Common
{
    public class ExportClient
    {
        private string clientName;

        public string ClientId { get; set; }

        public bool IsUploaded { get; set; } = false;

        public string ClientName
        {
            // Reads as ClientId when the stored name is null or empty.
            get { return string.IsNullOrEmpty(clientName) ? ClientId : clientName; }
            set
            {
                clientName = value;
            }
        }

        public string PathToExportedClient { get; set; }

        public ulong DrawerSizeInBytes { get; set; }

        public string ExportErrorDetails { get; set; }
    }
}
