using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Access;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SoldeVex.PriveBex.Business.Core.Tests
{
    /// <summary>
    /// Test rows straight from the database, and mail from the mail receiver's folder.
    /// </summary>
    static class Fixture
    {
        public static int Sql(string sql, params object[] values)
        {
            return DatabaseFactory.CreateAccess().Execute(Params(values), sql);
        }

        public static List<Dictionary<string, object>> Rows(string sql, params object[] values)
        {
            return DatabaseFactory.CreateAccess().Query(Params(values), sql);
        }

        public static string Value(string sql, params object[] values)
        {
            return Rows(sql, values).Single().Values.Single().ToString();
        }

        /// <summary>
        /// A date as the database stores it (yyyyMMdd), days from today.
        /// </summary>
        public static string Day(int days)
        {
            return DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now.AddDays(days));
        }

        /// <summary>
        /// A fresh staff user made by UserFactory.AddUser, then changed by the SET list given (values @p1 …).
        /// </summary>
        public static void User(string userName, string set = null, params object[] values)
        {
            Sql("DELETE FROM SUSER WHERE UserName = @p0; DELETE FROM SUSERGENERALDATA WHERE UserName = @p0", userName);
            Xunit.Assert.True(UserFactory.Instance.AddUser("C1", userName, "secret", "Full " + userName, "nick", "ldap" + userName).success);
            if (set != null)
                Sql("UPDATE SUSER SET " + set + " WHERE UserName = @p0", new object[] { userName }.Concat(values).ToArray());
        }

        /// <summary>
        /// The mail sent to that address (headers and body, soft line breaks joined), taken out of the folder.
        /// </summary>
        public static string Mail(string to)
        {
            foreach (string file in Directory.GetFiles(ConfigurationManager.AppSettings["MAIL_FOLDER"]))
            {
                string text = File.ReadAllText(file).Replace("=\r\n", "").Replace("=\n", "");
                if (text.Contains("To: " + to))
                {
                    File.Delete(file);
                    return text;
                }
            }
            return null;
        }

        private static DbParameter[] Params(object[] values)
        {
            return values.Select((v, i) => new DbParameter() { Name = "@p" + i, Value = v }).ToArray();
        }
    }
}
