/*
 * Checks user administration in UserFactory and ERecruitmentAuthFactory against a shared database.
 * It covers adding users, password changes under a history rule, lock and unlock, access logs,
 * bulk creation and queued credential mails. Tests seed rows with Fixture, then read tables and
 * mails back to confirm what each call wrote. Config values are replaced in PCMEPAPPCONFIG before
 * the call that reads them. Rows under fixed names are deleted first, so reruns start from the
 * same state.
 */
using SoldeVex.PriveBex.Core.Application.Message;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SoldeVex.PriveBex.Business.Core.Tests
{
    public class UserAdministrationTests
    {
        /// <summary>
        /// Deletes before inserting, so a name holds one row whatever value an earlier run left;
        /// the third column is always '1'.
        /// </summary>
        private static void Config(string name, string value)
        {
            Fixture.Sql("DELETE FROM PCMEPAPPCONFIG WHERE ConfigName = @p0; INSERT INTO PCMEPAPPCONFIG VALUES (@p0, @p1, '1')", name, value);
        }

        [Fact]
        public void AddUserStoresTheHashAndALicenceCodeOnce()
        {
            Fixture.User("added");

            var row = Fixture.Rows("SELECT * FROM SUSER WHERE UserName = 'added'").Single();
            // Password holds the SecurityFactory hash rather than the plain text, and the licence
            // code starts with 1000-.
            Assert.Equal(SecurityFactory.Instance.Hash("secret"), row["Password"]);
            Assert.StartsWith("1000-", row["UserLicenseCode"].ToString());
            // A second AddUser with the existing UserName fails even though every other value
            // differs.
            Assert.False(UserFactory.Instance.AddUser("C1", "added", "x", "x", "x", "x").success);
        }

        [Fact]
        public void AddUserERecruitmentMailsTheCredentials()
        {
            Fixture.Sql("DELETE FROM PHRERECUSER WHERE UserName = 'mailed'");

            Assert.True(UserFactory.Instance.AddUserERecruitment("C1", "mailed", "pw", "3171", "19900101", "Mailed One", "mailed@example.org").success);

            // New applicants are stored with Active '1', and the creation mail carries their
            // UserName.
            Assert.Equal("1", Fixture.Value("SELECT Active FROM PHRERECUSER WHERE UserName = 'mailed'"));
            string mail = Fixture.Mail("mailed@example.org");
            Assert.Contains("Your account has been created.", mail);
            Assert.Contains("UserName:mailed", mail);
        }

        [Fact]
        public void ChangePasswordKeepsTheHistoryRule()
        {
            // History depth 3 means a password among the user's last three logged ones is refused.
            Config("SYSPSWHISTORY", "3");
            Fixture.User("changer");
            Fixture.Sql("DELETE FROM PCMEPLOGPASSWORD WHERE UserID = 'changer'; UPDATE SUSERGENERALDATA SET Email = 'changer@example.org' WHERE UserName = 'changer'");

            // The first change stores the new hash and mails a notice to the Email set in
            // SUSERGENERALDATA.
            Assert.True(UserFactory.Instance.ChangePassword("changer", "fresh", "admin").success);
            Assert.Equal(SecurityFactory.Instance.Hash("fresh"), Fixture.Value("SELECT Password FROM SUSER WHERE UserName = 'changer'"));
            Assert.Contains("the password of user changer was changed", Fixture.Mail("changer@example.org"));

            // The current password is set to something else, so the refusal below comes from the
            // history log rather than from matching the current value.
            Fixture.Sql("UPDATE SUSER SET Password = 'other' WHERE UserName = 'changer'");
            var again = UserFactory.Instance.ChangePassword("changer", "fresh", "admin");
            Assert.False(again.success);
            Assert.Equal("The new password must differ from your last 3 passwords.", again.message.text);
            // A refused change leaves the password untouched and writes no history row, so the log
            // still holds the single entry from the first change.
            Assert.Equal("other", Fixture.Value("SELECT Password FROM SUSER WHERE UserName = 'changer'"));
            Assert.Equal("1", Fixture.Value("SELECT COUNT(*) FROM PCMEPLOGPASSWORD WHERE UserID = 'changer'"));

            // A user with no SUSERGENERALDATA row, and so no mail address, can still change the
            // password.
            Fixture.User("nodata");
            Fixture.Sql("DELETE FROM PCMEPLOGPASSWORD WHERE UserID = 'nodata'; DELETE FROM SUSERGENERALDATA WHERE UserName = 'nodata'");
            Assert.True(UserFactory.Instance.ChangePassword("nodata", "fresh", "admin").success);
        }

        [Fact]
        public void UnlockUserMenuLogAndMessageAfterLogin()
        {
            Fixture.User("admin1", "Lock = '1', ChangeBy = 'other', LastLogin = '20260102030405'");

            // UnlockUser resets Lock from '1' to '0'.
            UserFactory.Instance.UnlockUser("admin1");
            Assert.Equal("0", Fixture.Value("SELECT Lock FROM SUSER WHERE UserName = 'admin1'"));

            // Menu log ids follow the current maximum, so two inserts starting from before give
            // before+2 to the second one. COALESCE turns an empty table into a start value of 0.
            int before = int.Parse(Fixture.Value("SELECT COALESCE(MAX(LogID), 0) FROM PCMEPLOGACCESSMENU"));
            UserFactory.Instance.SaveMenuLog("admin1", "E1", "", "s1", "M1", "20260101000000");
            UserFactory.Instance.SaveMenuLog("admin1", "E1", "", "s1", "M2", "20260101000000");
            Assert.Equal((before + 2).ToString(), Fixture.Value("SELECT LogID FROM PCMEPLOGACCESSMENU WHERE MenuID = 'M2' ORDER BY LogID DESC LIMIT 1"));

            Fixture.Sql("UPDATE SUSER SET LastLogin = '20260102030405' WHERE UserName = 'admin1'");
            // While ChangeBy names another user, the message shows the 14-digit LastLogin as
            // day/month/year and time and asks for a password change. Once ChangeBy is the user
            // themselves, the message is empty.
            Assert.Equal("Your last login was on 02/01/2026 03:04:05. Please change your password.", UserFactory.Instance.MessageAfterLogin("admin1", "EN").data);
            Fixture.Sql("UPDATE SUSER SET ChangeBy = 'admin1' WHERE UserName = 'admin1'");
            Assert.Equal("", UserFactory.Instance.MessageAfterLogin("admin1", "EN").data);
        }

        [Fact]
        public void RepeatedFailedLoginsLockTheUserUnlessALoginSucceeds()
        {
            // With a limit of 2, the user locks on the third failure in a row. The failures f1 and
            // f2 are cleared by the success ok; f3 and f4 leave Lock at '0', and f5 sets it to
            // '1'.
            Config("SYSPSWLOCKNUM", "2");
            Fixture.User("failing");
            Fixture.Sql("DELETE FROM PCMEPLOGLOGIN WHERE UserID = 'failing'");
            SolreraMessage msg = new SolreraMessage();
            // An empty failure text logs status S and any other text logs E. The lambda captures
            // msg and passes it by ref to every call.
            Action<string, string> log = (session, failure) => UserFactory.Instance.SaveLoginLog("failing", "E1", "", session, "", failure == "" ? "S" : "E", "", "", "", "", "", "origin", "", "", "C1", false, "EN", failure, ref msg);

            log("f1", "wrong");
            log("f2", "wrong");
            log("ok", "");
            log("f3", "wrong");
            log("f4", "wrong");
            Assert.Equal("0", Fixture.Value("SELECT Lock FROM SUSER WHERE UserName = 'failing'"));
            log("f5", "wrong");
            Assert.Equal("1", Fixture.Value("SELECT Lock FROM SUSER WHERE UserName = 'failing'"));

            string error = "";
            // UpdateLoginLog stamps LogoutDateTime on the ok session row and keeps the
            // HostOriginal value written at login.
            UserFactory.Instance.UpdateLoginLog("failing", "ok", ref error);
            Assert.NotEqual("", Fixture.Value("SELECT LogoutDateTime FROM PCMEPLOGLOGIN WHERE SessionID = 'ok' AND UserID = 'failing'"));
            Assert.Equal("origin", Fixture.Value("SELECT HostOriginal FROM PCMEPLOGLOGIN WHERE SessionID = 'ok' AND UserID = 'failing'"));
        }

        [Fact]
        public void GenerateMassUserReportsEachRow()
        {
            Fixture.User("taken");
            // mass1 is removed from all five user tables so it is created fresh, while taken
            // already exists and must be reported as a failure.
            Fixture.Sql("DELETE FROM SUSER WHERE UserName = 'mass1'; DELETE FROM SUSERGENERALDATA WHERE UserName = 'mass1'; DELETE FROM SUSERROLE WHERE UserName = 'mass1'; DELETE FROM SUSERPROFILE WHERE UserName = 'mass1'; DELETE FROM SUSERPHOTO WHERE UserName = 'mass1'");
            // Role and profile rows get validity from Fixture.Day(-1) to Fixture.Day(1), so the
            // mass import can resolve their names.
            Fixture.Sql("DELETE FROM PCUSTROLE WHERE RoleId = 'R1'; INSERT INTO PCUSTROLE VALUES ('R1', 'Role one', @p0, @p1)", Fixture.Day(-1), Fixture.Day(1));
            Fixture.Sql("DELETE FROM PCUSTPROFILEID WHERE ProfileID = 'P1'; INSERT INTO PCUSTPROFILEID VALUES ('P1', 'Profile one', @p0, @p1)", Fixture.Day(-1), Fixture.Day(1));
            Func<string, Dictionary<string, object>> row = name => new Dictionary<string, object>()
            {
                { "FullName", "Mass " + name }, { "UserName", name }, { "EmployeeID", "E9" }, { "UserType", "all" }, { "Password", "pw" }, { "Roles", "R1" }, { "Profile", "P1" },
                { "Picture", "me.png" }, { "ChangeBy", "admin" }, { "Active", "1" }, { "ExternalID", "" }, { "CompanyID", "" }, { "PasswordHint", "" }, { "Lock", "0" }
            };

            // The report holds one entry per input row, in input order, each with a LogStatus. The
            // successful row fills SUSER, SUSERGENERALDATA, SUSERROLE, SUSERPROFILE and
            // SUSERPHOTO. Role and profile names are copied from their master tables.
            var report = UserFactory.Instance.GenerateMassUser("C1", new[] { row("taken"), row("mass1") }, "admin").ToList();

            Assert.NotEqual("Success", report[0]["LogStatus"]);
            Assert.Equal("Success", report[1]["LogStatus"]);
            Assert.Equal("Mass mass1", Fixture.Value("SELECT Name FROM SUSERGENERALDATA WHERE UserName = 'mass1'"));
            Assert.Equal(SecurityFactory.Instance.Hash("pw"), Fixture.Value("SELECT Password FROM SUSER WHERE UserName = 'mass1'"));
            Assert.Equal("Role one", Fixture.Value("SELECT RoleName FROM SUSERROLE WHERE UserName = 'mass1'"));
            Assert.Equal("Profile one", Fixture.Value("SELECT ProfileName FROM SUSERPROFILE WHERE UserName = 'mass1'"));
            Assert.Equal("me.png", Fixture.Value("SELECT Photo FROM SUSERPHOTO WHERE UserName = 'mass1'"));
        }

        [Fact]
        public void SaveToTempUserThenMailTheGeneratedUsers()
        {
            // Clears the mail queue and E9's PHRPA0012 rows. It then seeds two rows for E9, one of
            // which carries the address the credentials mail is expected at.
            Fixture.Sql("DELETE FROM PCMEPUSERGENERATEDMAIL; DELETE FROM PHRPA0012 WHERE EmployeeID = 'E9'");
            Fixture.Sql("INSERT INTO PHRPA0012 VALUES ('E9', @p0, @p1, '0020', '555-0199'), ('E9', @p0, @p1, '0010', 'e9@example.org')", Fixture.Day(-1), Fixture.Day(1));
            var users = new[]
            {
                new Dictionary<string, object>() { { "EmployeeID", "E9" }, { "UserName", "gen1" }, { "UserType", "all" }, { "Password", "pw" }, { "PasswordHit", "usual" } },
                new Dictionary<string, object>() { { "EmployeeID", "" }, { "UserName", "gen2" } }
            };

            // SaveToTempUser writes LogStatus back into each input dictionary. The second entry
            // has only EmployeeID and UserName and still succeeds, giving two queued rows.
            UserFactory.Instance.SaveToTempUser("PCMEPUSERGENERATEDMAIL", users, "token");

            Assert.All(users, u => Assert.Equal("Success", u["LogStatus"]));
            Assert.Equal("2", Fixture.Value("SELECT COUNT(*) FROM PCMEPUSERGENERATEDMAIL"));
            string error = "";
            // Mails the queued rows; E9's text fills in user name, user type, password and the
            // PasswordHit value.
            UserFactory.Instance.ServiveSendEmailToUser("PCMEPUSERGENERATEDMAIL", ref error);
            Assert.Contains("Employee E9: your user gen1 (all) has the password pw (hint: usual).", Fixture.Mail("e9@example.org"));

            // Rows marked Sent are not mailed again, so the second pass leaves no mail for E9.
            Fixture.Sql("UPDATE PCMEPUSERGENERATEDMAIL SET EmailStatus = 'Sent'");
            UserFactory.Instance.ServiveSendEmailToUser("PCMEPUSERGENERATEDMAIL", ref error);
            Assert.Null(Fixture.Mail("e9@example.org"));
        }

        [Fact]
        public void ApplicantPasswordChangeAndDataMail()
        {
            Fixture.Sql("DELETE FROM PHRERECUSER WHERE UserName = 'changing'");
            UserFactory.Instance.AddUserERecruitment("C1", "changing", "pw", "3171", "19900101", "Changing", "changing@example.org");
            // Reads away the account-creation mail, so the later reads see only the mails under
            // test.
            Fixture.Mail("changing@example.org");
            Fixture.Sql("UPDATE PHRERECUSER SET EmployeeID = 'E8' WHERE UserName = 'changing'");

            // The change stores the new hash and mails a notice that does not contain the new
            // password.
            Assert.True(ERecruitmentAuthFactory.Instance.ChangePassword("UserName", "changing", "newpw").success);
            Assert.Equal(SecurityFactory.Instance.Hash("newpw"), Fixture.Value("SELECT Password FROM PHRERECUSER WHERE UserName = 'changing'"));
            string mail = Fixture.Mail("changing@example.org");
            Assert.Contains("your password has been changed", mail);
            Assert.DoesNotContain("newpw", mail);

            // An empty new password is refused with a message, and the stored hash stays as it
            // was. An unknown user gets The user does not exist.
            var drawn = ERecruitmentAuthFactory.Instance.ChangePassword("UserName", "changing", "");
            Assert.False(drawn.success);
            Assert.NotEqual("", drawn.message.text);
            Assert.Equal(SecurityFactory.Instance.Hash("newpw"), Fixture.Value("SELECT Password FROM PHRERECUSER WHERE UserName = 'changing'"));
            Assert.Equal("The user does not exist.", ERecruitmentAuthFactory.Instance.ChangePassword("UserName", "nobody", "x").message.text);

            // The mail reaches the applicant linked through EmployeeID E8, which was set on the
            // PHRERECUSER row earlier.
            ERecruitmentAuthFactory.Instance.SendMailChangeMD("phrrc0002", "E8");
            Assert.Contains("Your personal data has been created or updated.", Fixture.Mail("changing@example.org"));
        }
    }
}
