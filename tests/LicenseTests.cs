/*
 * Licence checks through LicenseFactory, using SLICENSE rows and the processor ID that ServerInfo
 * reports.
 */
using SoldeVex.PriveBex.Core.Util.Server;
using SoldeVex.PriveBex.Data.Core;
using Xunit;

namespace SoldeVex.PriveBex.Business.Core.Tests
{
    public class LicenseTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ValidateLicenseRefusesAClientWithoutAReadableLicence(bool withRow)
        {
            Fixture.Sql("DELETE FROM SLICENSE WHERE ClientID = 'L1'");
            // Runs once with no row and once with a row whose key text is unreadable. Both must
            // end in the same refusal.
            if (withRow)
                Fixture.Sql("INSERT INTO SLICENSE VALUES ('L1', @p0, 'admin', 'not a key')", LicenseFactory.GetClientSecret("L1"));
            string message = "";

            LicenseFactory.ValidateLicense("L1", ref message);

            Assert.Contains("Processor ID: " + new ServerInfo().GetFirstCPUID() + ", is not licensed well", message);
            // A refused client is not cached. GetUserSecret returns "" and sets a reason.
            Assert.False(LicenseFactory.Instance.ContainsKey("L1"));
            string reason = "";
            Assert.Equal("", new LicenseData().GetUserSecret("L1", ref reason));
            Assert.NotEqual("", reason);
        }

        [Fact]
        public void UserLicenceCodesHoldForTheirUserAndSecretOnly()
        {
            string code = LicenseFactory.GenerateUserLicense("C1", "alice");
            string secret = LicenseFactory.GetClientSecret("C1");

            // The code must verify only for the user it was made for, with "" last. It must fail
            // for another user and fail with the client secret passed in. The secret must stay the
            // same for C1 and differ for C2.
            Assert.True(LicenseFactory.VerifyUserLicense(code, "alice", "C1", ""));
            Assert.False(LicenseFactory.VerifyUserLicense(code, "bob", "C1", ""));
            Assert.False(LicenseFactory.VerifyUserLicense(code, "alice", "C1", secret));
            Assert.Equal(secret, LicenseFactory.GetClientSecret("C1"));
            Assert.NotEqual(secret, LicenseFactory.GetClientSecret("C2"));
        }
    }
}
