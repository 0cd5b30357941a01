using System.Threading.Tasks;

namespace Allanor.WaveManager.Communication.Services.EmailServices
{
    /// <summary>
    /// This interface is used to send email to another email address
    /// </summary>
    public interface IEmailService
    {
        /// <summary>
        /// Asynchronous method that tries to send HTML email to an email address
        /// </summary>
        /// <param name="toEmail">The email adress to send</param>
        /// <param name="subject">The subject of the email to send</param>
        /// <param name="body">The body content of the email to send</param>
        /// <param name="isBodyHTML">Indicates if mail body content is HTML content or not</param>
        /// <returns>The task whose the result indicates if the email has been sent or not and the response</returns>
        public Task<(bool hasEmailBeenSent, string response)> TryToSendEmailAsync(string toEmail, string subject, string body, bool isBodyHTML);
    }
}
