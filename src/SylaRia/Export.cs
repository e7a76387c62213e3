/*
 * Connects native callers to a shared SylaRia instance and an optional RKeeper instance by turning
 * raw pointers, ANSI strings and packed struct arrays into managed values and back. Item arrays
 * arrive as contiguous blocks read at a fixed stride. Each element is copied field by field into
 * an Item, collected in an ArrayItems that lc creates, and passed to a single lc method whose
 * integer result is returned unchanged. Card and transaction calls read the caller's struct, let
 * rk fill it, then write it back into the same buffer. String and bonus results leave as fresh
 * HGlobal blocks. Init or Initialize sets lc up, and Done closes both instances.
 */
using System;
using System.Runtime.InteropServices;

namespace SylaRia
{
	/// <summary>
	/// Static entry points for native callers. All state lives in static fields, so every call
	/// shares one SylaRia instance and, when enabled, one RKeeper instance. Most entry points create
	/// and Init the SylaRia on first use. The RK-prefixed struct calls use rk, which only Init
	/// creates.
	/// </summary>
	public class Export
	{
		/// <summary>
		/// Shared SylaRia instance that most entry points create on first use. Done closes it but
		/// leaves the reference set.
		/// </summary>
		private static SylaRia lc;
		/// <summary>
		/// Assigned only inside Init, so every card and transaction wrapper below needs Init to
		/// have run with the RKeeper mode parameter non-zero.
		/// </summary>
		private static RKeeper rk;
		/// <summary>
		/// Holds the latest HGlobal string from the string getters. Each call overwrites it with a
		/// new allocation, and this class never frees the earlier ones.
		/// </summary>
		private static IntPtr sRet;
		/// <summary>
		/// Used only by GetCardID, so the other string getters never overwrite this pointer.
		/// </summary>
		private static IntPtr sRetID;
		/// <summary>
		/// Holds the last integer result from lc. Every method returns it straight away, so it only
		/// ever holds the latest value.
		/// </summary>
		private static int iRet;
		/// <summary>
		/// Holds the last block built by GetBonusByItems or GetBonusByItemsLim. GetBonusByItemsExt
		/// uses a local of the same name and leaves this field alone.
		/// </summary>
		private static IntPtr ipItems;

		/// <summary>
		/// Creates and Inits lc only when it is absent. It reads the "Режим RKeeper" parameter,
		/// with default 0, on every call. So rk is still created even if another entry point built
		/// lc earlier, as long as the value is non-zero.
		/// </summary>
		public static void Init()
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			if (lc.GetAddParameter("Режим RKeeper", 0) != 0)
			{
				if (rk == null)
				{
					rk = new RKeeper();
					rk.Init(lc);
				}
			}
		}

