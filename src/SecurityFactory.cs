/*
 * Hashes strings through SolreraCryptography with MD5 over ANSI text, behind a lazily created
 * shared instance. Stored passwords, login comparisons and session tokens all use this one method.
 * Changing the algorithm or the encoding would make every stored hash stop matching.
 */
using System.Security.Cryptography;
using System.Web;
using SoldeVex.PriveBex.Core.Security;

namespace SoldeVex.PriveBex.Business.Core
{
    public class SecurityFactory
    {
        private static SecurityFactory instance = null;

        public static SecurityFactory Instance
        {
            get { if (instance == null) instance = new SecurityFactory(); return instance; }
        }

        private SolreraCryptography crypto = null;

        public SecurityFactory()
        {
            crypto = new SolreraCryptography();
        }

        public string Hash(string password)
        {
            string result = crypto.Hash(password, SolreraCryptography.hashAlgorithm.MD5, SolreraCryptography.stringType.Ansi);
            return result;
        }
    }
}
