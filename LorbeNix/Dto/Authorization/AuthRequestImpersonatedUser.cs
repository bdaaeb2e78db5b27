/*
 * Request body naming the user, company and id to impersonate.
 */
namespace LorbeNix.Dto.Authorization
{
    public class AuthRequestImpersonatedUser
    {
        public string UserId { get; set; }
        public string CompanyId { get; set; }
        public string Id { get; set; }
    }
}
