using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SoldeVex.PriveBex.Core.Licensing
{
    /// <summary>
    /// Client secrets and user licence codes. Authorization keys are made and signed by the maker's licensing
    /// service, which this project does not have: here no key can be read, so GetInfoFromLicense gives every
    /// field empty and every client licence is refused.
    /// </summary>
    public class License
    {
        /// <summary>
        /// The SHA-256 digest of the client ID and the processor ID, in hex.
        /// </summary>
        public string GetClientSecret(string clientID, string cpuID)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(clientID + "|" + cpuID)));
            }
        }

        /// <summary>
        /// The user licence code: the licence type, "-", and the SHA-256 digest, in hex, of the secret, the user name
        /// and the type joined with "|". It matches only the very secret it was made with.
        /// </summary>
        public string GenerateUserLicense(string userName, string licenseType, string clientSecret)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return licenseType + "-" + Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(clientSecret + "|" + userName + "|" + licenseType)));
            }
        }

        public bool VerifyUserLicense(string userLicense, string userName, string clientID, string clientSecret)
        {
            string licenseType = userLicense.Split('-')[0];
            return userLicense == GenerateUserLicense(userName, licenseType, clientSecret);
        }

        /// <summary>
        /// The fields of an authorization key; those of a key that cannot be read are empty.
        /// </summary>
        public Dictionary<string, string> GetInfoFromLicense(string authorizationKey)
        {
            Dictionary<string, string> info = new Dictionary<string, string>();
            foreach (string field in new string[] { "clientID", "clientSecret", "userAdminDefault", "authVariable" })
            {
                info[field] = string.Empty;
            }
            return info;
        }

        /// <summary>
        /// The licence scheme of an authorization variable: its "name=value" pairs, separated by ";".
        /// </summary>
        public Dictionary<string, string> DeconstructAuthVariable(string authVariable)
        {
            return authVariable.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new char[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
        }

        /// <summary>
        /// The scheme's expiry ("ValidThrough", yyyyMMddHHmmss); "" when it has none.
        /// </summary>
        public string GetLicenseSchemeDateTimeBoundary(Dictionary<string, string> scheme)
        {
            string boundary;
            return scheme.TryGetValue("ValidThrough", out boundary) ? boundary : string.Empty;
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }
    }
}