		/// <summary>
		/// Unlike Init, this builds lc from the caller's working directory through lc.Initialize
		/// and never creates rk. If lc already exists, for example after Init or any lazily
		/// initialising call, nothing runs, 0 is returned and the directory is ignored.
		/// </summary>
		public static int Initialize(IntPtr ipWorkDirectory)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				iRet = lc.Initialize(Marshal.PtrToStringAnsi(ipWorkDirectory));
				return iRet;
			}
			return 0;
		}

		/// <summary>
		/// Closes rk before lc. Neither field is reset, so a later Init finds both non-null and
		/// creates no new instances.
		/// </summary>
		public static void Done()
		{
			if (rk != null)
			{
				rk.Close();
			}
			if (lc != null)
			{
				lc.Close();
			}
		}

		/// <summary>
		/// Read, call, write back. A marshalling failure on either side returns 1; otherwise rk's
		/// code is returned.
		/// </summary>
		public static int GetCardInfo(int Card, IntPtr Info)
		{
			RKCardInfo answer = new RKCardInfo();
			try
			{
				// The caller's buffer is read first, so whatever it already holds is the input rk
				// sees.
				answer = (RKCardInfo)Marshal.PtrToStructure(Info, typeof(RKCardInfo));
			}
			catch
			{
				return 1;
			}
			int retCode = rk.GetCardInfo(Card, ref answer);
			try
			{
				// With fDeleteOld set, the marshaller first frees the unmanaged memory that the
				// old contents referred to, then copies the updated struct over them.
				Marshal.StructureToPtr(answer, Info, true);
			}
			catch
			{
				// Reaching this return means rk has already run, yet its code is replaced by 1.
				return 1;
			}
			return retCode;
		}

		/// <summary>
		/// Same read, call and write-back shape as GetCardInfo, with a long card number plus
		/// restaurant and unit numbers.
		/// </summary>
		public static int GetCardInfoL(long Card, uint Restaurant, uint UnitNo, IntPtr Info)
		{
			RKCardInfoL answer = new RKCardInfoL();
			try
			{
				answer = (RKCardInfoL)Marshal.PtrToStructure(Info, typeof(RKCardInfoL));
			}
			catch
			{
				return 1;
			}
			int retCode = rk.GetCardInfoL(Card, Restaurant, UnitNo, ref answer);
			try
			{
				Marshal.StructureToPtr(answer, Info, true);
			}
			catch
			{
				return 1;
			}
			return retCode;
		}

		public static int GetCardInfoEx(long Card, uint Restaurant, uint UnitNo, IntPtr Info, IntPtr InpBuf, uint InpLen, ushort InpKind, out IntPtr OutBuf, out uint OutLen, out ushort OutKind)
		{
			// Out parameters must be assigned before the early return below, so OutBuf starts as
			// an allocated empty ANSI string.
			OutBuf = Marshal.StringToHGlobalAnsi("");
			OutLen = 0;
			OutKind = 0;
			RKCardInfoEx answer = new RKCardInfoEx();
			try
			{
				answer = (RKCardInfoEx)Marshal.PtrToStructure(Info, typeof(RKCardInfoEx));
			}
			catch
			{
				return 1;
			}
			string sOut;
			// The input is read up to its first null byte. InpLen does not limit the read and is
			// only forwarded to rk.
			string sIn = Marshal.PtrToStringAnsi(InpBuf);
			int retCode = rk.GetCardInfoEx(Card, Restaurant, UnitNo, ref answer, sIn, InpLen, InpKind, out sOut, out OutLen, out OutKind);
			// The placeholder is freed before being replaced with a copy of rk's output.
			Marshal.FreeHGlobal(OutBuf);
			OutBuf = Marshal.StringToHGlobalAnsi(sOut);
			// OutLen is recomputed as the character count of sOut, and OutKind is forced to 0.
			// Both override the values rk wrote to the same out arguments.
			OutLen = Convert.ToUInt32(sOut.Length);
			OutKind = 0;
			try
			{
				// If this write-back fails, 1 is returned while OutBuf already holds the output
				// string.
				Marshal.StructureToPtr(answer, Info, true);
			}
			catch
			{
				return 1;
			}
			return retCode;
		}

		/// <summary>
		/// One-way call: the struct is passed by value and nothing is written back into the
		/// caller's buffer.
		/// </summary>
		public static int Transaction(int Card, IntPtr Info)
		{
			RKTransactInfo answer = new RKTransactInfo();
			try
			{
				answer = (RKTransactInfo)Marshal.PtrToStructure(Info, typeof(RKTransactInfo));
			}
			catch
			{
				return 1;
			}
			return rk.Transaction(Card, answer);
		}

		/// <summary>
		/// Same read, call and write-back shape as GetCardInfo.
		/// </summary>
		public static int GetCardMessage(int Card, IntPtr Info)
		{
			RKMessage answer = new RKMessage();
			try
			{
				answer = (RKMessage)Marshal.PtrToStructure(Info, typeof(RKMessage));
			}
			catch
			{
				return 1;
			}
			int retCode = rk.GetCardMessage(Card, ref answer);
			try
			{
				Marshal.StructureToPtr(answer, Info, true);
			}
			catch
			{
				return 1;
			}
			return retCode;
		}

		/// <summary>
		/// Uses lc and rk as they stand, without creating either. It reads exactly Size bytes as
		/// ANSI text. A read error is swallowed and leaves s empty. An empty string, which includes
		/// Size 0, returns 1 before rk is called.
		/// </summary>
		public static int CheckInfoL(int Account, IntPtr Info, int Size)
		{
			lc.WriteLog("CheckInfoL");
			string s = "";
			try
			{
				s = Marshal.PtrToStringAnsi(Info, Size);
			}
			catch
			{
			}
			lc.WriteLog("CheckInfoL" + s);
			if (s == string.Empty)
			{
				return 1;
			}
			return rk.CheckInfoL(Account, s);
		}

		/// <summary>
		/// Same shape as GetCardMessage but routed to rk.GetCardMessageL.
		/// </summary>
		public static int GetCardMessageL(int Card, IntPtr Info)
		{
			RKMessage answer = new RKMessage();
			try
			{
				answer = (RKMessage)Marshal.PtrToStructure(Info, typeof(RKMessage));
			}
			catch
			{
				return 1;
			}
			int retCode = rk.GetCardMessageL(Card, ref answer);
			try
			{
				Marshal.StructureToPtr(answer, Info, true);
			}
			catch
			{
				return 1;
			}
			return retCode;
		}

		/// <summary>
		/// Same shape as GetCardMessage but routed to rk.GetCardMessage2L.
		/// </summary>
		public static int GetCardMessage2L(int Card, IntPtr Info)
		{
			RKMessage answer = new RKMessage();
			try
			{
				answer = (RKMessage)Marshal.PtrToStructure(Info, typeof(RKMessage));
			}
			catch
			{
				return 1;
			}
			int retCode = rk.GetCardMessage2L(Card, ref answer);
			try
			{
				Marshal.StructureToPtr(answer, Info, true);
			}
			catch
			{
				return 1;
			}
			return retCode;
		}

		/// <summary>
		/// One-way like Transaction: the struct goes by value and there is no write-back.
		/// </summary>
		public static int TransactionL(int Card, IntPtr Info)
		{
			RKTransactInfoL answer = new RKTransactInfoL();
			try
			{
				answer = (RKTransactInfoL)Marshal.PtrToStructure(Info, typeof(RKTransactInfoL));
			}
			catch
			{
				return 1;
			}
			return rk.TransactionL(Card, answer);
		}

		public static int TransactionsEx(uint Count, System.IntPtr List, IntPtr InpBuf, uint InpLen, ushort InpKind, out IntPtr OutBuf, out uint OutLen, out ushort OutKind)
		{
			string sIn = "";
			// Placeholder so the out parameters are set on the early return below.
			OutBuf = Marshal.StringToHGlobalAnsi(sIn);
			OutLen = (uint)sIn.Length;
			OutKind = 0;
			RKTransactInfoEx[] temp = new RKTransactInfoEx[Count];
			try
			{
				// If any element fails to marshal, the loop stops and later entries keep their
				// default values. The call still goes on to rk with the whole array.
				for (int i = 0; i < Count; i++)
				{
					// Element i lies at List plus i times the struct size. With a 64-byte struct,
					// element 3 starts 192 bytes in.
					IntPtr ipItem = new IntPtr(List.ToInt64() + Marshal.SizeOf(typeof(RKTransactInfoEx)) * i);
					temp[i] = (RKTransactInfoEx)Marshal.PtrToStructure(ipItem, typeof(RKTransactInfoEx));
				}
			}
			catch
			{
			}
			string s = "";
			try
			{
				// InpLen is cast to int, so a value above int.MaxValue turns negative.
				// PtrToStringAnsi then throws, the catch swallows it, and s stays empty.
				s = Marshal.PtrToStringAnsi(InpBuf, (int)InpLen);
			}
			catch
			{
			}
			// Empty input returns 1 before rk runs, and OutBuf is left as the empty placeholder.
			if (s == string.Empty)
			{
				return 1;
			}
			string sOut;
			// Here OutLen and OutKind come straight from rk, unlike GetCardInfoEx, which
			// recomputes them.
			int retCode = rk.TransactionsEx(Count, temp, s, InpKind, out sOut, out OutLen, out OutKind);
			Marshal.FreeHGlobal(OutBuf);
			OutBuf = Marshal.StringToHGlobalAnsi(sOut);
			return retCode;
		}

		/// <summary>
		/// The purchase sum is forwarded unchanged, and lc's integer answer is returned as is.
		/// </summary>
		public static int GetMaxDiscount(IntPtr ipCardNumber, IntPtr ipPurchaseNumber, int iPurchaseSum)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			iRet = lc.GetMaxDiscount100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipPurchaseNumber), iPurchaseSum);
			return iRet;
		}

		/// <summary>
		/// Items carries Article and ArticleName as pointers to ANSI strings, so each is converted
		/// here. Discount and SummDiscounted are copied as given, and no MinPayment is read.
		/// </summary>
		public static int GetMaxDiscountItems(IntPtr ipCardNumber, IntPtr ipPurchaseNumber, System.IntPtr ipItems, int iItemsCount)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			Items[] tItems = new Items[iItemsCount];
			SylaRia.ArrayItems aItems = lc.CreateArrayItems();
			for (int idx = 0; idx < tItems.Length; idx++)
			{
				// Stride read: element idx starts idx times the size of Items past the block's
				// start.
				IntPtr ipItem = new IntPtr(ipItems.ToInt64() + Marshal.SizeOf(typeof(Items)) * idx);
				tItems[idx] = (Items)Marshal.PtrToStructure(ipItem, typeof(Items));
				Item tItem = new Item();
				tItem.PositionNumber = tItems[idx].PositionNumber;
				tItem.Article = Marshal.PtrToStringAnsi(tItems[idx].Article);
				tItem.ArticleName = Marshal.PtrToStringAnsi(tItems[idx].ArticleName);
				tItem.Price = tItems[idx].Price;
				tItem.Quantity = tItems[idx].Quantity;
				tItem.Summ = tItems[idx].Summ;
				tItem.Discount = tItems[idx].Discount;
				tItem.SummDiscounted = tItems[idx].SummDiscounted;
				aItems.AddItem(tItem);
			}
			iRet = lc.GetMaxDiscountItems100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipPurchaseNumber), aItems);
			return iRet;
		}

		/// <summary>
		/// Takes each line's discount either as an amount (iInPercent 0) or as a rate, and derives
		/// the other value before the discount query.
		/// </summary>
		public static int GetMaxDiscountItemsExt(IntPtr ipCardNumber, IntPtr ipPurchaseNumber, System.IntPtr ipItems, int iItemsCount, int iInPercent)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			ItemsX[] tItems = new ItemsX[iItemsCount];
			SylaRia.ArrayItems aItems = lc.CreateArrayItems();
			for (int idx = 0; idx < tItems.Length; idx++)
			{
				IntPtr ipItem = new IntPtr(ipItems.ToInt64() + Marshal.SizeOf(typeof(ItemsX)) * idx);
				tItems[idx] = (ItemsX)Marshal.PtrToStructure(ipItem, typeof(ItemsX));
				Item tItem = new Item();
				tItem.PositionNumber = tItems[idx].PositionNumber;
				tItem.Article = tItems[idx].Article;
				tItem.ArticleName = tItems[idx].ArticleName;
				tItem.Price = tItems[idx].Price;
				tItem.Quantity = tItems[idx].Quantity;
				tItem.Summ = tItems[idx].Summ;
				if (tItem.Summ == 0m)
				{
					// Fills a missing Summ from price and quantity in thousandths. Example: Price
					// 150, Quantity 2000 gives 150 * 2000 / 1000 = 300.
					tItem.Summ = tItem.Price * tItem.Quantity / 1000m;
				}
				// Discount amount to rate. Example: Summ 300, discount 30 gives SummDiscounted 270
				// and Discount 30/300*10000 = 1000. A line with a zero Summ gets rate 0.
				if (iInPercent == 0)
				{
					tItem.SummDiscounted = tItem.Summ - tItems[idx].Discount;
					tItem.Discount = tItem.Summ == 0m ? 0m : Math.Round(tItems[idx].Discount / tItem.Summ * 10000m);
				}
				else
				{
					tItem.Discount = tItems[idx].Discount;
					// Rate mode example: Summ 300 and Discount 1000 give 300 - 300 * 1000 / 10000
					// = 270.
					tItem.SummDiscounted = tItem.Summ - tItem.Summ * tItem.Discount / 10000m;
				}
				tItem.MinPayment = tItems[idx].MinPayment;
				aItems.AddItem(tItem);
			}
			iRet = lc.GetMaxDiscountItems100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipPurchaseNumber), aItems);
			return iRet;
		}

		/// <summary>
		/// ItemsX already carries its strings in managed form, so all fields, including MinPayment,
		/// are copied straight across.
		/// </summary>
		public static int GetMaxDiscountItemsX(IntPtr ipCardNumber, IntPtr ipPurchaseNumber, System.IntPtr ipItems, int iItemsCount)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			ItemsX[] tItems = new ItemsX[iItemsCount];
			SylaRia.ArrayItems aItems = lc.CreateArrayItems();
			for (int idx = 0; idx < tItems.Length; idx++)
			{
				IntPtr ipItem = new IntPtr(ipItems.ToInt64() + Marshal.SizeOf(typeof(ItemsX)) * idx);
				tItems[idx] = (ItemsX)Marshal.PtrToStructure(ipItem, typeof(ItemsX));
				Item tItem = new Item();
				tItem.PositionNumber = tItems[idx].PositionNumber;
				tItem.Article = tItems[idx].Article;
				tItem.ArticleName = tItems[idx].ArticleName;
				tItem.Price = tItems[idx].Price;
				tItem.Quantity = tItems[idx].Quantity;
				tItem.Summ = tItems[idx].Summ;
				tItem.Discount = tItems[idx].Discount;
				tItem.SummDiscounted = tItems[idx].SummDiscounted;
				tItem.MinPayment = tItems[idx].MinPayment;
				aItems.AddItem(tItem);
			}
			iRet = lc.GetMaxDiscountItems100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipPurchaseNumber), aItems);
			return iRet;
		}

		/// <summary>
		/// Any caller discount is ignored. Each line gets Discount 0 and SummDiscounted equal to
		/// Summ, so only sums and MinPayment shape the query.
		/// </summary>
		public static int GetMaxDiscountLim(IntPtr ipCardNumber, IntPtr ipPurchaseNumber, System.IntPtr ipItems, int iItemsCount)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			ItemsLim[] tItems = new ItemsLim[iItemsCount];
			SylaRia.ArrayItems aItems = lc.CreateArrayItems();
			for (int idx = 0; idx < tItems.Length; idx++)
			{
				IntPtr ipItem = new IntPtr(ipItems.ToInt64() + Marshal.SizeOf(typeof(ItemsLim)) * idx);
				tItems[idx] = (ItemsLim)Marshal.PtrToStructure(ipItem, typeof(ItemsLim));
				Item tItem = new Item();
				tItem.PositionNumber = tItems[idx].PositionNumber;
				tItem.Article = tItems[idx].Article;
				tItem.ArticleName = tItems[idx].ArticleName;
				tItem.Price = tItems[idx].Price;
				tItem.Quantity = tItems[idx].Quantity;
				tItem.Summ = tItems[idx].Summ;
				tItem.Discount = default(decimal);
				tItem.SummDiscounted = tItem.Summ;
				tItem.MinPayment = tItems[idx].MinPayment;
				aItems.AddItem(tItem);
			}
			iRet = lc.GetMaxDiscountItems100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipPurchaseNumber), aItems);
			return iRet;
		}

		/// <summary>
		/// Same ItemsX mapping as GetMaxDiscountItemsX, but the array is sent to lc.DoPurchase100.
		/// </summary>
		public static int DoPurchaseX(IntPtr ipCardNumber, IntPtr ipPurchaseNumber, System.IntPtr ipItems, int iItemsCount)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			ItemsX[] tItems = new ItemsX[iItemsCount];
			SylaRia.ArrayItems aItems = lc.CreateArrayItems();
			for (int idx = 0; idx < tItems.Length; idx++)
			{
				IntPtr ipItem = new IntPtr(ipItems.ToInt64() + Marshal.SizeOf(typeof(ItemsX)) * idx);
				tItems[idx] = (ItemsX)Marshal.PtrToStructure(ipItem, typeof(ItemsX));
				Item tItem = new Item();
				tItem.PositionNumber = tItems[idx].PositionNumber;
				tItem.Article = tItems[idx].Article;
				tItem.ArticleName = tItems[idx].ArticleName;
				tItem.Price = tItems[idx].Price;
				tItem.Quantity = tItems[idx].Quantity;
				tItem.Summ = tItems[idx].Summ;
				tItem.Discount = tItems[idx].Discount;
				tItem.SummDiscounted = tItems[idx].SummDiscounted;
				tItem.MinPayment = tItems[idx].MinPayment;
				aItems.AddItem(tItem);
			}
			iRet = lc.DoPurchase100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipPurchaseNumber), aItems);
			return iRet;
		}

		/// <summary>
		/// Does not create lc. It returns 0 when lc or its bonus list is missing, and otherwise
		/// asks lc for the list again and counts it.
		/// </summary>
		public static int GetItemsCount()
		{
			if (lc != null)
			{
				SylaRia.ArrayItems aBonus = (SylaRia.ArrayItems)lc.GetBonusByItems();
				if (aBonus == null)
				{
					return 0;
				}
				iRet = aBonus.GetCount();
				return iRet;
			}
			return 0;
		}

		/// <summary>
		/// Returns the element count and hands the block out through ipItemsOut. When lc or the
		/// list is absent, the pointer is zero and the count 0.
		/// </summary>
		public static int GetBonusByItemsExt(out IntPtr ipItemsOut)
		{
			System.IntPtr ipItems = new System.IntPtr(0);
			int iCount = 0;
			if (lc != null)
			{
				SylaRia.ArrayItems aItems = (SylaRia.ArrayItems)lc.GetBonusByItems();
				if (aItems == null)
				{
					ipItemsOut = ipItems;
					return 0;
				}
				iCount = aItems.GetCount();
				lc.lct.WriteLog("Count = " + iCount);
				ItemsX[] tItems = new ItemsX[iCount];
				for (int it = 0; it < iCount; it++)
				{
					Item tItem = aItems.GetItemAt(it);
					tItems[it] = new ItemsX();
					tItems[it].PositionNumber = tItem.PositionNumber;
					tItems[it].Article = tItem.Article;
					tItems[it].ArticleName = tItem.ArticleName;
					// Decimals become fixed-point ints: Price 12.34 gives 1234, and Quantity 1.5
					// gives 1500 thousandths. The (int) cast truncates toward zero, so 12.345
					// gives 1234. A value outside int range throws OverflowException.
					tItems[it].Price = (int)(tItem.Price * 100m);
					tItems[it].Quantity = (int)(tItem.Quantity * 1000m);
					tItems[it].Summ = (int)(tItem.Summ * 100m);
					tItems[it].Discount = (int)(tItem.Discount * 100m);
					tItems[it].SummDiscounted = (int)(tItem.SummDiscounted * 100m);
					tItems[it].MinPayment = (int)(tItem.MinPayment * 100m);
					tItems[it].PaidByBonus = (int)(tItem.PaidByBonus * 100m);
				}
				// One contiguous block holds all elements at the struct's stride. fDeleteOld is
				// false because the block is newly allocated and has no old contents to free.
				ipItems = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ItemsX)) * iCount);
				long lItems = ipItems.ToInt64();
				for (int i = 0; i < tItems.Length; i++)
				{
					IntPtr aItem = new IntPtr(lItems);
					Marshal.StructureToPtr(tItems[i], aItem, false);
					lItems += Marshal.SizeOf(typeof(ItemsX));
				}
			}
			ipItemsOut = ipItems;
			return iCount;
		}

		/// <summary>
		/// Same conversion as GetBonusByItemsExt, but only the pointer is returned and kept in
		/// ipItems. The element count has to come from GetItemsCount.
		/// </summary>
		public static IntPtr GetBonusByItems()
		{
			ipItems = new System.IntPtr(0);
			int iCount = 0;
			if (lc != null)
			{
				SylaRia.ArrayItems aItems = (SylaRia.ArrayItems)lc.GetBonusByItems();
				if (aItems == null)
				{
					return ipItems;
				}
				iCount = aItems.GetCount();
				lc.lct.WriteLog("Count = " + iCount);
				ItemsX[] tItems = new ItemsX[iCount];
				for (int it = 0; it < iCount; it++)
				{
					Item tItem = aItems.GetItemAt(it);
					tItems[it] = new ItemsX();
					tItems[it].PositionNumber = tItem.PositionNumber;
					tItems[it].Article = tItem.Article;
					tItems[it].ArticleName = tItem.ArticleName;
					tItems[it].Price = (int)(tItem.Price * 100m);
					tItems[it].Quantity = (int)(tItem.Quantity * 1000m);
					tItems[it].Summ = (int)(tItem.Summ * 100m);
					tItems[it].Discount = (int)(tItem.Discount * 100m);
					tItems[it].SummDiscounted = (int)(tItem.SummDiscounted * 100m);
					tItems[it].MinPayment = (int)(tItem.MinPayment * 100m);
					tItems[it].PaidByBonus = (int)(tItem.PaidByBonus * 100m);
				}
				// Each call allocates a new block and overwrites ipItems. This class never frees
				// it.
				ipItems = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ItemsX)) * iCount);
				long lItems = ipItems.ToInt64();
				for (int i = 0; i < tItems.Length; i++)
				{
					IntPtr aItem = new IntPtr(lItems);
					Marshal.StructureToPtr(tItems[i], aItem, false);
					lItems += Marshal.SizeOf(typeof(ItemsX));
				}
			}
			return ipItems;
		}

		/// <summary>
		/// Like GetBonusByItems but with the ItemsLim layout, which carries no Discount or
		/// SummDiscounted.
		/// </summary>
		public static IntPtr GetBonusByItemsLim()
		{
			ipItems = new System.IntPtr(0);
			int iCount = 0;
			if (lc != null)
			{
				SylaRia.ArrayItems aItems = (SylaRia.ArrayItems)lc.GetBonusByItems();
				if (aItems == null)
				{
					return ipItems;
				}
				iCount = aItems.GetCount();
				lc.lct.WriteLog("Count = " + iCount);
				ItemsLim[] tItems = new ItemsLim[iCount];
				for (int it = 0; it < iCount; it++)
				{
					Item tItem = aItems.GetItemAt(it);
					tItems[it] = new ItemsLim();
					tItems[it].PositionNumber = tItem.PositionNumber;
					tItems[it].Article = tItem.Article;
					tItems[it].ArticleName = tItem.ArticleName;
					tItems[it].Price = (int)(tItem.Price * 100m);
					tItems[it].Quantity = (int)(tItem.Quantity * 1000m);
					tItems[it].Summ = (int)(tItem.Summ * 100m);
					tItems[it].MinPayment = (int)(tItem.MinPayment * 100m);
					tItems[it].PaidByBonus = (int)(tItem.PaidByBonus * 100m);
				}
				ipItems = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ItemsLim)) * iCount);
				long lItems = ipItems.ToInt64();
				for (int i = 0; i < tItems.Length; i++)
				{
					IntPtr aItem = new IntPtr(lItems);
					Marshal.StructureToPtr(tItems[i], aItem, false);
					lItems += Marshal.SizeOf(typeof(ItemsLim));
				}
			}
			return ipItems;
		}

		/// <summary>
		/// The discount sum is forwarded unchanged to lc.Cheque100.
		/// </summary>
		public static int Cheque(int iDiscountSum)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			iRet = lc.Cheque100(iDiscountSum);
			return iRet;
		}

		public static int GetPoints()
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// Convert.ToInt32 rounds to the nearest integer with ties going to even, unlike the
			// truncating casts used elsewhere. So 12.345 points gives 1234.5, which becomes 1234,
			// while 12.355 gives 1235.5, which becomes 1236.
			iRet = Convert.ToInt32(lc.GetPoints() * 100m);
			return iRet;
		}

		public static IntPtr GetPrint()
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// Each call allocates a new ANSI copy and overwrites sRet.
			sRet = Marshal.StringToHGlobalAnsi(lc.GetPrint());
			return sRet;
		}

		public static int Cancel()
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// Maps lc's boolean result to 1 for true and 0 for false.
			return lc.Cancel() ? 1 : 0;
		}

		public static int CancelTransaction(IntPtr ipCardNumber, IntPtr ipTransaction)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// The card and transaction strings are forwarded unchanged. lc's integer answer is
			// returned as is.
			iRet = lc.CancelTransaction(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipTransaction));
			return iRet;
		}

		public static int GetBalance(IntPtr ipCardNumber)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// The balance comes back as lc's integer from GetBalance100, without further scaling
			// here.
			iRet = lc.GetBalance100(Marshal.PtrToStringAnsi(ipCardNumber));
			return iRet;
		}

		public static int GetBalanceMS(IntPtr ipCardNumber)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// Same as GetBalance but through lc.GetBalanceMS100.
			iRet = lc.GetBalanceMS100(Marshal.PtrToStringAnsi(ipCardNumber));
			return iRet;
		}

		public static int GoodsReturn(IntPtr ipCardNumber, IntPtr ipReturnNumber, int iReturnSum, IntPtr ipPurchaseNumber, IntPtr ipPurchaseDate)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// The purchase date is passed as the caller's raw string, with no parsing here.
			iRet = lc.GoodsReturn100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipReturnNumber), iReturnSum, Marshal.PtrToStringAnsi(ipPurchaseNumber), Marshal.PtrToStringAnsi(ipPurchaseDate));
			return iRet;
		}

		/// <summary>
		/// Uses the Items layout with pointer strings, converted like in GetMaxDiscountItems, and
		/// sends the lines to lc.GoodsReturnItems100.
		/// </summary>
		public static int GoodsReturnItems(IntPtr ipCardNumber, IntPtr ipReturnNumber, IntPtr ipPurchaseNumber, IntPtr ipPurchaseDate, System.IntPtr ipItems, int iItemsCount)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			Items[] tItems = new Items[iItemsCount];
			SylaRia.ArrayItems aItems = lc.CreateArrayItems();
			for (int idx = 0; idx < tItems.Length; idx++)
			{
				IntPtr ipItem = new IntPtr(ipItems.ToInt64() + Marshal.SizeOf(typeof(Items)) * idx);
				tItems[idx] = (Items)Marshal.PtrToStructure(ipItem, typeof(Items));
				Item tItem = new Item();
				tItem.PositionNumber = tItems[idx].PositionNumber;
				tItem.Article = Marshal.PtrToStringAnsi(tItems[idx].Article);
				tItem.ArticleName = Marshal.PtrToStringAnsi(tItems[idx].ArticleName);
				tItem.Price = tItems[idx].Price;
				tItem.Quantity = tItems[idx].Quantity;
				tItem.Summ = tItems[idx].Summ;
				tItem.Discount = tItems[idx].Discount;
				tItem.SummDiscounted = tItems[idx].SummDiscounted;
				aItems.AddItem(tItem);
			}
			iRet = lc.GoodsReturnItems100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipReturnNumber), Marshal.PtrToStringAnsi(ipPurchaseNumber), Marshal.PtrToStringAnsi(ipPurchaseDate), aItems);
			return iRet;
		}

		public static int GoodsReturnItemsX(IntPtr ipCardNumber, IntPtr ipReturnNumber, IntPtr ipPurchaseNumber, IntPtr ipPurchaseDate, System.IntPtr ipItems, int iItemsCount)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			ItemsX[] tItems = new ItemsX[iItemsCount];
			SylaRia.ArrayItems aItems = lc.CreateArrayItems();
			for (int idx = 0; idx < tItems.Length; idx++)
			{
				IntPtr ipItem = new IntPtr(ipItems.ToInt64() + Marshal.SizeOf(typeof(ItemsX)) * idx);
				tItems[idx] = (ItemsX)Marshal.PtrToStructure(ipItem, typeof(ItemsX));
				Item tItem = new Item();
				tItem.PositionNumber = tItems[idx].PositionNumber;
				tItem.Article = tItems[idx].Article;
				tItem.ArticleName = tItems[idx].ArticleName;
				tItem.Price = tItems[idx].Price;
				tItem.Quantity = tItems[idx].Quantity;
				tItem.Summ = tItems[idx].Summ;
				tItem.Discount = tItems[idx].Discount;
				tItem.SummDiscounted = tItems[idx].SummDiscounted;
				// PaidByBonus is cleared rather than taken from the caller's struct.
				tItem.PaidByBonus = default(decimal);
				aItems.AddItem(tItem);
			}
			iRet = lc.GoodsReturnItems100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipReturnNumber), Marshal.PtrToStringAnsi(ipPurchaseNumber), Marshal.PtrToStringAnsi(ipPurchaseDate), aItems);
			return iRet;
		}

		/// <summary>
		/// Same two modes as GetMaxDiscountItemsExt but on a 1/100 percent scale. Example: Summ
		/// 300, discount 30 gives Discount 10. Rate 10 gives SummDiscounted 270. There is no
		/// fallback from Price and Quantity for a zero Summ here.
		/// </summary>
		public static int GoodsReturnItemsExt(IntPtr ipCardNumber, IntPtr ipReturnNumber, IntPtr ipPurchaseNumber, IntPtr ipPurchaseDate, System.IntPtr ipItems, int iItemsCount, int iInPercent)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			ItemsX[] tItems = new ItemsX[iItemsCount];
			SylaRia.ArrayItems aItems = lc.CreateArrayItems();
			for (int idx = 0; idx < tItems.Length; idx++)
			{
				IntPtr ipItem = new IntPtr(ipItems.ToInt64() + Marshal.SizeOf(typeof(ItemsX)) * idx);
				tItems[idx] = (ItemsX)Marshal.PtrToStructure(ipItem, typeof(ItemsX));
				Item tItem = new Item();
				tItem.PositionNumber = tItems[idx].PositionNumber;
				tItem.Article = tItems[idx].Article;
				tItem.ArticleName = tItems[idx].ArticleName;
				tItem.Price = tItems[idx].Price;
				tItem.Quantity = tItems[idx].Quantity;
				tItem.Summ = tItems[idx].Summ;
				// A line with a zero Summ gets rate 0.
				if (iInPercent == 0)
				{
					tItem.SummDiscounted = tItem.Summ - tItems[idx].Discount;
					tItem.Discount = tItem.Summ == 0m ? 0m : Math.Round(tItems[idx].Discount / tItem.Summ * 100m);
				}
				else
				{
					tItem.Discount = tItems[idx].Discount;
					tItem.SummDiscounted = tItem.Summ - tItem.Summ * tItem.Discount / 100m;
				}
				// As in GoodsReturnItemsX, PaidByBonus is cleared and not read from the caller.
				tItem.PaidByBonus = default(decimal);
				aItems.AddItem(tItem);
			}
			iRet = lc.GoodsReturnItems100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipReturnNumber), Marshal.PtrToStringAnsi(ipPurchaseNumber), Marshal.PtrToStringAnsi(ipPurchaseDate), aItems);
			return iRet;
		}

		/// <summary>
		/// ItemsLim lines are sent with Discount 0 and SummDiscounted equal to Summ. Unlike
		/// GetMaxDiscountLim, MinPayment is not copied. The pos string is an extra argument to
		/// lc.GoodsReturnItemsDiff100.
		/// </summary>
		public static int RefundItems(IntPtr ipCardNumber, IntPtr ipReturnNumber, IntPtr ipPurchaseNumber, IntPtr ipPurchaseDate, System.IntPtr ipItems, int iItemsCount, IntPtr pos)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			ItemsLim[] tItems = new ItemsLim[iItemsCount];
			SylaRia.ArrayItems aItems = lc.CreateArrayItems();
			for (int idx = 0; idx < tItems.Length; idx++)
			{
				IntPtr ipItem = new IntPtr(ipItems.ToInt64() + Marshal.SizeOf(typeof(ItemsLim)) * idx);
				tItems[idx] = (ItemsLim)Marshal.PtrToStructure(ipItem, typeof(ItemsLim));
				Item tItem = new Item();
				tItem.PositionNumber = tItems[idx].PositionNumber;
				tItem.Article = tItems[idx].Article;
				tItem.ArticleName = tItems[idx].ArticleName;
				tItem.Price = tItems[idx].Price;
				tItem.Quantity = tItems[idx].Quantity;
				tItem.Summ = tItems[idx].Summ;
				tItem.Discount = default(decimal);
				tItem.SummDiscounted = tItem.Summ;
				aItems.AddItem(tItem);
			}
			iRet = lc.GoodsReturnItemsDiff100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipReturnNumber), Marshal.PtrToStringAnsi(ipPurchaseNumber), Marshal.PtrToStringAnsi(ipPurchaseDate), aItems, Marshal.PtrToStringAnsi(pos));
			return iRet;
		}

		/// <summary>
		/// ItemsX lines keep their given Discount and SummDiscounted, with no MinPayment or
		/// PaidByBonus. They go to the same Diff100 call as RefundItems.
		/// </summary>
		public static int GoodsReturnItemsDiffX(IntPtr ipCardNumber, IntPtr ipReturnNumber, IntPtr ipPurchaseNumber, IntPtr ipPurchaseDate, System.IntPtr ipItems, int iItemsCount, IntPtr pos)
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			ItemsX[] tItems = new ItemsX[iItemsCount];
			SylaRia.ArrayItems aItems = lc.CreateArrayItems();
			for (int idx = 0; idx < tItems.Length; idx++)
			{
				IntPtr ipItem = new IntPtr(ipItems.ToInt64() + Marshal.SizeOf(typeof(ItemsX)) * idx);
				tItems[idx] = (ItemsX)Marshal.PtrToStructure(ipItem, typeof(ItemsX));
				Item tItem = new Item();
				tItem.PositionNumber = tItems[idx].PositionNumber;
				tItem.Article = tItems[idx].Article;
				tItem.ArticleName = tItems[idx].ArticleName;
				tItem.Price = tItems[idx].Price;
				tItem.Quantity = tItems[idx].Quantity;
				tItem.Summ = tItems[idx].Summ;
				tItem.Discount = tItems[idx].Discount;
				tItem.SummDiscounted = tItems[idx].SummDiscounted;
				aItems.AddItem(tItem);
			}
			iRet = lc.GoodsReturnItemsDiff100(Marshal.PtrToStringAnsi(ipCardNumber), Marshal.PtrToStringAnsi(ipReturnNumber), Marshal.PtrToStringAnsi(ipPurchaseNumber), Marshal.PtrToStringAnsi(ipPurchaseDate), aItems, Marshal.PtrToStringAnsi(pos));
			return iRet;
		}

		public static IntPtr GetMessage()
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// New HGlobal copy on each call, stored in sRet.
			sRet = Marshal.StringToHGlobalAnsi(lc.GetMessage());
			return sRet;
		}

		/// <summary>
		/// Does not create lc. When lc is absent, it returns an empty BSTR allocation rather than
		/// an HGlobal ANSI string, so the kind of memory behind sRet depends on whether lc exists.
		/// </summary>
		public static IntPtr GetTransactionID()
		{
			if (lc != null)
			{
				sRet = Marshal.StringToHGlobalAnsi(lc.GetTransactionID());
			}
			else
			{
				sRet = Marshal.StringToBSTR("");
			}
			return sRet;
		}

		public static IntPtr GetCardEAN13()
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// New HGlobal copy on each call, stored in sRet.
			sRet = Marshal.StringToHGlobalAnsi(lc.GetCardEAN13());
			return sRet;
		}

		public static IntPtr GetCardID()
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// Stored in sRetID, so a later string getter does not overwrite this pointer.
			sRetID = Marshal.StringToHGlobalAnsi(lc.GetCardID());
			return sRetID;
		}

		public static IntPtr GetCardHASH()
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// New HGlobal copy on each call, stored in sRet.
			sRet = Marshal.StringToHGlobalAnsi(lc.GetCardHASH());
			return sRet;
		}

		public static IntPtr GetCardPAN()
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// New HGlobal copy on each call, stored in sRet.
			sRet = Marshal.StringToHGlobalAnsi(lc.GetCardPAN());
			return sRet;
		}

		public static IntPtr GetMyID()
		{
			if (lc == null)
			{
				lc = new SylaRia();
				lc.Init();
			}
			// New HGlobal copy on each call, stored in sRet.
			sRet = Marshal.StringToHGlobalAnsi(lc.GetMyID());
			return sRet;
		}

		/// <summary>
		/// Does not create lc. It returns 0 when lc is missing or reports offline, and 1 otherwise.
		/// </summary>
		public static int GetOnline()
		{
			if (lc != null && lc.GetOnline())
			{
				return 1;
			}
			return 0;
		}
	}
}
