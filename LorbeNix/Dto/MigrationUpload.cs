/*
 * Defines the JSON body posted to create a migration. Each property has a fixed camel-case name
 * from JsonProperty, so the wire names do not depend on serializer settings. The client list sits
 * under payload.clientsInfo, and batch and machine details go in metadata.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LorbeNix.Dto
{
    public class MigrationUpload
    {
        [JsonProperty("companyId")]
        public string CompanyId { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("metadata")]
        public ProcessorMetaData Metadata { get; set; }
        [JsonProperty("migrationSource")]
        public string MigrationSource { get; set; }
        [JsonProperty("notificationRecipients")]
        public List<string> NotificationRecipients { get; set; }
        [JsonProperty("initiatorContactId")]
        public string InitiatorContactId { get; set; }
        [JsonProperty("payload")]
        public Payload Payload { get; set; }
        /// <summary>
        /// Defaults to true, so temporary storage is requested unless a caller sets it to false.
        /// </summary>
        [JsonProperty("provisionTempStorage")]
        public bool ProvisionTempStorage { get; set; } = true;
    }

    public class Payload
    {
        [JsonProperty("clientsInfo")]
        public List<ClientInfo> ClientsInfo { get; set; } = new List<ClientInfo>();
    }
}
