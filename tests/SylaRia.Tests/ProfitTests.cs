/*
 * Exercises the profit-facing controller of the loyalty client against the fake processing server
 * that each Pos instance hosts, checking card info, payment with points, accrual, reversal, refund
 * and error-text lookup. Every test opens a Ctrl, which points the current directory at the Pos
 * folder, initialises the controller and waits for it to start. Amounts in requests and card-info
 * values are strings in hundredths, while Pos.Balance reads the server balance in whole points, so
 * a fresh card shows as "100000" and 1000m. Ctrl.Dispose restores the directory and releases the
 * Pos.
 */
using System;
using System.IO;
using profit;
using Xunit;

namespace SylaRia.Tests
{
    public class ProfitTests
    {
        const string Card = "2559000000001";

        /// <summary>
        /// Pairs a fake Pos with a SylaRiaCtrl set to terminal T1, location L1 and partner P1; the
        /// transaction asserts later expect exactly those location and terminal values back.
        /// </summary>
        sealed class Ctrl : IDisposable
        {
            public readonly Pos Pos = new Pos();
            public readonly SylaRiaCtrl C = new SylaRiaCtrl();
            /// <summary>
            /// Captured at construction because Environment.CurrentDirectory is process-wide and
            /// the constructor changes it; Dispose puts it back.
            /// </summary>
            readonly string cwd = Environment.CurrentDirectory;

            public Ctrl()
            {
                // The directory is switched, and the terminal, location and partner are set,
                // before Initialize, which must return 0 or the test fails here.
                Environment.CurrentDirectory = Pos.Dir;
                C.Terminal = "T1";
                C.Location = "L1";
                C.PartnerID = "P1";
                Assert.Equal(0, C.Initialize(Pos.Dir));
                // Blocks until the controller's inner lc object has started against this Pos, so
                // the first call in a test does not race start-up.
                Pos.AwaitStart(C.lc);
            }

            /// <summary>
            /// Looks up a card-info entry by name, type and relation and returns only its Value;
            /// the tests use type "S" for balances and "C" for the change made by the operation.
            /// </summary>
            public string Item(CollectionCtrl c, string name, string type, string relation)
            {
                return C.FindCardInfoItem(c, name, type, relation).Value;
            }

            /// <summary>
            /// Builds a purchase request for the fixed card with one payment line; a cheque line is
            /// added only when chequeAmount is non-null, and a PURCHASE_EXT_PARAMS extension
            /// carrying RECEIPT only when receipt is non-null. All amounts are hundredths, so
            /// "30000" is 300 points.
            /// </summary>
            public _DloyconAuthRequestData Request(string amount, string payMeans, string payAmount, string chequeAmount, string receipt)
            {
                _DloyconAuthRequestData arq = C.CreateAuthRequest();
                arq.ClientID = Card;
                arq.Amount = amount;
                _DloyconPaymentItem pm = C.CreatePaymentItem();
                pm.PayMeans = payMeans;
                pm.Amount = payAmount;
                arq.AddPaymentItem(pm);
                if (chequeAmount != null)
                {
                    _DloyconChequeItem ci = C.CreateChequeItem();
                    ci.Product = "PRODUCT-CODE-LONGER-THAN-12";
                    ci.Quantity = 1;
                    ci.Amount = chequeAmount;
                    arq.AddChequeItem(ci);
                }
                if (receipt != null)
                {
                    _Dextensions ext = C.CreateExtension();
                    ext.Type = "PURCHASE_EXT_PARAMS";
                    ext.AddParam("RECEIPT", receipt);
                    arq.AddExtension(ext);
                }
                return arq;
            }

            /// <summary>
            /// Releases in the reverse order of the constructor: the controller is finalised first,
            /// then the directory is restored, then the Pos is disposed.
            /// </summary>
            public void Dispose()
            {
                C.Finalize();
                Environment.CurrentDirectory = cwd;
                Pos.Dispose();
            }
        }

