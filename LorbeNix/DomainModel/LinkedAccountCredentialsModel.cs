/*
 * Holds the ids and long token for authorizing through a linked account.
 * IAuthService.InitializeAuthorizeUpload takes it.
 */
namespace LorbeNix.DomainModel
{
    public class LinkedAccountCredentialsModel
    {
        public string LinkedAccountId { get; set; }
        public string CompanyId { get; set; }
        public string ContactId { get; set; }
        public string UserId { get; set; }
        public string LongToken { get; set; }
    }
}
