using SoldeVex.PriveBex.Data.Access;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.PriveBex.Data.Core
{
    /// <summary>
    /// One client licence from the SLICENSE table. Instance holds the licences loaded, by client ID.
    /// </summary>
    public class LicenseData
    {
        private static Dictionary<string, LicenseData> instance = null;

        public static Dictionary<string, LicenseData> Instance
        {
            get { if (instance == null) instance = new Dictionary<string, LicenseData>(); return instance; }
        }

        public string ClientID { get; set; }
        public string LicenseKey { get; set; }
        public string AdminDefault { get; set; }
        public string AuthorizationKey { get; set; }
        public string AuthorizationVariable { get; set; }
        public Dictionary<string, string> AuthorizationScheme { get; set; }
        public bool Licensed { get; set; }

        /// <summary>
        /// Loads the client's licence whose LicenseKey is the secret into Instance; drops the entry when there is none.
        /// </summary>
        public static void GetLicenseData(string clientID, string clientSecret)
        {
            Dictionary<string, object> row = DatabaseFactory.Create().GetData("SLICENSE", WhereClause.AllEqual("ClientID", clientID, "LicenseKey", clientSecret)).FirstOrDefault();

            Instance.Remove(clientID);
            if (row != null)
            {
                Instance[clientID] = new LicenseData()
                {
                    ClientID = row["ClientID"].ToString(),
                    LicenseKey = row["LicenseKey"].ToString(),
                    AdminDefault = row["AdminDefault"].ToString(),
                    AuthorizationKey = row["AuthorizationKey"].ToString()
                };
            }
        }

        /// <summary>
        /// The LicenseKey of the client's licence once it is validated; otherwise "" and the reason in message.
        /// </summary>
        public string GetUserSecret(string clientID, ref string message)
        {
            LicenseData license;
            if (Instance.TryGetValue(clientID, out license) && license.Licensed)
            {
                return license.LicenseKey;
            }
            message = string.Format("Client ID {0} has no validated licence.", clientID);
            return string.Empty;
        }
    }
}