        /// <summary>
        /// The fresh card holds 1000 points, so AB and BNS read "100000" in hundredths; the four
        /// GetInfo overloads must report the same figures.
        /// </summary>
        [Fact]
        public void CardInfo()
        {
            using (Ctrl t = new Ctrl())
            {
                _DloyconAuthResponseData ars = t.C.CreateAuthResponse();
                Assert.Equal(0, t.C.GetInfo(Card, 0, ars));
                Assert.Equal("100000", t.Item(ars.CardInfo, "AB", "S", "T"));
                Assert.Equal("100000", t.Item(ars.CardInfo, "BNS", "S", "T"));
                Assert.Equal("0", t.Item(ars.CardInfo, "BNS_DELAY", "S", "T"));
                Assert.Equal("A", t.Item(ars.CardInfo, "CS", "S", "T"));
                Assert.Equal(Card, t.Item(ars.CardInfo, "EAN13", "S", "T"));
                _DloyconAuthRequestData arq = t.C.CreateAuthRequest();
                arq.ClientID = Card;
                ars = t.C.CreateAuthResponse();
                Assert.Equal(0, t.C.GetInfo_V1(arq, ars));
                Assert.Equal("100000", t.Item(ars.CardInfo, "AB", "S", "T"));
                AuthResponse ar = new AuthResponse();
                Assert.Equal(0, t.C.GetInfo(Card, 0, ref ar));
                Assert.Equal("100000", t.Item(ar.CardInfo, "BNS", "S", "T"));
                InfoRequest ir = t.C.CreateInfoRequest();
                ir.ClientID = Card;
                ar = new AuthResponse();
                Assert.Equal(0, t.C.GetInfo_V1(ir, ar));
                // Through an InfoRequest the entries carry relation "N" instead of the "T" the
                // other overloads return, so the lookup must ask for "N".
                Assert.Equal("100000", t.Item(ar.CardInfo, "BNS", "S", "N"));
                Assert.Equal("100000", t.Item(ar.CardInfo, "AB", "S", "N"));
                // The error code depends only on the card number passed: these numbers give -214,
                // -162 and -991, and the ref overload reports the same -991.
                Assert.Equal(-214, t.C.GetInfo("2559000000002", 0, t.C.CreateAuthResponse()));
                arq.ClientID = "2559000000025";
                Assert.Equal(-162, t.C.GetInfo_V1(arq, t.C.CreateAuthResponse()));
                Assert.Equal(-162, t.C.GetInfo("2559000000025", 0, t.C.CreateAuthResponse()));
                Assert.Equal(-991, t.C.GetInfo("2559000000094", 0, t.C.CreateAuthResponse()));
                ar = new AuthResponse();
                Assert.Equal(-991, t.C.GetInfo("2559000000094", 0, ref ar));
                // Changes the balance on the fake server directly; 4.35 points then reads back as
                // "435" hundredths through both overloads.
                t.Pos.Server.FindCard(Card).Balance = 4.35m;
                ars = t.C.CreateAuthResponse();
                Assert.Equal(0, t.C.GetInfo(Card, 0, ars));
                Assert.Equal("435", t.Item(ars.CardInfo, "AB", "S", "T"));
                Assert.Equal("435", t.Item(ars.CardInfo, "BNS", "S", "T"));
                ar = new AuthResponse();
                Assert.Equal(0, t.C.GetInfo(Card, 0, ref ar));
                Assert.Equal("435", t.Item(ar.CardInfo, "AB", "S", "T"));
            }
        }

