using System;
using System.DirectoryServices;

namespace SoldeVex.PriveBex.Core.Authentication
{
    /// <summary>
    /// Checks a password against a directory. The user name pattern makes the bind account:
    /// {0} takes the domain and {1} the LDAP ID. The search filter finds the user: {0} takes the LDAP ID.
    /// </summary>
    public class LdapAuthentication
    {
        private string pathEntry;
        private string userNamePattern;
        private string userSearchFilter;

        public LdapAuthentication(string pathEntry, string userNamePattern, string userSearchFilter)
        {
            this.pathEntry = pathEntry;
            this.userNamePattern = userNamePattern;
            this.userSearchFilter = userSearchFilter;
        }

        /// <summary>
        /// True only when the bind as the user succeeds and the search finds the user's entry.
        /// </summary>
        public bool IsAuthenticated(string domain, string ldapID, string password)
        {
            // A bind with an empty password is taken as anonymous, which proves nothing about the user.
            if (string.IsNullOrEmpty(password))
                return false;
            string account = string.Format(userNamePattern, domain, ldapID);
            try
            {
                DirectoryEntry entry = new DirectoryEntry(pathEntry, account, password);
                DirectorySearcher searcher = new DirectorySearcher(entry) { Filter = string.Format(userSearchFilter, ldapID) };
                return searcher.FindOne() != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
