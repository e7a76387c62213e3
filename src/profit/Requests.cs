/*
 * Holds the data of AuthRequest, RefundRequest, InfoRequest, LinkRequest and ReplaceRequest and of
 * two responses, AuthResponse and RefundResponse, for COM callers. Constructors give each
 * collection property its own new CollectionCtrl, and each response a DTransaction, so a freshly
 * built object has no null part. The Add, Clear, count and GetAt members forward to one named
 * collection: every Clear returns 0 and every GetAt casts the stored item to the type it promises.
 * AuthRequest and AuthResponse accept untyped items; their D subclasses, like RefundRequest and
 * RefundResponse directly, offer typed _Dloycon signatures that route to the same collections.
 */
using System;
using System.Runtime.InteropServices;

namespace profit
{
    /// <summary>
    /// A new request or response holds empty collections and, where it has one, a transaction.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class AuthRequest : IAuthRequest
    {
        public string ClientID { get; set; }
        /// <summary>
        /// ClientIDType travels with ClientID in every request in this file, and in LinkRequest and
        /// ReplaceRequest each identity has its own type field.
        /// </summary>
        public int ClientIDType { get; set; }
        /// <summary>
        /// Kept as text, like Amount in RefundRequest; nothing in this file parses it or checks its
        /// range.
        /// </summary>
        public string Amount { get; set; }
        public string Currency { get; set; }
        public CollectionCtrl Payment { get; set; }
        public CollectionCtrl Cheque { get; set; }
        public CollectionCtrl Extensions { get; set; }

        public AuthRequest()
        {
            Payment = new CollectionCtrl();
            Cheque = new CollectionCtrl();
            Extensions = new CollectionCtrl();
        }
        /// <summary>
        /// Takes object and does no type check of its own, so an item of the wrong class is only
        /// caught later, when the matching GetAt cast throws InvalidCastException.
        /// </summary>
        public int AddPaymentItem(object piItem) { return Payment.AddItem(piItem); }
        public int AddChequeItem(object piItem) { return Cheque.AddItem(piItem); }
        public int AddExtension(object piItem) { return Extensions.AddItem(piItem); }
        public int ClearPaymentItems() { Payment.Clear(); return 0; }
        public int ClearChequeItems() { Cheque.Clear(); return 0; }
        public int ClearExtensions() { Extensions.Clear(); return 0; }
        public int GetChequeItemCount() { return Cheque.GetCount(); }
        /// <summary>
        /// An item that is not a ChequeItem (a DChequeItem passes) makes this cast throw
        /// InvalidCastException; what an out-of-range nIndex does is decided by
        /// CollectionCtrl.GetItem.
        /// </summary>
        public ChequeItem GetChequeItemAt(int nIndex) { return (ChequeItem)Cheque.GetItem(nIndex); }
        public int GetExtensionCount() { return Extensions.GetCount(); }
        public Extension GetExtensionAt(int nIndex) { return (Extension)Extensions.GetItem(nIndex); }
        public int GetPaymentItemCount() { return Payment.GetCount(); }
        public PaymentItem GetPaymentItemAt(int nIndex) { return (PaymentItem)Payment.GetItem(nIndex); }
    }

