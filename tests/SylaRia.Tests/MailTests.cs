/*
 * Tests mailing of the log and the answering of mailbox requests against an in-process mail
 * server. WithMail starts the server and trusts its certificate for one test. Request builds raw
 * messages that are put into the POS mailbox before the POS starts. Parse and Gunzip open the
 * replies and their gzip attachments.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using MimeKit;
using Xunit;

namespace SylaRia.Tests
{
    public class MailTests
    {
        /// <summary>
        /// Switches on log mailing and sets the SMTP server, the POS account and its password, the
        /// default recipient and a mailbox check every 5 s. The accounts match those WithMail
        /// creates.
        /// </summary>
        static readonly string[] Settings =
        {
            "Отправлять лог на E-mail = ДА",
            "SMTP Server = mail.test",
            "Email торговой точки = pos@mail.test",
            "Проль E-mail торговой точки = pospass",
            "E-mail для отправки по умолчанию = service@mail.test",
            "Интервал проверки почты, сек. = 5",
        };

        /// <summary>
        /// Runs the test with the mail stand-in on ports 587 and 110, its certificate trusted.
        /// </summary>
        static void WithMail(Action<Mail.MailServer> test)
        {
            // Accounts are given as address:password; the POS account's password must equal the
            // one in Settings.
            Mail.MailServer mail = new Mail.MailServer("pos@mail.test:pospass", "service@mail.test:x", "admin@mail.test:x");
            mail.Start(587, 110);
            // The callback is process-wide. It accepts only the server's own certificate, compared
            // by hash, and finally resets it to null so that later tests don't inherit it.
            ServicePointManager.ServerCertificateValidationCallback =
                (s, cert, chain, errors) => cert != null && cert.GetCertHashString() == mail.Certificate.GetCertHashString();
            try
            {
                test(mail);
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
                mail.Stop();
            }
        }

        static MimeMessage Parse(string raw)
        {
            return MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(raw)));
        }

        /// <summary>
        /// First undoes the MIME transfer encoding into memory, then rewinds and gzip-decompresses
        /// the result as text.
        /// </summary>
        static string Gunzip(MimePart part)
        {
            MemoryStream ms = new MemoryStream();
            part.Content.DecodeTo(ms);
            ms.Position = 0;
            using (StreamReader sr = new StreamReader(new GZipStream(ms, CompressionMode.Decompress)))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// The subject carries the POS id the request is meant for. The body is the command, sent
        /// as 8-bit UTF-8 plain text.
        /// </summary>
        static string Request(string subject, string body, string from = "admin@mail.test")
        {
            return "From: " + from + "\r\nTo: pos@mail.test\r\nSubject: " + subject +
                "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n" + body + "\r\n";
        }

        [Fact]
        public void ArchivedLogGoesToTheDefaultAddress()
        {
            WithMail(mail =>
            {
                using (Pos pos = new Pos(false, Settings))
                {
                    DateTime yesterday = DateTime.Now.AddDays(-1);
                    File.WriteAllText(pos.LogFile, "yesterday's log\r\n");
                    // The attachment is expected to be named by the date of this last write time.
                    File.SetLastWriteTime(pos.LogFile, yesterday);
                    pos.Start();
                    // There is no polling here: Start returns only after waiting for the queue
                    // thread, and the message is expected by then.
                    MimeMessage m = Parse(mail.Mailbox("service@mail.test").Single());
                    Assert.Equal("Log 1.1.1", m.Subject);
                    MimePart gz = m.Attachments.OfType<MimePart>().Single();
                    Assert.Equal(yesterday.ToString("yyyy-MM-dd") + ".gz", gz.FileName);
                    Assert.Equal("yesterday's log\r\n", Gunzip(gz));
                }
            });
        }

        [Fact]
        public void MailboxRequestsAreAnswered()
        {
            WithMail(mail =>
            {
                // Another POS id than the other test's, whose mailbox check goes on after its end.
                using (Pos pos = new Pos(false, Settings.Concat(new[] { "Идентификатор кассы Партнера = 3" }).ToArray()))
                {
                    // An older log is placed under Log, named by its date, for the dated Get Log
                    // request.
                    string date = DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd");
                    Directory.CreateDirectory(Path.Combine(pos.Dir, "Log"));
                    File.WriteAllText(Path.Combine(pos.Dir, "Log", date + ".log"), "old log\r\n");
                    // Five requests wait before Start: two log requests and two settings changes
                    // addressed to 1.1.3, which matches this POS's ids as 1.1.1 matches the
                    // defaults, and one addressed to 9.9.9.
                    mail.Deliver("pos@mail.test", Request("1.1.3", "Get Log"));
                    mail.Deliver("pos@mail.test", Request("1.1.3", "Get Log " + date));
                    mail.Deliver("pos@mail.test", Request("1.1.3", "Set Settings\r\nШирина чека, мм = 80\r\nНаименование торговой точки для чека = Лавка", "service@mail.test"));
                    mail.Deliver("pos@mail.test", Request("1.1.3", "Set Settings\r\nИдентификатор кассы Партнера = 7"));
                    mail.Deliver("pos@mail.test", Request("9.9.9", "Get Log"));
                    pos.Start();
                    // Only the 9.9.9 request is expected to remain once the others are handled;
                    // WaitFor allows up to 30 s.
                    Assert.True(Ftp.WaitFor(() => mail.Mailbox("pos@mail.test").Count == 1));
                    Assert.Equal("9.9.9", Parse(mail.Mailbox("pos@mail.test")[0]).Subject);
                    MimeMessage[] replies = mail.Mailbox("admin@mail.test").Select(Parse).ToArray();
                    // Each log request is answered to its sender: the current log as sylaria.gz
                    // with the start line, and the dated log under its date.
                    Assert.Equal(2, replies.Length);
                    Assert.Contains("Начало работы", Gunzip(replies.Single(r => r.Attachments.Any(a => ((MimePart)a).FileName == "sylaria.gz")).Attachments.OfType<MimePart>().Single()));
                    Assert.Equal("old log\r\n", Gunzip(replies.Single(r => r.Attachments.Any(a => ((MimePart)a).FileName == date + ".gz")).Attachments.OfType<MimePart>().Single()));
                    // The settings request from the default address gets its confirmation there,
                    // and both of its values reach the ini. The POS id stays 3, although the other
                    // request asked for 7.
                    MimeMessage settings = mail.Mailbox("service@mail.test").Select(Parse).Single(r => r.Subject == "Settings 1.1.3");
                    Assert.Contains("Установки применены", settings.TextBody);
                    string ini = File.ReadAllText(pos.IniFile);
                    Assert.Contains("Ширина чека, мм = 80", ini);
                    Assert.Contains("Наименование торговой точки для чека = Лавка", ini);
                    Assert.Contains("Идентификатор кассы Партнера = 3", ini);
                }
            });
        }
    }
}
