/*
 * Checks the mode set by "Выводить диалог запроса списания = ДА". With it on, each
 * maximum-discount variant is expected to return -10 on its first call for a card and operation
 * id, and the payable amount on the repeat call. The 2550000000008 card is expected to get a zero
 * limit.
 */
using Xunit;

namespace SylaRia.Tests
{
    public class DialogTests
    {
        const string Card = "2559000000001";

        [Fact]
        public void WriteoffCardGetsTheDialogFirstThenTheAmount()
        {
            using (Pos pos = new Pos("Выводить диалог запроса списания = ДА"))
            {
                SylaRia lc = pos.Start();
                Assert.Equal(-10m, lc.GetMaxDiscount(Card, "1", 100m));
                Assert.Equal(99m, lc.GetMaxDiscount(Card, "1", 100m));
                Assert.Equal(50m, lc.Cheque(50m));
                // The 100 variants take and return hundredths: 10000 gives 9900, which matches 99
                // for 100m above.
                Assert.Equal(-10, lc.GetMaxDiscount100(Card, "2", 10000));
                Assert.Equal(9900, lc.GetMaxDiscount100(Card, "2", 10000));
                Assert.Equal(-10m, lc.GetMaxDiscountItems(Card, "3", PurchaseTests.Items(lc, 100m, 40m)));
                Assert.Equal(60m, lc.GetMaxDiscountItems(Card, "3", PurchaseTests.Items(lc, 100m, 40m)));
                Assert.Equal(-10, lc.GetMaxDiscountItems100(Card, "4", PurchaseTests.Items(lc, 10000m, 4000m)));
                Assert.Equal(6000, lc.GetMaxDiscountItems100(Card, "4", PurchaseTests.Items(lc, 10000m, 4000m)));
            }
        }

        [Fact]
        public void DemoCardGetsNoWriteoffAndAccrualOnly()
        {
            using (Pos pos = new Pos("Выводить диалог запроса списания = ДА"))
            {
                SylaRia lc = pos.Start();
                Assert.Equal(0m, lc.GetMaxDiscount("2550000000008", "1", 100m));
                Assert.Equal(-5m, lc.Cheque(1m));
                Assert.Equal(0m, lc.Cheque(0m));
                // Read straight from the server, so the value shows what the cheques above
                // actually left on the card.
                Assert.Equal(5m, pos.Balance("2550000000008"));
            }
        }
    }
}