    /// <summary>
    /// Explicit implementations are reachable only through a _DloyconAuthRequestData reference;
    /// each narrows the parameter to the item interface and hands it to the object-typed base
    /// method, so both routes fill the same collections.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class DAuthRequest : AuthRequest, _DloyconAuthRequestData
    {
        int _DloyconAuthRequestData.AddPaymentItem(_DloyconPaymentItem piItem) { return AddPaymentItem(piItem); }
        int _DloyconAuthRequestData.AddChequeItem(_DloyconChequeItem piItem) { return AddChequeItem(piItem); }
        int _DloyconAuthRequestData.AddExtension(_Dextensions piItem) { return AddExtension(piItem); }
        /// <summary>
        /// ChequeItem, Extension and PaymentItem implement _DloyconChequeItem, _Dextensions and
        /// _DloyconPaymentItem, so these results convert to the interface without a cast.
        /// </summary>
        _DloyconChequeItem _DloyconAuthRequestData.GetChequeItemAt(int nIndex) { return GetChequeItemAt(nIndex); }
        _Dextensions _DloyconAuthRequestData.GetExtensionAt(int nIndex) { return GetExtensionAt(nIndex); }
        _DloyconPaymentItem _DloyconAuthRequestData.GetPaymentItemAt(int nIndex) { return GetPaymentItemAt(nIndex); }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class AuthResponse : IAuthResponse
    {
        public string TransactionID { get; set; }
        public string ChequeMessage { get; set; }
        public string OperatorMessage { get; set; }
        public Transaction Transaction { get; set; }
        public string MaxChequePoints { get; set; }
        /// <summary>
        /// CardInfo and FmtCardInfo are separate collections; CardInfo is read back as CardInfoItem
        /// and FmtCardInfo as FmtCardInfo, so each item has to go into the matching one.
        /// </summary>
        public CollectionCtrl CardInfo { get; set; }
        public CollectionCtrl FmtCardInfo { get; set; }
        public CollectionCtrl Cheque { get; set; }
        public CollectionCtrl Extensions { get; set; }

        public AuthResponse()
        {
            // A DTransaction and not a plain Transaction, because the _DloyconAuthResponseData
            // getter in DAuthResponse casts this property to DTransaction.
            Transaction = new DTransaction();
            CardInfo = new CollectionCtrl();
            FmtCardInfo = new CollectionCtrl();
            Cheque = new CollectionCtrl();
            Extensions = new CollectionCtrl();
        }
        public int GetCardInfoItemCount() { return CardInfo.GetCount(); }
        public int GetFmtCardInfoItemCount() { return FmtCardInfo.GetCount(); }
        public int GetExtensionCount() { return Extensions.GetCount(); }
        public int GetChequeItemCount() { return Cheque.GetCount(); }
        public CardInfoItem GetCardInfoItemAt(int nIndex) { return (CardInfoItem)CardInfo.GetItem(nIndex); }
        /// <summary>
        /// Here FmtCardInfo names both the CollectionCtrl property and the item type; C# takes the
        /// cast as the type and FmtCardInfo.GetItem as the property.
        /// </summary>
        public FmtCardInfo GetFmtCardInfoItemAt(int nIndex) { return (FmtCardInfo)FmtCardInfo.GetItem(nIndex); }
        public ChequeItem GetChequeItemAt(int nIndex) { return (ChequeItem)Cheque.GetItem(nIndex); }
        public Extension GetExtensionAt(int nIndex) { return (Extension)Extensions.GetItem(nIndex); }
        public int AddChequeItem(object piItem) { return Cheque.AddItem(piItem); }
        public int AddCardInfoItem(object piItem) { return CardInfo.AddItem(piItem); }
        public int AddFmtCardInfoItem(object piItem) { return FmtCardInfo.AddItem(piItem); }
        public int AddExtension(object piItem) { return Extensions.AddItem(piItem); }
        public int ClearCardInfoItems() { CardInfo.Clear(); return 0; }
        public int ClearFmtCardInfoItems() { FmtCardInfo.Clear(); return 0; }
        public int ClearChequeItems() { Cheque.Clear(); return 0; }
        public int ClearExtensions() { Extensions.Clear(); return 0; }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class DAuthResponse : AuthResponse, _DloyconAuthResponseData
    {
        /// <summary>
        /// The getter throws InvalidCastException if a plain Transaction was assigned through the
        /// public Transaction property; the setter throws for any _DloyconTransaction that does not
        /// derive from Transaction.
        /// </summary>
        _DloyconTransaction _DloyconAuthResponseData.Transaction
        {
            get { return (DTransaction)Transaction; }
            set { Transaction = (Transaction)value; }
        }
        _DloyconCardInfoItem _DloyconAuthResponseData.GetCardInfoItemAt(int nIndex) { return GetCardInfoItemAt(nIndex); }
        _Dextensions _DloyconAuthResponseData.GetExtensionAt(int nIndex) { return GetExtensionAt(nIndex); }
        int _DloyconAuthResponseData.AddExtension(_Dextensions piItem) { return AddExtension(piItem); }
    }

    /// <summary>
    /// Identifies one transaction by strings only, DateTime included, and keeps an Extensions
    /// collection separate from the one on the request or response that holds it.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class Transaction : ILoyTransaction
    {
        public string ID { get; set; }
        public string Terminal { get; set; }
        public string Location { get; set; }
        public string PartnerID { get; set; }
        public string ClientID { get; set; }
        public int ClientIDType { get; set; }
        public string DateTime { get; set; }
        public CollectionCtrl Extensions { get; set; }

        public Transaction()
        {
            Extensions = new CollectionCtrl();
        }
        public int AddExtension(object piItem) { return Extensions.AddItem(piItem); }
        public int ClearExtensions() { Extensions.Clear(); return 0; }
        public int GetExtensionCount() { return Extensions.GetCount(); }
        public Extension GetExtensionAt(int nIndex) { return (Extension)Extensions.GetItem(nIndex); }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class DTransaction : Transaction, _DloyconTransaction, IDispatch
    {
        /// <summary>
        /// Method forms of the ID property; PutID returns 0 after storing id, and GetID returns
        /// null until ID is set.
        /// </summary>
        public string GetID() { return ID; }
        public int PutID(string id) { ID = id; return 0; }
        /// <summary>
        /// Each member is implemented twice, for _DloyconTransaction and for the interface named
        /// IDispatch, and both forward to the base methods, so either interface adds to and reads
        /// the same Extensions collection.
        /// </summary>
        int _DloyconTransaction.AddExtension(_Dextensions piItem) { return AddExtension(piItem); }
        int IDispatch.AddExtension(_Dextensions piItem) { return AddExtension(piItem); }
        _Dextensions _DloyconTransaction.GetExtensionAt(int nIndex) { return GetExtensionAt(nIndex); }
        _Dextensions IDispatch.GetExtensionAt(int nIndex) { return GetExtensionAt(nIndex); }
    }

    /// <summary>
    /// Unlike AuthRequest, this class takes and returns the _Dloycon item interfaces directly, with
    /// no D subclass in between.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class RefundRequest : IRefundRequest, _DloyconRefundRequest
    {
        public string ClientID { get; set; }
        public int ClientIDType { get; set; }
        public string Amount { get; set; }
        public string Currency { get; set; }
        public string OrigID { get; set; }
        public string OrigTerminal { get; set; }
        public string OrigLocation { get; set; }
        public string OrigPartnerID { get; set; }
        /// <summary>
        /// Named Payments, where AuthRequest names its payment collection Payment; code that
        /// handles both types has to use each name.
        /// </summary>
        public CollectionCtrl Payments { get; set; }
        public CollectionCtrl Cheque { get; set; }
        public CollectionCtrl Extensions { get; set; }

        public RefundRequest()
        {
            Payments = new CollectionCtrl();
            Cheque = new CollectionCtrl();
            Extensions = new CollectionCtrl();
        }
        /// <summary>
        /// Only _DloyconPaymentItem values are accepted at compile time, but any class implementing
        /// that interface qualifies, not only PaymentItem.
        /// </summary>
        public int AddPaymentItem(_DloyconPaymentItem piItem) { return Payments.AddItem(piItem); }
        public int AddChequeItem(_DloyconChequeItem piItem) { return Cheque.AddItem(piItem); }
        public int AddExtension(_Dextensions piItem) { return Extensions.AddItem(piItem); }
        public int ClearPaymentItems() { Payments.Clear(); return 0; }
        public int ClearChequeItems() { Cheque.Clear(); return 0; }
        public int ClearExtensions() { Extensions.Clear(); return 0; }
        public int GetChequeItemCount() { return Cheque.GetCount(); }
        /// <summary>
        /// Casts to the interface, so any object implementing _DloyconChequeItem is returned; an
        /// item put straight into the public Cheque collection without that interface throws
        /// InvalidCastException.
        /// </summary>
        public _DloyconChequeItem GetChequeItemAt(int nIndex) { return (_DloyconChequeItem)Cheque.GetItem(nIndex); }
        public int GetExtensionCount() { return Extensions.GetCount(); }
        public _Dextensions GetExtensionAt(int nIndex) { return (_Dextensions)Extensions.GetItem(nIndex); }
        public int GetPaymentItemCount() { return Payments.GetCount(); }
        public _DloyconPaymentItem GetPaymentItemAt(int nIndex) { return (_DloyconPaymentItem)Payments.GetItem(nIndex); }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class RefundResponse : IRefundResponse, _DloyconRefundResponse
    {
        public string TransactionID { get; set; }
        public string ChequeMessage { get; set; }
        public string OperatorMessage { get; set; }
        /// <summary>
        /// Typed as the interface, so any _DloyconTransaction may be assigned; until then it holds
        /// the DTransaction built in the constructor.
        /// </summary>
        public _DloyconTransaction Transaction { get; set; }
        public CollectionCtrl CardInfo { get; set; }
        public CollectionCtrl FmtCardInfo { get; set; }
        /// <summary>
        /// Has Payments but no Cheque collection, the reverse of AuthResponse, and no
        /// MaxChequePoints.
        /// </summary>
        public CollectionCtrl Payments { get; set; }
        public CollectionCtrl Extensions { get; set; }

        public RefundResponse()
        {
            Transaction = new DTransaction();
            CardInfo = new CollectionCtrl();
            FmtCardInfo = new CollectionCtrl();
            Payments = new CollectionCtrl();
            Extensions = new CollectionCtrl();
        }
        public int AddPaymentItem(_DloyconPaymentItem piItem) { return Payments.AddItem(piItem); }
        public int AddCardInfoItem(_DloyconCardInfoItem piItem) { return CardInfo.AddItem(piItem); }
        public int AddFmtCardInfoItem(_DloyconFmtCardInfoItem piItem) { return FmtCardInfo.AddItem(piItem); }
        public int AddExtension(_Dextensions piItem) { return Extensions.AddItem(piItem); }
        public int ClearCardInfoItems() { CardInfo.Clear(); return 0; }
        public int ClearFmtCardInfoItems() { FmtCardInfo.Clear(); return 0; }
        public int ClearPaymentItems() { Payments.Clear(); return 0; }
        public int ClearExtensions() { Extensions.Clear(); return 0; }
        public int GetCardInfoItemCount() { return CardInfo.GetCount(); }
        public int GetFmtCardInfoItemCount() { return FmtCardInfo.GetCount(); }
        public int GetExtensionCount() { return Extensions.GetCount(); }
        public int GetPaymentItemCount() { return Payments.GetCount(); }
        public _DloyconCardInfoItem GetCardInfoItemAt(int nIndex) { return (_DloyconCardInfoItem)CardInfo.GetItem(nIndex); }
        public _DloyconFmtCardInfoItem GetFmtCardInfoItemAt(int nIndex) { return (_DloyconFmtCardInfoItem)FmtCardInfo.GetItem(nIndex); }
        public _DloyconPaymentItem GetPaymentItemAt(int nIndex) { return (_DloyconPaymentItem)Payments.GetItem(nIndex); }
        public _Dextensions GetExtensionAt(int nIndex) { return (_Dextensions)Extensions.GetItem(nIndex); }
    }

    /// <summary>
    /// Carries a client identity, cheque lines and extensions but no amount, currency or payment
    /// collection.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class InfoRequest : IInfoRequest
    {
        public string ClientID { get; set; }
        public int ClientIDType { get; set; }
        public CollectionCtrl Extensions { get; set; }
        public CollectionCtrl Cheque { get; set; }

        public InfoRequest()
        {
            Extensions = new CollectionCtrl();
            Cheque = new CollectionCtrl();
        }
        public int AddChequeItem(object piItem) { return Cheque.AddItem(piItem); }
        public int AddExtension(object piItem) { return Extensions.AddItem(piItem); }
        public int ClearChequeItems() { Cheque.Clear(); return 0; }
        public int ClearExtensions() { Extensions.Clear(); return 0; }
        public int GetExtensionCount() { return Extensions.GetCount(); }
        public int GetChequeItemCount() { return Cheque.GetCount(); }
        public ChequeItem GetChequeItemAt(int nIndex) { return (ChequeItem)Cheque.GetItem(nIndex); }
        public Extension GetExtensionAt(int nIndex) { return (Extension)Extensions.GetItem(nIndex); }
    }

    /// <summary>
    /// Pairs the client identity with a second one, LinkID, each with its own int type code.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class LinkRequest : ILinkRequest
    {
        public string ClientID { get; set; }
        public int ClientIDType { get; set; }
        public string LinkID { get; set; }
        public int LinkIDType { get; set; }
        public CollectionCtrl Extensions { get; set; }

        public LinkRequest()
        {
            Extensions = new CollectionCtrl();
        }
        public int AddExtension(object piItem) { return Extensions.AddItem(piItem); }
        public int ClearExtensions() { Extensions.Clear(); return 0; }
        public int GetExtensionCount() { return Extensions.GetCount(); }
        public Extension GetExtensionAt(int nIndex) { return (Extension)Extensions.GetItem(nIndex); }
    }

    /// <summary>
    /// Carries an old and a new identity side by side, each with its own int type code, and no
    /// amount.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ReplaceRequest : IReplaceRequest
    {
        public string NewClientID { get; set; }
        public int NewClientIDType { get; set; }
        public string OldClientID { get; set; }
        public int OldClientIDType { get; set; }
        public CollectionCtrl Extensions { get; set; }

        public ReplaceRequest()
        {
            Extensions = new CollectionCtrl();
        }
        public int AddExtension(object piItem) { return Extensions.AddItem(piItem); }
        public int ClearExtensions() { Extensions.Clear(); return 0; }
        public int GetExtensionCount() { return Extensions.GetCount(); }
        public Extension GetExtensionAt(int nIndex) { return (Extension)Extensions.GetItem(nIndex); }
    }
}
