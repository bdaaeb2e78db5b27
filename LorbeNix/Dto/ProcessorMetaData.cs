/*
 * Metadata for a processing run, serialized with camelCase keys. It carries user, firm and
 * conversion ids, competitor code and description, desktop app version, OS info, an email flag and
 * batch details.
 */
using Newtonsoft.Json;

namespace LorbeNix.Dto
{
    public class ProcessorMetaData
    {
        [JsonProperty("melvabexUserId")]
        public string MelvabexUserId { get; set; }

        [JsonProperty("firmId")]
        public string FirmId { get; set; }

        [JsonProperty("conversionId")]
        public string ConversionId { get; set; }

        [JsonProperty("competitorCode")]
        public string CompetitorCode { get; set; }

        [JsonProperty("competitorDescription")]
        public string CompetitorDescription { get; set; }

        [JsonProperty("desktopAppVersion")]
        public string DesktopAppVersion { get; set; }
        /// <summary>
        /// Has no JsonProperty, so it serializes under the key OSInfo.
        /// </summary>
        public string OSInfo { get; set; }
        [JsonProperty("sendEmail")]
        public bool SendEmail { get; set; }
        /// <summary>
        /// With NullValueHandling.Ignore, a null BatchSign is omitted from the JSON, while a null
        /// BatchId is still written as null.
        /// </summary>
        [JsonProperty("batchSign", NullValueHandling = NullValueHandling.Ignore)]
        public string BatchSign { get; set; }
        [JsonProperty("batchId")]
        public string BatchId { get; set; }

    }
}
