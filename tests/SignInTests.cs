/*
 * Exercises sign-in against a shared test database. Each test seeds rows through Fixture, then
 * calls AuthFactory, ERecruitmentAuthFactory or the password checkers. It asserts on the returned
 * success flag, the message text or the rows left behind. Seeded users and config rows reuse fixed
 * names, so setup overwrites them instead of relying on an empty database. Session tests pair a
 * stored token with an ExpiredAt string built from the current clock.
 */
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Core.Web;
using SoldeVex.PriveBex.Data.Core;
using System;
using Xunit;

namespace SoldeVex.PriveBex.Business.Core.Tests
{
    public class SignInTests
    {
        /// <summary>
        /// Expected refusal text for the licence step, shared by two data rows; it embeds the
        /// client id C1 that each CheckAuth call passes.
        /// </summary>
        private const string NoLicence = "Application does not have valid User License Code for Client ID : C1.";

        /// <summary>
        /// Formats the current time shifted by the given minutes with DatetimeToDateStrDB14, the
        /// form ExpiredAt is read back with. For example, 5 gives a time still ahead and -1 a time
        /// already past.
        /// </summary>
        private static string Minutes(int minutes)
        {
            return DateConverter.Instance.DatetimeToDateStrDB14(DateTime.Now.AddMinutes(minutes));
        }

        [Theory]
        [InlineData("nobody", null, null, "all", "Login does not exist.")]
        [InlineData("signin", "UserType = @p1", "web", "mobile", "Login Failed. You are not authorized for this port")]
        [InlineData("signin", "Active = @p1", "0", "all", "User no active")]
        [InlineData("signin", "ValidFrom = @p1", "99990101", "all", "This user are not activated")]
        [InlineData("signin", "ValidThrough = @p1", "20000101", "all", "User Expired")]
        [InlineData("signin", "Lock = @p1", "1", "all", "User Locked")]
        [InlineData("signin", "Lock = @p1", "2", "all", NoLicence)]
        [InlineData("ldapsignin", "AuthType = @p1", "2", "all", NoLicence)]
        public void CheckAuthRefusesBeforeOrAtTheLicence(string typed, string set, string value, string port, string expected)
        {
            Fixture.User("signin", set, value);

            var result = AuthFactory.Instance.CheckAuth("C1", null, typed, "secret", "EN", port);

            Assert.False(result.success);
            Assert.Equal(expected, result.message.text);
        }

        [Fact]
        public void PasswordCheckersAcceptOnlyTheRightPassword()
        {
            Fixture.User("checker");
            UserData user = UserData.Get("C1", "checker", null, "EN");
            // Only the exact password matches the stored hash; a single changed letter case is
            // refused.
            Assert.True(new SolreraAuth().Login(user, "secret"));
            Assert.False(new SolreraAuth().Login(user, "Secret"));

            // LdapID is set before the LDAP checks, which expect ldappass to pass and both a wrong
            // and an empty password to fail.
            user.LdapID = "jdoe";
            Assert.True(new LdapAuth().Login(user, "ldappass"));
            Assert.False(new LdapAuth().Login(user, "wrong"));
            Assert.False(new LdapAuth().Login(user, ""));
            // BASE_LDAP_DOMAIN sits on a shared singleton, so it is saved here and restored in
            // finally for the other tests. An empty domain must refuse even the right password.
            string domain = WebDataConfig.Instance.BASE_LDAP_DOMAIN;
            try
            {
                WebDataConfig.Instance.BASE_LDAP_DOMAIN = "";
                Assert.False(new LdapAuth().Login(user, "ldappass"));
            }
            finally
            {
                WebDataConfig.Instance.BASE_LDAP_DOMAIN = domain;
            }
        }

        [Fact]
        public void CheckSessionExtendsALiveTokenAndDropsAnExpiredOne()
        {
            // SYSTESTEXPSESSION is replaced with 120, the lifetime in minutes that a successful
            // CheckSession is expected to grant.
            Fixture.Sql("DELETE FROM PCMEPAPPCONFIG WHERE ConfigName = 'SYSTESTEXPSESSION'; INSERT INTO PCMEPAPPCONFIG VALUES ('SYSTESTEXPSESSION', '120', '1')");
            Fixture.User("session", "Token = 'live', ExpiredAt = @p1, UserLevel = 'TEST'", Minutes(5));
            Fixture.Sql("UPDATE SUSERGENERALDATA SET EmployeeID = 'E1' WHERE UserName = 'session'");

            var live = AuthFactory.Instance.CheckSession("live");

            Assert.True(live.success);
            Assert.Equal("Full session", live.data.FullName);
            Assert.Equal("E1", live.data.EmployeeID);
            DateTime expiry = DateConverter.Instance.DateStrDB14ToDatetime(Fixture.Value("SELECT ExpiredAt FROM SUSER WHERE UserName = 'session'"));
            // A live token's ExpiredAt is pushed to about 120 minutes from now. The 118 to 121
            // range leaves room for time passing between the call and this check.
            Assert.InRange((expiry - DateTime.Now).TotalMinutes, 118, 121);

            // Moving ExpiredAt one minute into the past makes the same token fail with Session
            // Expired and removes it, so GetByToken then finds nothing.
            Fixture.Sql("UPDATE SUSER SET ExpiredAt = @p0 WHERE UserName = 'session'", Minutes(-1));
            var expired = AuthFactory.Instance.CheckSession("live");
            Assert.False(expired.success);
            Assert.Equal("Session Expired", expired.message.text);
            Assert.Null(UserData.GetByToken("live"));

            // An unknown token fails with an empty message rather than Session Expired.
            var unknown = AuthFactory.Instance.CheckSession("unknown");
            Assert.False(unknown.success);
            Assert.Equal("", unknown.message.text);
        }

        [Fact]
        public void LogoutClearsTheToken()
        {
            Fixture.User("logout", "Token = 'bye', ExpiredAt = @p1", Minutes(5));

            AuthFactory.Instance.Logout("bye");

            Assert.Null(UserData.GetByToken("bye"));
        }

        [Fact]
        public void ApplicantsSignInCheckSessionAndLogOut()
        {
            Fixture.Sql("DELETE FROM PHRERECUSER WHERE UserName = 'applicant'");
            Assert.True(UserFactory.Instance.AddUserERecruitment("C1", "applicant", "pw", "3171", "19900101", "An Applicant", "applicant@example.org").success);

            // Applicants are refused with the User specified variant of the licence message. This
            // happens both for a null licence argument and for one holding only a NUL character.
            var login = ERecruitmentAuthFactory.Instance.CheckAuth("C1", null, "applicant", "pw", "EN");
            Assert.Equal("User specified does not have valid User License Code for Client ID : C1.", login.message.text);
            login = ERecruitmentAuthFactory.Instance.CheckAuth("C1", "\0", "applicant", "pw", "EN");
            Assert.Equal("User specified does not have valid User License Code for Client ID : C1.", login.message.text);

            // Token and expiry are set directly rather than through a sign-in, so the session and
            // logout paths are tested on their own.
            Fixture.Sql("UPDATE PHRERECUSER SET Token = 'app', ExpiredAt = @p0 WHERE UserName = 'applicant'", Minutes(5));
            var session = ERecruitmentAuthFactory.Instance.CheckSession("app");
            Assert.True(session.success);
            Assert.Equal("An Applicant", session.data.FullName);

            ERecruitmentAuthFactory.Instance.Logout("app");
            Assert.Null(UserERecruitment.GetByToken("app"));
        }
    }
}
