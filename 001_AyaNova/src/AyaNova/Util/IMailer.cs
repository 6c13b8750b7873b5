using System.Threading.Tasks;
using AyaNova.Models;

namespace AyaNova.Util
{
    /// <summary>
    /// Sends e-mail through the SMTP settings given (see Mailer).
    /// </summary>
    public interface IMailer
    {
        Task SendEmailAsync(string email, string subject, string body, GlobalOpsNotificationSettings smtpSettings, string attachPDFPath = null, string forceFileName = null, string htmlBody = null);
    }
}
