/*
 * Describes a client migration upload: who started it, its id, source, start date, status and
 * message, and the file upload reference link. CreateFcMigrationAsync returns it and
 * UploadFcFilesAsync takes it.
 */
using System;

namespace LorbeNix.DomainModel
{
    public class ClientUploadProperty
    {
        public string CompanyId { get; set; }
        public string Description { get; set; }
        public string InitiatorContactId { get; set; }
        public string MigrationId { get; set; }
        public string MigrationSource { get; set; }
        public DateTime MigrationStartDate { get; set; }
        public string MigrationStatus { get; set; }
        public string MigrationStatusMessage { get; set; }
        public string FileUploadRefLink { get; set; }
    }
}