        [Fact]
        public void PointsAsPayment()
        {
            using (Ctrl t = new Ctrl())
            {
                _DloyconAuthResponseData ars = t.C.CreateAuthResponse();
                // Pays 300 points through payment means "P": MaxChequePoints reports the whole
                // 100000 available before the write-off, and AB drops to 100000 − 30000 = 70000.
                Assert.Equal(0, t.C.AuthPoints(t.Request("30000", "P", "30000", null, null), ars));
                Assert.Equal("100000", ars.MaxChequePoints);
                Assert.Equal("70000", t.Item(ars.CardInfo, "AB", "S", "T"));
                Assert.Contains("Списано баллов: 300", ars.OperatorMessage);
                Assert.Equal("L1", ars.Transaction.Location);
                Assert.Equal("T1", ars.Transaction.Terminal);
                ars = t.C.CreateAuthResponse();
                // A second 300-point payment through the V1 overload also succeeds, leaving 400
                // points.
                Assert.Equal(0, t.C.AuthPoints_V1(t.Request("30000", "P", "30000", null, null), ars, 0));
                ars = t.C.CreateAuthResponse();
                // 2000 points exceeds the 400 left, so the call returns -151 and puts the text
                // from GetErrorMessage(-151) in both the operator and the cheque message.
                Assert.Equal(-151, t.C.AuthPoints(t.Request("200000", "P", "200000", null, null), ars));
                Assert.Equal(t.C.GetErrorMessage(-151), ars.OperatorMessage);
                Assert.Equal(t.C.GetErrorMessage(-151), ars.ChequeMessage);
                Assert.Equal(-151, t.C.AuthPoints_V1(t.Request("200000", "P", "200000", null, null), t.C.CreateAuthResponse(), 0));
            }
        }

        [Fact]
        public void AccrualCompletesThePurchaseAndRecordsTheReceipt()
        {
            using (Ctrl t = new Ctrl())
            {
                _DloyconAuthResponseData ars = t.C.CreateAuthResponse();
                // A 500 purchase with a 100 payment on means "N": MaxChequePoints is 49500, and
                // the balance moves 1000 − 100 + 20 = 920, the 20 being 5% of the 400 not covered.
                Assert.Equal(0, t.C.AuthPoints(t.Request("50000", "N", "10000", "50000", "R1"), ars));
                Assert.Equal("49500", ars.MaxChequePoints);
                Assert.Contains("Начислено баллов: 20", ars.OperatorMessage);
                Assert.Equal("92000", t.Item(ars.CardInfo, "BNS", "S", "T"));
                Assert.Equal("2000", t.Item(ars.CardInfo, "BNS", "C", "T"));
                Assert.Equal("L1", ars.Transaction.Location);
                Assert.Equal("T1", ars.Transaction.Terminal);
                Assert.Equal(Card, ars.Transaction.ClientID);
                Assert.Equal(920m, t.Pos.Balance(Card));
                // The receipt passed in the extension is saved beside the transaction ID in tr.sav
                // inside the Pos folder.
                Assert.Contains(ars.TransactionID + ";R1;", File.ReadAllText(Path.Combine(t.Pos.Dir, "tr.sav")));
                // Each later step adds 5% of the uncovered sum: 100 adds 5 (925) and 20 adds 1
                // (926).
                Assert.Equal(0, t.C.AuthPoints_V1(t.Request("10000", "N", "0", null, null), t.C.CreateAuthResponse(), 0));
                Assert.Equal(925m, t.Pos.Balance(Card));
                Assert.Equal(0, t.C.AuthPoints_V1((object)t.Request("2000", "N", "0", "2000", "R3"), (object)t.C.CreateAuthResponse(), 0));
                Assert.Equal(926m, t.Pos.Balance(Card));

                AuthRequest arq = new AuthRequest();
                arq.ClientID = Card;
                PaymentItem pm = new PaymentItem();
                pm.PayMeans = "N";
                pm.Amount = "0";
                arq.AddPaymentItem(pm);
                ChequeItem ci = new ChequeItem();
                ci.Product = "A";
                ci.Quantity = 2;
                ci.Amount = "4000";
                arq.AddChequeItem(ci);
                AuthResponse ar = new AuthResponse();
                // The same request is rejected with -1 until the RECEIPT extension is attached;
                // after that it succeeds and adds 2 points for the 40 line (928).
                Assert.Equal(-1, t.C.AuthPoints(arq, ar));
                Extension ext = new Extension();
                ext.Type = "PURCHASE_EXT_PARAMS";
                ext.AddParam("RECEIPT", "R4");
                arq.AddExtension(ext);
                Assert.Equal(0, t.C.AuthPoints(arq, ar));
                Assert.Equal("L1", ar.Transaction.Location);
                Assert.Equal(928m, t.Pos.Balance(Card));
                Assert.Equal("92800", t.Item(ar.CardInfo, "AB", "S", "T"));
                // Reversing the last transaction takes those 2 points back to 926.
                t.C.Reverse((object)ar.Transaction);
                Assert.Equal(926m, t.Pos.Balance(Card));

                // Two "N" payment lines of 500 each add up to a 10-point write-off on a 20
                // purchase, and 5% of the remaining 10 is accrued: 926 − 10 + 0.5 = 916.5.
                _DloyconAuthRequestData two = t.Request("2000", "N", "500", "2000", "R5");
                _DloyconPaymentItem second = t.C.CreatePaymentItem();
                second.PayMeans = "N";
                second.Amount = "500";
                two.AddPaymentItem(second);
                Assert.Equal(0, t.C.AuthPoints(two, t.C.CreateAuthResponse()));
                Assert.Equal(916.5m, t.Pos.Balance(Card));
            }
        }

