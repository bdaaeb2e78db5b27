/*
 * Holds login credentials that serialize as "username" and "password". Data annotations make both
 * required and require the login to be an email address.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace LorbeNix.DomainModel
{
    public class CredentialsModel
    {
        public CredentialsModel(string login, string password)
        {
            Login = login;
            Password = password;
        }
        /// <summary>
        /// Leaves both properties null, so Required validation fails until they are set.
        /// </summary>
        public CredentialsModel()
        {
        }

        [Required]
        [EmailAddress]
        [JsonProperty("username")]
        public string Login { get; set; }
        [Required]
        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
