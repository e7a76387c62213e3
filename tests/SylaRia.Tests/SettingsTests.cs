/*
 * Checks typed reads and writes of settings in the Pos folder's ini file, where a value is stored
 * as "name = value" and booleans as ДА or НЕТ.
 */
using System.IO;
using Xunit;

namespace SylaRia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void GetAddParameterReadsIniOrWritesDefault()
        {
            using (Pos pos = new Pos(false, "Процент начисления в offline = 2.5", "Режим RKeeper = 3", "Новые коды ошибок = ДА", "Наименование торговой точки для чека = Лавка"))
            {
                SylaRia lc = pos.Start();
                Assert.Equal(2.5m, lc.GetAddParameter("Процент начисления в offline", 0m));
                Assert.Equal(3, lc.GetAddParameter("Режим RKeeper", 0));
                Assert.True(lc.GetAddParameter("Новые коды ошибок", false));
                Assert.Equal("Лавка", lc.GetAddParameter("Наименование торговой точки для чека", "x"));
                // A name missing from the file returns the default and writes it to the file, so
                // the plain GetParameter then finds it; a name never written gives "".
                Assert.Equal("сорок", lc.GetAddParameter("Новый параметр", "сорок"));
                Assert.Contains("Новый параметр = сорок", File.ReadAllText(pos.IniFile));
                Assert.Equal("сорок", lc.GetParameter("Новый параметр"));
                Assert.Equal("", lc.GetParameter("Нет такого"));
                // Saving false writes НЕТ, and a later read then ignores the true default.
                lc.SetParameter("Новые коды ошибок", false);
                Assert.Contains("Новые коды ошибок = НЕТ", File.ReadAllText(pos.IniFile));
                Assert.False(lc.GetAddParameter("Новые коды ошибок", true));
            }
        }
    }
}
