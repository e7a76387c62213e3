/*
 * Runs a local FTP server as a child python3 process for tests that need one. It provides the ini
 * lines that point at the server and a polling helper. The constructor returns only once the port
 * accepts a TCP connection, so the settings work right away. Dispose kills the process and deletes
 * the served folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SylaRia.Tests
{
    /// <summary>
    /// An FTP server on 127.0.0.1 (Debian's python3-pyftpdlib) serving a temporary folder.
    /// </summary>
    public sealed class Ftp : IDisposable
    {
        /// <summary>
        /// Unique per instance, so servers that run at the same time do not share files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = Pos.FreePort();
        readonly Process process;

        public Ftp()
        {
            Directory.CreateDirectory(Root);
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p " + Port + " -w -u ftpuser -P ftppass -d " + Root)
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // Both output streams are read asynchronously, with stderr lines dropped, so the
            // redirected pipes cannot fill up and block the child process.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            Stopwatch sw = Stopwatch.StartNew();
            // Polls every 100 ms for up to 10 s; a refused connection means the server is not
            // listening yet.
            while (sw.ElapsedMilliseconds < 10000)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("FTP server did not start");
        }

        /// <summary>
        /// A new array on every read, pointing the POS at this server with its user and password.
        /// </summary>
        public string[] Settings
        {
            get
            {
                return new[]
                {
                    "Адрес FTP для автообновления и передачи логов = ftp://127.0.0.1:" + Port,
                    "Имя пользователя FTP = ftpuser",
                    "Пароль пользователя FTP = ftppass",
                };
            }
        }

        /// <summary>
        /// Polls every 100 ms for up to 30 s, then evaluates done() once more, so a condition met
        /// at the deadline still counts.
        /// </summary>
        public static bool WaitFor(Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(100);
            }
            return done();
        }

        public void Dispose()
        {
            // Kill throws if the process has already exited. Such errors are ignored so that the
            // folder is still deleted.
            try
            {
                process.Kill();
                process.WaitForExit();
            }
            catch
            {
            }
            Directory.Delete(Root, true);
        }
    }
}
