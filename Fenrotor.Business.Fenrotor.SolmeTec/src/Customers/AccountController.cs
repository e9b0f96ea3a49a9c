using System;
using System.Collections.Generic;
using System.Linq;

using DotNetNuke.Entities.Users;

namespace Fenrotor.Business.Fenrotor.SolmeTec
{
    /// <summary>
    /// The module an account belongs to.
    /// </summary>
    public static class IntegrationKeys
    {
        public const string CoreAccountModuleKey = "Core";
    }

    /// <summary>
    /// The groups an account is looked up in: the account itself, or its billing contact.
    /// </summary>
    public static class GroupNames
    {
        public const string Account = "Account";
        public const string Billing = "Billing";
    }

    /// <summary>
    /// A customer account: a user of the portal.
    /// </summary>
    public class Account
    {
        public int UserID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// Customer accounts as the checkout checks them: the account name and email a buyer enters,
    /// and the portal's users that already hold an email.
    /// </summary>
    public class AccountController
    {
        /// <summary>
        /// DNN keeps a display name in 128 characters.
        /// </summary>
        private const int NameMaxLength = 128;

        /// <summary>
        /// An account name is valid when it is not blank and fits the user's display name; a given
        /// email must be valid too, and with checkDuplicates no other account may hold it.
        /// </summary>
        public bool Validate(string moduleKey, string groupName, string name, string email, string password, int portalID, bool checkDuplicates)
        {
            if (String.IsNullOrWhiteSpace(name) || name.Trim().Length > NameMaxLength)
                return false;
            if (email == null)
                return true;
            return IsValidEmail(email) && (!checkDuplicates || GetByEmail(moduleKey, groupName, email, portalID).Count == 0);
        }

        public bool IsValidEmail(string email)
        {
            if (String.IsNullOrWhiteSpace(email))
                return false;
            try
            {
                return new System.Net.Mail.MailAddress(email.Trim()).Address == email.Trim();
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// The accounts of the current portal whose email is the given one.
        /// </summary>
        public List<Account> GetByEmail(string moduleKey, string groupName, string email)
        {
            return GetByEmail(moduleKey, groupName, email, StorefrontContext.Current.PortalSettings.PortalId);
        }

        private List<Account> GetByEmail(string moduleKey, string groupName, string email, int portalID)
        {
            int total = 0;
            return UserController.GetUsersByEmail(portalID, email, 0, -1, ref total).Cast<UserInfo>()
                .Where(u => String.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))
                .Select(u => new Account { UserID = u.UserID, Name = u.DisplayName, Email = u.Email }).ToList();
        }
    }
}
