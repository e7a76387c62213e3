/*
 * Declares plain value types with no behaviour. Most are passed to native code: they use
 * sequential layout with Pack = 1, so every field sits directly after the previous one with no
 * padding, and any text is a fixed-size inline character buffer. The structs fall into families of
 * near-identical layouts that differ in buffer sizes, field order and trailing fields: position
 * records (Items*), card records (RKCardInfo*) and transaction records (RKTransactInfo*).
 * Parameter, Queue, SaleArray, Sales and stVersion carry no layout attributes and are ordinary
 * managed records.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Collections.Generic;
using SylaRia.XSF;

namespace SylaRia
{
    /// <summary>
    /// Position record whose two text fields are raw pointers rather than inline buffers, so its
    /// size depends on the process bitness. It is one int plus two IntPtr plus five ints: 32 bytes
    /// in a 32-bit process and 40 bytes in a 64-bit one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct Items
    {
        internal int PositionNumber;
        /// <summary>
        /// The marshaler copies only the pointer value here, never the characters it points to, so
        /// that memory must stay valid for as long as the other side reads it.
        /// </summary>
        internal IntPtr Article;
        internal IntPtr ArticleName;
        internal int Price;
        internal int Quantity;
        internal int Summ;
        internal int Discount;
        internal int SummDiscounted;
    }

    /// <summary>
    /// Same first five fields as ItemsX, but MinPayment follows Summ directly, at the offset where
    /// ItemsX has Discount. Both structs have the same name but different layouts, so one cannot be
    /// swapped for the other. Size is 4 + 12 + 256 + 5 × 4 = 292 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ItemsLim
    {
        internal int PositionNumber;
        /// <summary>
        /// ByValTStr embeds a fixed buffer in the struct. SizeConst counts the terminating null, so
        /// Article carries at most 11 characters and longer values are cut off. With the default
        /// ANSI character set each character takes one byte.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        internal string Article;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal string ArticleName;
        internal int Price;
        internal int Quantity;
        internal int Summ;
        internal int MinPayment;
        internal int PaidByBonus;
    }

    /// <summary>
    /// Widest position record: Discount and SummDiscounted come after Summ, followed by MinPayment
    /// and PaidByBonus. Size is 4 + 12 + 256 + 7 × 4 = 300 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct ItemsX
    {
        internal int PositionNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        internal string Article;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal string ArticleName;
        internal int Price;
        internal int Quantity;
        internal int Summ;
        internal int Discount;
        internal int SummDiscounted;
        internal int MinPayment;
        internal int PaidByBonus;
    }

    /// <summary>
    /// Name and value pair of strings with no marshaling attributes.
    /// </summary>
    internal struct Parameter
    {
        internal string sName;
        internal string sValue;
    }

    /// <summary>
    /// Marked serializable, so runtime serializers accept it. It carries a mode, XML payload, log
    /// and transaction text, plus an error counter.
    /// </summary>
    [Serializable()]
    internal struct Queue
    {
        internal string sMode;
        internal string sXMLData;
        internal string sLog;
        internal string sTransaction;
        internal int iErrors;
    }

    /// <summary>
    /// Card record with 40-character holder and lock-reason buffers and a 200-character DopInfo
    /// buffer. Under Pack = 1 with one-byte characters it occupies 344 bytes, and moving or
    /// retyping any field shifts every offset after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RKCardInfo
    {
        /// <summary>
        /// Size leads each RK* struct as a UInt16. Every size computed in these comments, the
        /// largest being 1164 for RKCardInfoEx, fits well within its 65535 maximum.
        /// </summary>
        internal UInt16 Size;
        internal Byte Deleted;
        internal Byte Seize;
        internal Byte StopDate;
        internal Byte Holy;
        internal Byte Manager;
        internal UInt16 Discount;
        internal Int64 Summa;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        internal string Holder;
        internal UInt16 Bonus;
        internal Byte Locked;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        internal string WhyLock;
        internal Int64 DiscLimit;
        internal UInt32 Unpay;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
        internal string DopInfo;
        internal Int64 Sum2;
        internal Int64 Sum3;
        internal Int64 Sum4;
        internal Int64 Sum5;
    }

    /// <summary>
    /// Reordered, wider card record. Locked comes right after the five flag bytes, WhyLock grows to
    /// 256, and it adds HolderID, CardNumber, Sum6 to Sum8 and ScreenInfo and PrintInfo buffers.
    /// Total size is 1164 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RKCardInfoEx
    {
        internal UInt16 Size;
        internal Byte Deleted;
        internal Byte Seize;
        internal Byte StopDate;
        internal Byte Holy;
        internal Byte Manager;
        internal Byte Locked;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal string WhyLock;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        internal string Holder;
        internal Int64 HolderID;
        internal UInt32 CardNumber;
        internal UInt32 Unpay;
        internal UInt16 Bonus;
        internal UInt16 Discount;
        internal Int64 DiscLimit;
        internal Int64 Summa;
        internal Int64 Sum2;
        internal Int64 Sum3;
        internal Int64 Sum4;
        internal Int64 Sum5;
        internal Int64 Sum6;
        internal Int64 Sum7;
        internal Int64 Sum8;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal string DopInfo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal string ScreenInfo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal string PrintInfo;
    }

    /// <summary>
    /// Keeps the field order of RKCardInfo but widens WhyLock and DopInfo to 256 and appends
    /// CardNumber and Sum6 to Sum8. Total size is 644 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RKCardInfoL
    {
        internal UInt16 Size;
        internal Byte Deleted;
        internal Byte Seize;
        internal Byte StopDate;
        internal Byte Holy;
        internal Byte Manager;
        internal UInt16 Discount;
        internal Int64 Summa;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        internal string Holder;
        internal UInt16 Bonus;
        internal Byte Locked;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal string WhyLock;
        internal Int64 DiscLimit;
        internal UInt32 Unpay;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal string DopInfo;
        internal Int64 Sum2;
        internal Int64 Sum3;
        internal Int64 Sum4;
        internal Int64 Sum5;
        /// <summary>
        /// CardNumber sits after Sum5 in this struct, but right after HolderID in RKCardInfoEx. The
        /// two layouts cannot be mapped onto each other by position.
        /// </summary>
        internal UInt32 CardNumber;
        internal Int64 Sum6;
        internal Int64 Sum7;
        internal Int64 Sum8;
    }

    /// <summary>
    /// Text of up to 255 characters followed by a one-byte flag. Size is 2 + 256 + 1 = 259 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RKMessage
    {
        internal UInt16 Size;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        internal string sMessage;
        internal Byte bPrint;
    }

    /// <summary>
    /// Transaction record: kind, amount, restaurant, date and unit fields, then eight VatSum/VatPrc
    /// pairs labelled A to H, ending with RKCheckB. RKCheckA is a UInt16 while RKCheckB is a
    /// UInt32. Size is 20 + 8 × 10 + 4 = 104 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RKTransactInfo
    {
        internal UInt16 Size;
        internal Byte Kind;
        internal Int64 Summa;
        internal UInt16 Restaurant;
        internal UInt32 RKDate;
        internal Byte RKUnit;
        internal UInt16 RKCheckA;
        /// <summary>
        /// Each pair is an Int64 sum followed by a UInt16 percent, so every pair takes exactly 10
        /// bytes with no gap between pairs.
        /// </summary>
        internal Int64 VatSumA;
        internal UInt16 VatPrcA;
        internal Int64 VatSumB;
        internal UInt16 VatPrcB;
        internal Int64 VatSumC;
        internal UInt16 VatPrcC;
        internal Int64 VatSumD;
        internal UInt16 VatPrcD;
        internal Int64 VatSumE;
        internal UInt16 VatPrcE;
        internal Int64 VatSumF;
        internal UInt16 VatPrcF;
        internal Int64 VatSumG;
        internal UInt16 VatPrcG;
        internal Int64 VatSumH;
        internal UInt16 VatPrcH;
        internal UInt32 RKCheckB;
    }

    /// <summary>
    /// Adds Card, HolderID and CardNumber right after Size and widens the check field after RKUnit
    /// to a UInt32 named RKCheck. Total size is 126 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RKTransactInfoEx
    {
        internal UInt16 Size;
        internal Int64 Card;
        internal Int64 HolderID;
        internal UInt32 CardNumber;
        internal Byte Kind;
        internal Int64 Summa;
        internal UInt16 Restaurant;
        internal UInt32 RKDate;
        internal Byte RKUnit;
        internal UInt32 RKCheck;
        internal Int64 VatSumA;
        internal UInt16 VatPrcA;
        internal Int64 VatSumB;
        internal UInt16 VatPrcB;
        internal Int64 VatSumC;
        internal UInt16 VatPrcC;
        internal Int64 VatSumD;
        internal UInt16 VatPrcD;
        internal Int64 VatSumE;
        internal UInt16 VatPrcE;
        internal Int64 VatSumF;
        internal UInt16 VatPrcF;
        internal Int64 VatSumG;
        internal UInt16 VatPrcG;
        internal Int64 VatSumH;
        internal UInt16 VatPrcH;
        internal UInt32 RKCheckB;
    }

    /// <summary>
    /// Same byte layout and 104-byte size as RKTransactInfo. The only difference is that the UInt16
    /// after RKUnit is named Reserve instead of RKCheckA.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct RKTransactInfoL
    {
        internal UInt16 Size;
        internal Byte Kind;
        internal Int64 Summa;
        internal UInt16 Restaurant;
        internal UInt32 RKDate;
        internal Byte RKUnit;
        internal UInt16 Reserve;
        internal Int64 VatSumA;
        internal UInt16 VatPrcA;
        internal Int64 VatSumB;
        internal UInt16 VatPrcB;
        internal Int64 VatSumC;
        internal UInt16 VatPrcC;
        internal Int64 VatSumD;
        internal UInt16 VatPrcD;
        internal Int64 VatSumE;
        internal UInt16 VatPrcE;
        internal Int64 VatSumF;
        internal UInt16 VatPrcF;
        internal Int64 VatSumG;
        internal UInt16 VatPrcG;
        internal Int64 VatSumH;
        internal UInt16 VatPrcH;
        internal UInt32 RKCheckB;
    }

    /// <summary>
    /// Managed bundle of service, transaction and sale objects with a shown-window flag and a
    /// cheque number. It is never marshaled.
    /// </summary>
    internal struct SaleArray
    {
        internal SylaRia.POSServ PosServ;
        internal Transaction Transaction;
        internal Sale Sale;
        internal bool bWndShowed;
        internal string sChequeNumber;
    }

    /// <summary>
    /// Serializable sale summary. Money is held as decimal and the card number and transaction ID
    /// as strings, unlike the integer fields of the native structs.
    /// </summary>
    [Serializable()]
    internal struct Sales
    {
        internal string sCardNumber;
        internal DateTime dtDateTime;
        internal string sChequeNumber;
        internal decimal dChequeSumm;
        internal decimal dDiscount;
        internal string sTransactionID;
    }

    /// <summary>
    /// Four-part version number held as separate Int32 fields.
    /// </summary>
    internal struct stVersion
    {
        internal Int32 Major;
        internal Int32 Minor;
        internal Int32 Release;
        internal Int32 Build;
    }
}
