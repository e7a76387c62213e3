// Stand-in for the shop's mail servers, hosts that can't be had here: SMTP (STARTTLS, then AUTH
// LOGIN or PLAIN) and POP3 (STLS, USER and PASS) on 127.0.0.1, with the mailboxes in memory. Its
// TLS certificate is a self-signed one that openssl makes at the start.
// Usage: Mail.exe ADDRESS:PASSWORD ... (SMTP on port 587, POP3 on port 110)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Mail
{
    public class Program
    {
        public static void Main(string[] args)
        {
            MailServer server = new MailServer(args);
            server.Start(587, 110);
            Console.WriteLine("Mail stand-in: SMTP on 127.0.0.1:587, POP3 on 127.0.0.1:110");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class MailServer
    {
        /// <summary>
        /// Raw messages by the address they were delivered to.
        /// </summary>
        public readonly Dictionary<string, List<string>> Boxes = new Dictionary<string, List<string>>();
        public readonly X509Certificate2 Certificate;
        private readonly Dictionary<string, string> accounts = new Dictionary<string, string>();
        private readonly List<TcpListener> listeners = new List<TcpListener>();

        public MailServer(params string[] addressPasswords)
        {
            foreach (string s in addressPasswords)
            {
                int i = s.IndexOf(':');
                accounts[s.Substring(0, i)] = s.Substring(i + 1);
                Boxes[s.Substring(0, i)] = new List<string>();
            }
            string dir = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            OpenSsl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=mail.test");
            OpenSsl(dir, "pkcs12 -export -inkey key.pem -in cert.pem -out cert.pfx -passout pass:stand-in -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            Certificate = new X509Certificate2(Path.Combine(dir, "cert.pfx"), "stand-in", X509KeyStorageFlags.Exportable);
            Directory.Delete(dir, true);
        }

        private static void OpenSsl(string dir, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("openssl", args);
            psi.WorkingDirectory = dir;
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;
            using (Process p = Process.Start(psi))
            {
                p.StandardError.ReadToEnd();
                p.WaitForExit();
            }
        }

        public void Start(int smtpPort, int pop3Port)
        {
            Listen(smtpPort, Smtp);
            Listen(pop3Port, Pop3);
        }

        public void Stop()
        {
            foreach (TcpListener l in listeners)
            {
                l.Stop();
            }
        }

        public List<string> Mailbox(string address)
        {
            lock (Boxes)
            {
                if (!Boxes.ContainsKey(address))
                {
                    Boxes[address] = new List<string>();
                }
                return new List<string>(Boxes[address]);
            }
        }

        public void Deliver(string address, string message)
        {
            lock (Boxes)
            {
                if (!Boxes.ContainsKey(address))
                {
                    Boxes[address] = new List<string>();
                }
                Boxes[address].Add(message);
            }
        }

        private void Listen(int port, Action<Session> serve)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, port);
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            listeners.Add(l);
            Thread t = new Thread(() =>
            {
                while (true)
                {
                    TcpClient c;
                    try
                    {
                        c = l.AcceptTcpClient();
                    }
                    catch
                    {
                        return;
                    }
                    Thread s = new Thread(() =>
                    {
                        try
                        {
                            using (c)
                            {
                                serve(new Session(c.GetStream(), Certificate));
                            }
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine(e.Message);
                        }
                    });
                    s.IsBackground = true;
                    s.Start();
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// A line-based connection that can switch to TLS.
        /// </summary>
        private class Session
        {
            private Stream stream;
            private StreamReader reader;
            private StreamWriter writer;
            private readonly X509Certificate2 cert;
            public bool Tls;

            public Session(Stream s, X509Certificate2 certificate)
            {
                cert = certificate;
                Open(s);
            }

            private void Open(Stream s)
            {
                stream = s;
                reader = new StreamReader(s, new UTF8Encoding(false));
                writer = new StreamWriter(s, new UTF8Encoding(false));
                writer.NewLine = "\r\n";
                writer.AutoFlush = true;
            }

            public void StartTls()
            {
                SslStream ssl = new SslStream(stream);
                ssl.AuthenticateAsServer(cert);
                Open(ssl);
                Tls = true;
            }

            public string Read()
            {
                return reader.ReadLine();
            }

            public void Write(string line)
            {
                writer.WriteLine(line);
            }
        }

        private bool Login(string user, string password)
        {
            string p;
            return user != null && accounts.TryGetValue(user, out p) && p == password;
        }

        private static string Base64(string s)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }

        private void Smtp(Session s)
        {
            s.Write("220 mail.test ESMTP stand-in");
            bool auth = false;
            string from = null;
            List<string> to = new List<string>();
            string line;
            while ((line = s.Read()) != null)
            {
                string cmd = line.Split(' ')[0].ToUpperInvariant();
                string arg = line.Length > cmd.Length ? line.Substring(cmd.Length + 1) : "";
                if (cmd == "EHLO" || cmd == "HELO")
                {
                    s.Write("250-mail.test");
                    s.Write(s.Tls ? "250-AUTH LOGIN PLAIN" : "250-STARTTLS");
                    s.Write("250 8BITMIME");
                }
                else if (cmd == "STARTTLS" && !s.Tls)
                {
                    s.Write("220 Ready to start TLS");
                    s.StartTls();
                }
                else if (cmd == "AUTH" && s.Tls)
                {
                    string[] a = arg.Split(' ');
                    string user, password;
                    if (a[0].ToUpperInvariant() == "LOGIN")
                    {
                        s.Write("334 VXNlcm5hbWU6");
                        user = Base64(s.Read());
                        s.Write("334 UGFzc3dvcmQ6");
                        password = Base64(s.Read());
                    }
                    else
                    {
                        if (a.Length < 2)
                        {
                            s.Write("334 ");
                        }
                        string[] plain = Base64(a.Length > 1 ? a[1] : s.Read()).Split('\0');
                        user = plain[1];
                        password = plain[2];
                    }
                    auth = Login(user, password);
                    s.Write(auth ? "235 Authenticated" : "535 Authentication failed");
                }
                else if (!auth && (cmd == "MAIL" || cmd == "RCPT" || cmd == "DATA"))
                {
                    s.Write("530 Authentication required");
                }
                else if (cmd == "MAIL")
                {
                    from = Address(arg);
                    to.Clear();
                    s.Write("250 OK");
                }
                else if (cmd == "RCPT")
                {
                    to.Add(Address(arg));
                    s.Write("250 OK");
                }
                else if (cmd == "DATA" && from != null && to.Count > 0)
                {
                    s.Write("354 End data with <CR><LF>.<CR><LF>");
                    StringBuilder sb = new StringBuilder();
                    while ((line = s.Read()) != null && line != ".")
                    {
                        sb.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                    }
                    foreach (string address in to)
                    {
                        Deliver(address, "Return-Path: <" + from + ">\r\n" + sb);
                    }
                    s.Write("250 Queued");
                }
                else if (cmd == "RSET" || cmd == "NOOP")
                {
                    // Standard SMTP RSET drops the sender and recipients; this one only answers
                    // 250 and keeps from and to, so a later DATA still delivers to the earlier
                    // recipients.
                    s.Write("250 OK");
                }
                else if (cmd == "QUIT")
                {
                    s.Write("221 Bye");
                    return;
                }
                else
                {
                    // DATA sent before MAIL or before any RCPT lands here with 502, where a
                    // standard SMTP server answers 503 for a bad command sequence.
                    s.Write("502 Command not implemented");
                }
            }
        }

        private static string Address(string arg)
        {
            int i = arg.IndexOf('<');
            return i < 0 ? arg.Substring(arg.IndexOf(':') + 1).Trim() : arg.Substring(i + 1, arg.IndexOf('>') - i - 1);
        }

        private void Pop3(Session s)
        {
            s.Write("+OK POP3 stand-in ready");
            string user = null;
            List<string> box = null;
            List<int> deleted = new List<int>();
            string line;
            while ((line = s.Read()) != null)
            {
                string[] a = line.Split(' ');
                string cmd = a[0].ToUpperInvariant();
                int n = a.Length > 1 && int.TryParse(a[1], out n) ? n : 0;
                if (cmd == "CAPA")
                {
                    s.Write("+OK Capability list follows");
                    s.Write("USER");
                    s.Write("UIDL");
                    if (!s.Tls)
                    {
                        s.Write("STLS");
                    }
                    s.Write(".");
                }
                else if (cmd == "STLS" && !s.Tls)
                {
                    s.Write("+OK Begin TLS negotiation");
                    s.StartTls();
                }
                else if (cmd == "USER")
                {
                    user = line.Substring(5);
                    s.Write("+OK");
                }
                else if (cmd == "PASS")
                {
                    if (Login(user, line.Substring(5)))
                    {
                        box = Mailbox(user);
                        s.Write("+OK Logged in");
                    }
                    else
                    {
                        s.Write("-ERR Authentication failed");
                    }
                }
                else if (cmd == "QUIT")
                {
                    if (box != null)
                    {
                        lock (Boxes)
                        {
                            foreach (int i in deleted)
                            {
                                Boxes[user].Remove(box[i]);
                            }
                        }
                    }
                    s.Write("+OK Bye");
                    return;
                }
                else if (box == null)
                {
                    s.Write("-ERR Not logged in");
                }
                else if (cmd == "STAT")
                {
                    // Counts and sizes every message, including those marked by DELE in this
                    // session; a standard POP3 server leaves marked messages out.
                    s.Write("+OK " + box.Count + " " + Size(box));
                }
                else if (cmd == "LIST" || cmd == "UIDL")
                {
                    // LIST and UIDL ignore a message-number argument and list every message,
                    // marked ones too, where standard POP3 returns one line for an argument and
                    // skips marked messages; these UIDL ids are positions, so they shift once
                    // earlier messages are removed, unlike the lasting ids POP3 defines.
                    s.Write("+OK");
                    for (int i = 0; i < box.Count; i++)
                    {
                        s.Write((i + 1) + " " + (cmd == "LIST" ? Encoding.UTF8.GetByteCount(box[i]).ToString() : "m" + (i + 1)));
                    }
                    s.Write(".");
                }
                else if (cmd == "RETR" && n >= 1 && n <= box.Count)
                {
                    s.Write("+OK " + Encoding.UTF8.GetByteCount(box[n - 1]) + " octets");
                    foreach (string l in box[n - 1].TrimEnd('\r', '\n').Split(new[] { "\r\n" }, StringSplitOptions.None))
                    {
                        s.Write(l.StartsWith(".") ? "." + l : l);
                    }
                    s.Write(".");
                }
                else if (cmd == "DELE" && n >= 1 && n <= box.Count)
                {
                    // A message already marked can be marked again here, and RETR still returns
                    // it; a standard POP3 server answers both with -ERR.
                    deleted.Add(n - 1);
                    s.Write("+OK Deleted");
                }
                else if (cmd == "NOOP" || cmd == "RSET")
                {
                    if (cmd == "RSET")
                    {
                        deleted.Clear();
                    }
                    s.Write("+OK");
                }
                else
                {
                    s.Write("-ERR Unknown command");
                }
            }
        }

        private static int Size(List<string> box)
        {
            int size = 0;
            foreach (string m in box)
            {
                size += Encoding.UTF8.GetByteCount(m);
            }
            return size;
        }
    }
}
