/*
 * Checks that one client can hold several sales at once, each keyed by a POSServ (org unit,
 * business unit, POS), and that every per-POS call works only on its own sale. The server records
 * each transaction's POS as "1;1;<pos>", which the tests read back. Card B is given as a PAN whose
 * card the server stores under an EAN-13 with a 200-point balance; card A holds 1000.
 */
using System;
using System.Linq;
using Xunit;

namespace SylaRia.Tests
{
    public class SeveralPosTests
    {
        const string CardA = "2559000000001";
        const string CardB = "5259335000000001";
        const string EanB = "2559000000018";

        /// <summary>
        /// Every POSServ built here shares org unit 1 and business unit 1, so only the POS field
        /// tells them apart.
        /// </summary>
        internal static SylaRia.POSServ Pos(SylaRia lc, string pos)
        {
            SylaRia.POSServ p = lc.CreatePOSServ();
            p.OrgUnit = "1";
            p.BuisnessUnit = "1";
            p.POS = pos;
            return p;
        }

        [Fact]
        public void InterleavedPurchasesKeepTheirOwnCheque()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                SylaRia.POSServ a = Pos(lc, "1"), b = Pos(lc, "2");
                // Two sales are opened before either is committed: A may write off 99 of 100, and
                // B 200 of 300, capped by its 200 balance.
                Assert.Equal(99m, lc.GetMaxDiscount2(CardA, "1", 100m, a));
                Assert.Equal(200m, lc.GetMaxDiscountItems2(CardB, "1", PurchaseTests.Items(lc, 300m, 0m), b));
                Assert.Equal(50m, lc.Cheque2(50m, a));
                Assert.Equal(100m, lc.Cheque2(100m, b));
                // A accrues 5% of 50 (2.5) and B 5% of 200 (10), giving 952.5 and 110.
                Assert.Equal(2.5m, lc.GetPoints2(a));
                Assert.Equal(10m, lc.GetPoints2(b));
                Assert.Equal(CardA, lc.GetCardNumber2(a));
                Assert.Equal(EanB, lc.GetCardEAN13Serv(b));
                Assert.Equal(EanB, lc.GetCardIDServ(b));
                Assert.Equal(CardB, lc.GetCardPANServ(b));
                // Only B's card was given as a PAN, so A's sale reports an empty PAN.
                Assert.Equal("", lc.GetCardPANServ(a));
                Assert.Equal("a1e3d4e3d30a6671a2cf7adcfa884658ce0ab57e", lc.GetCardHASH2(b));
                Assert.Contains("Списано баллов: 50", lc.GetMessage2(a));
                Assert.Contains("100", lc.GetPrint2(b));
                Assert.Equal(100m, ((SylaRia.ArrayItems)lc.GetBonusByItems2(b)).GetItemAt(0).PaidByBonus);
                Assert.Equal(10000, ((SylaRia.ArrayItems)lc.GetBonusByItems100_2(b)).GetItemAt(0).PaidByBonus);
                Assert.Equal(952.5m, pos.Balance(CardA));
                Assert.Equal(110m, pos.Balance(EanB));
                Assert.Equal("1;1;1", pos.Server.Txs.Single(t => t.Card.Number == CardA).POS);
                Assert.Equal("1;1;2", pos.Server.Txs.Single(t => t.Card.Number == EanB).POS);
                string idA = lc.GetTransactionID2(a);
                // Cancelling A's transaction restores 1000; cancelling it again through the Serv
                // overload finds nothing and returns -7.
                Assert.Equal(0, lc.CancelTransaction2(CardA, idA, a));
                Assert.Equal(1000m, pos.Balance(CardA));
                Assert.Equal(-7, lc.CancelTransactionServ(CardA, idA, a));
            }
        }

        [Fact]
        public void OtherOperationsPerPos()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                SylaRia.POSServ a = Pos(lc, "1"), b = Pos(lc, "2"), x = Pos(lc, "9");
                Assert.Equal(1000m, lc.GetBalanceServ(CardA, a));
                // POS 9 never opened a sale, yet its balance call returns -2.
                Assert.Equal(-2m, lc.GetBalance2(CardA, x));
                Assert.Equal(200m, lc.GetBalanceMSServ(CardB, b));
                Assert.Equal(20000, lc.GetBalanceMS100_2(CardB, b));
                Assert.Equal(100000, lc.GetBalance100_2(CardA, a));
                Assert.Equal(0m, lc.DoPurchase2(CardA, "D1", PurchaseTests.Items(lc, 200m, 0m), b));
                // D1 was bought on POS 2, so a return through POS 2 finds it (5 of its 10), while
                // POS 1 finds it only when "2" is passed as the original POS.
                Assert.Equal(5m, lc.GoodsReturn2(CardA, "V1", 100m, "D1", DateTime.Now, b));
                Assert.Equal(-7m, lc.GoodsReturnItems2(CardA, "V2", "D1", DateTime.Now, PurchaseTests.Items(lc, 50m, 0m), a));
                Assert.Equal(2.5m, lc.GoodsReturnItemsDiff2(CardA, "V2", "D1", DateTime.Now, PurchaseTests.Items(lc, 50m, 0m), a, "2"));
                Assert.Equal(0, lc.DoPurchase100_2(CardA, "D2", PurchaseTests.Items(lc, 20000m, 0m), a));
                Assert.Equal(500, lc.GoodsReturn100_2(CardA, "V3", 10000, "D2", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), a));
                Assert.Equal(250, lc.GoodsReturnItems100_2(CardA, "V4", "D2", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), PurchaseTests.Items(lc, 5000m, 0m), a));
                // This takes the last 250 of D1's 1000 hundredths accrued, after the earlier 500
                // and 250.
                Assert.Equal(250, lc.GoodsReturnItemsDiff100_2(CardA, "V5", "D1", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"), PurchaseTests.Items(lc, 5000m, 0m), a, "2"));
                Assert.Equal(9900, lc.GetMaxDiscount100_2(CardA, "M1", 10000, a));
                Assert.Equal(9900, lc.Cheque100_2(9900, a));
                // Writing off 9900 of 10000 leaves 1.00 paid, and 5% of that is 5 hundredths.
                Assert.Equal(5, lc.GetPoints100_2(a));
                Assert.Equal(5000, lc.GetMaxDiscountItems100_2(CardA, "M2", PurchaseTests.Items(lc, 10000m, 5000m), b));
                Assert.Equal(0, lc.Cheque100_2(0, b));
            }
        }

        [Fact]
        public void ContractOperationsPerPos()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                SylaRia.POSServ b = Pos(lc, "2");
                // All contract calls go through POS 2, checked on every recorded transaction; the
                // two rollbacks then return the card to 1000.
                Assert.Equal(50m, lc.ContractWriteoffServ(CardA, "C1", 50m, b));
                Assert.Equal(0m, lc.ContractChequeServ(CardA, "C1", "K1", 200m, b));
                Assert.Equal(0m, lc.ContractChequeItemsServ(CardA, "C1", "K2", PurchaseTests.Items(lc, 100m, 0m), b));
                Assert.Equal(5m, lc.ContractReturnServ(CardA, "C1", "R1", "K1", DateTime.Now, 100m, b));
                Assert.Equal(5m, lc.ContractReturnItemsServ(CardA, "C1", "R2", "K2", DateTime.Now, PurchaseTests.Items(lc, 100m, 0m), b));
                Assert.Equal(1000, lc.ContractWriteoffServ100(CardA, "C1", 1000, b));
                Assert.Equal(0, lc.ContractChequeServ100(CardA, "C1", "K3", 10000, b));
                Assert.Equal(0, lc.ContractChequeItemsServ100(CardA, "C1", "K4", PurchaseTests.Items(lc, 10000m, 0m), b));
                Assert.Equal(250, lc.ContractReturnServ100(CardA, "C1", "R3", "K3", DateTime.Now, 5000, b));
                Assert.Equal(250, lc.ContractReturnItemsServ100(CardA, "C1", "R4", "K4", DateTime.Now, PurchaseTests.Items(lc, 5000m, 0m), b));
                Assert.All(pos.Server.Txs, t => Assert.Equal("1;1;2", t.POS));
                Assert.Equal(0m, lc.ContractRollbackServ(CardA, "C1", null, "K1", DateTime.Now, b));
                Assert.Equal(0m, lc.ContractFullRollbackServ(CardA, "C1", b));
                Assert.Equal(1000m, pos.Balance(CardA));
            }
        }

        [Fact]
        public void WriteoffDialogPerPos()
        {
            // With the write-off dialog turned on, the first maximum request for a sale on each
            // POS returns -10 and the same request repeated returns the real limit.
            using (Pos pos = new Pos("Выводить диалог запроса списания = ДА"))
            {
                SylaRia lc = pos.Start();
                SylaRia.POSServ a = Pos(lc, "1"), b = Pos(lc, "2");
                Assert.Equal(-10m, lc.GetMaxDiscount2(CardA, "1", 100m, a));
                Assert.Equal(-10, lc.GetMaxDiscount100_2(CardB, "1", 10000, b));
                Assert.Equal(99m, lc.GetMaxDiscount2(CardA, "1", 100m, a));
                Assert.Equal(9900, lc.GetMaxDiscount100_2(CardB, "1", 10000, b));
                Assert.Equal(-10m, lc.GetMaxDiscountItems2(CardA, "2", PurchaseTests.Items(lc, 100m, 0m), a));
                Assert.Equal(99m, lc.GetMaxDiscountItems2(CardA, "2", PurchaseTests.Items(lc, 100m, 0m), a));
                Assert.Equal(-10, lc.GetMaxDiscountItems100_2(CardB, "2", PurchaseTests.Items(lc, 10000m, 0m), b));
                Assert.Equal(9900, lc.GetMaxDiscountItems100_2(CardB, "2", PurchaseTests.Items(lc, 10000m, 0m), b));
                Assert.Equal(20m, lc.Cheque2(20m, a));
                Assert.Equal(1000, lc.Cheque100_2(1000, b));
                Assert.Equal(0m, lc.GetMaxDiscount2("2550000000008", "3", 100m, a));
            }
        }

        [Fact]
        public void RepeatedItemReadsAndLastMessagesPerPos()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                SylaRia.POSServ a = Pos(lc, "1"), b = Pos(lc, "2");
                // 118 may be written off on 120; committing 60 spreads it across the lines by sum,
                // so the 100 line gets 60 × 100 / 120 = 50.
                Assert.Equal(118m, lc.GetMaxDiscountItems2(CardA, "1", PurchaseTests.Items(lc, 100m, 0m, 20m, 0m), a));
                Assert.Equal(60m, lc.Cheque2(60m, a));
                // Reading the per-item split twice must give the same result, so the read does not
                // consume it.
                for (int i = 0; i < 2; i++)
                {
                    SylaRia.ArrayItems ai = (SylaRia.ArrayItems)lc.GetBonusByItems100_2(a);
                    Assert.Equal(10000m, ai.GetItemAt(0).Summ);
                    Assert.Equal(5000m, ai.GetItemAt(0).PaidByBonus);
                }
                Assert.Equal(100m, ((SylaRia.ArrayItems)lc.GetBonusByItems2(a)).GetItemAt(0).Summ);
                Assert.Equal(200m, lc.GetMaxDiscount2(CardB, "1", 300m, b));
                // 1000 − 60 + 3 (5% of the 60 paid) = 943, and POS 1's last message now states
                // that balance.
                Assert.Equal(943m, lc.GetBalance2(CardA, a));
                Assert.Equal("Баланс карты, баллов: 943", lc.GetMessageServ(a));
                Assert.Contains("Можно списать баллов: 200", lc.GetMessage2(b));
                // Cancelling an unknown ID returns -7 and leaves the not-found text as POS 1's
                // last message.
                Assert.Equal(-7, lc.CancelTransactionServ(CardA, "0", a));
                Assert.Equal("Операция не найдена", lc.GetMessage2(a));
            }
        }
    }
}
