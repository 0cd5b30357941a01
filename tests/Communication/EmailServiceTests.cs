/*
 * Tests mail sending end to end against a local SMTP sink. The test binds a TcpListener to the
 * SMTP server address and port read from the launch settings, then starts the sink on it without
 * awaiting. It sends one HTML mail through EmailService, awaits the sink's transcript and checks
 * the envelope recipient, subject header and body in it. The listener must be started before the
 * send, or the connection would be refused.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Allanor.WaveManager.Communication.Services.EmailServices;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Xunit;

namespace Allanor.WaveManager.Tests.Communication;

public class EmailServiceTests
{
    /// <summary>SMTP sink: accepts one session (EHLO, AUTH PLAIN, MAIL, RCPT, DATA, QUIT) and returns what it was told.</summary>
    private static async Task<string> ReceiveOneMailAsync(TcpListener listener)
    {
        using var client = await listener.AcceptTcpClientAsync();
        using var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
        var session = new StringBuilder();
        bool inData = false, inAuth = false;
        await writer.WriteLineAsync("220 sink");
        for (string line; (line = await reader.ReadLineAsync()) != null;)
        {
            session.AppendLine(line);
            // Replies are chosen per line. Inside DATA only the lone dot gets an answer. Both the
            // line after a bare AUTH PLAIN (the credential) and AUTH PLAIN with inline credentials
            // get 235. EHLO gets a two-line reply announcing AUTH PLAIN.
            string reply = inData ? (line == "." ? "250 queued" : null)
                : inAuth || line.StartsWith("AUTH PLAIN ") ? "235 authenticated"
                : line == "AUTH PLAIN" ? "334 "
                : line.StartsWith("EHLO") ? "250-sink\r\n250 AUTH PLAIN"
                : line == "DATA" ? "354 go on"
                : line == "QUIT" ? "221 bye" : "250 ok";
            inAuth = line == "AUTH PLAIN";
            inData = line == "DATA" || (inData && line != ".");
            if (reply != null)
                await writer.WriteLineAsync(reply);
            if (line == "QUIT")
                break;
        }
        return session.ToString();
    }

    [Fact]
    public async Task MailIsSentThroughTheConfiguredServer()
    {
        var listener = new TcpListener(IPAddress.Parse(LaunchSettingService.GetSmtpMailServer()), LaunchSettingService.GetSmtpMailPort());
        listener.Start();
        Task<string> session = ReceiveOneMailAsync(listener);

        var (hasEmailBeenSent, response) = await new EmailService().TryToSendEmailAsync("admin@localhost", "Alarm raised", "<b>AP1</b> is down", true);

        Assert.True(hasEmailBeenSent, response);
        // WaitAsync bounds the wait to ten seconds and throws TimeoutException if the client never
        // sends QUIT.
        string received = await session.WaitAsync(TimeSpan.FromSeconds(10));
        listener.Stop();
        Assert.Contains("RCPT TO:<admin@localhost>", received);
        Assert.Contains("Subject: Alarm raised", received);
        Assert.Contains("<b>AP1</b> is down", received);
    }
}
