/*
 * Builds an authorization response from a token read silently from the desktop authenticator. When
 * a token exists, the response is marked Created and the repository is queried for the user id and
 * linked accounts, using the domain held in the inherited initialDomain field. Without a token, it
 * returns Unauthorized with the authenticator's last error.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using LorbeNix.DomainModel;
using LorbeNix.Dto.Authorization;
using LorbeNix.Repository;
using CyvaVio.Authenticator.Desktop;

namespace LorbeNix.Services
{
    public class CiamAuthService : AuthService
    {
        public CiamAuthService(SolbenorDomainService domainService, IAuthRepository authRepository) : base(domainService, authRepository)
        {
        }

        protected override async Task<AuthResponse> GetAuthorizationAsync(CredentialsModel credentials, string redirectDomain)
        {
            var solbenorToken = Configure.GetSolbenorTokenSilently();

            var authInfo = new AuthResponse();

            try
            {
                // A non-empty redirectDomain overwrites the inherited initialDomain, so later
                // calls on this instance keep using it; an empty or null one leaves the previous
                // value.
                initialDomain = !string.IsNullOrEmpty(redirectDomain) ? redirectDomain : initialDomain;

                if (!string.IsNullOrEmpty(solbenorToken))
                {
                    authInfo.LongToken = solbenorToken;
                    authInfo.StatusCode = HttpStatusCode.Created;
                    if (authInfo.UserId == null || authInfo.LinkedAccounts == null)
                    {
                        var userId = await authRepository.GetUserIdAsync(authInfo, initialDomain);
                        var linkedAccounts = await  authRepository.GetLinkedAccountsAsync(authInfo, initialDomain);
                        authInfo.LinkedAccounts = linkedAccounts;
                        // LinkedAccounts is already assigned when a null result throws, but UserId
                        // is not yet set.
                        if (linkedAccounts == null)
                        {
                            throw new HttpRequestException("Server did not respond properly");
                        }
                        else if (linkedAccounts.Count == 1)
                        {
                            // Only exactly one linked account fills CompanyId and ContactId; with
                            // zero or several they stay as they were.
                            authInfo.CompanyId = linkedAccounts[0].CompanyId;
                            authInfo.ContactId = linkedAccounts[0].ContactId;
                        }
                        authInfo.UserId = userId;
                    }
                   
                }

                else
                {
                    authInfo.StatusCode = HttpStatusCode.Unauthorized;
                    authInfo.ErrorMsg = Configure.GetLastError();
                }
            }
            catch(WebException ex)
            {
                // Only WebException is wrapped here; the HttpRequestException thrown above is not
                // a WebException and leaves unwrapped.
                throw new InvalidOperationException(nameof(GetAuthorizationAsync), ex);
            }

            return authInfo;
        }
    }

}
