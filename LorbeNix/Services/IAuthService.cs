/*
 * Service-level auth contract that takes no domain arguments. InitializeAuthorizeUpload receives
 * the linked-account, impersonation and plain credential models. The other members expose the auth
 * response and token, and fetch impersonation attributes for a firm.
 */
using LorbeNix.DomainModel;
using LorbeNix.Dto.Authorization;
using System.Threading.Tasks;

namespace LorbeNix.Services
{
    /// <summary>
    /// Client Authorizarion Service
    /// </summary>
    public interface IAuthService
    {
        string LongToken { get; set; }
        AuthResponse Auth { get; }
        void InitializeAuthorizeUpload(LinkedAccountCredentialsModel linkedAccountCredentials, ImpersonateUserModel impersonateUserModel, CredentialsModel credentialsModel);
        Task<AuthResponse> GetSolbenorAuthorizationAsync();
        Task<string> GetTokenAsync();
        Task<ImpersonateUserModel> GetImpersonateUserAttribute(string firmId);
    }
}
