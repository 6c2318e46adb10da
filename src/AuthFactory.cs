/*
 * Logs users in and manages their session tokens. CheckAuth picks a login type for the user, loads
 * the user and runs a chain of checks: port, active flag, valid dates, lock and user license. It
 * then hands the password to one of the IAuth instances and may apply an inactivity rule before
 * issuing a hashed token, whose expiry comes from GetNextTokenExpiredAt. CheckSession and Logout
 * find the user by that token, either extending its expiry or clearing it. Failures come back as a
 * SolreraResult with success false and a message, and exceptions are caught and reported the same
 * way.
 */
using SoldeVex.PriveBex.Business.Core;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Core.Authentication;
using SoldeVex.PriveBex.Core.Licensing;
using SoldeVex.PriveBex.Core.MailUtility;
using SoldeVex.PriveBex.Core.Security;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Core.Util.Server;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Service.Core.Contract.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.PriveBex.Business.Core
{
    public class AuthFactory
    {
        #region Instance
        /// <summary>
        /// Created on first read of Instance. The constructor is public, so code that calls it
        /// directly gets a separate instance with its own IAuth array.
        /// </summary>
        private static AuthFactory instance = null;
        public static AuthFactory Instance
        {
            get
            {
                if (instance == null)
                    instance = new AuthFactory();
                return instance;
            }
        }
        #endregion
        /// <summary>
        /// Holds the type resolved by the most recent CheckAuth call that got past the auth type
        /// lookup. CheckAuth itself decides which IAuth to use from its local copy, not from this
        /// property.
        /// </summary>
        public LoginType LoginType { get; set; }
        /// <summary>
        /// Built once in the constructor and reused by every login through this instance.
        /// </summary>
        private IAuth[] loginInstance = null;
        private License license = null;
        private ServerInfo serverInfo = null;
        public AuthFactory()
        {
            loginInstance = new IAuth[] 
            { 
            new SolreraAuth(),
            new LdapAuth()
            };
            license = new License();
            serverInfo = new ServerInfo();
        }


        /// <summary>
        /// Returns now plus the session length in minutes, formatted as a 14-character DB date
        /// string. The length comes from the active PCMEPAPPCONFIG row named SYS + UserLevel +
        /// EXPSESSION, and an empty UserLevel reads as USER. For example, level ADMIN looks up
        /// SYSADMINEXPSESSION, and a Value of "30" yields now + 30 minutes.
        /// </summary>
        private string GetNextTokenExpiredAt(string UserName)
        {
            string expSession = "60";
            IDatabase db = DatabaseFactory.Create();
            List<WhereClause> where = new List<WhereClause>();
            where.Add(new WhereClause() { FieldName = "UserName", Operator = WhereClauseOperator.Equal, TargetValue = UserName });

            IEnumerable<Dictionary<string, object>> userLevelResult = db.GetData("SUSER", where);

            // With no SUSER row for the name, the configuration lookup is skipped and the default
            // of 60 minutes stands.
            if (userLevelResult.Count() > 0)
            {
                Dictionary<string, object> userLevelRow = userLevelResult.FirstOrDefault();
                string userLevel = string.IsNullOrEmpty(userLevelRow["UserLevel"].ToString()) ? "USER" : userLevelRow["UserLevel"].ToString();

                where.Clear();
                where.Add(new WhereClause() { FieldName = "ConfigName", Operator = WhereClauseOperator.Equal, TargetValue = "SYS" + userLevel + "EXPSESSION" });
                where.Add(new WhereClause() { FieldName = "Active", Operator = WhereClauseOperator.Equal, TargetValue = "1" });

                IEnumerable<Dictionary<string, object>> appConfigResult = db.GetData("PCMEPAPPCONFIG", where);
                if (appConfigResult.Count() > 0)
                {
                    Dictionary<string, object> appConfigRow = appConfigResult.FirstOrDefault();
                    // A matching config row with an empty Value also falls back to 60.
                    expSession = string.IsNullOrEmpty(appConfigRow["Value"].ToString()) ? "60" : appConfigRow["Value"].ToString();
                }
            }

            // A non-numeric Value throws here. Both callers run this inside their try blocks, so
            // the exception text becomes their result message.
            double expSessionDouble = double.Parse(expSession);
            DateTime nextSession = DateTime.Now.AddMinutes(expSessionDouble);
            string ExpiredTo = DateConverter.Instance.DatetimeToDateStrDB14(nextSession);
            return ExpiredTo;
        }


        /// <summary>
        /// Checks credentials and issues a new token. The result has success true and data filled
        /// only when every check passes, the IAuth login succeeds and the token is saved. Every
        /// earlier exit sets an error message and returns with success false.
        /// </summary>
        public SolreraResult<UserContract> CheckAuth(string clientID, string clientSecret, string userName, string password, string language,string PortType)
        {
            bool success = false;
            string token = string.Empty;

            string ExpiredTo = string.Empty;
            SolreraResult<UserContract> result = new SolreraResult<UserContract>();
            result.success = false;
            bool stillActive = true;
            result.message = new SolreraMessage();
            IDatabase db = DatabaseFactory.Create();
            List<WhereClause> where = new List<WhereClause>();

            try
            {
                // A blank secret is looked up from the client ID, because the secret is part of
                // the token input built further down.
                if (string.IsNullOrWhiteSpace(clientSecret))
                {
                    clientSecret = LicenseFactory.GetClientSecret(clientID);
                }

                string authType = UserData.GetAuthType(clientID, userName);
                // Unknown or missing auth types fall back to local login. The type is kept in a local,
                // because the LoginType property is shared by every caller of the singleton.
                LoginType loginType;
                switch (authType)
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
                LoginType = loginType;

                // Only one of the two name arguments is filled and the other stays empty, so the
                // lookup searches either by local user name or by LDAP name.
                string UserNameCheck = string.Empty;
                string LdapUserNameCheck = string.Empty;
                if (loginType == LoginType.SolreraAuth)
                    UserNameCheck = userName;
                else if (loginType == LoginType.LdapAuth)
                    LdapUserNameCheck = userName;

                UserData user = UserData.Get(clientID, UserNameCheck, LdapUserNameCheck, language);


                if (user == null)
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "Login does not exist.";
                    return result;
                }

                // The port check passes when PortType is "all", when the user's UserType equals
                // PortType, or when the UserType is "all". All comparisons ignore case. For
                // example, PortType "Web" with UserType "mobile" is rejected, while UserType "ALL"
                // is let through.
                if (PortType.ToLower() != "all")
                {
                    if (user.UserType.ToLower() != PortType.ToLower())
                    {
                        if (user.UserType.ToLower() != "all")
                        {
                            result.message.type = MessageType.Error;
                            result.message.text = "Login Failed. You are not authorized for this port";
                            return result;
                        }
                    }
                }
                // These checks receive the found user's own UserName, which directory logins, found by
                // LDAP name, also have.
                bool checkActiveUser = UserData.VerifyUserIsActive(user.UserName);
                if (!checkActiveUser)
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "User no active";
                    return result;
                }

                // The messages map "0" to not yet activated and "1" to expired. Any other returned
                // value lets the login continue.
                string checkValidDate = UserData.VerifyUserValidDate(user.UserName);
                if (checkValidDate == "0")
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "This user are not activated";
                    return result;
                }
                else if (checkValidDate == "1")
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "User Expired";
                    return result;
                }

                bool checkUserIsLock = UserData.VerifyUserIsLock(user.UserName);
                if (checkUserIsLock)
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "User Locked";
                    return result;
                }



                LicenseData lisensi = new LicenseData();
                string result2 = "";
                string clientSecretUser = string.Empty;
                // GetUserSecret reports failure by putting text in result2. Any non-empty text
                // stops the login, whatever the returned secret is.
                clientSecretUser = lisensi.GetUserSecret(clientID, ref result2);

                if (!string.IsNullOrEmpty(result2))
                {
                    result.message.type = MessageType.Error;
                    result.message.text = string.Format("Application does not have valid User License Code for Client ID : {0}.", clientID);
                    return result;
                }

                // The license code is checked against the name as typed by the caller, not the
                // stored UserName, together with the client ID and the user secret fetched above.
                bool verifyUser = LicenseFactory.VerifyUserLicense(user.UserLicenseCode, userName, clientID, clientSecretUser);
                if (!verifyUser)
                {
                    result.message.type = MessageType.Error;
                    result.message.text = string.Format("User specified does not have valid User License Code for Client ID : {0}.", clientID);
                    return result;
                }


                // The login type is used as the array index, so the order of loginInstance
                // must match the enum: SolreraAuth at 0 and LdapAuth at 1.
                success = loginInstance[(int)loginType].Login(user, password);

                // A successful password check still has to pass the optional inactivity rule below
                // before a token is issued.
                if (success)
                {
                    where.Clear();
                    where.Add(new WhereClause() { FieldName = "ConfigName", Operator = WhereClauseOperator.Equal, TargetValue = "SYSCEKACTIVEDAYS" });
                    where.Add(new WhereClause() { FieldName = "Active", Operator = WhereClauseOperator.Equal, TargetValue = "1" });
                    Dictionary<string, object> cfgSYSCEKACTIVEDAYS = db.GetData("PCMEPAPPCONFIG", where).FirstOrDefault();
                    // A missing row or an empty Value reads as "0", which turns the inactivity check
                    // off. Only the exact value "1" turns it on.
                    string sysCekActiveDaysvalue = cfgSYSCEKACTIVEDAYS == null || string.IsNullOrEmpty(cfgSYSCEKACTIVEDAYS["Value"].ToString()) ? "0" : cfgSYSCEKACTIVEDAYS["Value"].ToString();

                    if (sysCekActiveDaysvalue == "1")
                    {
                        where.Clear();
                        where.Add(new WhereClause() { FieldName = "ConfigName", Operator = WhereClauseOperator.Equal, TargetValue = "SYSPSWEXPDAY" });
                        where.Add(new WhereClause() { FieldName = "Active", Operator = WhereClauseOperator.Equal, TargetValue = "1" });
                        Dictionary<string, object> cfgSYSPSWEXPDAY = db.GetData("PCMEPAPPCONFIG", where).FirstOrDefault();
                        // A missing row or an empty Value becomes 9999999 days, so the check is in
                        // effect disabled. A non-numeric value throws, and the outer catch reports it
                        // as the message.
                        int sysExpDayValue = cfgSYSPSWEXPDAY == null || string.IsNullOrEmpty(cfgSYSPSWEXPDAY["Value"].ToString()) ? 9999999 : int.Parse(cfgSYSPSWEXPDAY["Value"].ToString());

                        // An empty LastLogin is replaced by the current time, so a user who has
                        // never logged in shows about zero days and passes the rule.
                        DateTime dateTimeNow = DateTime.Now;
                        DateTime lastLogin = DateConverter.Instance.DateStrDB14ToDatetime(string.IsNullOrEmpty(user.LastLogin) ? DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now) : user.LastLogin);
                        double totalDays = (dateTimeNow - lastLogin).TotalDays;

                        where.Clear();
                        where.Add(new WhereClause() { FieldName = "UserName", Operator = WhereClauseOperator.Equal, TargetValue = user.UserName });
                        // Lock is read again from the table instead of being taken from the loaded
                        // user. A Lock value of "2" exempts the user from the inactivity rule. For
                        // example, with SYSPSWEXPDAY at 90 and a last login 100 days ago, 100 >=
                        // 90 rejects the login unless Lock is "2".
                        Dictionary<string, object> getLockValue = db.GetData("suser", where).FirstOrDefault();
                        string lockValue = getLockValue["Lock"].ToString();
                        if (totalDays >= sysExpDayValue && lockValue != "2")
                        {
                            result.message.type = MessageType.Error;
                            result.message.text = GetMessage.GetMessageWithParam("BSNOACTIV", "EN", sysExpDayValue.ToString()).text;
                            // Clearing stillActive skips token creation, so success stays false
                            // and the BSNOACTIV message is what is returned.
                            stillActive = false;
                        }
                    }

                    if (stillActive)
                    {
                        // A fresh GUID is part of the hashed input, so each login produces a
                        // different token even for the same user, client and secret.
                        string salt = string.Format("{0}{1}{2}{3}", userName, clientID, clientSecret, Guid.NewGuid().ToString());
                        token = SecurityFactory.Instance.Hash(salt);

                        ExpiredTo = GetNextTokenExpiredAt(user.UserName);

                        string dateNow = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);

                        user.Token = token;
                        user.ExpiredAt = ExpiredTo;
                        // The stored LastLogin is set to the current time, and the inactivity rule
                        // measures from it on the next login.
                        user.LastLogin = dateNow;

                        // The token, expiry and last login are persisted together. A false return
                        // means nothing is handed to the caller, even though the password was
                        // valid.
                        bool updateToken = user.UpdateToken();
                        if (updateToken)
                        {
                            result.success = true;
                            result.data = new UserContract()
                            {
                                ClientID = user.ClientID,
                                FullName = user.FullName,
                                EmployeeID = user.EmployeeID,
                                LdapID = user.LdapID,
                                Nick = user.Nick,
                                Token = user.Token,
                                UserID = user.UserID,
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



                }
                else
                {
                    result.message.type = MessageType.Error;
                    result.message.text = "Login Failed. You are not authorized.";
                }
            }
            catch (Exception ex)
            {
                result.message.type = MessageType.Error;
                result.message.text = ex.Message;
            }

            // After a successful login, the user's Lock column is written as "0", which also
            // overwrites an exempting value of "2". This step runs outside the try block, so a
            // database exception here reaches the caller.
            if (result.success)
            {
                where.Clear();
                List<SolreraDataField> Fields = new List<SolreraDataField>();
                where.Add(new WhereClause() { FieldName = "UserName", Operator = WhereClauseOperator.Equal, TargetValue = result.data.UserName });
                Fields.Add(new SolreraDataField() { FieldName = "Lock", FieldDataType = DataType.String, DataValue = "0" });
                db.UpdateData("suser", Fields, where);

            }
            return result;
        }

        /// <summary>
        /// Validates a token and slides its expiry forward. An unknown token, or an ExpiredAt value
        /// that is not 14 characters long, returns success false with an empty message and changes
        /// nothing.
        /// </summary>
        public SolreraResult<UserContract> CheckSession(string token)
        {
            SolreraResult<UserContract> result = new SolreraResult<UserContract>();
            result.success = false;

            result.message = new SolreraMessage();
            try
            {
                UserData user = UserData.GetByToken(token);
                if (user == null)
                    return result;

                if (!string.IsNullOrWhiteSpace(user.ExpiredAt) && user.ExpiredAt.Length == 14)
                {
                    DateTime expDate = DateConverter.Instance.DateStrDB14ToDatetime(user.ExpiredAt);

                    // A negative result means the current time is still before the stored expiry,
                    // so the session is extended by a fresh full session length rather than by the
                    // time that was left.
                    if (DateTime.Now.CompareTo(expDate) < 0)
                    {

                        string ExpiredTo = GetNextTokenExpiredAt(user.UserName);


                        user.ExpiredAt = ExpiredTo;
                        // FullName and EmployeeID in the returned data come from this name lookup,
                        // not from the user loaded by token.
                        var userDat = UserData.GetName(user.UserName);

                        bool updateToken = user.UpdateToken();
                        if (updateToken)
                        {
                            result.success = true;
                            result.data = new UserContract()
                            {
                                ClientID = user.ClientID,
                                FullName = string.IsNullOrEmpty(userDat["Name"].ToString()) ? "" : userDat["Name"].ToString(),
                                EmployeeID = string.IsNullOrEmpty(userDat["EmployeeID"].ToString()) ? "" : userDat["EmployeeID"].ToString(),
                                LdapID = user.LdapID,
                                Nick = user.Nick,
                                Token = user.Token,
                                UserID = user.UserID,
                                UserName = user.UserName,
                                LangId = user.LangId
                            };
                        }
                    }
                    else
                    {
                        // An expired session has its token and expiry cleared and stored. The
                        // caller gets an Info message instead of an Error.
                        user.Token = null;
                        user.ExpiredAt = null;
                        user.UpdateToken();

                        result.message.type = MessageType.Info;
                        result.message.text = "Session Expired";
                    }
                }
            }
            catch (Exception ex)
            {
                result.message.type = MessageType.Error;
                result.message.text = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Clears the token, expiry and language for the token's user. An unknown token does
        /// nothing, and any exception is swallowed, so the caller gets no sign of failure.
        /// </summary>
        public void Logout(string token)
        {
            try
            {
                UserData user = UserData.GetByToken(token);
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


        /// <summary>
        /// Passes the request to LicenseFactory. An exception produces an empty string, so callers
        /// cannot tell a failure apart from an empty license.
        /// </summary>
        public string GenerateUserLicense(string clientID, string userName)
        {

            string userLicense = string.Empty;
            try
            {
                userLicense = LicenseFactory.GenerateUserLicense(clientID, userName);
            }
            catch (Exception)
            {
            }
            return userLicense;

        }
    }
}
