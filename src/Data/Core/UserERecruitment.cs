/*
 * Applicant records in PHRERECUSER, built on the SignInUser helpers with that table name. FromRow
 * takes FullName from the row itself, and Fill then copies the shared columns. Get replaces LangId
 * with the requested language. Add writes a new applicant and returns any exception as a message.
 */
using SoldeVex.PriveBex.Data.Access;
using System;
using System.Collections.Generic;

namespace SoldeVex.PriveBex.Data.Core
{
    /// <summary>
    /// One e-recruitment applicant: a PHRERECUSER row.
    /// </summary>
    public class UserERecruitment : SignInUser
    {
        /// <summary>
        /// Add writes these four, but FromRow never reads them back, so a loaded applicant leaves
        /// them unset.
        /// </summary>
        public string KTPNumber { get; set; }
        public string Email { get; set; }
        public string BirthDate { get; set; }
        public string ValidFrom { get; set; }

        protected override string TableName
        {
            get { return "PHRERECUSER"; }
        }

        public static UserERecruitment Get(string clientID, string userName, string ldapID, string language)
        {
            UserERecruitment user = FromRow(FindUser("PHRERECUSER", clientID, userName, ldapID));
            // LangId comes from the caller, not the row. It is stored only by a later UpdateToken.
            if (user != null)
                user.LangId = language;
            return user;
        }

        public static UserERecruitment GetByToken(string token)
        {
            // Matched on Token alone, without ClientID.
            return FromRow(Find("PHRERECUSER", "Token", token));
        }

        public static string GetAuthType(string clientID, string userName)
        {
            return GetAuthType("PHRERECUSER", clientID, userName);
        }

        public static bool VerifyUserIsActive(string userName)
        {
            return IsFlagSet("PHRERECUSER", userName, "Active");
        }

        public static bool VerifyUserIsLock(string userName)
        {
            // True only when Lock holds the text "1".
            return IsFlagSet("PHRERECUSER", userName, "Lock");
        }

        public static string VerifyUserValidDate(string userName)
        {
            return VerifyUserValidDate("PHRERECUSER", userName);
        }

        /// <summary>
        /// Adds the applicant, active, unlocked and open-ended; returns "" on success and the reason otherwise.
        /// </summary>
        public string Add()
        {
            List<SolreraDataField> fields = new List<SolreraDataField>();
            fields.Add(new SolreraDataField() { FieldName = "ClientID", FieldDataType = DataType.Varchar, DataValue = ClientID });
            fields.Add(new SolreraDataField() { FieldName = "UserName", FieldDataType = DataType.Varchar, DataValue = UserName });
            fields.Add(new SolreraDataField() { FieldName = "Password", FieldDataType = DataType.Varchar, DataValue = Password });
            fields.Add(new SolreraDataField() { FieldName = "FullName", FieldDataType = DataType.Varchar, DataValue = FullName });
            fields.Add(new SolreraDataField() { FieldName = "KTPNumber", FieldDataType = DataType.Varchar, DataValue = KTPNumber });
            fields.Add(new SolreraDataField() { FieldName = "Email", FieldDataType = DataType.Varchar, DataValue = Email });
            fields.Add(new SolreraDataField() { FieldName = "BirthDate", FieldDataType = DataType.Varchar, DataValue = BirthDate });
            // Unlike the staff Add, UserType is stored here, while Nick and LdapID are not.
            fields.Add(new SolreraDataField() { FieldName = "UserType", FieldDataType = DataType.Varchar, DataValue = UserType });
            fields.Add(new SolreraDataField() { FieldName = "UserLicenseCode", FieldDataType = DataType.Varchar, DataValue = UserLicenseCode });
            // ValidFrom comes from the property, so the caller must give it as yyyyMMdd text for
            // VerifyUserValidDate's ordinal comparison to hold.
            fields.Add(new SolreraDataField() { FieldName = "ValidFrom", FieldDataType = DataType.Varchar, DataValue = ValidFrom });
            fields.Add(new SolreraDataField() { FieldName = "ValidThrough", FieldDataType = DataType.Varchar, DataValue = "99991231" });
            fields.Add(new SolreraDataField() { FieldName = "Active", FieldDataType = DataType.Varchar, DataValue = "1" });
            fields.Add(new SolreraDataField() { FieldName = "Lock", FieldDataType = DataType.Varchar, DataValue = "0" });
            try
            {
                // The inserted count is discarded. "" means only that no exception was raised.
                DatabaseFactory.Create().InsertData("PHRERECUSER", fields);
                return string.Empty;
            }
            catch (Exception ex)
            {
                // For example, an insert that names an unknown column throws, and its message
                // becomes the result.
                return ex.Message;
            }
        }

        private static UserERecruitment FromRow(Dictionary<string, object> row)
        {
            if (row == null)
                return null;
            // FullName is set first; Fill does not touch it, so the value stays. This type has no
            // UserID.
            UserERecruitment user = new UserERecruitment() { FullName = row["FullName"].ToString() };
            user.Fill(row);
            return user;
        }
    }
}
