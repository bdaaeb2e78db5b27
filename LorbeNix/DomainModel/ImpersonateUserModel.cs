/*
 * Describes a user to impersonate, mapped to JSON keys id, userId, companyId, companyName and
 * fullName. GetImpersonateUserAttribute on IAuthRepository and IAuthService returns it for a firm
 * id.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace LorbeNix.DomainModel
{
    public class ImpersonateUserModel
    {
        public ImpersonateUserModel(string contactId, string userId, string companyId)
        {
            ContactId = contactId;
            UserId = userId;
            CompanyId = companyId;
        }

        public ImpersonateUserModel()
        {
        }

        [Required]
        [JsonProperty("id")]
        public string ContactId { get; set; }
        [Required]
        [JsonProperty("userId")]
        public string UserId { get; set; }
        [Required]
        [JsonProperty("companyId")]
        public string CompanyId { get; set; }
        /// <summary>
        /// ConversionId is required but has no JsonProperty, so it serializes under its own name.
        /// The four-argument constructor leaves it null, and FirmId as well, so they must be set
        /// before validation passes.
        /// </summary>
        [Required]
        public string ConversionId { get; set; }
        public string FirmId { get; set; }
        [JsonProperty("companyName")]
        public string FirmName { get; set; }
        [JsonProperty("fullName")]
        public string PrimaryContactName { get; set; }
    }

}
