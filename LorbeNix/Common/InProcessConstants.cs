/*
 * Models the result of a login attempt and names two service domains. The constructor sets only
 * Success and LinkedAccountId. The token, user id and linked accounts are assigned afterwards.
 */
using System.Collections.Generic;
using LorbeNix.Dto.Authorization;

namespace LorbeNix.Common
{
    /// <summary>
    /// Result of authorization
    /// </summary>
    public class LoginResult
    {
        /// <summary>
        /// Both arguments default to null, so new LoginResult() leaves Success and LinkedAccountId
        /// null rather than false or zero.
        /// </summary>
        public LoginResult(bool? success = null, int? linkedAccountId = null)
        {
            Success = success;
            LinkedAccountId = linkedAccountId;
        }

        public bool? Success { get; set; }
        public string LongToken { get; set; }
        public int? LinkedAccountId { get; set; }
        public string UserId { get; set; }
        public List<AuthLinkedAccountUser> LinkedAccounts { get; set; }
    }

    public static class ServiceDomainConstants
    {
        public static readonly string MigrationOrchestratorServices = "MigrationOrchestratorServices";
        public static readonly string DocumentServices = "DocumentServices";
    }
}
