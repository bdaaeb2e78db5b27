/*
 * Session details whose JSON keys differ from the properties: PrismGuid fills UserId and
 * EmailAddress fills Email.
 */
using Newtonsoft.Json;

namespace LorbeNix.Dto.Authorization
{
    public class AuthUserSessionInfo
    {
        [JsonProperty("PrismGuid")]
        public string UserId { get; set; }
        [JsonProperty("EmailAddress")]
        public string Email { get; set; }
        [JsonProperty("SessionId")]
        public string SessionId { get; set; }
    }
}
