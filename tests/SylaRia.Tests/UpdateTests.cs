/*
 * Starting SylaRia against a local FTP root reads the published SylaRia.inf and compares its first
 * line with GetVersion. The gzipped SylaRia.gz is unpacked into Update only when the published
 * version is newer. The tests also check that a log last written on an earlier day is moved into
 * Log under its date and uploaded gzipped to a folder under Logs on the FTP. Publish lays out the
 * two files the update check reads.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace SylaRia.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Writes the version as the first line of SylaRia.inf and the DLL bytes, gzip-compressed,
        /// as SylaRia.gz under the FTP root's SylaRia folder.
        /// </summary>
        static void Publish(Ftp ftp, string version, byte[] dll)
        {
            string dir = Path.Combine(ftp.Root, "SylaRia");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "SylaRia.inf"), version + "\r\n");
            // The nested usings dispose gz before fs, so the gzip trailer is written before the
            // file is closed.
            using (FileStream fs = File.Create(Path.Combine(dir, "SylaRia.gz")))
            using (GZipStream gz = new GZipStream(fs, CompressionMode.Compress))
            {
                gz.Write(dll, 0, dll.Length);
            }
        }

        [Fact]
        public void NewerVersionIsDownloadedIntoUpdate()
        {
            using (Ftp ftp = new Ftp())
            using (Pos pos = new Pos(false, ftp.Settings))
            {
                // 16 characters repeated 5000 times give an 80,000-byte payload that must survive
                // decompression byte for byte.
                byte[] dll = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("new SylaRia.dll ", 5000)));
                Publish(ftp, "9.9.9.9", dll);
                SylaRia lc = pos.Start();
                Assert.True(lc.IsUpdated());
                Assert.Equal(dll, File.ReadAllBytes(Path.Combine(pos.Dir, "Update", "SylaRia.dll")));
                Assert.Equal("9.9.9.9", File.ReadAllLines(Path.Combine(pos.Dir, "Update", "SylaRia.inf"))[0]);
            }
        }

        [Fact]
        public void SameOrOlderVersionIsNotDownloaded()
        {
            // Covers both a version equal to the running one and an older one, each with a fresh
            // FTP root and directory.
            foreach (string version in new[] { new SylaRia().GetVersion(), "0.9.0.0" })
            {
                using (Ftp ftp = new Ftp())
                using (Pos pos = new Pos(false, ftp.Settings))
                {
                    Publish(ftp, version, new byte[] { 1, 2, 3 });
                    SylaRia lc = pos.Start();
                    // Even without a download, the published SylaRia.inf is still fetched into
                    // Update/New.
                    Assert.True(File.Exists(Path.Combine(pos.Dir, "Update", "New", "SylaRia.inf")));
                    Assert.False(lc.IsUpdated());
                    Assert.False(File.Exists(Path.Combine(pos.Dir, "Update", "SylaRia.dll")));
                }
            }
        }

        [Fact]
        public void OldLogIsArchivedAndUploadedGzipped()
        {
            using (Ftp ftp = new Ftp())
            using (Pos pos = new Pos(false, ftp.Settings.Concat(new[] { "Отправлять лог на FTP = ДА" }).ToArray()))
            {
                DateTime yesterday = DateTime.Now.AddDays(-1);
                string date = yesterday.ToString("yyyy-MM-dd");
                File.WriteAllText(pos.LogFile, "yesterday's log\r\n");
                // Backdating the write time by one day is what makes the start treat this log as
                // old and archive it under that date.
                File.SetLastWriteTime(pos.LogFile, yesterday);
                string logs = Path.Combine(ftp.Root, "SylaRia", "Logs", "127.0.0.1", "1", "1", "1");
                // The upload folder is created beforehand so the gzipped log has a place to land.
                Directory.CreateDirectory(logs);
                pos.Start();
                Assert.Equal("yesterday's log\r\n", File.ReadAllText(Path.Combine(pos.Dir, "Log", date + ".log")));
                Assert.DoesNotContain("yesterday", File.ReadAllText(pos.LogFile));
                using (FileStream fs = File.OpenRead(Path.Combine(logs, date + ".gz")))
                using (StreamReader sr = new StreamReader(new GZipStream(fs, CompressionMode.Decompress)))
                {
                    Assert.Equal("yesterday's log\r\n", sr.ReadToEnd());
                }
                // After the upload, only the plain .log copy stays in the local Log folder.
                Assert.False(File.Exists(Path.Combine(pos.Dir, "Log", date + ".gz")));
            }
        }
    }
}
