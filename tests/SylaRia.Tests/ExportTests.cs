/*
 * Drives Export's exported entry points the way native code would. Strings and structs are copied
 * into unmanaged memory with A and Array, and results are read back with S and Read. Balances are
 * checked on the processing server, not through Export. Restart reloads processing.txt before
 * every test, so each test's balance trace for the main card starts again from 1000. Export takes
 * and returns amounts in hundredths, so 100000 is the balance Pos.Balance reports as 1000.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

namespace SylaRia.Tests
{
    /// <summary>
    /// Export keeps one SylaRia (and RKeeper) in static fields for the whole process: one work
    /// directory, started through Export.Initialize, serves every test here; each test gets an empty
    /// R-Keeper card cache and a processing stand-in with fresh data on the same port.
    /// </summary>
    public sealed class ExportFixture : IDisposable
    {
        /// <summary>
        /// Built with the server stopped, so the fixture's Initialize runs before anything listens
        /// on Pos.Port; Restart starts the server before each test. The settings set RKeeper mode
        /// to 1 and switch off sending the log by FTP.
        /// </summary>
        public readonly Pos Pos = new Pos(false, "Режим RKeeper = 1", "Отправлять лог на FTP = НЕТ");
        /// <summary>
        /// Kept so that InitializeOnceAndDone can check the first Initialize, which happens only
        /// here.
        /// </summary>
        public readonly int InitializeResult;
        /// <summary>
        /// The current directory from before the fixture changed it; Dispose restores it.
        /// </summary>
        readonly string cwd = Environment.CurrentDirectory;

        public ExportFixture()
        {
            // The work directory becomes the current directory before Initialize and stays so
            // until Dispose.
            Environment.CurrentDirectory = Pos.Dir;
            // Written before Initialize. Its single line matches the leading digits of the card
            // number 5259335000000001, which later tests query.
            File.WriteAllText(Path.Combine(Pos.Dir, "SylaRiaBins.ini"), "5259335\r\n");
            // Initialize takes the directory as a pointer to an unmanaged ANSI string.
            InitializeResult = Export.Initialize(Marshal.StringToHGlobalAnsi(Pos.Dir));
            Export.Init();
            // Export keeps its SylaRia in the private static field lc, read here by reflection so
            // that AwaitStart can wait for its queue thread. If that field is renamed, GetField
            // returns null and this line throws.
            Pos.AwaitStart((SylaRia)typeof(Export).GetField("lc", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        }

        /// <summary>
        /// Gives each test a new server with data reloaded from processing.txt in the test output
        /// folder. It listens on the same Pos.Port that the ini's processing URL names. Stop is
        /// wrapped because a test may already have stopped the server, as RKeeperCardQuery does.
        /// </summary>
        public void Restart()
        {
            try
            {
                Pos.Server.Stop();
            }
            catch
            {
            }
            Pos.Server = new Processing.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "processing.txt"));
            Pos.Server.Start(Pos.Port);
        }

        public void Dispose()
        {
            Export.Done();
            Environment.CurrentDirectory = cwd;
            Pos.Dispose();
        }
    }

    public class ExportTests : IClassFixture<ExportFixture>
    {
        const string Card = "2559000000001";
        readonly ExportFixture f;

        /// <summary>
        /// xUnit builds a new ExportTests for every test, so Restart and RKeeper's Init run before
        /// each one. The fixture and Export's static state stay shared.
        /// </summary>
        public ExportTests(ExportFixture fixture)
        {
            f = fixture;
            f.Restart();
            new RKeeper().Init(null);
            // Set again before every test, not only once in the fixture.
            Environment.CurrentDirectory = f.Pos.Dir;
        }

        static IntPtr A(string s)
        {
            return Marshal.StringToHGlobalAnsi(s);
        }

        /// <summary>
        /// Reads a NUL-terminated ANSI string back from a pointer that Export returned.
        /// </summary>
        static string S(IntPtr p)
        {
            return Marshal.PtrToStringAnsi(p);
        }

        /// <summary>
        /// Local time without a zone, passed as the date of the original sale in the return calls.
        /// </summary>
        static string Today()
        {
            return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// Lays the items out back to back in one unmanaged block, item i at offset i times the
        /// marshalled size of T. This matches the Export calls, which take an array pointer plus a
        /// separate count.
        /// </summary>
        static IntPtr Array<T>(params T[] items)
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr p = Marshal.AllocHGlobal(size * items.Length + 1);
            for (int i = 0; i < items.Length; i++)
            {
                Marshal.StructureToPtr(items[i], new IntPtr(p.ToInt64() + size * i), false);
            }
            return p;
        }

        /// <summary>
        /// The inverse of Array: reads count structs of T from consecutive offsets. count must not
        /// exceed what the block holds.
        /// </summary>
        static T[] Read<T>(IntPtr p, int count)
        {
            T[] r = new T[count];
            for (int i = 0; i < count; i++)
            {
                r[i] = (T)Marshal.PtrToStructure(new IntPtr(p.ToInt64() + Marshal.SizeOf(typeof(T)) * i), typeof(T));
            }
            return r;
        }

        /// <summary>
        /// Price equals Summ and Quantity is 1000. Article and name come from pos, so position 2 is
        /// named "Item 2", as asserted on the bonus result.
        /// </summary>
        static ItemsX X(int pos, int summ, int discount, int minPayment)
        {
            return new ItemsX { PositionNumber = pos, Article = "A" + pos, ArticleName = "Item " + pos, Price = summ, Quantity = 1000, Summ = summ, Discount = discount, MinPayment = minPayment };
        }

        /// <summary>
        /// Same shape as X without the Discount field, for the ItemsLim layout.
        /// </summary>
        static ItemsLim L(int pos, int summ, int minPayment)
        {
            return new ItemsLim { PositionNumber = pos, Article = "A" + pos, ArticleName = "Item " + pos, Price = summ, Quantity = 1000, Summ = summ, MinPayment = minPayment };
        }

        [Fact]
        public void InitializeOnceAndDone()
        {
            // Only the fixture ran Initialize with the real directory; the second call, with a
            // path that does not exist, is expected to return 0 as well.
            Assert.Equal(0, f.InitializeResult);
            Assert.Equal(0, Export.Initialize(A("/nonexistent")));
            Export.Init();
            Assert.Equal("1.1.1", S(Export.GetMyID()));
            // The next assertions expect the shutdown line in the log and GetBalance still
            // answering after this Done. The fixture calls Done again in Dispose.
            Export.Done();
            Assert.Contains("Завершение работы", File.ReadAllText(f.Pos.LogFile));
            Assert.Equal(100000, Export.GetBalance(A(Card)));
        }

        [Fact]
        public void PurchaseCancelAndReturn()
        {
            // Balance trace: 1000 at start. The cheque writes off 100 of a possible 495 and
            // accrues 20 (GetPoints 2000), giving 920. Cancel restores 1000. A cheque of 400 with
            // no write-off accrues 20, giving 1020. Returning 200 of it takes back 10, giving
            // 1010. Cancelling that transaction takes back 20, giving 990. These figures fit
            // accrual of 5 percent of the part not paid by points.
            Assert.Equal(100000, Export.GetBalance(A(Card)));
            Assert.Equal(100000, Export.GetBalanceMS(A(Card)));
            Assert.Equal(1, Export.GetOnline());
            // 1 percent of 500, that is 5, stays payable, so at most 49500 hundredths may be paid
            // by points.
            Assert.Equal(49500, Export.GetMaxDiscount(A(Card), A("E1"), 50000));
            Assert.Equal(10000, Export.Cheque(10000));
            Assert.Equal(2000, Export.GetPoints());
            IntPtr none;
            // No items were sent with this purchase, so the per-item result is expected to hold
            // none. The two calls after it have no assertion on their results.
            Assert.Equal(0, Export.GetBonusByItemsExt(out none));
            Export.GetBonusByItems();
            Export.GetBonusByItemsLim();
            Assert.Contains("Списано баллов", S(Export.GetPrint()));
            Assert.Contains("Списано баллов: 100", S(Export.GetMessage()));
            Assert.Equal(Card, S(Export.GetCardEAN13()));
            Assert.Equal(Card, S(Export.GetCardID()));
            Assert.NotEqual("", S(Export.GetTransactionID()));
            Assert.Equal(920m, f.Pos.Balance(Card));
            Assert.Equal(1, Export.Cancel());
            Assert.Equal(1000m, f.Pos.Balance(Card));
            Export.GetMaxDiscount(A(Card), A("E2"), 40000);
            // Cheque(0) completes the purchase without writing off points. Its transaction id is
            // kept for CancelTransaction below.
            Export.Cheque(0);
            string id = S(Export.GetTransactionID());
            Assert.Equal(1020m, f.Pos.Balance(Card));
            // The return refers to sale E2 by its id and today's date. The result, 1000
            // hundredths, equals the drop in balance.
            Assert.Equal(1000, Export.GoodsReturn(A(Card), A("V1"), 20000, A("E2"), A(Today())));
            Assert.Equal(1010m, f.Pos.Balance(Card));
            Assert.Equal(0, Export.CancelTransaction(A(Card), A(id)));
            Assert.Equal(990m, f.Pos.Balance(Card));
            // A 16-digit number is accepted too. GetCardPAN then returns that number and
            // GetCardHASH a fixed value.
            Assert.Equal(20000, Export.GetBalance(A("5259335000000001")));
            Assert.Equal("5259335000000001", S(Export.GetCardPAN()));
            Assert.Equal("a1e3d4e3d30a6671a2cf7adcfa884658ce0ab57e", S(Export.GetCardHASH()));
        }

        [Fact]
        public void ItemsInTheThreeLayouts()
        {
            // Items carries its strings as pointers made by A, while ItemsX and ItemsLim carry
            // them as managed strings.
            Items it = new Items { PositionNumber = 1, Article = A("A1"), ArticleName = A("Item 1"), Price = 10000, Quantity = 1000, Summ = 10000 };
            Assert.Equal(9900, Export.GetMaxDiscountItems(A(Card), A("I1"), Array(it), 1));
            // Each item keeps its MinPayment payable: (20000 - 10000) + (10000 - 5000) = 15000.
            Assert.Equal(15000, Export.GetMaxDiscountItemsX(A(Card), A("I2"), Array(X(1, 20000, 0, 10000), X(2, 10000, 0, 5000)), 2));
            Assert.Equal(15000, Export.Cheque(15000));
            Assert.Equal(2, Export.GetItemsCount());
            // The 15000 paid by points is split by that per-item limit, 10000 and 5000. The same
            // split is read through all three result layouts.
            ItemsX[] bonus = Read<ItemsX>(Export.GetBonusByItems(), 2);
            Assert.Equal(10000, bonus[0].PaidByBonus);
            Assert.Equal(5000, bonus[1].PaidByBonus);
            Assert.Equal("Item 2", bonus[1].ArticleName);
            IntPtr ext;
            Assert.Equal(2, Export.GetBonusByItemsExt(out ext));
            Assert.Equal(10000, Read<ItemsX>(ext, 2)[0].PaidByBonus);
            ItemsLim[] lim = Read<ItemsLim>(Export.GetBonusByItemsLim(), 2);
            Assert.Equal(5000, lim[1].PaidByBonus);
            Assert.Equal(20000, lim[0].Summ);
            // The test expects 26700 in three cases: an absolute discount of 3000 with last
            // argument 0, Discount 1000 with last argument 1, and an added zero-sum line. The
            // balance trace below shows these limit queries change nothing.
            Assert.Equal(26700, Export.GetMaxDiscountItemsExt(A(Card), A("I3"), Array(X(1, 30000, 3000, 0)), 1, 0));
            Assert.Equal(26700, Export.GetMaxDiscountItemsExt(A(Card), A("I3"), Array(X(1, 30000, 1000, 0)), 1, 1));
            Assert.Equal(26700, Export.GetMaxDiscountItemsExt(A(Card), A("I3"), Array(X(1, 30000, 3000, 0), X(2, 0, 0, 0)), 2, 0));
            // 30000 minus its MinPayment of 10000.
            Assert.Equal(20000, Export.GetMaxDiscountLim(A(Card), A("I4"), Array(L(1, 30000, 10000)), 1));
            // So far 1000 - 150 written off + 7.5 accrued = 857.5. This purchase of 800 without
            // write-off adds 40, giving 897.5.
            Assert.Equal(0, Export.DoPurchaseX(A(Card), A("D1"), Array(X(1, 40000, 0, 0), X(2, 40000, 0, 0)), 2));
            Assert.Equal(897.5m, f.Pos.Balance(Card));
            Items r = new Items { PositionNumber = 1, Article = A("A1"), ArticleName = A("Item 1"), Price = 10000, Quantity = 1000, Summ = 10000 };
            // Each plain return of 100 from sale D1 takes back 5 points (500). The Ext returns,
            // with Discount 1000 and flag 0 or Discount 10 and flag 1, take back 4.5 (450). The
            // zero-sum line takes back nothing, so 897.5 falls to 878.5.
            Assert.Equal(500, Export.GoodsReturnItems(A(Card), A("V1"), A("D1"), A(Today()), Array(r), 1));
            Assert.Equal(500, Export.GoodsReturnItemsX(A(Card), A("V2"), A("D1"), A(Today()), Array(X(1, 10000, 0, 0)), 1));
            Assert.Equal(450, Export.GoodsReturnItemsExt(A(Card), A("V3"), A("D1"), A(Today()), Array(X(1, 10000, 1000, 0)), 1, 0));
            Assert.Equal(450, Export.GoodsReturnItemsExt(A(Card), A("V4"), A("D1"), A(Today()), Array(X(1, 10000, 10, 0)), 1, 1));
            Assert.Equal(0, Export.GoodsReturnItemsExt(A(Card), A("V7"), A("D1"), A(Today()), Array(X(2, 0, 0, 0)), 1, 0));
            Assert.Equal(878.5m, f.Pos.Balance(Card));
            // A second POS with cash desk id 2, on the same server, makes sale P2 outside Export.
            // The two calls below return items against that receipt and pass "2" as their last
            // argument.
            using (Pos pos2 = new Pos(false, "URL процессинга = http://127.0.0.1:" + f.Pos.Port + "/", "Идентификатор кассы Партнера = 2"))
            {
                pos2.Start().ChequeNo(Card, "P2", 400m);
            }
            Assert.Equal(500, Export.RefundItems(A(Card), A("V5"), A("P2"), A(Today()), Array(L(1, 10000, 0)), 1, A("2")));
            Assert.Equal(500, Export.GoodsReturnItemsDiffX(A(Card), A("V6"), A("P2"), A(Today()), Array(X(1, 10000, 0, 0)), 1, A("2")));
        }

        /// <summary>
        /// Export fills a zeroed RKCardInfoL placed in unmanaged memory. The card goes in as a
        /// number, and a non-zero result fails the test.
        /// </summary>
        static RKCardInfoL CardInfoL(long card)
        {
            IntPtr p = Array(new RKCardInfoL());
            Assert.Equal(0, Export.GetCardInfoL(card, 1, 1, p));
            return Read<RKCardInfoL>(p, 1)[0];
        }

        /// <summary>
        /// Same for RKCardInfoEx. The extra input is an empty string with zero lengths, and the
        /// output buffer, length and kind are not checked.
        /// </summary>
        static RKCardInfoEx CardInfoEx(long card)
        {
            IntPtr p = Array(new RKCardInfoEx());
            IntPtr outBuf;
            uint outLen;
            ushort outKind;
            Assert.Equal(0, Export.GetCardInfoEx(card, 1, 1, p, A(""), 0, 0, out outBuf, out outLen, out outKind));
            return Read<RKCardInfoEx>(p, 1)[0];
        }

        [Fact]
        public void RKeeperCardQuery()
        {
            // The main card gets account 900000000; the last test passes that account back in
            // place of the card.
            RKCardInfoL l = CardInfoL(2559000000001);
            Assert.Equal(100000, l.DiscLimit);
            Assert.Equal(0, l.Locked);
            Assert.Equal(77, l.Discount);
            Assert.Equal(900000000u, l.CardNumber);
            RKCardInfoEx ex = CardInfoEx(2559000000001);
            Assert.Equal(100000, ex.Summa);
            Assert.Equal(100000, ex.DiscLimit);
            Assert.Contains("2559000000001", ex.PrintInfo);

            // A card can be queried by its account number. The 16-digit PAN resolves to the same
            // account 900000001 and is printed masked except for its last four digits.
            ex = CardInfoEx(900000001);
            Assert.Equal(20000, ex.Summa);
            Assert.Equal(900000001u, ex.CardNumber);

            ex = CardInfoEx(5259335000000001);
            Assert.Equal(20000, ex.Summa);
            Assert.Equal(0, ex.Locked);
            Assert.Equal(900000001u, ex.CardNumber);
            Assert.Contains("************0001", ex.PrintInfo);

            // Refusals come back as Locked = 1 with the reason in DopInfo: not a card, card not
            // found or card not active. A card that is not found still gets an account number,
            // expected between 700000000 and 700001000.
            l = CardInfoL(4000000000000002);
            Assert.Equal(1, l.Locked);
            Assert.Contains("не является картой", l.DopInfo);

            l = CardInfoL(2559000000094);
            Assert.Equal(1, l.Locked);
            Assert.Contains("Карта не найдена", l.DopInfo);
            Assert.True(l.CardNumber > 700000000u && l.CardNumber < 700001000u);

            ex = CardInfoEx(2559000000025);
            Assert.Equal(1, ex.Locked);
            Assert.Contains("Карта не активна", ex.DopInfo);

            // Masking is expected for a 14-digit number too.
            Assert.Contains("************0002", CardInfoEx(40000000000002).PrintInfo);

            // With the server stopped, the card is expected to stay open for accrual only: not
            // locked, a limit of 0, and a no-access text on screen. The next test's Restart starts
            // a new server.
            f.Pos.Server.Stop();
            ex = CardInfoEx(2550000000008);
            Assert.Equal(0, ex.Locked);
            Assert.Equal(0, ex.DiscLimit);
            Assert.True(ex.CardNumber > 700000000u && ex.CardNumber < 700001000u);
            Assert.Contains("Нет доступа к процессингу", ex.ScreenInfo);
            Assert.Equal("Возможно только начисление", ex.DopInfo);
        }

        /// <summary>
        /// Restaurant 12, unit 5, receipt 777, with the main card as holder. Its lines total 2 ×
        /// 100 = 200, with a discount of -50.
        /// </summary>
        const string Receipt6105 =
            "<CHECK UNITCODE=\"5\" RESTAURANTCODE=\"12\" NUMBER=\"777\">" +
            "<EXTINFO><INTERFACE><HOLDERS><ITEM CARDCODE=\"2559000000001\"/></HOLDERS></INTERFACE></EXTINFO>" +
            "<CHECKDATA CHECKNUM=\"777\">" +
            "<CHECKLINES><CHECKLINE ID=\"1\" CODE=\"A1\" NAME=\"Tea\" QUANTITY=\"2\" PRICE=\"100\"/></CHECKLINES>" +
            "<CHECKCATEGS><CHECKCATEG SUM=\"200\"/></CHECKCATEGS>" +
            "<CHECKDISCOUNTS><CHECKDISCOUNT SUM=\"-50\"/></CHECKDISCOUNTS>" +
            "</CHECKDATA></CHECK>";

        /// <summary>
        /// The length passed is the char count, which equals the ANSI byte count only for
        /// single-byte text such as these receipts.
        /// </summary>
        static int TransactionsEx(string receipt, out string answer, out ushort kind)
        {
            IntPtr outBuf;
            uint outLen;
            int r = Export.TransactionsEx(0, IntPtr.Zero, A(receipt), (uint)receipt.Length, 0, out outBuf, out outLen, out kind);
            answer = S(outBuf);
            return r;
        }

        [Fact]
        public void RKeeperReceipt6105()
        {
            CardInfoEx(2559000000001);
            string answer;
            ushort kind;
            // The answer ID is built from RESTAURANTCODE, UNITCODE, NUMBER and today's date. bonus
            // 7.5 is 5 percent of the 150 left after the 50 written off, so 1000 - 50 + 7.5 =
            // 957.5.
            Assert.Equal(0, TransactionsEx(Receipt6105, out answer, out kind));
            Assert.Equal(100, kind);
            Assert.StartsWith("ID=12-5-777-" + DateTime.Now.ToString("yyyyMMdd"), answer);
            Assert.EndsWith(";bonus=7.5;data=ID=POLZA:ONLINE", answer);
            Assert.Equal(957.5m, f.Pos.Balance(Card));
            RKCardInfoEx ex = CardInfoEx(2559000000001);
            Assert.Contains("Списано баллов: 50", ex.PrintInfo);
            // The same receipt sent again is refused with result 1 and kind 0. The next card query
            // shows the "already processed" text once on screen, and the one after no longer does.
            Assert.Equal(1, TransactionsEx(Receipt6105, out answer, out kind));
            Assert.Equal(0, kind);
            Assert.Contains("уже был проведен", answer);
            Assert.Contains("уже был проведен", CardInfoEx(2559000000001).ScreenInfo);
            Assert.DoesNotContain("уже был проведен", CardInfoEx(2559000000001).ScreenInfo);
            // An unclosed element and an element with no content are both expected to fail
            // parsing.
            Assert.Equal(1, TransactionsEx("<CHECK NUMBER=\"778\">", out answer, out kind));
            Assert.Contains("распарсить", answer);
            Assert.Equal(1, TransactionsEx("<CHECK NUMBER=\"779\"/>", out answer, out kind));
            Assert.Contains("распарсить", answer);
        }

        /// <summary>
        /// The account is cast to int. The accounts used here are all below int.MaxValue, so their
        /// value is kept.
        /// </summary>
        static int CheckInfoL(uint account, string receipt)
        {
            return Export.CheckInfoL((int)account, A(receipt), receipt.Length);
        }

        /// <summary>
        /// second chooses GetCardMessage2L over GetCardMessageL; both fill one RKMessage.
        /// </summary>
        static RKMessage Message(bool second, uint account)
        {
            IntPtr p = Array(new RKMessage());
            Assert.Equal(0, second ? Export.GetCardMessage2L((int)account, p) : Export.GetCardMessageL((int)account, p));
            return Read<RKMessage>(p, 1)[0];
        }

        [Fact]
        public void RKeeperCheckInfoInEachLayoutAndCancel()
        {
            uint account = CardInfoL(2559000000001).CardNumber;
            // Check 9 in windows-1251 encoding: 200 less discounts of 10 and 20, with 170 paid.
            // 1000 - 30 + 8.5 = 978.5.
            Assert.Equal(0, CheckInfoL(account,
                "<?xml version=\"1.0\" encoding=\"windows-1251\"?><Check OPERATION_DETAIL_ID=\"9\"><CheckLine Price=\"100\" Code=\"A1\" Qnt=\"2\"/>" +
                "<discount Sum=\"-10\"/><discount Sum=\"-20\"/><pay Sum=\"170\"/></Check>"));
            Assert.Equal(978.5m, f.Pos.Balance(Card));
            // Check 708 in UTF-8: 10 written off and 90 paid. 978.5 - 10 + 4.5 = 973.
            Assert.Equal(0, CheckInfoL(account,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Check Number=\"708\"><CheckLine Price=\"100\" Code=\"A1\" Qnt=\"1\"/>" +
                "<discount Name=\"points\" Sum=\"-10\"/><pay Name=\"cash\" Sum=\"90\"/></Check>"));
            Assert.Equal(973m, f.Pos.Balance(Card));
            // Check 707 without an XML declaration: 20 written off and 180 paid. 973 - 20 + 9 =
            // 962, and the second message reports the 9 accrued.
            Assert.Equal(0, CheckInfoL(account,
                "<Check Number=\"707\"><CheckLine Code=\"A1\" Price=\"100\" Qnt=\"2\"/><discount Sum=\"-20\"/><pay Sum=\"180\"/></Check>"));
            Assert.Equal(962m, f.Pos.Balance(Card));
            Assert.Contains("Начислено баллов: 9\r\n", Message(true, account).sMessage);
            // An account that no card query returned is expected to be rejected.
            Assert.Equal(1, CheckInfoL(12345, "<Check Number=\"709\"/>"));

            // Kind 3 with a negative Summa against check 707 brings back the 20 written off and
            // removes the 9 accrued: 962 + 20 - 9 = 973. Sending the same struct again leaves 973.
            IntPtr info = Array(new RKTransactInfoL { Kind = 3, Summa = -18000, RKCheckB = 707 });
            Assert.Equal(0, Export.TransactionL((int)account, info));
            Assert.Equal(973m, f.Pos.Balance(Card));
            Assert.Equal(0, Export.TransactionL((int)account, info));
            Assert.Equal(973m, f.Pos.Balance(Card));
            // The same for check 9: 973 + 30 - 8.5 = 994.5.
            Assert.Equal(0, Export.TransactionL((int)account, Array(new RKTransactInfoL { Kind = 3, Summa = -17000, RKCheckB = 9 })));
            Assert.Equal(994.5m, f.Pos.Balance(Card));
        }

        [Fact]
        public void RKeeperCardMessages()
        {
            // A card that is not found gets its refusal in the first message. The found card's
            // second message is exactly its card line.
            uint account = CardInfoL(2559000000094).CardNumber;
            Assert.Contains("Карта не найдена", Message(false, account).sMessage);
            account = CardInfoL(2559000000001).CardNumber;
            Assert.Equal("Карта ПОЛЬЗА: 2559000000001\r\n", Message(true, account).sMessage);
        }

        [Fact]
        public void RKeeperTransactionWritesOffEachChecksOwnDiscount()
        {
            // Kind 1 with Summa -1000 leaves the balance at 1000. Check 555 then ends at 995,
            // which fits 10 written off and 5 accrued on 100. Check 556 ends at 1000, which fits 5
            // accrued with nothing written off.
            Assert.Equal(0, Export.Transaction(900000000, Array(new RKTransactInfo { Kind = 1, Summa = -1000 })));
            Assert.Equal(1000m, f.Pos.Balance(Card));
            Assert.Equal(0, Export.Transaction(900000000, Array(new RKTransactInfo { Kind = 3, Summa = 10000, RKCheckB = 555 })));
            Assert.Equal(995m, f.Pos.Balance(Card));
            Assert.Equal(0, Export.Transaction(900000000, Array(new RKTransactInfo { Kind = 3, Summa = 10000, RKCheckB = 556 })));
            Assert.Equal(1000m, f.Pos.Balance(Card));
        }
    }
}
