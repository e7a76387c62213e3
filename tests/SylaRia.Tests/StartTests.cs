/*
 * Tests startup of SylaRia. Initialize returns -7 when the directory has no ini file. Once an ini
 * exists, starting fills in default settings such as the minimum payment and the EAN13 prefix, and
 * logs the settings with the FTP password shown as asterisks, along with a banner carrying
 * GetVersion. Close adds a shutdown line to the log. A second test checks that a line appended to
 * the ini between two starts is logged as changed.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace SylaRia.Tests
{
    public class StartTests
    {
        [Fact]
        public void InitializeAnswersMinus7WithoutIniAndStartsWithOne()
        {
            using (Pos pos = new Pos(false, "Пароль пользователя FTP = ftp-secret"))
            {
                File.Delete(pos.IniFile);
                // Deleting the ini first is what makes Initialize return -7; the same directory is
                // then reused with a freshly written ini.
                Assert.Equal(-7, new SylaRia().Initialize(pos.Dir));
                File.WriteAllText(pos.IniFile, "URL процессинга = http://127.0.0.1:" + pos.Port + "/\r\nПароль пользователя FTP = ftp-secret\r\n");
                SylaRia lc = pos.Start();
                string ini = File.ReadAllText(pos.IniFile);
                Assert.Contains("Минимальная сумма оплаты покупки, руб. = 1", ini);
                Assert.Contains("Префикс EAN13 со списанием = 2559", ini);
                string log = File.ReadAllText(pos.LogFile);
                Assert.Contains("Параметры настройки в", log);
                Assert.Contains("Пароль пользователя FTP = ***", log);
                Assert.DoesNotContain("ftp-secret", log);
                Assert.Contains("Начало работы SylaRia в." + lc.GetVersion(), log);
                lc.Close();
                pos.Lc = null;
                Assert.Contains("Завершение работы", File.ReadAllText(pos.LogFile));
                File.WriteAllText(pos.IniFile, "URL процессинга = http://127.0.0.1/\r\n");
                pos.Start();
            }
        }

        [Fact]
        public void ChangedIniIsLoggedAsChanged()
        {
            using (Pos pos = new Pos(false))
            {
                // The first start and close leave an ini on disk, so the line appended next is a
                // difference the second start reports.
                pos.Start().Close();
                File.AppendAllText(pos.IniFile, "Ширина чека, мм = 80\r\n");
                pos.Start();
                Assert.Contains("изменены:", File.ReadAllText(pos.LogFile));
            }
        }
    }
}