        [Fact]
        public void ReverseCancelsOnTheProcessing()
        {
            using (Ctrl t = new Ctrl())
            {
                // Each sale is 100 with no points used, so it adds 5 (1005) and hands back its
                // transaction for the reverse call under test.
                Func<_DloyconTransaction> sale = () =>
                {
                    _DloyconAuthResponseData ars = t.C.CreateAuthResponse();
                    Assert.Equal(0, t.C.AuthPoints(t.Request("10000", "N", "0", "10000", null), ars));
                    Assert.Equal(1005m, t.Pos.Balance(Card));
                    return ars.Transaction;
                };
                // All six Reverse overloads, typed, IDispatch and object, must undo the sale on
                // the server and bring the balance back to 1000.
                Assert.Equal(0, t.C.Reverse(sale()));
                Assert.Equal(1000m, t.Pos.Balance(Card));
                t.C.Reverse_V1(sale(), 0);
                Assert.Equal(1000m, t.Pos.Balance(Card));
                t.C.Reverse((IDispatch)sale());
                Assert.Equal(1000m, t.Pos.Balance(Card));
                t.C.Reverse_V1((IDispatch)sale(), 0);
                Assert.Equal(1000m, t.Pos.Balance(Card));
                t.C.Reverse((object)sale());
                Assert.Equal(1000m, t.Pos.Balance(Card));
                t.C.Reverse_V1((object)sale(), 0);
                Assert.Equal(1000m, t.Pos.Balance(Card));
            }
        }

