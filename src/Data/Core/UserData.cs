/*
 * Staff user records in SUSER, read and written through the SignInUser helpers with that table
 * name. FromRow builds the object, adding UserID before Fill copies the shared columns. Get also
 * merges Name and EmployeeID from the SUSERGENERALDATA row that matches the UserName read from
 * SUSER. Add writes both rows for a new user.
 */
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Data.Access;
using System;
using System.Collections.Generic;

namespace SoldeVex.PriveBex.Data.Core
{
    /// <summary>
    /// One staff user: a SUSER row with the Name and EmployeeID of its SUSERGENERALDATA row.
    /// </summary>
    public class UserData : SignInUser
    {
        public string EmployeeID { get; set; }
        public string UserID { get; set; }

        protected override string TableName
        {
            get { return "SUSER"; }
        }

        public static UserData Get(string clientID, string userName, string ldapID, string language)
        {
            UserData user = FromRow(FindUser("SUSER", clientID, userName, ldapID));
            if (user != null)
            {
                // The language passed in replaces the stored LangId on the object only. It reaches
                // the table when UpdateToken runs.
                user.LangId = language;
                // This uses the UserName from the found row, so a user found by LdapID still gets
                // its general data. Without that row, FullName and EmployeeID stay null.
                Dictionary<string, object> general = GetName(user.UserName);
                if (general != null)
                {
                    user.FullName = general["Name"].ToString();
                    user.EmployeeID = general["EmployeeID"].ToString();
                }
            }
            return user;
        }

        public static UserData GetByToken(string token)
        {
            // Matches on Token alone, across clients. The result keeps the stored LangId and has
            // no FullName or EmployeeID.
            return FromRow(Find("SUSER", "Token", token));
        }

        public static string GetAuthType(string clientID, string userName)
        {
            return GetAuthType("SUSER", clientID, userName);
        }

        public static bool VerifyUserIsActive(string userName)
        {
            return IsFlagSet("SUSER", userName, "Active");
        }

        /// <summary>
        /// Lock "1" is a lock; Lock "2" exempts the user from the inactivity rule and is no lock.
        /// </summary>
        public static bool VerifyUserIsLock(string userName)
        {
            return IsFlagSet("SUSER", userName, "Lock");
        }

        public static string VerifyUserValidDate(string userName)
        {
            return VerifyUserValidDate("SUSER", userName);
        }

        /// <summary>
        /// The user's SUSERGENERALDATA row (Name, EmployeeID), or null.
        /// </summary>
        public static Dictionary<string, object> GetName(string userName)
        {
            return Find("SUSERGENERALDATA", "UserName", userName);
        }

        /// <summary>
        /// Adds the user, active and open-ended from today, with its SUSERGENERALDATA row; returns the rows added.
        /// </summary>
        public int Add()
        {
            IDatabase db = DatabaseFactory.Create();
            List<SolreraDataField> fields = new List<SolreraDataField>();
            fields.Add(new SolreraDataField() { FieldName = "ClientID", FieldDataType = DataType.Varchar, DataValue = ClientID });
            fields.Add(new SolreraDataField() { FieldName = "UserName", FieldDataType = DataType.Varchar, DataValue = UserName });
            fields.Add(new SolreraDataField() { FieldName = "Password", FieldDataType = DataType.Varchar, DataValue = Password });
            fields.Add(new SolreraDataField() { FieldName = "Nick", FieldDataType = DataType.Varchar, DataValue = Nick });
            fields.Add(new SolreraDataField() { FieldName = "LdapID", FieldDataType = DataType.Varchar, DataValue = LdapID });
            fields.Add(new SolreraDataField() { FieldName = "UserLicenseCode", FieldDataType = DataType.Varchar, DataValue = UserLicenseCode });
            // With ValidFrom today and ValidThrough 99991231, VerifyUserValidDate gives "2" from
            // today on. Active "1" and Lock "0" pass both flag checks.
            fields.Add(new SolreraDataField() { FieldName = "ValidFrom", FieldDataType = DataType.Varchar, DataValue = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now) });
            fields.Add(new SolreraDataField() { FieldName = "ValidThrough", FieldDataType = DataType.Varchar, DataValue = "99991231" });
            fields.Add(new SolreraDataField() { FieldName = "Active", FieldDataType = DataType.Varchar, DataValue = "1" });
            fields.Add(new SolreraDataField() { FieldName = "Lock", FieldDataType = DataType.Varchar, DataValue = "0" });
            // If this insert throws, Add stops before the general-data insert is tried.
            int added = db.InsertData("SUSER", fields);

            // The same list is cleared and refilled. EmployeeID is not written. The result adds
            // both counts, so it is 2 when each insert adds one row.
            fields.Clear();
            fields.Add(new SolreraDataField() { FieldName = "UserName", FieldDataType = DataType.Varchar, DataValue = UserName });
            fields.Add(new SolreraDataField() { FieldName = "Name", FieldDataType = DataType.Varchar, DataValue = FullName });
            return added + db.InsertData("SUSERGENERALDATA", fields);
        }

        private static UserData FromRow(Dictionary<string, object> row)
        {
            // A null row from Find or FindUser comes back as null, so callers must check the
            // result.
            if (row == null)
                return null;
            UserData user = new UserData() { UserID = row["UserID"].ToString() };
            user.Fill(row);
            return user;
        }
    }
}
