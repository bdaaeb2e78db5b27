namespace LorbeNix.Services
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using LorbeNix.DomainModel;
    using LorbeNix.Dto;
    using LorbeNix.Dto.Authorization;
    using LorbeNix.Repository;

    /// <summary>
    /// Authorization Service.
    /// </summary>
    public class AuthService : IAuthService
    {
        /// <summary>
        /// The Throttle.
        /// </summary>
        private readonly SemaphoreSlim throttler = new SemaphoreSlim(1, 1);

        /// <summary>The application json.</summary>
        protected const string ApplicationJson = "application/json";

        /// <summary>The authorization repository.</summary>
        protected readonly IAuthRepository authRepository;

        /// <summary>Is the User Authorized.</summary>
        protected bool isAuthorized;

        /// <summary>Last Authorized Time.</summary>
        protected DateTime lastAuthorizedTime;

        /// <summary>Initial domain entry.</summary>
        protected string initialDomain;

        /// <summary>User email.</summary>
        private string userEmail;

        /// <summary>User password.</summary>
        private string userPassword;

        /// <summary>User Id to impersonate.</summary>
        private string impersonatedUserId;

        /// <summary>Company Id to impersonate.</summary>
        private string impersonatedCompanyId;

        /// <summary>Contact Id to impersonate.</summary>
        private string impersonatedContactId;

        /// <summary>Firm Id to impersonate.</summary>
        private string impersonatedFirmId;

        /// <summary>Conversion Id to impersonate.</summary>
        private string impersonatedConversionId;

        /// <summary>Linked Account Id for Linked Account Credentials.</summary>
        private string linkedAccountId;

        /// <summary>Company Id for Linked Account Credentials.</summary>
        private string companyId;

        /// <summary>Contact Id for Linked Account Credentials.</summary>
        private string contactId;

        /// <summary>User's Id.</summary>
        private string userId;

        /// <summary>SolbenorAuthorization.</summary>
        private AuthResponse auth;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthService" /> class. Authorization Service.
        /// </summary>
        /// <param name="domainService">The domain service.</param>
        /// <param name="authRepository">The authorization repository.</param>
        public AuthService(SolbenorDomainService domainService, IAuthRepository authRepository)
        {
            // initialDomain can be overwritten later by a redirect domain during authorization, so
            // it holds the last domain used rather than the one passed in.
            this.initialDomain = domainService.Domain;
            this.DomainService = domainService;

            if (this.initialDomain.StartsWith("http://localhost:", StringComparison.OrdinalIgnoreCase))
            {
                this.LocalHostDomain = this.initialDomain;
            }

            this.authRepository = authRepository;
            this.auth = new AuthResponse();
        }

        ///  <inheritdoc />
        public string LongToken
        {
            get
            {
                try
                {
                    this.throttler.Wait();
                    return this.auth.LongToken;
                }
                finally
                {
                    this.throttler.Release();
                }
            }

            set
            {
                this.auth.LongToken = value;
            }
        }

        /// <inheritdoc />
        public AuthResponse Auth => this.auth;

        /// <inheritdoc />
        public bool ImpersonatedUser { get; set; }

        /// <inheritdoc />
        public string AuthError { get; private set; }

        private string LocalHostDomain { get; set; }

        /// <summary>Gets or sets the domain.</summary>
        private SolbenorDomainService DomainService { get; set; }

        /// <summary>
        /// Used to prepare the credential to pass to the Solbenor server to Authorize.
        /// </summary>
        /// <param name="linkedAccountCredentials">The Linked Account credentials.</param>
        /// <param name="impersonateUserModel">The Impersonate User info.</param>
        /// <param name="credentialsModel">The Credentialse Model.</param>
        public void InitializeAuthorizeUpload(
            LinkedAccountCredentialsModel linkedAccountCredentials,
            ImpersonateUserModel impersonateUserModel,
            CredentialsModel credentialsModel)
        {
            // A non-null impersonated UserId marks an impersonated sign-in, but linked-account
            // credentials win when both are given.
            this.ImpersonatedUser = linkedAccountCredentials == null && impersonateUserModel?.UserId != null;
            if (linkedAccountCredentials != null)
            {
                this.linkedAccountId = linkedAccountCredentials.LinkedAccountId;
                this.companyId = linkedAccountCredentials.CompanyId;
                this.contactId = linkedAccountCredentials.ContactId;
                this.userId = linkedAccountCredentials.UserId;
                // The setter does not take the throttle, so this write is not serialized with
                // concurrent reads of LongToken.
                this.LongToken = linkedAccountCredentials.LongToken;
            }
            else if (this.ImpersonatedUser)
            {
                this.impersonatedUserId = impersonateUserModel.UserId;
                this.impersonatedCompanyId = impersonateUserModel.CompanyId;
                this.impersonatedContactId = impersonateUserModel.ContactId;
                this.impersonatedFirmId = impersonateUserModel.FirmId;
                this.impersonatedConversionId = impersonateUserModel.ConversionId;
            }
            else
            {
                // credentialsModel is dereferenced here, so it must not be null when neither
                // linked-account nor impersonation data is supplied.
                this.userEmail = credentialsModel.Login;
                this.userPassword = credentialsModel.Password;
            }
        }

        /// <inheritdoc />
        public virtual async Task<AuthResponse> GetSolbenorAuthorizationAsync()
        {
            await this.SolbenorAuthorizedAsync();
            return this.auth;
        }

        /// <inheritdoc />
        public async Task<string> GetTokenAsync()
        {
            // With a zero timeout the call never waits: if another authorization is already
            // running, the token currently held is returned, which may be stale or empty.
            if (!await this.throttler.WaitAsync(0))
            {
                return this.LongToken;
            }

            try
            {
                // The LongToken getter below waits on the same semaphore, so it is read only after
                // the release in finally; reading it inside the try would block forever.
                await this.SolbenorAuthorizedAsync();
            }
            finally
            {
                this.throttler.Release();
            }

            return this.LongToken;
        }

        /// <inheritdoc />
        public async Task<ImpersonateUserModel> GetImpersonateUserAttribute(string firmId)
        {
            // The impersonation lookup goes to the internal ".int" variant of the redirect or
            // initial domain.
            var domainToUse = this.GetDomainToUse(this.DomainService.RedirectDomain);
            if (!string.IsNullOrEmpty(this.DomainService.RedirectDomain))
            {
                this.initialDomain = this.DomainService.RedirectDomain;
            }

            return await this.authRepository.GetImpersonateUserAttribute(domainToUse, firmId, ApplicationJson);
        }

        /// <summary>
        /// Solbenor Authorization, will get a long token from the Solbenor Servers.
        /// </summary>
        /// <returns>
        /// Was the user authorized.
        /// </returns>
        protected virtual async Task<bool> SolbenorAuthorizedAsync()
        {
            // Each call starts unauthorized, so a failure here also clears the result of an
            // earlier successful sign-in, and with no error recorded.
            this.isAuthorized = false;
            this.AuthError = null;

            var retryCount = 3;

            try
            {
                // The loop makes at most three attempts; a 401, 403 or 400 sets the count to zero
                // and stops at once.
                while (!this.isAuthorized && retryCount > 0)
                {
                    if (this.ImpersonatedUser)
                    {
                        this.auth = await this.GetAuthorizationAsync(
                            this.impersonatedUserId,
                            this.impersonatedCompanyId,
                            this.impersonatedContactId,
                            this.DomainService.RedirectDomain);
                        this.auth.FirmId = this.impersonatedFirmId;
                        this.auth.ConversionId = this.impersonatedConversionId;
                    }
                    else if (!string.IsNullOrEmpty(this.linkedAccountId))
                    {
                        // The held token is read directly: GetTokenAsync calls this while it
                        // holds the throttle that the LongToken getter waits on.
                        this.auth = await this.GetAuthorizationAsync(
                            this.linkedAccountId,
                            this.auth.LongToken,
                            this.DomainService.RedirectDomain);
                    }
                    else
                    {
                        this.auth = await this.GetAuthorizationAsync(new CredentialsModel(this.userEmail, this.userPassword), this.DomainService.RedirectDomain);
                    }

                    // A response message is built only to reuse IsSuccessStatusCode, the 2xx
                    // check, on the status code returned.
                    using (var response = new HttpResponseMessage(this.auth.StatusCode))
                    {
                        if (response.IsSuccessStatusCode && !string.IsNullOrEmpty(this.auth.LongToken))
                        {
                            if (!this.auth.NeedsAccountSelection)
                            {
                                this.isAuthorized = true;
                                // Written through the setter, which does not lock, so this is safe
                                // only while the caller holds the throttle, as GetTokenAsync does.
                                this.LongToken = this.auth.LongToken;
                                this.lastAuthorizedTime = DateTime.Now;
                            }
                            else
                            {
                                // An account-selection response leaves the loop unauthorized
                                // without throwing, because retryCount is still above zero.
                                break;
                            }
                        }
                        else
                        {
                            retryCount = (this.auth.StatusCode == HttpStatusCode.Unauthorized
                                          || this.auth.StatusCode == HttpStatusCode.Forbidden
                                          || this.auth.StatusCode == HttpStatusCode.BadRequest)
                                ? 0
                                : retryCount - 1;
                        }
                    }
                }

                // After every retry is used up, the failure is raised with the status code and the
                // server's error detail.
                if (retryCount == 0 && !this.isAuthorized)
                {
                    throw new InvalidOperationException(
                        $"Failed authorization, code: {(int)this.auth.StatusCode}, {this.auth.StatusCode.ToString()}. " +
                        $"{Environment.NewLine}Verify user email and Password are correct {Environment.NewLine} " +
                        $"Detail: {this.auth.ErrorMsg}");
                }
            }
            catch (InvalidOperationException ex)
            {
                // The exception thrown just above is caught here, so callers see false instead of
                // an exception; an InvalidOperationException from the authorization helpers is
                // handled the same way. Its message, with the detail, is kept in AuthError.
                this.isAuthorized = false;
                this.AuthError = ex.Message;
            }

            return this.isAuthorized;
        }

        /// <summary>Get an Solbenor authorization.</summary>
        /// <param name="credentials">The authentication model of Solbenor.</param>
        /// <param name="redirectDomain">The domain to use to authenticate.</param>
        /// <returns>
        /// An <see cref="AuthResponse" />.
        /// </returns>
        /// <exception cref="InvalidOperationException">GetAuthorizationAsync failed Authorization call.</exception>
        protected virtual async Task<AuthResponse> GetAuthorizationAsync(CredentialsModel credentials, string redirectDomain)
        {
            var auth = new AuthResponse();
            try
            {
                var domainToUse = !string.IsNullOrEmpty(redirectDomain) ? redirectDomain : this.initialDomain;
                // The chosen domain is saved, so once a redirect has been used, later calls keep
                // going to it even if the redirect is cleared.
                this.initialDomain = domainToUse;

                auth = await this.authRepository.GetAuthData(domainToUse, credentials, ApplicationJson, "GetAuthorizationAsync");

                using (var message = new HttpResponseMessage(auth.StatusCode))
                {
                    if (message.IsSuccessStatusCode)
                    {
                        // A response that already carries both the user id and linked accounts
                        // needs no further lookups.
                        if (auth.UserId != null && auth.LinkedAccounts != null)
                        {
                            return auth;
                        }

                        var userId = await this.authRepository.GetUserIdAsync(auth, this.initialDomain);
                        var linkedAccounts = await this.authRepository
                            .GetLinkedAccountsAsync(auth, this.initialDomain);
                        auth.LinkedAccounts = linkedAccounts;

                        if (linkedAccounts == null)
                        {
                            throw new HttpRequestException("Server did not respond properly");
                        }
                        else if (linkedAccounts.Count == 1)
                        {
                            auth.CompanyId = linkedAccounts[0].CompanyId;
                            auth.ContactId = linkedAccounts[0].ContactId;
                        }

                        auth.UserId = userId;
                    }
                    else if (auth.StatusCode == HttpStatusCode.Unauthorized || auth.StatusCode == HttpStatusCode.Forbidden)
                    {
                        // 401 and 403 are returned rather than thrown, so the retry loop can read
                        // the code and stop.
                        return auth;
                    }
                    else
                    {
                        // Any other failure status, such as 500, is raised; the retry loop's catch
                        // then ends the attempt as a failed sign-in with no further retries.
                        throw new InvalidOperationException("GetAuthorizationAsync failed Authorization call");
                    }
                }
            }
            catch (WebException ex)
            {
                throw new InvalidOperationException("GetAuthorizationAsync", ex);
            }

            return auth;
        }

        /// <summary>
        /// Gets the authorization of a User to impersonate.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="companyId">The company identifier.</param>
        /// <param name="contactId">The contact identifier.</param>
        /// <param name="redirectDomain">The redirect domain.</param>
        /// <returns>The Authorization.</returns>
        /// <exception cref="InvalidOperationException">GetAuthorizationAsync failed Authorization call.</exception>
        private async Task<AuthResponse> GetAuthorizationAsync(string userId, string companyId, string contactId, string redirectDomain)
        {
            var auth = new AuthResponse();
            try
            {
                // The contact id is sent in the request's Id field.
                var impersonatedCredentials = new AuthRequestImpersonatedUser { UserId = userId, CompanyId = companyId, Id = contactId };

                // Impersonation always calls the internal ".int" host, while initialDomain keeps
                // the public redirect domain.
                var domainToUse = this.GetDomainToUse(redirectDomain);
                if (!string.IsNullOrEmpty(redirectDomain))
                {
                    this.initialDomain = redirectDomain;
                }

                auth = await this.authRepository.GetAuthData(domainToUse, impersonatedCredentials, ApplicationJson, "GetAuthorizationAsync");
                auth.CompanyId = companyId;
                auth.ContactId = contactId;
                auth.UserId = userId;
                auth.SolbenorOptions = new SolbenorOptions();
                // Impersonated sessions are marked to skip state screens, and linked-account
                // sessions are flagged as linked instead.
                auth.SolbenorOptions.SetOption(SolbenorOptions.OptionsType.SuppressStateScreens_, true);

                using (var response = new HttpResponseMessage(auth.StatusCode))
                {
                    // Unlike the other helpers, 400 is also returned here, so the caller stops
                    // retrying instead of receiving an exception.
                    if (response.IsSuccessStatusCode || auth.StatusCode == HttpStatusCode.Unauthorized
                                                      || auth.StatusCode == HttpStatusCode.Forbidden
                                                      || auth.StatusCode == HttpStatusCode.BadRequest)
                    {
                        return auth;
                    }
                    else
                    {
                        // Other statuses are reported as a VPN error, because this call depends on
                        // internal hosts.
                        throw new InvalidOperationException(this.GetVpnErrorMessage());
                    }
                }
            }
            catch (WebException ex)
            {
                throw new InvalidOperationException("GetAuthorizationAsync", ex);
            }
        }

        /// <summary>
        /// Gets the authorization of a User to gain access to a linked account.
        /// </summary>
        /// <param name="linkedAccountId">The Id of the linked account.</param>
        /// <param name="longToken">The solbenor reasource account access token.</param>
        /// <param name="redirectDomain">The redirect domain.</param>
        /// <returns>The Authorization.</returns>
        /// <exception cref="InvalidOperationException">GetAuthorizationAsync failed Authorization call.</exception>
        private async Task<AuthResponse> GetAuthorizationAsync(string linkedAccountId, string longToken, string redirectDomain)
        {
            var auth = new AuthResponse();
            try
            {
                var domainToUse = !string.IsNullOrEmpty(redirectDomain) ? redirectDomain : this.initialDomain;
                this.initialDomain = domainToUse;

                auth = await this.authRepository.GetAuthData(domainToUse, linkedAccountId, longToken, "GetAuthorizationAsync");
                // The identity comes from the stored linked-account credentials, not from the
                // server response.
                auth.UserId = this.userId;
                auth.CompanyId = this.companyId;
                auth.ContactId = this.contactId;
                auth.SolbenorOptions = new SolbenorOptions();
                auth.SolbenorOptions.SetOption(SolbenorOptions.OptionsType.IsLinkedAccount_, true);

                using (var response = new HttpResponseMessage(auth.StatusCode))
                {
                    if (response.IsSuccessStatusCode || auth.StatusCode == HttpStatusCode.Unauthorized || auth.StatusCode == HttpStatusCode.Forbidden)
                    {
                        return auth;
                    }
                    else
                    {
                        throw new InvalidOperationException("GetAuthorizationAsync failed Authorization call");
                    }
                }
            }
            catch (WebException ex)
            {
                throw new InvalidOperationException("GetAuthorizationAsync", ex);
            }
        }

        /// <summary>
        /// Get Domain by string.
        /// </summary>
        /// <param name="redirectDomain">The redirect domain.</param>
        /// <returns>The Domain.</returns>
        private string GetDomainToUse(string redirectDomain)
        {
            var domainToUse = !string.IsNullOrEmpty(redirectDomain) ? redirectDomain : this.initialDomain;
            // A domain that already contains ".int" is left as it is, so the insertion is never
            // applied twice.
            if (domainToUse.IndexOf(".int", StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                var position = domainToUse.IndexOf(".solbenor", StringComparison.InvariantCultureIgnoreCase);

                if (position != -1)
                {
                    domainToUse = domainToUse.Insert(position, ".int");
                }
                else
                {
                    position = domainToUse.IndexOf("solbenor.example", StringComparison.InvariantCultureIgnoreCase);

                    if (position != -1)
                    {
                        domainToUse = domainToUse.Insert(position, "int.");
                    }
                }
            }

            return domainToUse;
        }

        /// <summary>
        /// Gets the vpn error message.
        /// </summary>
        /// <returns>Formatted Error message.</returns>
        private string GetVpnErrorMessage()
        {
            return "Authorization failed:" + Environment.NewLine + Environment.NewLine +
                   "This call uses internal solbenor sites, you must have vpn running.";
        }
    }
}
