// PLACEHOLDER (to be replaced by its owner)
namespace Pensionsplanung.BusinessLayer
{
    public class MailSender
    {
        public static bool SendMail(string systemInfo, string version) { return false; }
    }
}
