/*
 * Manages user accounts and their audit trails in the database: it creates users one at a time, in
 * bulk or for the recruitment flow, changes passwords under a history rule, unlocks accounts,
 * records menu access and login and logout events, and sends notification mail. Each method opens
 * its own database handle through DatabaseFactory.Create. Each builds where-clause and field lists
 * that it clears and reuses between queries. Most methods catch exceptions and turn them into a
 * failed result, a message or an error string rather than letting them escape. The menu and login
 * log tables get their keys by reading MAX(LogID) over the whole table and adding one before the
 * insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.PriveBex.Data.Access;
using SoldeVex.PriveBex.Data.Core;
using SoldeVex.PriveBex.Core.Authentication;
using SoldeVex.PriveBex.Core.Security;
using System.Collections;
using SoldeVex.PriveBex.Data.Core.Enum;
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Core.Util.Server;
using SoldeVex.PriveBex.Core.MailUtility;
using System.Data;
using SoldeVex.PriveBex.Common;
using SoldeVex.PriveBex.Data.Element;


namespace SoldeVex.PriveBex.Business.Core
{
    /// <summary>
    /// Factory class for user data
    /// </summary>
    public class UserFactory
    {
        // singleton
        private static UserFactory instance = null;
        /// <summary>
        /// Creates the one shared instance on first read and returns that same object afterwards;
        /// the class keeps no other state, so every method works only from its arguments and the
        /// database.
        /// </summary>
        public static UserFactory Instance
        {
            get
            {
                if (instance == null)
                    instance = new UserFactory();

                return instance;
            }
        }
        /// <summary>
        /// Add data user
        /// </summary>
        /// <param name="client">Client ID</param>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="fullname">Fullname</param>
        /// <param name="nick">Nick</param>
        /// <param name="ldapid">LDAPID</param>
        /// <returns>True for success add user data and false for failed.</returns>
        public SolreraResult AddUser(string client, string username, string password, string fullname, string nick, string ldapid)
        {
            // The result starts as failed with an empty message. It turns successful only when Add
            // reports a positive count, and an exception leaves success false with an error type
            // and text.
            SolreraResult result = new SolreraResult();
            result.success = false;
            result.message = new SolreraMessage();

            try
            {
                UserData userData = new UserData();
                userData.ClientID = client;
                userData.UserName = username;
                // Only the hash of the password is stored, produced by the shared security factory
                // before the row is built.
                userData.Password = SecurityFactory.Instance.Hash(password);
                userData.FullName = fullname;
                userData.Nick = nick;
                userData.LdapID = ldapid;
                // The license code is derived from the client and username pair, so the same pair
                // passed again produces the code from the same inputs.
                userData.UserLicenseCode = LicenseFactory.GenerateUserLicense(client, username);
                int resultTmp = userData.Add();
                // A count of zero or less leaves success false and the message empty, with no
                // error type, so callers must check success rather than the message.
                if (resultTmp > 0)
                {
                    result.success = true;
                }
            }
            catch (Exception)
            {
                result.message.type = MessageType.Error;
                result.message.text = "Error occured in Adding a user.";
            }
            return result;
        }

        /// <summary>
        /// Creates a recruitment account whose Add returns an error string instead of a row count,
        /// and on success sends the new credentials to the given email address.
        /// </summary>
        public SolreraResult AddUserERecruitment(string client, string username, string password, string ktp, string birthdate, string fullname, string email)
        {
            SolreraResult result = new SolreraResult();
            result.success = false;
            result.message = new SolreraMessage();

            try
            {
                UserERecruitment userData = new UserERecruitment();
                userData.ClientID = client;
                userData.UserName = username;
                userData.Password = SecurityFactory.Instance.Hash(password);
                userData.FullName = fullname;
                userData.KTPNumber = ktp;
                // Accounts made here get the fixed user type "user", and ValidFrom is today's date
                // in the eight-digit database form.
                userData.UserType = "user";
                userData.Email = email;
                userData.BirthDate = birthdate;
                userData.ValidFrom = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
                userData.UserLicenseCode = LicenseFactory.GenerateUserLicense(client, username);
                string addError = userData.Add();
                // An empty string from Add means the row was stored; any other text is passed back
                // unchanged as the failure reason in the message.
                if (addError != "")
                {
                    result.success = false;
                    result.message.text = addError;
                }
                else
                {
                    result.success = true;
                    // A fresh database handle is opened here only to build the mail utility, after
                    // the account row already exists.
                    IDatabase database = DatabaseFactory.Create();
                    MailUtility mailUtil = new MailUtility(database);
                    // The credential block uses the password argument as passed in, not its hash,
                    // and is inserted into the ERECUNEW message template in English to form the
                    // mail body.
                    string credential = "<p>UserName:" + username + "</p><p>Password:" + password + "</p>";
                    string bodyEmail = GetMessage.GetMessageWithParam("ERECUNEW", "EN", credential).text;
                    // If sending throws, the catch below sets an error type and text, but success
                    // has already been set to true and is left that way, so the result carries
                    // both.
                    mailUtil.SendMail(email, "create User", bodyEmail);
                }
            }
            catch (Exception)
            {
                result.message.type = MessageType.Error;
                result.message.text = "Error occured in Adding a user.";
            }
            return result;
        }

        /// <summary>
        /// Hashes the new password, applies the password history rule, updates SUSER and appends a
        /// PCMEPLOGPASSWORD row, then on success mails a change notice to the user's address.
        /// </summary>
        public SolreraResult ChangePassword(string username, string pass_, string CreateBy)
        {
            // The hash is computed first because both the history lookup and the stored value work
            // on the hashed form.
            string pass = SecurityFactory.Instance.Hash(pass_);
            int total = 0;
            SolreraResult result = new SolreraResult();
            // The result starts successful; only a rejection by the history rule or an exception
            // inside the try turns it false.
            result.success = true;
            IDatabase database = DatabaseFactory.Create();

            List<WhereClause> lstWC = new List<WhereClause>();
            IQueryString queryString = QueryFactory.Get();

            // Default history length used when no active SYSPSWHISTORY row exists in
            // PCMEPAPPCONFIG.
            int count = 5;

            bool changePass = false;
            
            // The config lookup runs before the try, so a non-numeric Value makes int.Parse throw
            // straight out to the caller.
            lstWC.Add(new WhereClause { FieldName = "ConfigName", Operator = WhereClauseOperator.Equal, TargetValue = "SYSPSWHISTORY" });
            lstWC.Add(new WhereClause { FieldName = "Active", Operator = WhereClauseOperator.Equal, TargetValue = "1" });
            Dictionary<string, object> cekAppConfig = database.GetData("PCMEPAPPCONFIG", lstWC).FirstOrDefault();
            if (cekAppConfig != null && cekAppConfig.Count() > 0)
            {
                count = int.Parse(cekAppConfig["Value"].ToString());
            }

            try
            {
                // Both queries come from the query builder; the first is keyed by user and hashed
                // password, the second by user only, and only the first row of each result is read
                // below.
                string query = queryString.QueryGetMaxID(username,pass);
                string errorMessage = string.Empty;
                DataSet dataSet = database.GetDataSetByQuery(false, query, ref errorMessage);

                query = queryString.QueryGetMaxLogID(username);
                DataSet dataSetLog = database.GetDataSetByQuery(false, query, ref errorMessage);
                
                DataRow dataRow = dataSet.Tables[0].Select().FirstOrDefault();
                DataRow dataRowLog = dataSetLog.Tables[0].Select().FirstOrDefault();
                
                // No row from the first query means there is nothing to compare against, so the
                // change is allowed straight away.
                if (dataRow != null)
            	{
                    // The highest log ID for the user becomes total, with an empty value read as
                    // 0.
                    string maxID = (string.IsNullOrEmpty(dataRowLog.GetFieldValueAsString("ID")) ? "0":  dataRowLog.GetFieldValueAsString("ID"));

                    total = int.Parse(maxID);

                    string finResult = (string.IsNullOrEmpty(dataRow.GetFieldValueAsString("Column1")) ? "0" : dataRow.GetFieldValueAsString("Column1"));
                    
                    // The change is allowed when Column1 plus count minus one is no more than
                    // total, or Column1 is empty or "0". For example Column1 12 and count 5 give
                    // 16; with total 15 the change is refused, with total 16 or more it is
                    // allowed.
                    int joinPass = int.Parse(finResult) + count - 1;

                	if (joinPass <= total || finResult == "0")
                	{
                        changePass = true;
                	}
                    else
                    {
                        changePass = false;
                    }
            	}
                else
                {
                    changePass = true;
                }
                    // An allowed change writes the new hash to SUSER for this username and then
                    // logs it; the two writes are separate calls.
                    if (changePass)
                    {
                        lstWC.Clear();
                        lstWC.Add(new WhereClause { FieldName = "UserName", Operator = WhereClauseOperator.Equal, TargetValue = username });
                        List<SolreraDataField> ldf = new List<SolreraDataField>();
                        ldf.Add(new SolreraDataField { FieldName = "Password", FieldDataType = DataType.Varchar, DataValue = pass });
                        database.UpdateData("SUSER", ldf, lstWC);

                        List<SolreraDataField> logLDF = new List<SolreraDataField>();
                        // The new log row's ID is one past total, so a total of 15 gives LogID 16.
                        logLDF.Add(new SolreraDataField { FieldName = "LogID", FieldDataType = DataType.Number, DataValue = (total + 1) });
                        logLDF.Add(new SolreraDataField { FieldName = "UserID", FieldDataType = DataType.Varchar, DataValue = username });
                        logLDF.Add(new SolreraDataField { FieldName = "Password", FieldDataType = DataType.Varchar, DataValue = pass });
                        logLDF.Add(new SolreraDataField { FieldName = "CreateBy", FieldDataType = DataType.Varchar, DataValue = CreateBy });                
                        // CreateDate is stored as a fourteen-digit date-time string, not a native
                        // date type.
                        logLDF.Add(new SolreraDataField { FieldName = "CreateDate", FieldDataType = DataType.Varchar, DataValue = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now) });
                        database.InsertData("PCMEPLOGPASSWORD", logLDF);
                    }
                    else
                    {
                        // A refusal uses the PASSLESSCICLE message in English with the history
                        // length as its parameter, and nothing is written.
                        result.message = GetMessage.GetMessageWithParam("PASSLESSCICLE", "EN", count.ToString());
                        result.success = false;
                    }

                }
            catch (Exception ex)
            {
                result.message.text = ex.Message;
                result.success = false;
            }

            // The mail step runs outside the try, so a failure while looking up recipients or
            // sending reaches the caller as an exception even though the password is already
            // changed.
            if (result.success)
            {
                MailUtility mailUtil = new MailUtility(database);
                string emailTarget = "";
                IEnumerable<Dictionary<string, object>> dicTarget = new List<Dictionary<string,object>>();
                lstWC.Clear();
                lstWC.Add(new WhereClause { FieldName = "UserName", Operator = WhereClauseOperator.Equal, TargetValue = username });
                // The recipient comes first from the Email column of the user's SUSERGENERALDATA
                // row, and those rows become the send list.
                var dic = database.GetData("SUSERGENERALDATA", lstWC);
                if (dic.Count() > 0)
                {
                    emailTarget = dic.FirstOrDefault()["Email"].ToString();
                    dicTarget = dic;
                }
                // With an empty Email, the address is looked up instead from the employee's
                // communication records. The communication type comes from the MAILCOMMUNICATION
                // parameter's Value1, and today's date is used in the StartDate and EndDate
                // conditions.
                if (emailTarget == "" && dic.Count() > 0)
                {
                    string employeeID = dic.FirstOrDefault()["EmployeeID"].ToString();
                    lstWC.Clear();
                    if (employeeID != "")
                    {
                        lstWC.Add(new WhereClause { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "MAILCOMMUNICATION" });
                        Dictionary<string, object> paramCOM = database.GetData("PCMEPGENPARAM", lstWC).FirstOrDefault();
                        if (paramCOM.Count() > 0)
                        {
                            lstWC.Clear();
                            string dateOnlyDB8 = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
                            lstWC.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = employeeID });
                            lstWC.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.GreaterThanEqual, TargetValue = dateOnlyDB8 });
                            lstWC.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.LessThanEqual, TargetValue = dateOnlyDB8 });
                            lstWC.Add(new WhereClause { FieldName = "CommunicationType", Operator = WhereClauseOperator.Equal, TargetValue = paramCOM["Value1"].ToString() });
                            var dicList = database.GetData("PHRPA0012", lstWC);
                            if (dicList.Count() > 0)
                            {
                                emailTarget = dicList.FirstOrDefault()["CommunicationDescription"].ToString();
                                // When communication rows are found, they replace the send list,
                                // so every matching row gets its own mail.
                                dicTarget = dicList;
                            }
                        }
                    }
                }

                // When no address is found by either route, the change still succeeds and no mail
                // is sent.
                if (emailTarget != "")
                {
                    string subjectEmail = "";
                    string bodyEmail = "";

                    lstWC.Clear();
                    lstWC.Add(new WhereClause { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "SUBJECTMAILCHANGEPASS" });

                    // Subject and body templates are Value1 of the SUBJECTMAILCHANGEPASS and
                    // BODYMAILCHANGEPASS rows in PCMEPGENPARAM; a missing row makes the indexer
                    // throw.
                    subjectEmail = database.GetData("PCMEPGENPARAM", lstWC).FirstOrDefault()["Value1"].ToString();

                    lstWC.Clear();
                    lstWC.Add(new WhereClause { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "BODYMAILCHANGEPASS" });
                    // The seconds part uses a single "s", so seven seconds prints as "7" rather
                    // than "07".
                    string changeDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm:s");

                    bodyEmail = database.GetData("PCMEPGENPARAM", lstWC).FirstOrDefault()["Value1"].ToString();
                    // The placeholders @UserName, @FullName and @ChangeDate are replaced, with the
                    // full name taken from the Name column of the first SUSERGENERALDATA row.
                    bodyEmail = bodyEmail.Replace("@UserName", username);
                    bodyEmail = bodyEmail.Replace("@FullName", dic.FirstOrDefault()["Name"].ToString());
                    bodyEmail = bodyEmail.Replace("@ChangeDate", changeDate);

                    // Rows that carry CommunicationDescription came from the employee lookup and
                    // use that column as the address; the others are SUSERGENERALDATA rows and use
                    // Email.
                    foreach (Dictionary<string, object> data in dicTarget)
                    {
                        if (data.ContainsKey("CommunicationDescription"))
                        {
                            mailUtil.SendMail(data["CommunicationDescription"].ToString(), subjectEmail, bodyEmail);
                        }
                        else
                        {
                            mailUtil.SendMail(data["Email"].ToString(), subjectEmail, bodyEmail);
                        }
                    }

                }
            }
            return result;
        }
        /// <summary>
        /// Clears the Lock flag on the SUSER row and stamps LastLogin with the current time, so a
        /// later login notice shows the unlock time as the last login.
        /// </summary>
        public SolreraResult UnlockUser(string username)
        {
            SolreraResult result = new SolreraResult();
            // The result starts successful, and only an exception from the update turns it false.
            result.success = true;
            try
            {
                IDatabase database = DatabaseFactory.Create();
                List<WhereClause> lstWC = new List<WhereClause>();
                lstWC.Add(new WhereClause { FieldName = "UserName", Operator = WhereClauseOperator.Equal, TargetValue = username });

                List<SolreraDataField> ldf = new List<SolreraDataField>();
                ldf.Add(new SolreraDataField { FieldName = "Lock", FieldDataType = DataType.Varchar, DataValue = "0" });
                // LastLogin is written in the fourteen-digit form that the last-login text in the
                // login notice later splits apart.
                ldf.Add(new SolreraDataField { FieldName = "LastLogin", FieldDataType = DataType.Varchar, DataValue = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now) });
                database.UpdateData("SUSER", ldf, lstWC);
            }
            catch (Exception ex)
            {
                result.message.text = ex.Message;
                result.success = false;
            }
            return result;
        }

        /// <summary>
        /// Appends one row to PCMEPLOGACCESSMENU for a menu opened within a session, with its key
        /// one past the table's current highest LogID.
        /// </summary>
        public SolreraResult SaveMenuLog(string username, string EmployeeID, string LdapID, string SesID, string MenuID, string AppTime)
        {
            SolreraResult result = new SolreraResult();
            result.success = true;

            try
            {
                IDatabase database = DatabaseFactory.Create();
                List<SolreraDataField> ldf = new List<SolreraDataField>();

                //Get Max LogID
                List<WhereClause> lstWC = new List<WhereClause>();
                // An empty where list with a MAX column asks for the highest LogID across the
                // whole table, not per user.
                List<string> lstColumn = new List<string>();

                lstColumn.Add("MAX(LogID) AS LogID");
                var dic = database.GetData("PCMEPLOGACCESSMENU", lstColumn, lstWC).FirstOrDefault();

                // A missing row, a blank value or an unparsable value leaves logID at 0, so the
                // first row gets 1; a current maximum of 41 gives 42.
                int logID = 0;
                if (dic != null)
                {
                    string logIDStr = dic["LogID"].ToString();
                    if (!string.IsNullOrWhiteSpace(logIDStr))
                    {
                        int.TryParse(logIDStr, out logID);
                    }
                }

                ldf.Add(new SolreraDataField { FieldName = "LogID", FieldDataType = DataType.Number, DataValue = (logID + 1) });
                ldf.Add(new SolreraDataField { FieldName = "UserID", FieldDataType = DataType.Varchar, DataValue = username });
                ldf.Add(new SolreraDataField { FieldName = "EmployeeID", FieldDataType = DataType.Varchar, DataValue = EmployeeID });
                ldf.Add(new SolreraDataField { FieldName = "LDAPID", FieldDataType = DataType.Varchar, DataValue = LdapID });
                ldf.Add(new SolreraDataField { FieldName = "SessionID", FieldDataType = DataType.Varchar, DataValue = SesID });
                ldf.Add(new SolreraDataField { FieldName = "MenuID", FieldDataType = DataType.Varchar, DataValue = MenuID });
                // ApplicationDateTime is the caller's own timestamp, stored as given, while
                // DatabaseDateTime is the server's time when the row is built.
                ldf.Add(new SolreraDataField { FieldName = "ApplicationDateTime", FieldDataType = DataType.Varchar, DataValue = AppTime });
                ldf.Add(new SolreraDataField { FieldName = "DatabaseDateTime", FieldDataType = DataType.Varchar, DataValue = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now) });

                database.InsertData("PCMEPLOGACCESSMENU", ldf);
            }
            catch (Exception ex)
            {
                // On failure the exception text is wrapped in message 000005 in English and
                // success is set false.
                result.message = GetMessage.GetMessageWithParam("000005", "EN", ex.Message);
                result.success = false;
            }
            return result;
        }

        /// <summary>
        /// Builds the text shown after login. When SUSER's ChangeBy differs from the user, data
        /// holds the last-login message followed by the BSCHANGEPASS message; otherwise data is an
        /// empty string.
        /// </summary>
        public SolreraResult MessageAfterLogin(string UserName, string LangID)
        {
            SolreraResult result = new SolreraResult();
            result.success = true;
            bool needChangePassword = false;

            try
            {
                IDatabase database = DatabaseFactory.Create();

                List<WhereClause> lstWC = new List<WhereClause>();
                lstWC.Add(new WhereClause { FieldName = "UserName", Operator = WhereClauseOperator.Equal, TargetValue = UserName });

                // The user is read from "suser" by UserName, and only the first matching row is
                // used.
                var dicUser = database.GetData("suser", lstWC).FirstOrDefault();
                string lastlog = dicUser["LastLogin"].ToString();
                string createby = dicUser["CreateBy"].ToString();
                string changeby = dicUser["ChangeBy"].ToString();

                // A user whose row was last changed by anyone else, including an empty ChangeBy,
                // is told to change the password.
                if (changeby != UserName)
                {
                    needChangePassword = true;
                }

                if (needChangePassword)
                {
                    // LastLogin is expected as fourteen digits YYYYMMDDhhmmss and is rearranged
                    // into DD/MM/YYYY hh:mm:ss; a non-empty value shorter than fourteen characters
                    // makes Substring throw into the catch.
                    if (!string.IsNullOrEmpty(lastlog))
                    {
                        var tahun = lastlog.Substring(0, 4);
                        var bulan = lastlog.Substring(4, 2);
                        var tgl = lastlog.Substring(6, 2);
                        var jam = lastlog.Substring(8, 2);
                        var menit = lastlog.Substring(10, 2);
                        var detik = lastlog.Substring(12, 2);
                        lastlog = tgl + "/" + bulan + "/" + tahun + " " + jam + ":" + menit + ":" + detik;
                    }

                    var resultBS = GetMessage.Get("BSCHANGEPASS", LangID).text;
                    // An empty LastLogin is passed unchanged as the parameter of the BSLASTLOG
                    // message.
                    var resultLog = GetMessage.GetMessageWithParam("BSLASTLOG", LangID, lastlog).text;
                    result.data = resultLog + resultBS;
                }
                else
                {
                    result.data = "";
                }
            }
            catch (Exception ex)
            {
                result.message.text = ex.Message;
                result.success = false;
            }
            return result;
        }
        /// <summary>
        /// Marks the login log rows for this user and session token as logged out, setting
        /// LogoutDateTime to now and Checked to "1". Errors come back through ErrorMessage, which
        /// is left unchanged on success.
        /// </summary>
        public void UpdateLoginLog(string UserName, string Token, ref string ErrorMessage)
        {
            try
            {
                IDatabase database = DatabaseFactory.Create();
                List<WhereClause> lstWC = new List<WhereClause>();
                List<SolreraDataField> ldf = new List<SolreraDataField>();
                
                lstWC.Add(new WhereClause { FieldName = "UserID", Operator = WhereClauseOperator.Equal, TargetValue = UserName });
                lstWC.Add(new WhereClause { FieldName = "SessionID", Operator = WhereClauseOperator.Equal, TargetValue = Token });

                ldf.Add(new SolreraDataField { FieldName = "LogoutDateTime", FieldDataType = DataType.Varchar, DataValue = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now) });
                ldf.Add(new SolreraDataField { FieldName = "Checked", FieldDataType = DataType.Varchar, DataValue = "1" });

                database.UpdateData("PCMEPLOGLOGIN", ldf, lstWC);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }
        /// <summary>
        /// Records one login attempt in PCMEPLOGLOGIN. A non-empty ErrorMessage marks a failed
        /// attempt, which may lock the account in SUSER; a successful attempt marks older log rows
        /// instead. In both cases a new log row is inserted, and any exception is reported only
        /// through msg.
        /// </summary>
        public void SaveLoginLog(string userName, string EmployeID_, string LdapID, string SessionID, string FailedStatus, string LoginStatus, string IPTarget, string HostTarget, string PortTarget, string SSLTarget, string IPOriginal, string HostOriginal, string IPProxy, string HostProxy, string clientID, bool Loked, string langID, string ErrorMessage, ref SolreraMessage msg)
        {
            string table_ = "PCMEPLOGLOGIN";
            string tableUser = "SUSER";
            IDatabase db = DatabaseFactory.Create();

            string lockResult = "0";
            List<SolreraDataField> ldf = new List<SolreraDataField>();
            List<WhereClause> lstWC = new List<WhereClause>();

            string logindate = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);

            try
            {
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    #region kalo ERROR CHECK
                    
                    // The failure limit defaults to 999 when no active SYSPSWLOCKNUM config exists
                    // or its value is empty; a non-numeric value throws, and then no log row is
                    // written.
                    int maxFail = 999;
                    lstWC.Add(new WhereClause { FieldName = "ConfigName", Operator = WhereClauseOperator.Equal, TargetValue = "SYSPSWLOCKNUM" });
                    lstWC.Add(new WhereClause { FieldName = "Active", Operator = WhereClauseOperator.Equal, TargetValue = "1" });
                    var cfgPSWLOCKNUM = db.GetData("PCMEPAPPCONFIG", lstWC).FirstOrDefault();
                    if (cfgPSWLOCKNUM != null)
                    {
                        //checking config
                        maxFail = string.IsNullOrEmpty(cfgPSWLOCKNUM["Value"].ToString()) ? 999 : int.Parse(cfgPSWLOCKNUM["Value"].ToString());
                    }

                    lstWC.Clear();
                    lstWC.Add(new WhereClause { FieldName = "ConfigName", Operator = WhereClauseOperator.Equal, TargetValue = "SYSLOCKTIME" });
                    lstWC.Add(new WhereClause { FieldName = "Active", Operator = WhereClauseOperator.Equal, TargetValue = "1" });
                    var cfgSYSLOCKTIME = db.GetData("PCMEPAPPCONFIG", lstWC).FirstOrDefault();
                    // The SYSLOCKTIME value is added to the current time as minutes, so the
                    // default -5 moves the reference point five minutes into the past.
                    double time = -5;
                    if (cfgSYSLOCKTIME != null)
                    {
                        //checking config
                        time = (string.IsNullOrEmpty(cfgSYSLOCKTIME["Value"].ToString())) ? -5 : double.Parse(cfgSYSLOCKTIME["Value"].ToString());
                    }

                    DateTime timeMinus = DateTime.Now.AddMinutes(time);

                    //cek untuk lock user
                    lstWC.Clear();
                    lstWC.Add(new WhereClause { FieldName = "UserID", Operator = WhereClauseOperator.Equal, TargetValue = userName });
                    lstWC.Add(new WhereClause { FieldName = "LoginStatus", Operator = WhereClauseOperator.Equal, TargetValue = "E" });
                    lstWC.Add(new WhereClause { FieldName = "LockStatus", Operator = WhereClauseOperator.NotEqual, TargetValue = "1" });
                    // Counted rows are this user's failed "E" attempts not marked locked with
                    // LoginDateTime at or before the reference time minus fifteen more minutes;
                    // with the default -5 that cutoff is twenty minutes before now.
                    lstWC.Add(new WhereClause { FieldName = "LoginDateTime", Operator = WhereClauseOperator.LessThanEqual, TargetValue = DateConverter.Instance.DatetimeToDateStrDB14(timeMinus.AddMinutes(-15)) });
                    int countfail = db.GetData("PCMEPLOGLOGIN", lstWC).Count();

                    // The account is locked when the count reaches the limit or the caller passes
                    // Loked true; lockResult then becomes "1" and is stored as the new row's
                    // LockStatus.
                    if (countfail >= maxFail || Loked == true)
                    {
                        lstWC.Clear();
                        lstWC.Add(new WhereClause { FieldName = "UserName", Operator = WhereClauseOperator.Equal, TargetValue = userName });

                        List<SolreraDataField> lockLDF = new List<SolreraDataField>();
                        lockLDF.Add(new SolreraDataField { FieldName = "Lock", FieldDataType = DataType.Varchar, DataValue = "1" });
                        db.UpdateData(tableUser, lockLDF, lstWC);

                        lockResult = "1";
                    }
                    #endregion
                }
                else
                {
                    // The success branch reads the same two config rows so that it uses the same
                    // reference time as the failure branch.
                    int maxFail = 999;
                    lstWC.Add(new WhereClause { FieldName = "ConfigName", Operator = WhereClauseOperator.Equal, TargetValue = "SYSPSWLOCKNUM" });
                    lstWC.Add(new WhereClause { FieldName = "Active", Operator = WhereClauseOperator.Equal, TargetValue = "1" });
                    var cfgPSWLOCKNUM = db.GetData("PCMEPAPPCONFIG", lstWC).FirstOrDefault();
                    if (cfgPSWLOCKNUM != null)
                    {
                        //checking config
                        maxFail = string.IsNullOrEmpty(cfgPSWLOCKNUM["Value"].ToString()) ? 999 : int.Parse(cfgPSWLOCKNUM["Value"].ToString());
                    }

                    lstWC.Clear();
                    lstWC.Add(new WhereClause { FieldName = "ConfigName", Operator = WhereClauseOperator.Equal, TargetValue = "SYSLOCKTIME" });
                    lstWC.Add(new WhereClause { FieldName = "Active", Operator = WhereClauseOperator.Equal, TargetValue = "1" });
                    var cfgSYSLOCKTIME = db.GetData("PCMEPAPPCONFIG", lstWC).FirstOrDefault();
                    double time = -5;
                    if (cfgSYSLOCKTIME != null)
                    {
                        //checking config
                        time = (string.IsNullOrEmpty(cfgSYSLOCKTIME["Value"].ToString())) ? -5 : double.Parse(cfgSYSLOCKTIME["Value"].ToString());
                    }

                    DateTime timeMinus = DateTime.Now.AddMinutes(time);

                    //cek untuk lock user
                    lstWC.Clear();
                    lstWC.Add(new WhereClause { FieldName = "UserID", Operator = WhereClauseOperator.Equal, TargetValue = userName });
                    // This user's rows logged at or before the reference time minus thirty more
                    // minutes, which is thirty-five minutes back with the default, are set to
                    // Checked "1" and LoginStatus "S".
                    lstWC.Add(new WhereClause { FieldName = "LoginDateTime", Operator = WhereClauseOperator.LessThanEqual, TargetValue = DateConverter.Instance.DatetimeToDateStrDB14(timeMinus.AddMinutes(-30)) });

                    List<SolreraDataField> lockCheckLDF = new List<SolreraDataField>();
                    lockCheckLDF.Add(new SolreraDataField { FieldName = "Checked", FieldDataType = DataType.Varchar, DataValue = "1" });
                    lockCheckLDF.Add(new SolreraDataField { FieldName = "LoginStatus", FieldDataType = DataType.Varchar, DataValue = "S" });
                    db.UpdateData("PCMEPLOGLOGIN", lockCheckLDF, lstWC);
                }

                //Get Max LogID
                List<string> lstColumn = new List<string>();
                lstWC.Clear();
                int maxLogID = 0;
                lstColumn.Add("MAX(LogID) AS LogID");
                // The key is one past the highest LogID in the whole table, read the same way as
                // in SaveMenuLog; an empty or unparsable maximum yields 1.
                var dic = db.GetData(table_, lstColumn, lstWC).FirstOrDefault();
                if (dic != null)
                {
                    string tempmaxLogID = dic["LogID"].ToString();
                    if (!string.IsNullOrWhiteSpace(tempmaxLogID))
                    {
                        int.TryParse(tempmaxLogID, out maxLogID);
                    }
                }
                lstWC.Clear();

                ldf.Add(new SolreraDataField { FieldName = "LogID", FieldDataType = DataType.Number, DataValue = (maxLogID + 1) });
                ldf.Add(new SolreraDataField { FieldName = "UserID", FieldDataType = DataType.Varchar, DataValue = userName });
                ldf.Add(new SolreraDataField { FieldName = "EmployeeID", FieldDataType = DataType.Varchar, DataValue = EmployeID_ });
                ldf.Add(new SolreraDataField { FieldName = "LDAPID", FieldDataType = DataType.Varchar, DataValue = LdapID });
                ldf.Add(new SolreraDataField { FieldName = "SessionID", FieldDataType = DataType.Varchar, DataValue = SessionID });
                ldf.Add(new SolreraDataField { FieldName = "LoginDateTime", FieldDataType = DataType.Varchar, DataValue = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now) });
                // LogoutDateTime starts empty so that UpdateLoginLog can fill it later by user and
                // session.
                ldf.Add(new SolreraDataField { FieldName = "LogoutDateTime", FieldDataType = DataType.Varchar, DataValue = "" });
                ldf.Add(new SolreraDataField { FieldName = "FailedStatus", FieldDataType = DataType.Varchar, DataValue = FailedStatus });
                ldf.Add(new SolreraDataField { FieldName = "LoginStatus", FieldDataType = DataType.Varchar, DataValue = LoginStatus });
                ldf.Add(new SolreraDataField { FieldName = "ErrorMessage", FieldDataType = DataType.Varchar, DataValue = ErrorMessage });
                // LockStatus stays "0" unless the failure branch locked the account.
                ldf.Add(new SolreraDataField { FieldName = "LockStatus", FieldDataType = DataType.Varchar, DataValue = lockResult });
                ldf.Add(new SolreraDataField { FieldName = "IPTarget", FieldDataType = DataType.Varchar, DataValue = IPTarget });
                ldf.Add(new SolreraDataField { FieldName = "HostTarget", FieldDataType = DataType.Varchar, DataValue = HostTarget });
                ldf.Add(new SolreraDataField { FieldName = "PortTarget", FieldDataType = DataType.Varchar, DataValue = PortTarget });
                ldf.Add(new SolreraDataField { FieldName = "SSLTarget", FieldDataType = DataType.Varchar, DataValue = SSLTarget });
                ldf.Add(new SolreraDataField { FieldName = "IPOriginal", FieldDataType = DataType.Varchar, DataValue = IPOriginal });
                ldf.Add(new SolreraDataField { FieldName = "HostOriginal", FieldDataType = DataType.Varchar, DataValue = HostOriginal });
                ldf.Add(new SolreraDataField { FieldName = "IPProxy", FieldDataType = DataType.Varchar, DataValue = IPProxy });
                ldf.Add(new SolreraDataField { FieldName = "HostProxy", FieldDataType = DataType.Varchar, DataValue = HostProxy });

                db.InsertData(table_, ldf);
            }
            catch (Exception ex)
            {
                // The caller's msg is replaced only on an exception; on success it is left as
                // passed in.
                msg = GetMessage.GetMessageWithParam("000005", langID, ex.Message);
            }
        }

        /// <summary>
        /// Processes each input row as a chain of inserts: SUSERGENERALDATA, then SUSER, then
        /// SUSERROLE for each role, SUSERPROFILE for each profile, and SUSERPHOTO. Each step runs
        /// only if the earlier ones left ErrorMessage empty. It returns one summary dictionary per
        /// row, and this code issues no rollback for steps already inserted.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GenerateMassUser(string ClientID, IEnumerable<Dictionary<string, object>> UserData_, string CreateBy)
        {
            SolreraResult result = new SolreraResult();
            IDatabase db = DatabaseFactory.Create();
            List<WhereClause> lstWC = new List<WhereClause>();
            string ErrorMessage = string.Empty;
            List<SolreraDataField> addData = new List<SolreraDataField>();
            List<Dictionary<string, object>> UserData = new List<Dictionary<string, object>>();
            // Both dates are taken once, so every row in the batch shares the same date and
            // timestamp.
            string ActionDateOnly = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);
            string actionDate = DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now);
            try
            {
                foreach (Dictionary<string, object> dt in UserData_)
                {
                    #region Process to Insert Each Data and Return LogStatus Value

                    // The error is reset for each row, so one row's failure does not stop the rows
                    // after it.
                    ErrorMessage = string.Empty;

                    string FullName, UserName, EmployeeID, UserType, AuthType, Password, Roles, Profile, PhotoName, ChangeBy = String.Empty;
                    // Every key read from the input row must exist; a missing key throws
                    // KeyNotFoundException, which ends the whole loop in the outer catch.
                    FullName = dt["FullName"].ToString();
                    UserName = dt["UserName"].ToString();
                    EmployeeID = dt["EmployeeID"].ToString();
                    UserType = dt["UserType"].ToString();
                    AuthType = "1";

                    string License = LicenseFactory.GenerateUserLicense(ClientID, UserName);

                    Password = dt["Password"].ToString();
                    Roles = dt["Roles"].ToString();
                    Profile = dt["Profile"].ToString();
                    // An empty Picture value falls back to "nophoto.gif".
                    PhotoName = (string.IsNullOrEmpty(dt["Picture"].ToString())) ? "nophoto.gif" : dt["Picture"].ToString();
                    ChangeBy = dt["ChangeBy"].ToString();
                    var Active = dt["Active"].ToString();

                    addData.Clear();
                    lstWC.Clear();
                    #region insert data for each table

                    addData.Add(new SolreraDataField { FieldName = "UserName", FieldDataType = DataType.Varchar, DataValue = UserName });
                    addData.Add(new SolreraDataField { FieldName = "EmployeeID", FieldDataType = DataType.Varchar, DataValue = EmployeeID });
                    addData.Add(new SolreraDataField { FieldName = "Name", FieldDataType = DataType.Varchar, DataValue = FullName });
                    addData.Add(new SolreraDataField { FieldName = "FormatName", FieldDataType = DataType.Varchar, DataValue = FullName });
                    addData.Add(new SolreraDataField { FieldName = "CreateBy", FieldDataType = DataType.Varchar, DataValue = CreateBy });
                    addData.Add(new SolreraDataField { FieldName = "CreateDate", FieldDataType = DataType.Varchar, DataValue = actionDate });
                    addData.Add(new SolreraDataField { FieldName = "ChangeBy", FieldDataType = DataType.Varchar, DataValue = CreateBy });
                    addData.Add(new SolreraDataField { FieldName = "ChangeDate", FieldDataType = DataType.Varchar, DataValue = actionDate });

                    // The general data row goes in first; if it fails, the chain for this row
                    // stops and the error becomes its LogStatus.
                    AddNewUser(addData, "SUSERGENERALDATA", ref ErrorMessage);
                    if (string.IsNullOrEmpty(ErrorMessage))
                    {
                        addData.Clear();
                        addData.Add(new SolreraDataField { FieldName = "ClientID", FieldDataType = DataType.Varchar, DataValue = ClientID });
                        addData.Add(new SolreraDataField { FieldName = "UserName", FieldDataType = DataType.Varchar, DataValue = UserName });
                        // SUSER receives the hash of the password, while the summary built below
                        // keeps the password exactly as given in the input.
                        addData.Add(new SolreraDataField { FieldName = "Password", FieldDataType = DataType.Varchar, DataValue = SecurityFactory.Instance.Hash(Password) });
                        addData.Add(new SolreraDataField { FieldName = "UserLicenseCode", FieldDataType = DataType.Varchar, DataValue = License });
                        addData.Add(new SolreraDataField { FieldName = "AuthType", FieldDataType = DataType.Varchar, DataValue = "1" });
                        addData.Add(new SolreraDataField { FieldName = "UserType", FieldDataType = DataType.Varchar, DataValue = UserType });
                        addData.Add(new SolreraDataField { FieldName = "ValidFrom", FieldDataType = DataType.Varchar, DataValue = ActionDateOnly });
                        // "99991231" is used as the open-ended ValidThrough for user, role and
                        // profile rows alike.
                        addData.Add(new SolreraDataField { FieldName = "ValidThrough", FieldDataType = DataType.Varchar, DataValue = "99991231" });
                        addData.Add(new SolreraDataField { FieldName = "Active", FieldDataType = DataType.Varchar, DataValue = Active });
                        addData.Add(new SolreraDataField { FieldName = "Lock", FieldDataType = DataType.Varchar, DataValue = "0" });
                        addData.Add(new SolreraDataField { FieldName = "CreateBy", FieldDataType = DataType.Varchar, DataValue = CreateBy });
                        addData.Add(new SolreraDataField { FieldName = "CreateDate", FieldDataType = DataType.Varchar, DataValue = actionDate });
                        addData.Add(new SolreraDataField { FieldName = "ChangeBy", FieldDataType = DataType.Varchar, DataValue = CreateBy });
                        addData.Add(new SolreraDataField { FieldName = "ChangeDate", FieldDataType = DataType.Varchar, DataValue = actionDate });

                        AddNewUser(addData, "SUSER", ref ErrorMessage);

                        if (string.IsNullOrEmpty(ErrorMessage))
                        {
                            if (Roles != "")
                            {
                                // Roles are split on commas with no trimming, so "R1, R2" looks up
                                // " R2" with its leading space.
                                string[] roles = Roles.Split(',');
                                foreach (string role in roles)
                                {
                                    addData.Clear();
                                    lstWC.Clear();
                                    //get para role
                                    lstWC.Add(new WhereClause { FieldName = "RoleId", Operator = WhereClauseOperator.Equal, TargetValue = role });
                                    lstWC.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.GreaterThanEqual, TargetValue = ActionDateOnly });
                                    lstWC.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.LessThanEqual, TargetValue = ActionDateOnly });

                                    // Each role is looked up in PCUSTROLE with today's date in the
                                    // StartDate and EndDate conditions; a role with no match is
                                    // skipped without setting any error.
                                    var dtRole = db.GetData("PCUSTROLE", lstWC).FirstOrDefault();
                                    if (dtRole != null)
                                    {

                                        addData.Add(new SolreraDataField { FieldName = "RoleId", FieldDataType = DataType.Varchar, DataValue = role });
                                        addData.Add(new SolreraDataField { FieldName = "RoleName", FieldDataType = DataType.Varchar, DataValue = dtRole["RoleDescription"].ToString() });
                                        addData.Add(new SolreraDataField { FieldName = "UserName", FieldDataType = DataType.Varchar, DataValue = UserName });
                                        addData.Add(new SolreraDataField { FieldName = "ValidFrom", FieldDataType = DataType.Varchar, DataValue = ActionDateOnly });
                                        addData.Add(new SolreraDataField { FieldName = "ValidThrough", FieldDataType = DataType.Varchar, DataValue = "99991231" });
                                        addData.Add(new SolreraDataField { FieldName = "Active", FieldDataType = DataType.Varchar, DataValue = "1" });
                                        addData.Add(new SolreraDataField { FieldName = "CreateBy", FieldDataType = DataType.Varchar, DataValue = CreateBy });
                                        addData.Add(new SolreraDataField { FieldName = "CreateDate", FieldDataType = DataType.Varchar, DataValue = actionDate });
                                        addData.Add(new SolreraDataField { FieldName = "ChangeBy", FieldDataType = DataType.Varchar, DataValue = CreateBy });
                                        addData.Add(new SolreraDataField { FieldName = "ChangeDate", FieldDataType = DataType.Varchar, DataValue = actionDate });

                                        // The error is not checked between roles, and a successful
                                        // insert does not clear it, so any failed role insert
                                        // leaves its text for the steps below.
                                        AddNewUser(addData, "SUSERROLE", ref ErrorMessage);
                                    }
                                }
                            }

                            if (string.IsNullOrEmpty(ErrorMessage))
                            {
                                if (Profile != "")
                                {
                                    // Profiles are handled like roles: comma split with no
                                    // trimming, looked up in PCUSTPROFILEID, skipped when not
                                    // found, and named from ProfileDescription.
                                    string[] profile = Profile.Split(',');
                                    foreach (string pro in profile)
                                    {
                                        lstWC.Clear();

                                        //get para profile
                                        lstWC.Add(new WhereClause { FieldName = "ProfileID", Operator = WhereClauseOperator.Equal, TargetValue = pro });
                                        lstWC.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.GreaterThanEqual, TargetValue = ActionDateOnly });
                                        lstWC.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.LessThanEqual, TargetValue = ActionDateOnly });

                                        var dtProfile = db.GetData("PCUSTPROFILEID", lstWC).FirstOrDefault();
                                        if (dtProfile != null)
                                        {
                                            addData.Clear();
                                            // Query for profile  
                                            addData.Add(new SolreraDataField { FieldName = "UserName", FieldDataType = DataType.Varchar, DataValue = UserName });
                                            addData.Add(new SolreraDataField { FieldName = "ValidFrom", FieldDataType = DataType.Varchar, DataValue = ActionDateOnly });
                                            addData.Add(new SolreraDataField { FieldName = "ValidThrough", FieldDataType = DataType.Varchar, DataValue = "99991231" });
                                            addData.Add(new SolreraDataField { FieldName = "ProfileId", FieldDataType = DataType.Varchar, DataValue = pro });
                                            addData.Add(new SolreraDataField { FieldName = "ProfileName", FieldDataType = DataType.Varchar, DataValue = dtProfile["ProfileDescription"].ToString() });
                                            addData.Add(new SolreraDataField { FieldName = "Active", FieldDataType = DataType.Varchar, DataValue = "1" });
                                            addData.Add(new SolreraDataField { FieldName = "CreateBy", FieldDataType = DataType.Varchar, DataValue = CreateBy });
                                            addData.Add(new SolreraDataField { FieldName = "CreateDate", FieldDataType = DataType.Varchar, DataValue = actionDate });
                                            addData.Add(new SolreraDataField { FieldName = "ChangeBy", FieldDataType = DataType.Varchar, DataValue = CreateBy });
                                            addData.Add(new SolreraDataField { FieldName = "ChangeDate", FieldDataType = DataType.Varchar, DataValue = actionDate });

                                            AddNewUser(addData, "SUSERPROFILE", ref ErrorMessage);
                                        }
                                    }
                                }
                            }

                            if (string.IsNullOrEmpty(ErrorMessage))
                            {
                                addData.Clear();
                                //insert photo
                                addData.Add(new SolreraDataField { FieldName = "UserName", FieldDataType = DataType.Varchar, DataValue = UserName });
                                // Every generated user gets a photo row of type "2", using the
                                // picture name or the fallback.
                                addData.Add(new SolreraDataField { FieldName = "PhotoType", FieldDataType = DataType.Varchar, DataValue = "2" });
                                addData.Add(new SolreraDataField { FieldName = "Photo", FieldDataType = DataType.Varchar, DataValue = PhotoName });
                                addData.Add(new SolreraDataField { FieldName = "CreateBy", FieldDataType = DataType.Varchar, DataValue = CreateBy });
                                addData.Add(new SolreraDataField { FieldName = "CreateDate", FieldDataType = DataType.Varchar, DataValue = actionDate });
                                addData.Add(new SolreraDataField { FieldName = "ChangeBy", FieldDataType = DataType.Varchar, DataValue = CreateBy });
                                addData.Add(new SolreraDataField { FieldName = "ChangeDate", FieldDataType = DataType.Varchar, DataValue = actionDate });


                                AddNewUser(addData, "SUSERPHOTO", ref ErrorMessage);
                            }

                        }

                    }
                    #endregion;

                    #endregion

                    // The summary row echoes the input values plus the audit fields, and the extra
                    // keys ExternalID, CompanyID, PasswordHint and Lock must also be present in
                    // the input.
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Clear();
                    dic.Add("EmployeeID", EmployeeID);
                    dic.Add("UserName", UserName);
                    dic.Add("UserType", UserType);
                    dic.Add("AuthType", AuthType);
                    dic.Add("Password", Password);
                    dic.Add("ClientID", ClientID);
                    dic.Add("Roles", Roles);
                    dic.Add("ExternalID", dt["ExternalID"].ToString());
                    dic.Add("CompanyID", dt["CompanyID"].ToString());
                    dic.Add("PasswordHint", dt["PasswordHint"].ToString());
                    dic.Add("Profile", dt["Profile"].ToString());
                    dic.Add("Lock", dt["Lock"].ToString());
                    dic.Add("Active", dt["Active"].ToString());
                    dic.Add("ChangeBy", CreateBy);
                    dic.Add("ChangeDate", actionDate);
                    dic.Add("CreateBy", CreateBy);
                    dic.Add("CreateDate", actionDate);
                    // LogStatus is "Success" when the chain finished with no error; otherwise it
                    // holds the last error text.
                    dic.Add("LogStatus", (string.IsNullOrEmpty(ErrorMessage) ? "Success" : ErrorMessage));

                    UserData.Add(dic);
                }
            }
            catch (Exception ex)
            {
                result.message.text = ex.Message;
            }
            // After an exception the list still holds the summaries of the rows finished before
            // it.
            return UserData;
        }
        /// <summary>
        /// Inserts one row through a fresh database handle. It writes ErrorMessage only on failure
        /// and never clears it, so callers reset it before starting a chain.
        /// </summary>
        public void AddNewUser(List<SolreraDataField> addData, string TableName, ref string ErrorMessage)
        {
            IDatabase db = DatabaseFactory.Create();
            try
            {
                db.InsertData(TableName, addData);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }
        /// <summary>
        /// Reads PCMEPUSERGENERATEDMAIL rows whose EmailStatus is empty and whose LogStatus is not
        /// "Success". For each row it finds an address through the employee communication records,
        /// fills the subject and body templates and sends a mail. Errors stop the loop and go to
        /// ErrorMessage, while the returned result keeps its default values.
        /// </summary>
        public SolreraResult ServiveSendEmailToUser(string TableName, ref string ErrorMessage)
        {
            SolreraResult result = new SolreraResult();
            IDatabase db = DatabaseFactory.Create();
            string emailTarget = "";
            string actionDate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            List<WhereClause> lstWC = new List<WhereClause>();
            try
            {
                MailUtility mailUtil = new MailUtility(db);

                lstWC.Add(new WhereClause { FieldName = "EmailStatus", Operator = WhereClauseOperator.Equal, TargetValue = "" });
                lstWC.Add(new WhereClause { FieldName = "LogStatus", Operator = WhereClauseOperator.NotEqual, TargetValue = "Success" });

                IEnumerable<Dictionary<string, object>> genUser = db.GetData("PCMEPUSERGENERATEDMAIL", lstWC);

                if (genUser.Count() > 0)
                {
                    foreach (var user in genUser)
                    {
                        #region get EmailTarget
                        // The target is reset for each row so that one employee's address is never
                        // reused for the next.
                        emailTarget = "";
                        string employeeID = user["EmployeeID"].ToString();
                        lstWC.Clear();

                        // A row with an empty EmployeeID gets no address and therefore no mail.
                        if (employeeID != "")
                        {
                            lstWC.Add(new WhereClause { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "MAILCOMMUNICATION" });
                            Dictionary<string, object> paramCOM = db.GetData("PCMEPGENPARAM", lstWC).FirstOrDefault();
                            if (paramCOM.Count() > 0)
                            {
                                lstWC.Clear();
                                lstWC.Add(new WhereClause { FieldName = "EmployeeID", Operator = WhereClauseOperator.Equal, TargetValue = employeeID });
                                lstWC.Add(new WhereClause { FieldName = "StartDate", Operator = WhereClauseOperator.GreaterThanEqual, TargetValue = actionDate });
                                lstWC.Add(new WhereClause { FieldName = "EndDate", Operator = WhereClauseOperator.LessThanEqual, TargetValue = actionDate });
                                lstWC.Add(new WhereClause { FieldName = "CommunicationType", Operator = WhereClauseOperator.Equal, TargetValue = paramCOM["Value1"].ToString() });
                                var dicList = db.GetData("PHRPA0012", lstWC);
                                if (dicList.Count() > 0)
                                {
                                    emailTarget = dicList.FirstOrDefault()["CommunicationDescription"].ToString();
                                }
                            }
                        }
                        #endregion

                        if (emailTarget != "")
                        {
                            string subjectEmail = "";
                            string bodyEmail = "";

                            lstWC.Clear();
                            lstWC.Add(new WhereClause { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "PCMEPUSERGENERATEMAIL" });
                            lstWC.Add(new WhereClause { FieldName = "Value1", Operator = WhereClauseOperator.Equal, TargetValue = "SUBJECT" });

                            // Subject and body are Value2 of the PCMEPUSERGENERATEMAIL parameter
                            // rows whose Value1 is SUBJECT and BODY.
                            subjectEmail = db.GetData("PCMEPGENPARAM", lstWC).FirstOrDefault()["Value2"].ToString();

                            lstWC.Clear();
                            lstWC.Add(new WhereClause { FieldName = "Parameter", Operator = WhereClauseOperator.Equal, TargetValue = "PCMEPUSERGENERATEMAIL" });
                            lstWC.Add(new WhereClause { FieldName = "Value1", Operator = WhereClauseOperator.Equal, TargetValue = "BODY" });
                            string changeDate = DateTime.Now.ToString("dd/MM/yyyy HH:mm:s");

                            bodyEmail = db.GetData("PCMEPGENPARAM", lstWC).FirstOrDefault()["Value2"].ToString();
                            bodyEmail = bodyEmail.Replace("@EmployeeID", user["EmployeeID"].ToString());
                            bodyEmail = bodyEmail.Replace("@UserName", user["UserName"].ToString());
                            bodyEmail = bodyEmail.Replace("@ExternalID", user["ExternalID"].ToString());
                            bodyEmail = bodyEmail.Replace("@CompanyID", user["CompanyID"].ToString());
                            bodyEmail = bodyEmail.Replace("@UserType", user["UserType"].ToString());
                            // @PasswordPattern and @PasswordHit are replaced before @Password
                            // because Replace would otherwise rewrite the "@Password" prefix
                            // inside those longer placeholders.
                            bodyEmail = bodyEmail.Replace("@PasswordPattern", user["PasswordPattern"].ToString());
                            bodyEmail = bodyEmail.Replace("@PasswordHit", user["PasswordHit"].ToString());
                            bodyEmail = bodyEmail.Replace("@Password", user["Password"].ToString());
                            bodyEmail = bodyEmail.Replace("@Roles", user["Roles"].ToString());
                            bodyEmail = bodyEmail.Replace("@Profile", user["Profile"].ToString());
                            bodyEmail = bodyEmail.Replace("@Lock", user["Lock"].ToString());
                            bodyEmail = bodyEmail.Replace("@Active", user["Active"].ToString());
                            bodyEmail = bodyEmail.Replace("@CreateBy", user["CreateBy"].ToString());
                            // @ChangeDate takes the stored ChangeDate of the row, not the current
                            // time.
                            bodyEmail = bodyEmail.Replace("@ChangeDate", user["ChangeDate"].ToString());

                            lstWC.Clear();
                            mailUtil.SendMail(emailTarget, subjectEmail, bodyEmail);

                        }
                    }



                }
                                    
            }
            catch (Exception ex)
            {
                // The first exception ends processing of all remaining rows, and its text is
                // returned through ErrorMessage.
                ErrorMessage = ex.Message;
            }

            return result;
        }
        /// <summary>
        /// Saves each row separately into the named table through SaveTableData with the Add action
        /// and the token. It then adds the resulting message text to that same dictionary under
        /// LogStatus, so the caller's rows are changed in place.
        /// </summary>
        public SolreraResult SaveToTempUser(string TableName, IEnumerable<Dictionary<string, object>> UserData, string Token)
        {
            SolreraResult result = new SolreraResult();
            SolreraMessage msg = new SolreraMessage();
            IDatabase db = DatabaseFactory.Create();
            List<Dictionary<string, object>> UserDataTemp = new List<Dictionary<string, object>>();
            string actionDate = DateConverter.Instance.DatetimeToDateStrDB8(DateTime.Now);

            List<WhereClause> lstWC = new List<WhereClause>();
            // The result starts successful, and only an exception turns it false.
            result.success = true;
            try
            {
                InsertData objInsertData = new InsertData();
                foreach (Dictionary<string, object> row in UserData)
                {
                    List<Dictionary<string, object>> userTMP = new List<Dictionary<string, object>>();

                    userTMP.Add(row);
                    // One message object is shared by all rows, and its text after each save is
                    // what that row receives as LogStatus.
                    objInsertData.SaveTableData(TableName, userTMP, Data.Element.ActionSave.Add, Token, ref msg);
                    // Dictionary.Add throws if the row already has a LogStatus key, as
                    // GenerateMassUser output does, and that exception ends the loop in the catch.
                    row.Add("LogStatus", msg.text);
                    UserDataTemp.Add(row);
                }
            }
            catch (Exception ex)
            {
                result.message.text = ex.Message;
                result.success = false;
            }

            return result;
        }
    }
}
