/*
 * Derives client secrets from the client ID and this server's first CPU ID, issues and verifies
 * per-user license codes, and validates a client's stored license. ValidateLicense keeps each
 * client that passes in the static Instance dictionary, keyed by client ID, along with its
 * LicenseData. Both GetClientSecret and ValidateLicense read the CPU ID, so their results depend
 * on the host machine.
 */
using SoldeVex.PriveBex.Core.Licensing;
using SoldeVex.PriveBex.Core.Util.Server;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Core;
using System.Collections.Generic;
using System;

namespace SoldeVex.PriveBex.Business.Core
{
    public class LicenseFactory
    {
        /// <summary>
        /// Shared by all callers and created lazily without locking. It holds entries only for
        /// clients that passed ValidateLicense.
        /// </summary>
        private static Dictionary<string, LicenseFactory> instance = null;

        public static Dictionary<string, LicenseFactory> Instance
        {
            get { if (instance == null) instance = new Dictionary<string, LicenseFactory>(); return instance; }
        }

        public LicenseData License { get; set; }

        /// <summary>
        /// Get ClientSecret for Web Service Authentication and verification 
        /// </summary>
        /// <param name="clientID"></param>
        /// <returns></returns>
        public static string GetClientSecret(string clientID)
        {
            ServerInfo serverInfo = new ServerInfo();
            License license = new License();
            string CPUIDClient = serverInfo.GetFirstCPUID();
            string clientSecret = license.GetClientSecret(clientID, CPUIDClient);
            return clientSecret;
        }

        /// <summary>
        /// Generate User License for User to Maintain Access to Webservice
        /// </summary>
        /// <param name="clientID"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static string GenerateUserLicense(string clientID, string userName)
        {
            string result = string.Empty;

            License license = new License();
            LicenseData LD = new LicenseData();

            string DEXPIRED = "";
            // The user secret comes from the stored data for the client, not from the CPU-derived
            // client secret.
            string clientSecret = LD.GetUserSecret(clientID, ref DEXPIRED);

            result = license.GenerateUserLicense(userName, "1000", clientSecret);

            return result;
        }

        public static bool VerifyUserLicense(string userlicense, string username, string client, string secret)
        {
            License license = new License();
            // CheckAuth calls this with the user name as typed and the resolved client secret.
            bool result = license.VerifyUserLicense(userlicense, username, client, secret);
            return result;
        }

        /// <summary>
        /// Validate Current License with the Database Data of Licensed User Provided
        /// </summary>
        /// <param name="clientID"></param>
        /// <param name="message"></param>
        public static void ValidateLicense(string clientID, ref string message)
        {
            bool licensed = false;

            //Initiate Necessary Requirememt
            ServerInfo serverInfo = new ServerInfo();
            License license = new License();
            string CPUIDClient = serverInfo.GetFirstCPUID();
            string clientSecret = license.GetClientSecret(clientID, CPUIDClient);

            // The lookup below reads LicenseData.Instance under the client ID after this call.
            LicenseData.GetLicenseData(clientID, clientSecret);

            // Any earlier entry is removed first, so a client that now fails validation no longer
            // has a cached license.
            if (LicenseFactory.Instance.ContainsKey(clientID))
                LicenseFactory.Instance.Remove(clientID);

            if (LicenseData.Instance.ContainsKey(clientID))
            {
                LicenseData licData = LicenseData.Instance[clientID];

                // The decoded authorization key must repeat the stored client ID, license key and
                // admin default exactly. Any mismatch leaves the client unlicensed.
                Dictionary<string, string> getLicense = license.GetInfoFromLicense(licData.AuthorizationKey);
                //Check LicenseKey Match & Is Licensed
                if (licData.ClientID == getLicense["clientID"] && licData.LicenseKey == getLicense["clientSecret"] && licData.AdminDefault == getLicense["userAdminDefault"])
                {
                    licData.AuthorizationVariable = getLicense["authVariable"];
                    licData.AuthorizationScheme = license.DeconstructAuthVariable(licData.AuthorizationVariable);

                    string scheme = license.GetLicenseSchemeDateTimeBoundary(licData.AuthorizationScheme);
                    // The scheme's date boundary must be a 14-character string. The client is
                    // licensed while now is at or before that boundary, so the boundary instant
                    // itself still counts.
                    if (!string.IsNullOrWhiteSpace(scheme) && scheme.Length == 14)
                    {
                        DateTime currentDate = DateTime.Now;
                        DateTime expiry = DateConverter.Instance.DateStrDB14ToDatetime(scheme);
                        if (currentDate.CompareTo(expiry) <= 0)
                        {
                            licData.Licensed = licensed = true;
                            LicenseFactory.Instance[clientID] = new LicenseFactory() { License = licData };
                        }
                    }
                }
            }

            // message is written only on failure and includes this server's CPU ID. On success it
            // keeps whatever value the caller passed in.
            if (licensed == false)
            {
                message = string.Format("Application Hosted in Server with Processor ID: {0}, is not licensed well. <br/> Please contact Your HR Information System Department to use This Application. ", CPUIDClient);
            }
        }
    }
}
