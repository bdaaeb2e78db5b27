/*
 * Represents one linked account read from authentication JSON, where keys such as
 * displayedNickname, linkedAccountId, active and home map to differently named properties.
 * AuthResponse and LoginResult hold lists of these.
 */
using Newtonsoft.Json;

namespace LorbeNix.Dto.Authorization
{
    public class AuthLinkedAccountUser
    {
        [JsonProperty("displayedNickname")]
        public string Nickname { get; set; }
        [JsonProperty("companyName")]
        public string CompanyName { get; set; }
        [JsonProperty("companyId")]
        public string CompanyId { get; set; }
        [JsonProperty("contactId")]
        public string ContactId { get; set; }
        [JsonProperty("linkedAccountId")]
        public string AccountId { get; set; }
        /// <summary>
        /// IsActive and IsHome stay false when their keys are missing from the JSON.
        /// </summary>
        [JsonProperty("active")]
        public bool IsActive { get; set; }
        [JsonProperty("home")]
        public bool IsHome { get; set; }
        [JsonProperty("accountName")]
        public string AccountName { get; set; }
    }
}
