/*
 * Covers purchases that write points off: the maximum allowed write-off, the cheque that commits
 * it, the receipt and slip text, the request and response strings, and how minimum-payment
 * settings and per-item minimums cap the maximum. GetMaxDiscount opens a sale for a card and
 * receipt, and Cheque then commits it. Pos constructor strings add lines to the client's settings.
 */
using System;
using Xunit;

namespace SylaRia.Tests
{
    public class PurchaseTests
    {
        const string Card = "2559000000001";

        /// <summary>
        /// Takes an even-length list of sum and minimum-payment pairs and makes one quantity-1 line
        /// per pair, numbered from 1; an odd count throws IndexOutOfRangeException when it reads
        /// sumAndMin[i + 1].
        /// </summary>
        internal static SylaRia.ArrayItems Items(SylaRia lc, params decimal[] sumAndMin)
        {
            SylaRia.ArrayItems ai = lc.CreateArrayItems();
            for (int i = 0; i < sumAndMin.Length; i += 2)
            {
                Item it = lc.CreateItem();
                it.PositionNumber = i / 2 + 1;
                it.Article = "A" + i;
                it.ArticleName = "Товар " + (i / 2 + 1);
                it.Quantity = 1;
                it.Price = sumAndMin[i];
                it.Summ = sumAndMin[i];
                it.MinPayment = sumAndMin[i + 1];
                ai.AddItem(it);
            }
            return ai;
        }

        [Fact]
        public void PurchaseWithWriteoff()
        {
            using (Pos pos = new Pos("Наименование торговой точки для чека = Лавка"))
            {
                SylaRia lc = pos.Start();
                Assert.Equal(495m, lc.GetMaxDiscount(Card, "101", 500m));
                // A second Cheque on the same sale returns the first result, 100, and writes
                // nothing more off: the balance shows a single 100 write-off, 1000 − 100 + 20 =
                // 920.
                Assert.Equal(100m, lc.Cheque(100m));
                Assert.Equal(100m, lc.Cheque(50m));
                Assert.Equal(20m, lc.GetPoints());
                Assert.Equal(20m, lc.GetBonus());
                Assert.Equal(2000, lc.GetPoints100());
                Assert.Equal(920m, pos.Balance(Card));
                Assert.Equal("920.00", lc.GetBalanceForPrint());
                Transaction tr = lc.GetTransaction();
                Assert.Equal(lc.GetTransactionID(), tr.TransactionID);
                Assert.NotEqual("", tr.TransactionID);
                Assert.Equal(100m, tr.WriteoffBonus);
                Assert.Equal(20m, tr.ChargedBonus);
                Assert.Equal(920m, tr.Sale.Card.CardActiveBalance);
                Assert.Equal(Card, lc.GetCardEAN13());
                Assert.Equal(Card, lc.GetCardID());
                Assert.Contains("Списано баллов: 100", lc.GetMessage());
                string slip = lc.GetPrint();
                // The shop name from the settings line passed to Pos appears on the printed slip.
                Assert.Contains("Лавка", slip);
                Assert.Contains("Начислено баллов:", slip);
                Assert.Contains("920.00", slip);
                Assert.Contains("<Operation>purchase</Operation>", lc.GetRequestString());
                Assert.Contains("<Writeoff>100</Writeoff>", lc.GetRequestString());
                Assert.Contains("<Balance>920", lc.GetResponseString());
            }
        }

        [Fact]
        public void WriteoffAboveMaximumAndRepeatedCheque()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                // Cheque before any GetMaxDiscount returns -1, even for zero.
                Assert.Equal(-1m, lc.Cheque(10m));
                Assert.Equal(-1m, lc.Cheque(0m));
                Assert.Equal(99m, lc.GetMaxDiscount(Card, "7", 100m));
                // Asking for 0.01 above the 99 maximum gives -5.
                Assert.Equal(-5m, lc.Cheque(99.01m));
                // After ChequeCom(0) closes the sale with a 5-point accrual (1005), a fresh
                // GetMaxDiscount on the same receipt still allows 99, but Cheque now returns -4.
                Assert.Equal(0m, lc.ChequeCom(0m));
                Assert.Equal(99m, lc.GetMaxDiscount(Card, "7", 100m));
                Assert.Equal(-4m, lc.Cheque(10m));
                Assert.Equal(1005m, pos.Balance(Card));
            }
        }

        [Fact]
        public void MinimumPaymentSettingsBoundTheWriteoff()
        {
            using (Pos pos = new Pos("Минимальная сумма оплаты покупки, руб. = 10.5", "Минимальный процент оплаты покупки = 20"))
            {
                SylaRia lc = pos.Start();
                // Minimum sum 10.5 and minimum 20%: on 30 the limit is 19, since the 10.5 minimum
                // is rounded to 11; on 200 the 20% (40) is larger, giving 160; the 500 asked on
                // the other card is capped by its 200 balance.
                Assert.Equal(19m, lc.GetMaxDiscount(Card, "1", 30m));
                Assert.Equal(160m, lc.GetMaxDiscount(Card, "2", 200m));
                Assert.Equal(20000, lc.GetMaxDiscount100("2559000000018", "3", 50000));
            }
            using (Pos pos = new Pos("Минимальная сумма оплаты покупки, руб. = 10.25", "Округлять минимальную сумму оплаты покупки = НЕТ"))
            {
                // With rounding turned off the minimum stays 10.25, so 100 − 10.25 = 89.75.
                Assert.Equal(89.75m, pos.Start().GetMaxDiscount(Card, "1", 100m));
            }
        }

        [Fact]
        public void ItemsBoundTheWriteoffByTheirMinPayment()
        {
            using (Pos pos = new Pos())
            {
                SylaRia lc = pos.Start();
                // Each line keeps its MinPayment: (100 − 50) + (200 − 100) = 150. Writing that off
                // accrues 5% of the other 150, 7.5, so 1000 − 150 + 7.5 = 857.5.
                Assert.Equal(150m, lc.GetMaxDiscountItems(Card, "8", Items(lc, 100m, 50m, 200m, 100m)));
                Assert.Equal(150m, lc.Cheque(150m));
                Assert.Equal(7.5m, lc.GetPoints());
                Assert.Equal(857.5m, pos.Balance(Card));
                Assert.Equal(15000, lc.GetMaxDiscountItems100(Card, "9", Items(lc, 10000m, 5000m, 20000m, 10000m)));
                Assert.Equal(15000, lc.Cheque100(15000));
            }
        }
    }
}
