// Stand-in for the sign-in services and the Solbenor services, for running and testing on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbenorServer
{
    /// <summary>
    /// The users and firms read from the data file.
    /// </summary>
    public class Data
    {
        public List<User> Users { get; set; } = new List<User>();
        public List<Firm> Firms { get; set; } = new List<Firm>();

        public static Data Load(string dataFile)
        {
            return JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataFile));
        }

        public User UserByEmail(string email)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public User UserById(string userId)
        {
            return Users.FirstOrDefault(u => u.UserId == userId);
        }

        public Firm FirmById(string firmId)
        {
            return Firms.FirstOrDefault(f => f.FirmId == firmId);
        }

        public Firm FirmOf(Account account)
        {
            return FirmById(account.FirmId);
        }
    }

    /// <summary>
    /// A user who can sign in, with their MFA factors and linked accounts.
    /// </summary>
    public class User
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public List<Dictionary<string, string>> Factors { get; set; } = new List<Dictionary<string, string>>();
        public List<Account> Accounts { get; set; } = new List<Account>();
    }

    /// <summary>
    /// A user's linked account in one firm.
    /// </summary>
    public class Account
    {
        public string LinkedAccountId { get; set; }
        public string FirmId { get; set; }
        public string ContactId { get; set; }
        public string Nickname { get; set; }
        public string AccountName { get; set; }
        public bool Home { get; set; }
        public bool Inactive { get; set; }
    }

    /// <summary>
    /// A firm, its company, the email of its admin user and its documents constraints.
    /// </summary>
    public class Firm
    {
        public string FirmId { get; set; }
        public string CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string ConversionId { get; set; }
        public string AdminEmail { get; set; }
        public JObject Constraints { get; set; }
    }

    /// <summary>
    /// A signed-in session named by its long token, for one user in one linked account.
    /// </summary>
    public class Session
    {
        public string Id { get; set; }
        public string LongToken { get; set; }
        public User User { get; set; }
        public Account Account { get; set; }
        public Firm Firm { get; set; }
    }
}
