/*
 * Checks purchase calls that only accrue points and never write any off, in both whole-point and
 * hundredths forms, and that a discounted line accrues on its discounted sum. Item lists come from
 * PurchaseTests.Items, and every accrual asserted is 5% of the sum paid.
 */
using Xunit;

namespace SylaRia.Tests
{
    public class PurchaseNoWriteoffTests
    {
        const string Card = "2559000000001";

        [Fact]
        public void PurchasesWithoutWriteoffAccrueOnly()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                // Two lines of 100 accrue 10 points.
                Assert.Equal(0m, lc.DoPurchase(Card, "1", PurchaseTests.Items(lc, 100m, 0m, 100m, 0m)));
                Assert.Equal(10m, lc.GetPoints());
                Assert.Equal(0, lc.DoPurchase100(Card, "2", PurchaseTests.Items(lc, 10000m, 0m)));
                Assert.Equal(0, lc.DoPuschase100(Card, "3", PurchaseTests.Items(lc, 10000m, 0m)));
                // GetPoints100 reports only the latest purchase: 5% of 100 is 500 hundredths.
                Assert.Equal(500, lc.GetPoints100());
                Assert.Equal(0m, lc.ChequeNo(Card, "4", 100m));
                Item it = lc.CreateItem();
                it.Summ = 100m;
                Assert.Equal(0m, lc.ChequeItems(Card, "5", "no", new[] { it }));
                // Six accruals of 5, 5, 5, 5 and the earlier 10 bring the card from 1000 to 1030.
                Assert.Equal(1030m, pos.Balance(Card));
                // ChequeMax writes off the full 99 allowed on 100 and accrues 5% of the remaining
                // 1: 1030 − 99 + 0.05 = 931.05.
                Assert.Equal(99m, lc.ChequeMax(Card, "6", 100m));
                Assert.Equal(0.05m, lc.GetPoints());
                Assert.Equal(931.05m, pos.Balance(Card));
            }
        }

        [Fact]
        public void DiscountedLinesInHundredthsCostTheirDiscountedSum()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                SylaRia.ArrayItems ai = PurchaseTests.Items(lc, 20000m, 0m);
                // Setting SummDiscounted to 18000 or Discount to 1000 on a 20000 line yields the
                // same 900 hundredths, 5% of 180.
                ai.GetItemAt(0).SummDiscounted = 18000;
                Assert.Equal(0, lc.DoPurchase100(Card, "1", ai));
                Assert.Equal(900, lc.GetPoints100());
                ai = PurchaseTests.Items(lc, 20000m, 0m);
                ai.GetItemAt(0).Discount = 1000;
                Assert.Equal(0, lc.DoPuschase100(Card, "2", ai));
                Assert.Equal(900, lc.GetPoints100());
                ai = PurchaseTests.Items(lc, 20000m, 0m);
                ai.GetItemAt(0).SummDiscounted = 18000;
                SylaRia.POSServ p = SeveralPosTests.Pos(lc, "2");
                // The per-POS overload, with a POSServ from SeveralPosTests.Pos, gives the same
                // result.
                Assert.Equal(0, lc.DoPurchase100_2(Card, "3", ai, p));
                Assert.Equal(900, lc.GetPoints100_2(p));
            }
        }
    }
}
