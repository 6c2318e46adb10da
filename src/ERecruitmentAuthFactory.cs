/*
 * Signs e-recruitment users in and out, keeps their session tokens, resets passwords and sends
 * notification mails. CheckAuth first resolves the client secret and the login type, then loads
 * the user. It runs the active, validity, lock and license checks in that order, and then passes
 * the password to the authenticator chosen by login type. On success it stores a new hashed token
 * that expires one hour later. CheckSession and Logout find the user by that token and either
 * extend it or clear it. Most methods catch their exceptions and report failure through the return
 * value instead of throwing.
 */
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Core.Licensing;
using SoldeVex.PriveBex.Core.Util.Server;
using SoldeVex.PriveBex.Service.Core.Contract.Entity;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Core.MailUtility;
using SoldeVex.PriveBex.Data.Access;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.PriveBex.Business.Core
{
    public class ERecruitmentAuthFactory
    {
        /// <summary>
        /// Created lazily on the first read of Instance, without locking. Every caller shares this
        /// one object, including its LoginType property and its authenticator array.
        /// </summary>
        private static ERecruitmentAuthFactory instance = null;

        public static ERecruitmentAuthFactory Instance
        {
            get { if (instance == null) instance = new ERecruitmentAuthFactory(); return instance; }
        }

        public LoginType LoginType { get; set; }

        /// <summary>
        /// CheckAuth indexes this array with the integer value of LoginType. Each authenticator's
        /// position must therefore equal the value of the login type it serves, and reordering the
        /// array would send passwords to the wrong check.
        /// </summary>
        private IAuth[] loginInstance = null;
        private License license = null;
        private ServerInfo serverInfo = null;

        public ERecruitmentAuthFactory()
        {
            loginInstance = new IAuth[] { new SolreraAuth(), new LdapAuth() };
            license = new License();
            serverInfo = new ServerInfo();
        }

        /// <summary>
        /// Returns the local time 60 minutes from now as the 14-character DB string that
        /// CheckSession later parses. For example, a call at 10:15 gives a value for 11:15 the same
        /// day, and a call at 23:30 gives 00:30 the next day.
        /// </summary>
        private string GetNextTokenExpiredAt()
        {
            string time = "60";
            double mins = double.Parse(time);
            DateTime next = DateTime.Now.AddMinutes(mins);
            string result = DateConverter.Instance.DatetimeToDateStrDB14(next);

            return result;
        }

        #region Authenticating Methods

        public SolreraResult<UserContract> CheckAuth(string clientID, string clientSecret, string userName, string password, string language)
        {
            bool testAuth = false;
            string token = string.Empty;
            string nextTokenExpireAt = string.Empty;

            SolreraResult<UserContract> result = new SolreraResult<UserContract>();
            result.success = false;
            result.message = new SolreraMessage();

            try
            {
                // A blank secret is derived from the client ID and this server's CPU ID, so
                // callers may omit it. The resolved secret feeds both the license check and the
                // token text.
                if (string.IsNullOrWhiteSpace(clientSecret))
                {
                    clientSecret = LicenseFactory.GetClientSecret(clientID);
                }

                LoginType loginType;
                // Auth type "1" selects local password checking and "2" selects LDAP. Any other
                // returned value falls back to local checking.
                switch (UserERecruitment.GetAuthType(clientID, userName))
                {
                    case "1":
                        loginType = LoginType.SolreraAuth;
                        break;
                    case "2":
                        loginType = LoginType.LdapAuth;
                        break;
                    default:
                        loginType = LoginType.SolreraAuth;
                        break;
                }
                // The chosen type is also kept on the shared instance's LoginType property, and
                // the next CheckAuth call overwrites it.
                LoginType = loginType;

                string userNameField = string.Empty;
                string ldapIDField = string.Empty;

                // Only one lookup field is filled, so Get searches by user name for local logins
                // and by LDAP ID for LDAP logins. The other field stays empty.
                if (loginType == LoginType.SolreraAuth)
                    userNameField = userName;
                else if (loginType == LoginType.LdapAuth)
                    ldapIDField = userName;
                                
                UserERecruitment user = UserERecruitment.Get(clientID, userNameField, ldapIDField, language);
                if (user == null)
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "Login does not exist.";
                    return result;
                }

                //Check User Active Status

                bool userActive = UserERecruitment.VerifyUserIsActive(user.UserName);
                // The status checks use the stored user.UserName, not the typed name. For LDAP
                // logins, this is the account that was found by LDAP ID.
                if(!userActive)
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "User no active";
                    return result;
                }


                // The validity check returns a code: "0" means not yet activated and "1" means
                // expired. Any other value lets the login continue.
                string userValidDate = UserERecruitment.VerifyUserValidDate(user.UserName);

                if (userValidDate == "0")
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "This user are not activated";
                    return result;
                }
                else if (userValidDate == "1")
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "User Expired";
                    return result;
                }

                bool userLock = UserERecruitment.VerifyUserIsLock(user.UserName);
                if (userLock)
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "User Locked";
                    return result;
                }

                // The license is verified against the name as typed, not user.UserName, together
                // with the client secret resolved above.
                bool validLicense = LicenseFactory.VerifyUserLicense(user.UserLicenseCode, userName, clientID, clientSecret);
                if (!validLicense)
                {
                    result.message.type = MessageType.Error;
                    result.message.text = string.Format("User specified does not have valid User License Code for Client ID : {0}.", clientID);
                    return result;
                }

                // The password reaches an authenticator only after every account and license check
                // has passed. A false result gives the not-authorized message.
                testAuth = loginInstance[(int)loginType].LoginERecruitment(user, password);
                if (testAuth)
                {
                    // A new GUID is mixed into the hashed text, so repeated logins by the same
                    // user from the same client get different tokens. Storing the new token
                    // overwrites the user's previous one.
                    string toHashValue = string.Format("{0}{1}{2}{3}", userName, clientID, clientSecret, Guid.NewGuid().ToString());
                    token = SecurityFactory.Instance.Hash(toHashValue);
                    string nextExpireAt = GetNextTokenExpiredAt();
                    user.Token = token;
                    user.ExpiredAt = nextExpireAt;

                    string lastLogin = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
                    user.LastLogin = lastLogin;

                    // Success is reported only if the token, expiry and last-login time are saved.
                    // Otherwise the caller gets a generic error and no token.
                    bool updateToken = user.UpdateToken();
                    if (updateToken)
                    {
                        result.success = true;
                        result.data = new UserContract() 
                        { 
                            ClientID = user.ClientID, 
                            FullName = user.FullName, 
                            LdapID = user.LdapID, 
                            Nick = user.Nick, 
                            Token = user.Token, 
                            UserName = user.UserName,
                            LangId = user.LangId
                        };
                    }
                    else
                    {
                        result.message.type = MessageType.Error;
                        result.message.text = "Something Error in Login.";
                    }
                }
                else
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "Login Failed. You are not authorized.";
                }
            }
            catch (Exception)
            {
                // Any exception, including from the license or lookup calls, becomes this fixed
                // text. The exception's own message is not returned.
                result.message.type = MessageType.Error;
                result.message.text = "Error occured in Login.";
            }

            return result;
        }

        /// <summary>
        /// Validates a token and slides its expiry forward: a live token gets a new expiry 60
        /// minutes from now, and an expired one is cleared. An unknown token, or a stored expiry
        /// that is blank or not 14 characters long, returns failure with an empty message.
        /// </summary>
        public SolreraResult<UserContract> CheckSession(string token)
        {
            SolreraResult<UserContract> result = new SolreraResult<UserContract>();
            result.success = false;
            result.message = new SolreraMessage();
            try
            {
                UserERecruitment user = UserERecruitment.GetByToken(token);
                if (user == null)
                {
                    return result;
                }

                //Check Expired Token
                if (!string.IsNullOrWhiteSpace(user.ExpiredAt) && user.ExpiredAt.Length == 14)
                {
                    DateTime nextExpiry = DateConverter.Instance.DateStrDB14ToDatetime(user.ExpiredAt);
                    // Only a time strictly before the expiry counts as live. At the exact expiry
                    // instant, the session is treated as expired.
                    if (DateTime.Now.CompareTo(nextExpiry) < 0)
                    {
                        string nextExpireAt = GetNextTokenExpiredAt();
                        user.ExpiredAt = nextExpireAt;
                        // If saving the new expiry fails, the result stays unsuccessful and no
                        // message is set.
                        bool validated = user.UpdateToken();
                        if (validated)
                        {
                            result.success = true;
                            result.data = new UserContract()
                            {
                                ClientID = user.ClientID,
                                FullName = user.FullName,
                                LdapID = user.LdapID,
                                Nick = user.Nick,
                                Token = user.Token,
                                UserName = user.UserName,
                                LangId = user.LangId
                            };
                        }
                    }
                    else
                    {
                        // Because token and expiry are cleared, a later call with the same token
                        // finds no user. That call fails with an empty message instead of
                        // reporting expiry again.
                        user.Token = null;
                        user.ExpiredAt = null;
                        user.UpdateToken();

                        result.message.type = MessageType.SessionExpired;
                        result.message.text = "Session Expired";
                    } 
                }
            }
            catch (Exception ex)
            {
                // Unlike CheckAuth, this returns the raw exception message to the caller.
                result.message.type = MessageType.Error;
                result.message.text = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Clears token, expiry and language for the token's user. An unknown token or any failure
        /// is ignored, so the caller gets no sign of whether a session was ended.
        /// </summary>
        public void Logout(string token)
        {
            try
            {
                UserERecruitment user = UserERecruitment.GetByToken(token);
                if (user != null)
                {
                    user.Token = null;
                    user.ExpiredAt = null;
                    user.LangId = "";
                    user.UpdateToken();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region User License

        /// <summary>
        /// Any exception from license generation yields an empty string instead of a license code.
        /// </summary>
        public string GenerateUserLicense(string clientID, string userName)
        {
            string result = string.Empty;
            try
            {
                result = LicenseFactory.GenerateUserLicense(clientID, userName);
            }
            catch (Exception)
            {
            }

            return result;
        }

        #endregion

        #region User Tools

        /// <summary>
        /// Sets a new password for the PHRERECUSER row whose column named by Field equals FieldVal,
        /// then mails that account. An empty NewPass makes the database draw a random
        /// eight-character password, whose hash is stored and whose plain text is mailed. A
        /// supplied NewPass is hashed and stored, and its mail carries no password.
        /// </summary>
        public SolreraResult ChangePassword(string Field, string FieldVal, string NewPass)
        {
            SolreraResult result = new SolreraResult();
            result.success = true;

            // This is created outside the try block, so a failure here throws to the caller
            // instead of becoming an unsuccessful result.
            IDatabase db = DatabaseFactory.Create();

            try
            {
                List<WhereClause> whereClause = new List<WhereClause>();
                List<SolreraDataField> saveData = new List<SolreraDataField>();

                whereClause.Add(new WhereClause() { FieldName = Field, Operator = WhereClauseOperator.Equal, TargetValue = FieldVal });
                IEnumerable<Dictionary<string, object>> getData = db.GetData("PHRERECUSER", whereClause);

                // Only the first matching row supplies the e-mail address. The update below reuses
                // the same where clause as this lookup.
                if (getData.Count() > 0) {
                    Dictionary<string, object> row = getData.FirstOrDefault();

                    string Password = "";

                    if (NewPass == "") {
                        // Drawing the password needs raw SQL, so a separate DbAccess is built from
                        // the SolreraDataAccess config section instead of reusing db.
                        DataConfigSection dataConfigSection = System.Configuration.ConfigurationManager.GetSection("SolreraDataAccess") as DataConfigSection;
                        DbAccess dbAccess = new DbAccess(dataConfigSection.DatabaseType, dataConfigSection.Server, dataConfigSection.Database, dataConfigSection.User, dataConfigSection.Password);

                        DbParameter[] _params = new DbParameter[0];
                        DbParameter[] ORMParams = new DbParameter[0];
                        // SUBSTRING from position 0 with length 9 returns the first eight
                        // characters of a new GUID's text, which is the hex group before its first
                        // dash.
                        string sqlCommand = "SELECT SUBSTRING(CONVERT(varchar(40), NEWID()),0,9) AS P";
                        string errorMessage = string.Empty;
                        List<Dictionary<string, object>> dt = dbAccess.ExecuteToDictionary(_params, ref ORMParams, sqlCommand, ref errorMessage);
                        if (!string.IsNullOrWhiteSpace(errorMessage))
                            throw new Exception(errorMessage);

                        if (dt.Count() > 0) {
                            // The same drawn value is hashed for storage and also kept in NewPass,
                            // so the mail below can send it in plain text.
                            Password = SecurityFactory.Instance.Hash(dt.FirstOrDefault()["P"].ToString());
                            NewPass = dt.FirstOrDefault()["P"].ToString();
                        }
                    }
                    else {
                        Password = SecurityFactory.Instance.Hash(NewPass);
                        // Only a drawn password is mailed: a chosen one is not sent back in plain text.
                        NewPass = "";
                    }

                    
                    saveData.Add(new SolreraDataField() { FieldName = "Password", FieldDataType = DataType.String, DataValue = Password });
                    db.UpdateData("PHRERECUSER", saveData, whereClause);
                    MailUtility mail = new MailUtility(db);
                    // The mail is sent after the update. A mail failure is therefore reported as
                    // an error even though the password has already changed.
                    mail.SendMail(row["Email"].ToString(), "Change Password", "your password has been changed " + NewPass);


                    
                }
                else {

                    result.success = false;
                    // When no row matches, success is false and the text is the English NOUSER
                    // message.
                    result.message.text = GetMessage.GetMessageWithParam("NOUSER", "EN", "").text;

                }


            }
            catch (Exception e) {
                result.success = false;
                result.message.text = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Mails the PHRERECUSER account with the given EmployeeID. The body depends on the table
        /// name: PHRRC0002 and PHRRC0027 each map to a stored English message. Any other table name
        /// leaves the body empty and the mail is still sent. If no user matches, nothing is sent
        /// and success is still reported.
        /// </summary>
        public SolreraResult SendMailChangeMD(string TableName, string EmployeeID) {

            SolreraResult result = new SolreraResult();
            result.success = true;
            IDatabase db = DatabaseFactory.Create();

            try
            {
                List<WhereClause> whereClause = new List<WhereClause>();
                List<SolreraDataField> saveData = new List<SolreraDataField>();

                whereClause.Add(new WhereClause() { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = EmployeeID });
                IEnumerable<Dictionary<string, object>> getData = db.GetData("PHRERECUSER", whereClause);

                if (getData.Count() > 0) {
                    string msg = "";
                    MailUtility mail = new MailUtility(db);
                // TableName is upper-cased before comparing, so the caller's letter case does not
                // matter.
                if (TableName.ToUpper() == "PHRRC0002") {
                        msg = GetMessage.GetMessageWithParam("ERECUSTT", "EN", "").text;
                    }
                if (TableName.ToUpper() == "PHRRC0027") {
                        msg = GetMessage.GetMessageWithParam("ERECUACT", "EN", "").text;
                    }

                    mail.SendMail(getData.FirstOrDefault()["Email"].ToString(), "create/ Update Data", msg);
                }


            }
            catch (Exception e) {
                result.success = false;
                result.message.text = e.Message;
            }

            return result; 
        }

        #endregion
    }
}
