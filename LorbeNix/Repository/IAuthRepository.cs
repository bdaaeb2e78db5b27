/*
 * Repository contract for authentication against a given domain. The GetAuthData overloads sign in
 * with credentials, with a linked account id and long token, or with an impersonated user. Other
 * methods take an AuthResponse to fetch the user id or linked accounts, or a firm id to fetch
 * impersonation attributes.
 */
using LorbeNix.DomainModel;
using LorbeNix.Dto.Authorization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorbeNix.Repository
{
    public interface IAuthRepository
    {
        AuthResponse CachedAuthInfo { get; set; }

        Task<AuthResponse> GetAuthData(string domainToUse, CredentialsModel credentials, string mediaType, string location);

        Task<AuthResponse> GetAuthData(string domainToUse, string linkedAccountId, string longToken, string location);

        Task<AuthResponse> GetAuthData(string domainToUse, AuthRequestImpersonatedUser credentials, string mediaType, string location);

        Task<string> GetUserIdAsync(AuthResponse auth, string initialDomain);

        Task<List<AuthLinkedAccountUser>> GetLinkedAccountsAsync(AuthResponse auth, string initialDomain);

        Task<ImpersonateUserModel> GetImpersonateUserAttribute(string domainToUse, string firmId, string mediaType);
    }
}
