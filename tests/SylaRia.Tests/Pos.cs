/*
 * Sets up one test's POS: a fresh temp work directory, a sylaria.ini built from defaults plus the
 * test's settings, and a processing Server loaded from processing.txt on a free port. Start
 * creates and initializes a SylaRia there and waits for its queue thread. Dispose closes it, stops
 * the server and deletes the directory.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace SylaRia.Tests
{
    /// <summary>
    /// A POS work directory with its sylaria.ini, and the processing stand-in it talks to.
    /// </summary>
    public sealed class Pos : IDisposable
    {
        public readonly string Dir;
        public readonly int Port;
        /// <summary>
        /// Not readonly, because ExportFixture.Restart swaps in a new server.
        /// </summary>
        public Processing.Server Server;
        /// <summary>
        /// Set by Start; Dispose closes it only when it is set.
        /// </summary>
        public SylaRia Lc;

        /// <summary>
        /// Starts the server right away; pass false to start it later, as the offline and Export
        /// tests do.
        /// </summary>
        public Pos(params string[] settings) : this(true, settings) { }

        public Pos(bool bServer, params string[] settings)
        {
            Dir = Path.Combine(Path.GetTempPath(), "sylaria-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Port = FreePort();
            string[] lines =
            {
                "URL процессинга = http://127.0.0.1:" + Port + "/",
                "Пароль пользователя на процессинге = secret",
                "Идентификатор юридического лица Партнера = 1",
                "Идентификатор торговой точки Партнера = 1",
                "Идентификатор кассы Партнера = 1",
                "Время ожидания ответа процессинга, сек. = 5",
                "Адрес FTP для автообновления и передачи логов = ftp://127.0.0.1:1",
            };
            StringBuilder sb = new StringBuilder();
            foreach (string s in lines)
            {
                // A default line is dropped when a given setting has the same text before its '=',
                // spaces included. So a given cash desk id line replaces the default one, and the
                // given settings follow the remaining defaults in their order.
                if (Array.Find(settings, x => x.Split('=')[0] == s.Split('=')[0]) == null)
                {
                    sb.AppendLine(s);
                }
            }
            foreach (string s in settings)
            {
                sb.AppendLine(s);
            }
            File.WriteAllText(IniFile, sb.ToString());
            Server = new Processing.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "processing.txt"));
            if (bServer)
            {
                Server.Start(Port);
            }
        }

        public string IniFile { get { return Path.Combine(Dir, "sylaria.ini"); } }
        public string LogFile { get { return Path.Combine(Dir, "sylaria.log"); } }

        public SylaRia Start()
        {
            Lc = new SylaRia();
            // A non-zero Initialize result aborts the test before any waiting.
            if (Lc.Initialize(Dir) != 0)
            {
                throw new InvalidOperationException("Initialize failed");
            }
            AwaitStart(Lc);
            return Lc;
        }

        /// <summary>
        /// Waits for the queue thread's start (update check, first queue sending), so that no
        /// test closes it in the middle: Close aborts it, and an abort inside the log's mutex or a
        /// socket call breaks the later tests of this process.
        /// </summary>
        public static void AwaitStart(SylaRia lc)
        {
            ((Thread)typeof(SylaRia).GetField("trd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lc)).Join(30000);
        }

        /// <summary>
        /// Reads the balance straight from the server's card, not through SylaRia.
        /// </summary>
        public decimal Balance(string card)
        {
            return Server.FindCard(card).Balance;
        }

        /// <summary>
        /// Lets the OS pick a free loopback port, then releases it so the server can bind it.
        /// </summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            if (Lc != null)
            {
                Lc.Close();
            }
            // Failures to stop the server or to delete the directory are ignored, so neither keeps
            // the rest of Dispose from running.
            try
            {
                Server.Stop();
            }
            catch
            {
            }
            try
            {
                Directory.Delete(Dir, true);
            }
            catch
            {
            }
        }
    }
}
