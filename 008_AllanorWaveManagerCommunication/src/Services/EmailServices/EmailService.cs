/*
 * Builds a MIME email and sends it through a MailKit SMTP connection whose server, port, SSL flag,
 * sender address and credentials all come from LaunchSettingService. It reports the outcome as a
 * (sent, message) tuple rather than throwing.
 */
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using MailKit.Net.Smtp;
using MimeKit;
using System;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Communication.Services.EmailServices;
public class EmailService : IEmailService
{
    public async Task<(bool hasEmailBeenSent, string response)> TryToSendEmailAsync(string toEmail, string subject, string body, bool isBodyHTML)
    {
        try
        {
            var message = new MimeMessage();
            // Both mailboxes get an empty display name, so only the bare addresses appear in From
            // and To.
            message.From.Add(new MailboxAddress("", LaunchSettingService.GetSmtpFromEmail()));
            message.To.Add(new MailboxAddress("", toEmail));
            message.Subject = subject;
            if (isBodyHTML)
            {
                var bodyBuilder = new BodyBuilder
                {
                    HtmlBody = body
                };
                message.Body = bodyBuilder.ToMessageBody();
            }
            else
            {
                message.Body = new TextPart("plain")
                {
                    Text = body
                };
            }

            using (var client = new SmtpClient())
            {
                await client.ConnectAsync(LaunchSettingService.GetSmtpMailServer(), LaunchSettingService.GetSmtpMailPort(), LaunchSettingService.GetSmtpSslEnabled());

                // The configured sender name is used as the SMTP login user name.
                await client.AuthenticateAsync(LaunchSettingService.GetSmtpSenderName(), LaunchSettingService.GetSmtpPassword());

                await client.SendAsync(message);

                await client.DisconnectAsync(true);
            }

            return (true, string.Empty);
        }
        catch (Exception ex)
        {
            // Any failure, from building the message through disconnecting, ends here. The
            // exception text becomes the response and nothing is rethrown.
            return (false, ex.Message);
        }
    }
}
