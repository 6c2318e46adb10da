/*
 * Each send reads the host, port and sender afresh from the configuration table through the given
 * database, then builds and disposes one SMTP client and one message.
 */
using SoldeVex.PriveBex.Data.Access;
using System.Linq;
using System.Net.Mail;

namespace SoldeVex.PriveBex.Core.MailUtility
{
    /// <summary>
    /// Sends mail through the server that the PCMEPAPPCONFIG rows SYSMAILHOST, SYSMAILPORT and SYSMAILFROM name.
    /// </summary>
    public class MailUtility
    {
        private IDatabase db;

        public MailUtility(IDatabase db)
        {
            this.db = db;
        }

        public void SendMail(string to, string subject, string body)
        {
            using (SmtpClient client = new SmtpClient(GetConfig("SYSMAILHOST"), int.Parse(GetConfig("SYSMAILPORT"))))
            using (MailMessage mail = new MailMessage(GetConfig("SYSMAILFROM"), to, subject, body) { IsBodyHtml = true })
            {
                client.Send(mail);
            }
        }

        private string GetConfig(string name)
        {
            // Only active rows count; First throws when no active row names the setting, and
            // int.Parse throws when the port value is not a whole number.
            return db.GetData("PCMEPAPPCONFIG", WhereClause.AllEqual("ConfigName", name, "Active", "1")).First()["Value"].ToString();
        }
    }
}
