/*
 * Checks that a purchase made while the server is down is queued and then sent once the server
 * starts.
 */
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace SylaRia.Tests
{
    public class OfflineTests
    {
        const string Card = "2559000000001";

        [Fact]
        public void OfflinePurchaseIsQueuedAndSentOnceTheProcessingAnswers()
        {
            // Pos(false, ...) leaves the server stopped. Offline accrual is set to 2 percent, and
            // saved operations are resent every 0.01 minutes.
            using (Pos pos = new Pos(false, "Процент начисления в offline = 2", "Период отправки сохраненных операций на процессинг, мин. = 0.01"))
            {
                SylaRia lc = pos.Start();
                Assert.Equal(-1m, lc.GetMaxDiscount(Card, "O1", 200m));
                Assert.Equal(-5m, lc.Cheque(10m));
                Assert.Equal(0m, lc.Cheque(0m));
                Assert.False(lc.GetOnline());
                // 4 points is 2 percent of 200, computed locally.
                Assert.Equal(4m, lc.GetPoints());
                Assert.Equal(1, lc.Queue());
                pos.Server.Start(pos.Port);
                Stopwatch sw = Stopwatch.StartNew();
                // Polls every 200 ms for up to 30 s until the queue is empty.
                while (lc.Queue() > 0 && sw.ElapsedMilliseconds < 30000)
                {
                    Thread.Sleep(200);
                }
                Assert.Equal(0, lc.Queue());
                // 1010 fits the server accruing 10 on 200, not the 4 computed offline.
                Assert.Equal(1010m, pos.Balance(Card));
            }
        }
    }
}
