/*
 * RunAsync accepts clients until the token is cancelled and starts ServeAsync for each client
 * without awaiting it, so several sessions can run at once. Every session appends to _messages
 * under a lock. Messages returns a copy taken under the same lock, so callers can enumerate it
 * while sessions keep adding.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Allanor.WaveManager.Tests.Worker;

/// <summary>
/// SMTP sink on the LaunchSettings SmtpSettings address (127.0.0.1:2525): accepts any login and keeps the messages it gets.
/// </summary>
public sealed class SmtpSink(int port = 2525)
{
    private readonly List<string> _messages = [];

    public List<string> Messages { get { lock (_messages) return [.. _messages]; } }

    public async Task RunAsync(CancellationToken stop)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        // The pending accept also takes the token, so cancellation ends RunAsync through that
        // accept throwing rather than through the while condition.
        stop.Register(listener.Stop);
        while (!stop.IsCancellationRequested)
            _ = ServeAsync(await listener.AcceptTcpClientAsync(stop));
    }

    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
            var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            await writer.WriteLineAsync("220 sink");
            for (string line; (line = await reader.ReadLineAsync()) != null;)
            {
                // Commands are matched on their first word, upper-cased, so lower-case clients
                // work too; MAIL, RCPT and any other unknown command get a plain "250 ok".
                string command = line.Split(' ')[0].ToUpperInvariant();
                if (command == "EHLO")
                    await writer.WriteAsync("250-sink\r\n250 AUTH PLAIN\r\n");
                else if (command == "AUTH")
                {
                    // AUTH PLAIN with or without its initial response.
                    if (line.Split(' ').Length < 3)
                    {
                        await writer.WriteLineAsync("334 ");
                        await reader.ReadLineAsync();
                    }
                    await writer.WriteLineAsync("235 accepted");
                }
                else if (command == "DATA")
                {
                    await writer.WriteLineAsync("354 end with .");
                    var message = new StringBuilder();
                    // Reading stops at a line that is exactly "." or when the client disconnects,
                    // and the message is stored in either case.
                    for (string data; (data = await reader.ReadLineAsync()) != null && data != ".";)
                        message.AppendLine(data);
                    lock (_messages)
                        _messages.Add(message.ToString());
                    await writer.WriteLineAsync("250 queued");
                }
                else if (command == "QUIT")
                {
                    // Returning leaves the using block, which closes the connection.
                    await writer.WriteLineAsync("221 bye");
                    return;
                }
                else
                    await writer.WriteLineAsync("250 ok");
            }
        }
    }
}
