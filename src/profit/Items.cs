/*
 * Item types that fill request and response collections: card info pairs, formatted name and value
 * pairs, payment and cheque lines, and extensions with their own parameter list. Each D-prefixed
 * class inherits everything from its base and adds no member. Extension keeps its parameters in a
 * CollectionCtrl reached through an object-typed property, and wraps each name and value in a
 * FmtCardInfo.
 */
using System;
using System.Runtime.InteropServices;

namespace profit
{
    /// <summary>
    /// The collection of every request and response; the items are kept by SylaRia.Collection.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class CollectionCtrl : SylaRia.SylaRia.Collection, ICollectionCtrl
    {
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class CardInfoItem : ICardInfoItem, _DloyconCardInfoItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
        public string Relation { get; set; }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class DCardInfoItem : CardInfoItem
    {
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class FmtCardInfo : IFmtCardInfo, _DloyconFmtCardInfoItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class PaymentItem : IPaymentItem, _DloyconPaymentItem
    {
        public string PayMeans { get; set; }
        public string Amount { get; set; }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class DPaymentItem : PaymentItem
    {
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ChequeItem : IChequeItem, _DloyconChequeItem
    {
        public string Product { get; set; }
        public double Quantity { get; set; }
        public string Amount { get; set; }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class DChequeItem : ChequeItem
    {
    }

    /// <summary>
    /// Params holds the parameters as FmtCardInfo name and value pairs.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class Extension : IExtension, _Dextensions, _DloyconExtension
    {
        public string Type { get; set; }
        public int Critical { get; set; }
        /// <summary>
        /// Declared as object, but the constructor stores a CollectionCtrl and every parameter
        /// method casts back to it; another type here makes those methods throw
        /// InvalidCastException, and null makes them throw NullReferenceException.
        /// </summary>
        public object Params { get; set; }

        public Extension()
        {
            Params = new CollectionCtrl();
        }
        public int AddParam(string Name, string Value)
        {
            FmtCardInfo p = new FmtCardInfo();
            p.Name = Name;
            p.Value = Value;
            return ((CollectionCtrl)Params).AddItem(p);
        }
        public int ClearParams()
        {
            ((CollectionCtrl)Params).Clear();
            return 0;
        }
        public string GetParamName(int nIndex)
        {
            // Both index getters cast the stored item to FmtCardInfo, so an item put into Params
            // other than by AddParam must be a FmtCardInfo or these throw InvalidCastException.
            return ((FmtCardInfo)((CollectionCtrl)Params).GetItem(nIndex)).Name;
        }
        public int GetParamCount()
        {
            return ((CollectionCtrl)Params).GetCount();
        }
        public string GetParamValue(int nIndex)
        {
            return ((FmtCardInfo)((CollectionCtrl)Params).GetItem(nIndex)).Value;
        }
        /// <summary>
        /// Linear scan using ordinal, case-sensitive string equality; with duplicate names the one
        /// at the lowest index wins.
        /// </summary>
        public string GetParamByName(string Name)
        {
            for (int i = 0; i < GetParamCount(); i++)
            {
                if (GetParamName(i) == Name)
                {
                    return GetParamValue(i);
                }
            }
            // A missing name gives an empty string, which a caller cannot tell apart from a
            // parameter stored with an empty value.
            return "";
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class DExtension : Extension
    {
    }
}
