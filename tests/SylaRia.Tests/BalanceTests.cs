/*
 * Balance queries on the running processing: one card read through each balance call, the codes
 * Execute returns, and how a lost link or a wrong password looks to the caller.
 */
using Xunit;

namespace SylaRia.Tests
{
    public class BalanceTests
    {
        const string Card = "2559000000001";

        [Fact]
        public void BalanceOfAKnownCard()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                Assert.Equal(1000m, lc.GetBalance(Card));
                // 1000 points read as 100000 hundredths.
                Assert.Equal(100000, lc.GetBalance100(Card));
                Assert.Equal(1000m, lc.Balance(Card));
                Assert.Equal(1000m, lc.GetBalanceMS(Card));
                Assert.Equal("Баланс карты, баллов: 1000", lc.GetMessage());
                Assert.Equal(100000, lc.GetBalanceMS100(Card));
                Assert.True(lc.GetOnline());
                Assert.True(lc.IsCardActive());
                Assert.Equal(Card, lc.GetCardEAN13());
                Assert.Equal("1000.00", lc.GetBalanceForPrint());
            }
        }

        [Fact]
        public void UnknownBlockedAndUnregisteredPos()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                // -6 is Execute's answer when FindCard finds nothing, and -1 its answer for an
                // inactive card; GetOnline stays true, which tells this -1 apart from the -1 of a
                // lost link.
                Assert.Equal(-6m, lc.GetBalance("2559000000094"));
                Assert.Equal(-1m, lc.GetBalance("2559000000025"));
                Assert.False(lc.IsCardActive());
                Assert.True(lc.GetOnline());
            }
            // The setting moves this till to POS 9, a triple the processing does not list, so
            // Execute answers -2.
            using (Pos pos = new Pos("Идентификатор кассы Партнера = 9"))
            {
                Assert.Equal(-2m, pos.Start().GetBalance(Card));
            }
        }

        [Fact]
        public void NoLinkAnswersMinus1AndOffline()
        {
            using (Pos pos = new Pos(false))
            {
                SylaRia lc = pos.Start();
                Assert.Equal(-1, lc.GetBalance100(Card));
                Assert.False(lc.GetOnline());
                Assert.True(lc.IsCardActive());
            }
        }

        [Fact]
        public void WrongCredentialsAreNoLink()
        {
            // A wrong password gets 401 from Answer, which the caller treats as no link: -1 and
            // offline.
            using (Pos pos = new Pos("Пароль пользователя на процессинге = wrong"))
            {
                SylaRia lc = pos.Start();
                Assert.Equal(-1m, lc.GetBalance(Card));
                Assert.False(lc.GetOnline());
            }
        }
    }
}
