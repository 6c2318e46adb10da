using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SoldeVex.PriveBex.Core.Security
{
    public class SolreraCryptography
    {
        public enum hashAlgorithm
        {
            MD5
        }

        public enum stringType
        {
            Ansi
        }

        /// <summary>
        /// The hex digest of the text's bytes in the given encoding (Ansi: the system's default code page).
        /// </summary>
        public string Hash(string text, hashAlgorithm algorithm, stringType type)
        {
            using (HashAlgorithm hasher = HashAlgorithm.Create(algorithm.ToString()))
            {
                byte[] digest = hasher.ComputeHash(Encoding.Default.GetBytes(text));
                return string.Concat(digest.Select(b => b.ToString("x2")));
            }
        }
    }
}
