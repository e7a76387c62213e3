/*
 * A write-off spread over cheque items: PreGetBonusByItems gives the split before the cheque,
 * GetBonusByItems after it.
 */
using Xunit;

namespace SylaRia.Tests
{
    public class BonusByItemsTests
    {
        const string Card = "2559000000001";

        [Fact]
        public void WriteoffIsSplitOverTheItems()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                lc.GetMaxDiscountItems(Card, "1", PurchaseTests.Items(lc, 100m, 50m, 200m, 100m));
                SylaRia.ArrayItems pre = (SylaRia.ArrayItems)lc.PreGetBonusByItems(60m);
                // The two items share the write-off 1:2, the ratio of their sums (the second is
                // 20000 hundredths, 200.00): 60 becomes 20 and 40, and 100 becomes 33.33 and
                // 66.67, which still add up to 100.
                Assert.Equal(20m, pre.GetItemAt(0).PaidByBonus);
                Assert.Equal(40m, pre.GetItemAt(1).PaidByBonus);
                lc.Cheque(100m);
                SylaRia.ArrayItems ai = (SylaRia.ArrayItems)lc.GetBonusByItems();
                Assert.Equal(2, ai.GetCount());
                Assert.Equal(33.33m, ai.GetItemAt(0).PaidByBonus);
                Assert.Equal(66.67m, ai.GetItemAt(1).PaidByBonus);
                SylaRia.ArrayItems100 ai100 = (SylaRia.ArrayItems100)lc.GetBonusByItems100();
                Assert.Equal(3333, ai100.GetItemAt(0).PaidByBonus);
                Assert.Equal(20000, ai100.GetItemAt(1).Summ);
                Assert.Contains("Товар 2:", lc.GetPrintItems());
            }
        }
    }
}
