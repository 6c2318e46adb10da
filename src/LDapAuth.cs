/*
 * Checks a password against an LDAP directory, using the domain, entry path, user-name pattern and
 * search filter from WebDataConfig. Both methods do the same work for different user types and
 * bind with the user's LDAP ID rather than the user name. ERecruitmentAuthFactory reaches
 * LoginERecruitment through its IAuth array.
 */
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Core.Authentication;
using SoldeVex.PriveBex.Core.Web;

namespace SoldeVex.PriveBex.Business.Core
{
    public class LdapAuth : IAuth
    {
        /// <summary>
        /// A null user, or any blank LDAP setting, returns false without contacting the directory.
        /// </summary>
        public bool Login(UserData user, string password)
        {
            bool result = false;

            if (user != null)
            {
                string domain = WebDataConfig.Instance.BASE_LDAP_DOMAIN;
                string pathEntry = WebDataConfig.Instance.BASE_LDAP_PATH_ENTRY;
                string userNamePattern = WebDataConfig.Instance.BASE_LDAP_USERNAME_PATTERN;
                string userSearchFilter = WebDataConfig.Instance.BASE_LDAP_USER_SEARCH_FILTER;

                if (string.IsNullOrWhiteSpace(domain) || string.IsNullOrWhiteSpace(pathEntry) || string.IsNullOrWhiteSpace(userNamePattern) || string.IsNullOrWhiteSpace(userSearchFilter))
                {
                    return result;
                }

                LdapAuthentication ldapAuth = new LdapAuthentication(pathEntry, userNamePattern, userSearchFilter);
                result = ldapAuth.IsAuthenticated(domain, user.LdapID, password);
            }

            return result;
        }


        /// <summary>
        /// Same steps as Login, for an e-recruitment user. The LdapID it passes is the value
        /// CheckAuth used to look the user up.
        /// </summary>
        public bool LoginERecruitment(UserERecruitment user, string password)
        {
            bool result = false;

            if (user != null)
            {
                string domain = WebDataConfig.Instance.BASE_LDAP_DOMAIN;
                string pathEntry = WebDataConfig.Instance.BASE_LDAP_PATH_ENTRY;
                string userNamePattern = WebDataConfig.Instance.BASE_LDAP_USERNAME_PATTERN;
                string userSearchFilter = WebDataConfig.Instance.BASE_LDAP_USER_SEARCH_FILTER;

                if (string.IsNullOrWhiteSpace(domain) || string.IsNullOrWhiteSpace(pathEntry) || string.IsNullOrWhiteSpace(userNamePattern) || string.IsNullOrWhiteSpace(userSearchFilter))
                {
                    return result;
                }

                LdapAuthentication ldapAuth = new LdapAuthentication(pathEntry, userNamePattern, userSearchFilter);
                result = ldapAuth.IsAuthenticated(domain, user.LdapID, password);
            }

            return result;
        }
    }
}
