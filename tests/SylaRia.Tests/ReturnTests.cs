/*
 * Covers returns against earlier purchases, which hand back the written-off points and take back
 * accrued ones in proportion to the returned share. It also covers returns of a purchase made on
 * another POS, found only when the original POS ID is given.
 */
using System;
using Xunit;

namespace SylaRia.Tests
{
    public class ReturnTests
    {
        const string Card = "2559000000001";

        [Fact]
        public void ReturnTakesBackAccrualInProportion()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                lc.GetMaxDiscount(Card, "R1", 500m);
                lc.Cheque(100m);
                // Returning 250 of a 500 purchase that wrote off 100 and accrued 20 gives back 50
                // and takes 10: 920 + 50 − 10 = 960.
                Assert.Equal(10m, lc.GoodsReturn(Card, "V1", 250m, "R1", DateTime.Now));
                Assert.Equal(10m, lc.GetPointsRet());
                Assert.Equal(960m, pos.Balance(Card));
                Assert.Equal(200, lc.GoodsReturn100(Card, "V2", 5000, "R1", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss")));
                Assert.Equal(2m, lc.Refund(Card, "V3", "R1", DateTime.Now, 50m, ""));
                Assert.Equal(200, lc.Refund100(Card, "V4", "R1", DateTime.Now, 5000, ""));
                Assert.Equal(2m, lc.GoodsReturnItems(Card, "V5", "R1", DateTime.Now, PurchaseTests.Items(lc, 50m, 0m)));
                // Each of the next four 50 returns takes 2 and gives back 10, so the balance is
                // 960 + 4 × 8 = 992.
                Assert.Equal(992m, pos.Balance(Card));
                Assert.Equal(0m, lc.GoodsReturnItemsExt(Card, "V6", "R1", DateTime.Now, new Item[] { lc.CreateItem() }));
                // A receipt that does not exist, or the right receipt with the wrong date, gives
                // -7.
                Assert.Equal(-7m, lc.GoodsReturn(Card, "V7", 10m, "NONE", DateTime.Now));
                Assert.Equal(-7m, lc.GoodsReturn(Card, "V8", 10m, "R1", DateTime.Now.AddDays(-1)));
            }
        }

        [Fact]
        public void ReturnOfAPurchaseMadeOnAnotherPos()
        {
            // The second Pos sends to the first Pos's server under POS ID 2, so its sale is stored
            // there as coming from another POS.
            using (Pos pos = new Pos())
            using (Pos pos2 = new Pos(false, "URL процессинга = http://127.0.0.1:" + pos.Port + "/", "Идентификатор кассы Партнера = 2"))
            {
                pos2.Start().ChequeNo(Card, "P2", 400m);
                SylaRia lc = pos.Start();
                // Without the original POS ID the sale is not found (-7); with "2" each 100 return
                // takes 5 of the 20 accrued on 400.
                Assert.Equal(-7m, lc.GoodsReturnItems(Card, "V1", "P2", DateTime.Now, PurchaseTests.Items(lc, 100m, 0m)));
                Assert.Equal(5m, lc.GoodsReturnItemsDiff(Card, "V1", "P2", DateTime.Now, PurchaseTests.Items(lc, 100m, 0m), "2"));
                Assert.Equal(500, lc.GoodsReturnItemsDiff100(Card, "V2", "P2", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), PurchaseTests.Items(lc, 10000m, 0m), "2"));
                Assert.Equal(500, lc.RefundItems100(Card, "V3", "P2", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), PurchaseTests.Items(lc, 10000m, 0m), "2"));
                Assert.Equal(500, lc.RefundItems100DT(Card, "V4", "P2", DateTime.Now, PurchaseTests.Items(lc, 10000m, 0m), "2"));
                Assert.Equal(0m, lc.RefundItems(Card, "V5", "P2", DateTime.Now, PurchaseTests.Items(lc, 100m, 0m), "2"));
                // Four returns of 5 use up the 20 accrued, so the balance is back at 1000 and
                // RefundItems returns 0.
                Assert.Equal(1000m, pos.Balance(Card));
            }
        }
    }
}
