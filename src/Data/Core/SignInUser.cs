/*
 * Shared sign-in code for two user tables. Subclasses name their table through TableName and pass
 * the same name into the protected static helpers, so one set of lookups serves both. Every read
 * goes through Find, which turns alternating column names and values into equality conditions and
 * returns the first matching row or null. A subclass sets its own extra fields and then calls Fill
 * for the common columns; UpdateToken writes the session fields back.
 */
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Access;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.PriveBex.Data.Core
{
    /// <summary>
    /// What the user tables SUSER (UserData) and PHRERECUSER (UserERecruitment) share for signing in.
    /// </summary>
    public abstract class SignInUser
    {
        public string ClientID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public string Nick { get; set; }
        public string LdapID { get; set; }
        public string UserLicenseCode { get; set; }
        public string UserType { get; set; }
        public string LastLogin { get; set; }
        public string Token { get; set; }
        public string ExpiredAt { get; set; }
        public string LangId { get; set; }

        /// <summary>
        /// Used only by UpdateToken. The static helpers take the table name as an argument, because
        /// they cannot reach this instance property.
        /// </summary>
        protected abstract string TableName { get; }

        /// <summary>
        /// Stores Token, ExpiredAt, LastLogin and LangId of this user; true when the row was written.
        /// </summary>
        public bool UpdateToken()
        {
            List<SolreraDataField> fields = new List<SolreraDataField>();
            fields.Add(new SolreraDataField() { FieldName = "Token", FieldDataType = DataType.Varchar, DataValue = Token });
            fields.Add(new SolreraDataField() { FieldName = "ExpiredAt", FieldDataType = DataType.Varchar, DataValue = ExpiredAt });
            fields.Add(new SolreraDataField() { FieldName = "LastLogin", FieldDataType = DataType.Varchar, DataValue = LastLogin });
            fields.Add(new SolreraDataField() { FieldName = "LangId", FieldDataType = DataType.Varchar, DataValue = LangId });
            // The row is matched by UserName alone, without ClientID. The result is true when the
            // update reports at least one row and false when it reports zero.
            return DatabaseFactory.Create().UpdateData(TableName, fields, WhereClause.AllEqual("UserName", UserName)) > 0;
        }

        /// <summary>
        /// Each column is read with ToString, so a DBNull becomes "" and a column missing from the
        /// row throws. FullName is not set here; each subclass fills it from its own source.
        /// </summary>
        protected void Fill(Dictionary<string, object> row)
        {
            ClientID = row["ClientID"].ToString();
            UserName = row["UserName"].ToString();
            Password = row["Password"].ToString();
            Nick = row["Nick"].ToString();
            LdapID = row["LdapID"].ToString();
            UserLicenseCode = row["UserLicenseCode"].ToString();
            UserType = row["UserType"].ToString();
            LastLogin = row["LastLogin"].ToString();
            Token = row["Token"].ToString();
            ExpiredAt = row["ExpiredAt"].ToString();
            LangId = row["LangId"].ToString();
        }

        /// <summary>
        /// fieldsAndValues alternates column and value. For example, ("ClientID", "C1", "UserName",
        /// "alice") means ClientID = C1 and UserName = alice.
        /// </summary>
        protected static Dictionary<string, object> Find(string tableName, params string[] fieldsAndValues)
        {
            return DatabaseFactory.Create().GetData(tableName, WhereClause.AllEqual(fieldsAndValues)).FirstOrDefault();
        }

        /// <summary>
        /// The client's user whose UserName is userName (when given) or whose LdapID is ldapID (when given).
        /// </summary>
        protected static Dictionary<string, object> FindUser(string tableName, string clientID, string userName, string ldapID)
        {
            // A non-empty userName wins and ldapID is then ignored. When both are null or empty,
            // no query runs and the result is null.
            if (!string.IsNullOrEmpty(userName))
                return Find(tableName, "ClientID", clientID, "UserName", userName);
            if (!string.IsNullOrEmpty(ldapID))
                return Find(tableName, "ClientID", clientID, "LdapID", ldapID);
            return null;
        }

        /// <summary>
        /// The AuthType of the client's user whose UserName or LdapID is the typed name; "" when none.
        /// </summary>
        protected static string GetAuthType(string tableName, string clientID, string userName)
        {
            // The typed name is tried first as a UserName, then as an LdapID. Typing "jdoe" with
            // no UserName jdoe but an LdapID jdoe finds the row on the second call.
            Dictionary<string, object> row = FindUser(tableName, clientID, userName, null) ?? FindUser(tableName, clientID, null, userName);
            return row == null ? string.Empty : row["AuthType"].ToString();
        }

        protected static bool IsFlagSet(string tableName, string userName, string column)
        {
            Dictionary<string, object> row = Find(tableName, "UserName", userName);
            // Only the exact text "1" counts; an unknown user, "0" or "2" all give false.
            return row != null && row[column].ToString() == "1";
        }

        /// <summary>
        /// "0" when today is before ValidFrom, "1" when it is after ValidThrough, "2" inside the period.
        /// </summary>
        protected static string VerifyUserValidDate(string tableName, string userName)
        {
            Dictionary<string, object> row = Find(tableName, "UserName", userName);
            // Dates are fixed-width yyyyMMdd text, so an ordinal comparison follows calendar
            // order. A day equal to ValidFrom or ValidThrough falls inside the period and gives
            // "2".
            string today = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            if (string.CompareOrdinal(today, row["ValidFrom"].ToString()) < 0)
                return "0";
            if (string.CompareOrdinal(today, row["ValidThrough"].ToString()) > 0)
                return "1";
            return "2";
        }
    }
}
