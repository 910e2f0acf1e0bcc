// Stand-in for the SMTP server: a TcpListener on 127.0.0.1 speaking enough SMTP for MailKit (EHLO/HELO,
// MAIL FROM, RCPT TO, DATA, RSET, NOOP, QUIT; no TLS, no authentication). Each message received is kept,
// with its sender, recipients and raw data, in Messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Server
{
    public sealed class SmtpSink : IDisposable
    {
        public sealed class Message
        {
            public string From;
            public List<string> To = new List<string>();
            public string Data;
        }

        readonly TcpListener listener;
        readonly List<Message> messages = new List<Message>();

        /// <summary>Listens on 127.0.0.1 at port (0: a free port, see Port).</summary>
        public SmtpSink(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>The messages received so far.</summary>
        public Message[] Messages { get { lock (messages) return messages.ToArray(); } }

        void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Session(client));
            }
        }

        void Session(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
            {
                try
                {
                    writer.WriteLine("220 127.0.0.1 SMTP stand-in ready");
                    var current = new Message();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Unlike a server that keeps RFC 5321, commands are matched on their first
                        // four letters and never checked for order: RCPT before MAIL, or DATA with
                        // no recipient, goes ahead instead of getting 503, and any recipient is
                        // accepted.
                        string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                        // The SIZE limit offered here is never enforced, unlike RFC 1870: a larger
                        // message is still kept.
                        if (command == "EHLO") { writer.WriteLine("250-127.0.0.1"); writer.WriteLine("250-8BITMIME"); writer.WriteLine("250 SIZE 52428800"); }
                        else if (command == "HELO" || command == "NOOP") writer.WriteLine("250 OK");
                        else if (command == "RSET") { current = new Message(); writer.WriteLine("250 OK"); }
                        else if (command == "MAIL") { current = new Message { From = Address(line) }; writer.WriteLine("250 OK"); }
                        else if (command == "RCPT") { current.To.Add(Address(line)); writer.WriteLine("250 OK"); }
                        else if (command == "DATA")
                        {
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            var data = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                            current.Data = data.ToString();
                            lock (messages) messages.Add(current);
                            current = new Message();
                            writer.WriteLine("250 OK: queued");
                        }
                        else if (command == "QUIT") { writer.WriteLine("221 Bye"); return; }
                        else writer.WriteLine("502 Command not implemented");
                    }
                }
                catch (IOException) { }
            }
        }

        static string Address(string line)
        {
            int start = line.IndexOf('<'), end = line.IndexOf('>');
            return start >= 0 && end > start ? line.Substring(start + 1, end - start - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        public void Dispose() => listener.Stop();
    }
}