        [Fact]
        public void RefundOfARecordedSale()
        {
            using (Ctrl t = new Ctrl())
            {
                _DloyconAuthResponseData ars = t.C.CreateAuthResponse();
                // A 400 sale recorded as S1 accrues 20 points (1020); the refund below names it by
                // OrigID.
                Assert.Equal(0, t.C.AuthPoints(t.Request("40000", "N", "0", "40000", "S1"), ars));
                Assert.Equal(1020m, t.Pos.Balance(Card));
                RefundRequest rrq = t.C.CreateRefundRequest();
                rrq.ClientID = Card;
                rrq.OrigID = ars.TransactionID;
                rrq.Amount = "10000";
                DChequeItem ci = new DChequeItem();
                ci.Product = "A";
                ci.Quantity = 1;
                ci.Amount = "10000";
                rrq.AddChequeItem(ci);
                RefundResponse rrs = t.C.CreateRefundResponse();
                // Refunding 100 of the 400 takes back a quarter of the 20 accrued, so BNS "C" is
                // "-500" and the balance is 1015.
                Assert.Equal(0, t.C.Refund(rrq, rrs));
                Assert.Contains("Списано баллов: 5", rrs.OperatorMessage);
                Assert.Equal("L1", rrs.Transaction.Location);
                Assert.Equal("-500", t.C.FindCardInfoItem(rrs.CardInfo, "BNS", "C", "T").Value);
                Assert.Equal(1015m, t.Pos.Balance(Card));
                // The V1 and object overloads each take another 5, bringing the balance to 1005.
                Assert.Equal(0, t.C.Refund_V1(rrq, t.C.CreateRefundResponse(), 0));
                Assert.Equal(0, t.C.Refund((object)rrq, (object)t.C.CreateRefundResponse()));
                Assert.Equal(1005m, t.Pos.Balance(Card));
                rrq.ClearChequeItems();
                rrq.Amount = "5000";
                // With no cheque lines the refund uses Amount alone: 50 of 400 takes back 2.5,
                // giving 1002.5.
                Assert.Equal(0, t.C.Refund_V1((object)rrq, (object)t.C.CreateRefundResponse(), 0));
                Assert.Equal(1002.5m, t.Pos.Balance(Card));
                DPaymentItem points = new DPaymentItem();
                points.PayMeans = "P";
                points.Amount = "200000";
                rrq.AddPaymentItem(points);
                // A points payment line on the refund is accepted by both overloads.
                Assert.Equal(0, t.C.Refund(rrq, t.C.CreateRefundResponse()));
                Assert.Equal(0, t.C.Refund_V1(rrq, t.C.CreateRefundResponse(), 0));
                rrq.ClearPaymentItems();
                rrq.OrigID = "no-such-id";
                // An OrigID the server has no sale for is rejected with -212.
                Assert.Equal(-212, t.C.Refund(rrq, t.C.CreateRefundResponse()));
            }
        }

        [Fact]
        public void ErrorTextsFindersAndHelpers()
        {
            using (Ctrl t = new Ctrl())
            {
                // Unknown negative codes fall back to a generic text, and GetErrorInfo gives the
                // same text as GetErrorMessage.
                Assert.Equal("Функция выполнена успешно", t.C.GetErrorMessage(0));
                Assert.Equal("Ошибка PCX", t.C.GetErrorMessage(-12345));
                Assert.StartsWith("Неизвестная", t.C.GetErrorMessage(-214));
                Assert.Equal(t.C.GetErrorMessage(1), t.C.GetErrorInfo(1));
                Assert.Equal(new SylaRia().GetVersion(), t.C.GetVersion());
                // SHA1 returns a lowercase hex digest; the several-POS tests expect the same
                // digest as that card's hash.
                Assert.Equal("a1e3d4e3d30a6671a2cf7adcfa884658ce0ab57e", t.C.SHA1("5259335000000001"));
                CollectionCtrl c = new CollectionCtrl();
                FmtCardInfo f = t.C.CreateCardInfoItem();
                f.Name = "LINE";
                c.AddItem(f);
                // The finders return the very instance that was added, or null when nothing
                // matches.
                Assert.Same(f, t.C.FindFmtCardInfoItem(c, "LINE"));
                Assert.Null(t.C.FindFmtCardInfoItem(c, "NONE"));
                c = new CollectionCtrl();
                PaymentItem p = new DPaymentItem();
                p.PayMeans = "P";
                c.AddItem(p);
                Assert.Same(p, t.C.FindPaymentItem(c, "P"));
                Assert.Null(t.C.FindPaymentItem(c, "N"));
                c = new CollectionCtrl();
                _Dextensions e = t.C.CreateExtension();
                e.Type = "X";
                e.Critical = 1;
                c.AddItem(e);
                // FindExtension matches on both Type and Critical, so the same Type with Critical
                // 0 finds nothing.
                Assert.Same(e, t.C.FindExtension(c, "X", 1));
                Assert.Null(t.C.FindExtension(c, "X", 0));
                Assert.Equal(0, t.C.Flush());
            }
        }
    }
}
