using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace AT.Helpers.Stubs
{
    /// <summary>
    /// The mail server's SMTP: EHLO, STARTTLS, AUTH (any credentials), MAIL, RCPT, DATA, QUIT.
    /// Each message is written as it came, after its envelope's sender and recipients, to a file in the mail folder.
    /// </summary>
    public static class Smtp
    {
        public static void Listen(int port, X509Certificate2 certificate, string mailFolder)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client, certificate, mailFolder));
                }
            });
        }

        private static StreamWriter LineWriter(Stream stream)
        {
            return new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
        }

        private static async Task Serve(TcpClient client, X509Certificate2 certificate, string mailFolder)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                var reader = new StreamReader(stream);
                var writer = LineWriter(stream);
                await writer.WriteLineAsync("220 smtp.gmail.com ESMTP stand-in");
                var envelope = new List<string>();
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    var words = line.Split(' ');
                    switch (words[0].ToUpperInvariant())
                    {
                        case "EHLO":
                        case "HELO":
                            await writer.WriteLineAsync("250-smtp.gmail.com\r\n250-STARTTLS\r\n250 AUTH LOGIN PLAIN");
                            break;
                        case "STARTTLS":
                            await writer.WriteLineAsync("220 2.0.0 Ready to start TLS");
                            var tls = new SslStream(stream);
                            await tls.AuthenticateAsServerAsync(certificate);
                            stream = tls;
                            reader = new StreamReader(stream);
                            writer = LineWriter(stream);
                            break;
                        case "AUTH":
                            // Whatever lines follow AUTH are read and dropped, and 235 is always
                            // sent, so any user name and password pass. Gmail instead checks them
                            // and refuses bad ones with a 535 reply.
                            var challenges = words[1].ToUpperInvariant() == "LOGIN" ? new[] { "VXNlcm5hbWU6", "UGFzc3dvcmQ6" } : new[] { "" };
                            foreach (var challenge in challenges.Skip(words.Length - 2))
                            {
                                await writer.WriteLineAsync("334 " + challenge);
                                await reader.ReadLineAsync();
                            }
                            await writer.WriteLineAsync("235 2.7.0 Accepted");
                            break;
                        case "MAIL":
                            envelope.Clear();
                            envelope.Add("X-Envelope-From: " + line.Split(':', 2)[1].Trim());
                            await writer.WriteLineAsync("250 2.1.0 OK");
                            break;
                        case "RCPT":
                            envelope.Add("X-Envelope-To: " + line.Split(':', 2)[1].Trim());
                            await writer.WriteLineAsync("250 2.1.5 OK");
                            break;
                        case "DATA":
                            await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                            var message = new List<string>(envelope);
                            while ((line = await reader.ReadLineAsync()) != ".")
                            {
                                message.Add(line.StartsWith('.') ? line.Substring(1) : line);
                            }
                            Directory.CreateDirectory(mailFolder);
                            // The message is only stored as a file here, while Gmail relays it to
                            // the envelope's recipients.
                            await File.WriteAllLinesAsync(Path.Combine(mailFolder, Guid.NewGuid() + ".eml"), message);
                            await writer.WriteLineAsync("250 2.0.0 OK");
                            break;
                        case "QUIT":
                            await writer.WriteLineAsync("221 2.0.0 Bye");
                            return;
                        default:
                            await writer.WriteLineAsync("250 OK");
                            break;
                    }
                }
            }
        }
    }
}
