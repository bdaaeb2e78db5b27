/*
 * Holds the result of an authentication call: HTTP status, long token or error message, linked
 * accounts, the user's ids, and options. NeedsAccountSelection is derived from the account list
 * and the selection.
 */
using System.Collections.Generic;
using System.Net;

namespace LorbeNix.Dto.Authorization
{
    public class AuthResponse
    {
        public HttpStatusCode StatusCode { get; set; }
        public string LongToken { get; set; }
        public string ErrorMsg { get; set; }
        public List<AuthLinkedAccountUser> LinkedAccounts { get; set; }
        public string SelectedAccountId { get; set; }
        public string UserId { get; set; }
        public string CompanyId { get; set; }
        public string ContactId { get; set; }
        public string FirmId { get; set; }
        public string ConversionId { get; set; }
        /// <summary>
        /// Is true only for two or more accounts with no selection. For example, 3 accounts with a
        /// null SelectedAccountId give true, and 1 account gives false. A null list makes Count
        /// null, so the comparison is false.
        /// </summary>
        public bool NeedsAccountSelection => LinkedAccounts?.Count > 1 && string.IsNullOrEmpty(SelectedAccountId);

        public SolbenorOptions SolbenorOptions { get; set; }
    }
}
