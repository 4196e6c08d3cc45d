/*
 * Sends the system info as one mail from MailAbsender to MailEmpfaenger, with the subject
 * "Pensionsplanung " plus the version and an SmtpClient set up from the config. The result is true
 * on success and false only on SmtpException; any other exception is not caught.
 */
using System.Net.Mail;

namespace Pensionsplanung.BusinessLayer
{
    /// <summary>
    /// Schickt die Systeminformationen per SMTP (Server aus system.net/mailSettings der App.config)
    /// </summary>
    public class MailSender
    {
        public static bool SendMail(string systemInfo, string version)
        {
            try
            {
                using (SmtpClient client = new SmtpClient())
                using (MailMessage mail = new MailMessage(Config.Default.MailAbsender, Config.Default.MailEmpfaenger, "Pensionsplanung " + version, systemInfo))
                {
                    client.Send(mail);
                }
                return true;
            }
            catch (SmtpException)
            {
                return false;
            }
        }
    }
}
