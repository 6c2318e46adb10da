/*
 * Each field is read from appSettings when an instance is constructed; a missing key leaves its
 * field null.
 */
using System.Configuration;

namespace SoldeVex.PriveBex.Core.Web
{
    /// <summary>
    /// The directory settings from the application's appSettings, read once.
    /// </summary>
    public class WebDataConfig
    {
        private static WebDataConfig instance = null;

        /// <summary>
        /// Created on first access; the four settings are then fixed for the life of that instance.
        /// </summary>
        public static WebDataConfig Instance
        {
            get { if (instance == null) instance = new WebDataConfig(); return instance; }
        }

        public string BASE_LDAP_DOMAIN = ConfigurationManager.AppSettings["BASE_LDAP_DOMAIN"];
        public string BASE_LDAP_PATH_ENTRY = ConfigurationManager.AppSettings["BASE_LDAP_PATH_ENTRY"];
        public string BASE_LDAP_USERNAME_PATTERN = ConfigurationManager.AppSettings["BASE_LDAP_USERNAME_PATTERN"];
        public string BASE_LDAP_USER_SEARCH_FILTER = ConfigurationManager.AppSettings["BASE_LDAP_USER_SEARCH_FILTER"];
    }
}
