// A stand-in for an SMTP server, because no mail server can be had here. It accepts the SMTP dialogue
// System.Net.Mail.SmtpClient speaks (EHLO/HELO, MAIL, RCPT, DATA, RSET, NOOP, QUIT) on one port of this
// machine and stores each mail it receives as a file <folder>/<time>-<id>.eml (the message as sent, with
// X-Envelope-From/X-Envelope-To lines on top). No authentication, no TLS, no relaying.
//   mono SmtpStub.exe [port=2525] [folder=Mails]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Evvilix.Stubs.Smtp
{
    public sealed class SmtpStub : IDisposable
    {
        private readonly TcpListener m_listener;
        private readonly string m_folder;
        private volatile bool m_stopped;

        public SmtpStub(int port, string folder)
        {
            m_folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(m_folder);
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "SmtpStub" }.Start();
        }

        public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;

        public string Folder => m_folder;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 2525;
            string folder = args.Length > 1 ? args[1] : "Mails";
            using (var stub = new SmtpStub(port, folder))
            {
                Console.WriteLine("SMTP stand-in on 127.0.0.1:{0}, mails to {1}", stub.Port, stub.Folder);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void AcceptLoop()
        {
            while (!m_stopped)
            {
                TcpClient client;
                try { client = m_listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                new Thread(() => Session(client)) { IsBackground = true }.Start();
            }
        }

        private void Session(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                string from = null;
                var to = new List<string>();
                writer.WriteLine("220 localhost SMTP stand-in ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first four characters are compared, so a line such as MAILX is
                    // taken as MAIL, whereas an SMTP server answers an unrecognized command with
                    // 500.
                    string verb = (line.Length >= 4 ? line.Substring(0, 4) : line).ToUpperInvariant();
                    switch (verb)
                    {
                        case "EHLO":
                        case "HELO":
                            // EHLO gets no extension lines here, where an ESMTP server lists the
                            // extensions it supports, so a client can use none of them (no
                            // STARTTLS, AUTH or SIZE).
                            writer.WriteLine("250 localhost");
                            break;
                        case "MAIL":
                            from = Argument(line);
                            to.Clear();
                            writer.WriteLine("250 OK");
                            break;
                        case "RCPT":
                            if (from == null) { writer.WriteLine("503 MAIL first"); break; }
                            to.Add(Argument(line));
                            writer.WriteLine("250 OK");
                            break;
                        case "DATA":
                            if (to.Count == 0) { writer.WriteLine("503 RCPT first"); break; }
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            Store(from, to, ReadData(reader));
                            from = null;
                            to.Clear();
                            writer.WriteLine("250 OK stored");
                            break;
                        case "RSET":
                            from = null;
                            to.Clear();
                            writer.WriteLine("250 OK");
                            break;
                        case "NOOP":
                            writer.WriteLine("250 OK");
                            break;
                        case "QUIT":
                            writer.WriteLine("221 Bye");
                            return;
                        default:
                            writer.WriteLine("502 Command not implemented");
                            break;
                    }
                }
            }
        }

        // "MAIL FROM:<a@b>" gives "a@b".
        private static string Argument(string line)
        {
            int colon = line.IndexOf(':');
            string value = colon < 0 ? string.Empty : line.Substring(colon + 1).Trim();
            int space = value.IndexOf(' ');
            if (space > 0) value = value.Substring(0, space);
            return value.Trim('<', '>');
        }

        // Lines up to the lone ".", with the leading dot of dot-stuffed lines removed.
        private static string ReadData(StreamReader reader)
        {
            var data = new StringBuilder();
            string line;
            while ((line = reader.ReadLine()) != null && line != ".")
                data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
            return data.ToString();
        }

        private void Store(string from, List<string> to, string data)
        {
            string name = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".eml";
            string text = "X-Envelope-From: " + from + "\r\nX-Envelope-To: " + string.Join(", ", to) + "\r\n" + data;
            string temp = Path.Combine(m_folder, name + ".tmp");
            File.WriteAllText(temp, text, Encoding.ASCII);
            File.Move(temp, Path.Combine(m_folder, name));
        }

        public void Dispose()
        {
            m_stopped = true;
            m_listener.Stop();
        }
    }
}
