/*
 * Holds one linked account as a serializable record. It is either filled from an
 * AuthLinkedAccountUser plus a separately supplied user id, or created empty and filled through
 * its setters. Two computed strings turn its flags into checkmarks for display.
 */
using LorbeNix.Dto.Authorization;
using System;

namespace MigrationMain
{
    [Serializable]
    public class LinkedAccount
    {
        public LinkedAccount()
        {
        }

        public LinkedAccount(AuthLinkedAccountUser user, string userId)
        {
            Id = user.AccountId;
            Nickname = user.Nickname;
            Firm = user.CompanyName;
            ContactId = user.ContactId;
            CompanyId = user.CompanyId;
            UserId = userId;
            IsActive = user.IsActive;
            AccountName = user.AccountName;
            IsHome = user.IsHome;
        }

        public string Id { get; set; }
        public string Nickname { get; set; }
        public string Firm { get; set; }
        public string ContactId { get; set; }
        public string CompanyId { get; set; }
        public string UserId { get; set; }
        public bool IsActive { get; set; }
        public bool IsHome { get; set; }
        public string AccountName { get; set; }

        /// <summary>
        /// This check is inverted: the checkmark appears when the account is inactive, so IsActive
        /// false gives "✔" and IsActive true gives an empty string.
        /// </summary>
        public string IsInActiveDisplay => !IsActive ? "✔" : string.Empty;
        public string IsHomeDisplay => IsHome ? "✔" : string.Empty;
    }
}
