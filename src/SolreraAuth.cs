/*
 * Checks a password locally by hashing it with SecurityFactory and comparing the result with the
 * stored hash. The two methods differ only in the user type they accept.
 */
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Core.Security;

namespace SoldeVex.PriveBex.Business.Core
{
    public class SolreraAuth:IAuth
    {
        public bool Login(UserData user, string password)
        {
            bool result = false;
            if (user != null)
            {
                string storedPassword = user.Password;
                string hashedPassword = SecurityFactory.Instance.Hash(password);
                // A null user fails. Otherwise login succeeds only when both hash strings are
                // equal, so stored passwords must be hashed the same way ChangePassword hashes
                // them.
                if (storedPassword.CompareTo(hashedPassword) == 0)
                {
                    result = true;
                }
            }
            return result;
        }

        public bool LoginERecruitment(UserERecruitment user, string password)
        {
            bool result = false;
            if (user != null)
            {
                string storedPassword = user.Password;
                string hashedPassword = SecurityFactory.Instance.Hash(password);
                if (storedPassword.CompareTo(hashedPassword) == 0)
                {
                    result = true;
                }
            }
            return result;
        }
    }
}
