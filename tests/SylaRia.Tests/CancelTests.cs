/*
 * Undoing a purchase, first with Cancel on the last cheque, then by transaction ID.
 */
using Xunit;

namespace SylaRia.Tests
{
    public class CancelTests
    {
        const string Card = "2559000000001";

        [Fact]
        public void CancelUndoesThePurchase()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                lc.GetMaxDiscount(Card, "1", 500m);
                lc.Cheque(100m);
                Assert.Equal(920m, pos.Balance(Card));
                // Cancel subtracts the matched transaction's Delta, bringing 920 back to 1000; a
                // second try finds only cancelled operations, so Cancel gives false and
                // CancelTransaction gives -7.
                Assert.True(lc.Cancel());
                Assert.Equal(1000m, pos.Balance(Card));
                Assert.False(lc.Cancel());
                lc.ChequeNo(Card, "2", 100m);
                string id = lc.GetTransactionID();
                lc.GetBalance(Card);
                Assert.Equal(1005m, lc.GetBalance(Card));
                Assert.Equal(0, lc.CancelTransaction(Card, id));
                Assert.Equal(1000m, lc.GetBalance(Card));
                Assert.Equal(-7, lc.CancelTransaction(Card, id));
            }
        }
    }
}
