/*
 * Contract operations in points, in hundredths and for a second POS: write-off, purchases, returns
 * and rollbacks under a contract code, each checked against the card balance the processing keeps.
 */
using System;
using System.Linq;
using Xunit;

namespace SylaRia.Tests
{
    public class ContractTests
    {
        const string Card = "2559000000001";

        [Fact]
        public void ContractOperationsAndRollbacks()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                // From 1000: writing off 50 gives 950, then purchases of 200 and 100 earn 10 and 5
                // (5%), giving 965.
                Assert.Equal(50m, lc.ContractWriteoff(Card, "C1", 50m));
                string writeoffId = lc.GetTransactionID();
                Assert.Equal(950m, pos.Balance(Card));
                Assert.Equal(0m, lc.ContractCheque(Card, "C1", "K1", 200m));
                Assert.Equal(10m, lc.GetPoints());
                Assert.Equal(0m, lc.ContractChequeItems(Card, "C1", "K2", PurchaseTests.Items(lc, 100m, 0m)));
                Assert.Equal(965m, pos.Balance(Card));
                // A return of 100 from the 200 cheque takes back half of its 10, so 5; the second
                // return takes back all 5 of the 100 cheque, leaving 955. A return under C2 finds
                // no purchase, since the contract must match.
                Assert.Equal(5m, lc.ContractReturn(Card, "C1", "RT1", "K1", DateTime.Now, 100m));
                Assert.Equal(5m, lc.ContractReturnItems(Card, "C1", "RT2", "K2", DateTime.Now, PurchaseTests.Items(lc, 100m, 0m)));
                Assert.Equal(955m, pos.Balance(Card));
                Assert.Equal(-7m, lc.ContractReturn(Card, "C2", "RT3", "K1", DateTime.Now, 100m));
                // Rolling back the write-off subtracts its Delta of -50 (1005), then the K1 cheque
                // its +10 (995). The full rollback undoes what is left under C1, +5 and two -5,
                // back to 1000, and a second full rollback finds nothing.
                Assert.Equal(0m, lc.ContractRollback(Card, "C1", writeoffId, null, DateTime.Now));
                Assert.Equal(1005m, pos.Balance(Card));
                Assert.Equal(0m, lc.ContractRollback(Card, "C1", null, "K1", DateTime.Now));
                Assert.Equal(995m, pos.Balance(Card));
                Assert.Equal(0m, lc.ContractFullRollback(Card, "C1"));
                Assert.Equal(1000m, pos.Balance(Card));
                Assert.Equal(-7m, lc.ContractFullRollback(Card, "C1"));
                // 1000.01 is more than the balance of 1000, so the answer is -5.
                Assert.Equal(-5m, lc.ContractWriteoff(Card, "C3", 1000.01m));
            }
        }

        [Fact]
        public void ContractOperationsInHundredths()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                Assert.Equal(5000, lc.ContractWriteoff100(Card, "C1", 5000));
                Assert.Equal(0, lc.ContractCheque100(Card, "C1", "K1", 20000));
                Assert.Equal(0, lc.ContractChequeItems100(Card, "C1", "K2", PurchaseTests.Items(lc, 10000m, 0m)));
                Assert.Equal(500, lc.ContractReturn100(Card, "C1", "RT1", "K1", DateTime.Now, 10000));
                Assert.Equal(500, lc.ContractReturnItems100(Card, "C1", "RT2", "K2", DateTime.Now, PurchaseTests.Items(lc, 10000m, 0m)));
                Assert.Equal(955m, pos.Balance(Card));
                Assert.All(pos.Server.Txs, t => Assert.Equal("C1", t.Contract));
            }
        }

        [Fact]
        public void ContractItemsPerPosInHundredths()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                SylaRia.POSServ p = SeveralPosTests.Pos(lc, "2");
                Assert.Equal(-6, lc.ContractChequeItemsServ100("2559999999997", "C1", "K1", PurchaseTests.Items(lc, 10000m, 0m), p));
                Assert.Equal("Карта не найдена", lc.GetMessageServ(p));
                SylaRia.ArrayItems ai = PurchaseTests.Items(lc, 10000m, 0m);
                ai.GetItemAt(0).SummDiscounted = 8000;
                // Points come from the discounted sum: 5% of 80.00 is 4, so the balance is 1004.
                Assert.Equal(0, lc.ContractChequeItemsServ100(Card, "C1", "K2", ai, p));
                Assert.Equal(1004m, pos.Balance(Card));
                Assert.Equal(-7, lc.ContractReturnItemsServ100(Card, "C2", "R1", "K2", DateTime.Now, PurchaseTests.Items(lc, 10000m, 0m), p));
            }
        }
    }
}
