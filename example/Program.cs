/*
 * Runs one pass through licence validation, user creation, sign-in and user licence generation for
 * a client and user from the command line, printing each outcome to the console.
 */
using System;
using SoldeVex.PriveBex.Business.Core;

namespace SoldeVex.PriveBex.Example
{
    /// <summary>
    /// Usage: Example.exe [clientID] [userName] (defaults C1 and demo).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // With only one argument given, only the user name falls back to its default.
            string clientID = args.Length > 0 ? args[0] : "C1";
            string userName = args.Length > 1 ? args[1] : "demo";
            string password = "secret";

            // A ref argument must be definitely assigned before the call, so the message starts
            // empty and ValidateLicense may overwrite it.
            string message = string.Empty;
            LicenseFactory.ValidateLicense(clientID, ref message);
            Console.WriteLine("ValidateLicense: " + message);

            var added = UserFactory.Instance.AddUser(clientID, userName, password, "Demo User", userName, "ldap" + userName);
            Console.WriteLine("AddUser: success=" + added.success + " message=" + added.message.text);

            var auth = AuthFactory.Instance.CheckAuth(clientID, null, userName, password, "EN", "all");
            Console.WriteLine("CheckAuth: success=" + auth.success + " message=" + auth.message.text);

            string code = AuthFactory.Instance.GenerateUserLicense(clientID, userName);
            Console.WriteLine("GenerateUserLicense: " + code);
        }
    }
}
