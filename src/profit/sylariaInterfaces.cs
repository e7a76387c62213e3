/*
 * Declares the COM contract for a component that runs card, points, gift, deal and refund
 * operations. The main interface, _Dloycon, holds connection, timeout, proxy and certificate
 * settings and exposes both the operations and factory methods for the objects those operations
 * exchange. A caller typically gets request and response objects from the Create methods, fills
 * the request, passes both to an operation such as GetInfo_V1, AuthPoints or Refund, and gets an
 * int back. Every interface except _DloyconAuthResponseData is dispatch-only; that one is dual.
 */
using System.Runtime.InteropServices;

namespace profit
{
    /// <summary>
    /// Because this interface is IDispatch-only and has no DispId attributes, calls are resolved by
    /// member name at run time. Renaming a member here breaks the call even though the code still
    /// compiles, while reordering members has no such effect.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Dloycon
    {
        /// <summary>
        /// These settings sit beside the operations on the same object, so each one applies to
        /// whatever calls that object makes after it is set.
        /// </summary>
        string ConnectionString{get; set;}
        string Terminal{get; set;}
        string Location{get; set;}
        string PartnerID{get; set;}
        /// <summary>
        /// The unit of these timeout and period values is not fixed by this declaration.
        /// </summary>
        int FlushTimeout{get; set;}
        int BackgndFlushPeriod{get; set;}
        int ConnectTimeout{get; set;}
        int SendRecvTimeout{get; set;}
        string ProxyHost{get; set;}
        int ProxyPort{get; set;}
        string ProxyUserId{get; set;}
        string ProxyUserPass{get; set;}
        string CertSubjectName{get; set;}
        string CertIssuerName{get; set;}
        string CertFilePath{get; set;}
        string KeyFilePath{get; set;}
        string KeyPassword{get; set;}
        /// <summary>
        /// Two start-up methods are declared, one without arguments and one taking a working
        /// directory, alongside a matching Finalize.
        /// </summary>
        int Init();
        int Initialize(string sWorkDir);
        int Finalize();
        /// <summary>
        /// The response is passed in rather than returned, so the caller must supply it, for
        /// example from CreateAuthResponse. The int result is separate from whatever data the call
        /// writes into that response.
        /// </summary>
        int GetInfo(string ClientID, 
            int ClientIDType, _DloyconAuthResponseData arsResponse);
        /// <summary>
        /// The _V1 form takes a full request object instead of the separate ClientID and
        /// ClientIDType values.
        /// </summary>
        int GetInfo_V1(_DloyconAuthRequestData arqRequest, _DloyconAuthResponseData arsResponse);
        /// <summary>
        /// Its string parameters match the Name, Type and Relation properties of
        /// _DloyconCardInfoItem. ciiObj is typed as object, so nothing here restricts what may be
        /// passed.
        /// </summary>
        CardInfoItem FindCardInfoItem(object ciiObj,
            string Name, string Type, string Relation);
        /// <summary>
        /// Each _V1 variant in this group has the same arguments as its plain form plus an int
        /// nFlags.
        /// </summary>
        int AuthPoints(_DloyconAuthRequestData arsRequest,
            _DloyconAuthResponseData arsResponse);
        int AuthPoints_V1(_DloyconAuthRequestData arsRequest, 
            _DloyconAuthResponseData arsResponse, int nFlags);
        /// <summary>
        /// Reverse and Refund are each overloaded, once on typed interfaces and once on IDispatch
        /// or object. COM has no overloading, so late-bound callers reach these overloads under the
        /// same name.
        /// </summary>
        int Reverse(_DloyconTransaction Transaction);
        int Reverse_V1(_DloyconTransaction Transaction, int nFlags);
        int Reverse(IDispatch tObj);
        int Reverse_V1(IDispatch tObj,  int nFlags);
        int Refund(_DloyconRefundRequest rfRequest, _DloyconRefundResponse rfResponse);
        int Refund_V1(_DloyconRefundRequest rfRequest, 
            _DloyconRefundResponse rfResponse, int nFlags);
        /// <summary>
        /// Because both arguments are typed as object, the compiler cannot check that a request and
        /// a response are passed in the right order.
        /// </summary>
        int Refund(object rrqObj, object rrsObj);
        int Refund_V1(object rrqObj, object rrsObj, int nFlags);
        string GetErrorMessage(int errCode);
        string GetErrorInfo(int errCode);
        /// <summary>
        /// These factories return the interface types that the operations above accept.
        /// </summary>
        _DloyconAuthRequestData CreateAuthRequest();
        _DloyconAuthResponseData CreateAuthResponse();
        _DloyconPaymentItem CreatePaymentItem();
        _DloyconChequeItem CreateChequeItem();
        _Dextensions CreateExtension();
        int Echo();
        int Activate(AuthRequest oarq, AuthResponse oars);
        int AuthGift(AuthRequest arq, AuthResponse ars);
        int LinkCard(LinkRequest lr, AuthResponse ars);
        int ReplaceCard(ReplaceRequest rrq, AuthResponse ars);
        int EnableBkgndFlush(int enable);
        int Flush();
        string GetVersion();
        /// <summary>
        /// This takes a mask string, and ResetCardMapping is declared as its counterpart.
        /// </summary>
        int SetCardMapping(string Mask);
        int ResetCardMapping();
        int CommitOfflineOperations();
        int CancelOfflineOperations();
        FmtCardInfo FindFmtCardInfoItem(CollectionCtrl c, string Name);
        PaymentItem FindPaymentItem(CollectionCtrl c, string Mean);
        _Dextensions FindExtension(CollectionCtrl c, string Type, int Critical);
        string SHA1(string str);// SHA1 hash for string
        int GetInfoDeals(string ClientID, 
            int ClientIDType, InfoDealsResponse id);
        int AuthDeals(AuthDealsRequest arq,
            AuthResponse ars);
        int DirectPoints(DirectRequest drq, 
            AuthResponse ars);
        int IssueDeal(IssueDealRequest idrq, IssueDealResponse idrs);
        LinkRequest CreateLinkRequest();
        ReplaceRequest CreateReplaceRequest();
        _DloyconTransaction CreateTransaction();
        RefundRequest CreateRefundRequest();
        RefundResponse CreateRefundResponse();
        InfoRequest CreateInfoRequest();
        InfoDealsResponse CreateInfoDealsResponse();
        AuthDealsRequest CreateAuthDealsRequest();
        Deal CreateDeal();
        DirectRequest CreateDirectRequest();
        IssueDealRequest CreateIssueDealRequest();
        IssueDealResponse CreateIssueDealResponse();
        /// <summary>
        /// Go by return type, not name: CreateCardInfoItemt returns CardInfoItem and
        /// CreateCardInfoItem returns FmtCardInfo.
        /// </summary>
        CardInfoItem CreateCardInfoItemt();
        FmtCardInfo CreateCardInfoItem();
    }

    /// <summary>
    /// Payment, cheque and extension lists are each reachable in two ways, as a CollectionCtrl
    /// property and through Add, Clear, Count and At methods.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DloyconAuthRequestData
    {
        string ClientID{get; set;}
        int ClientIDType{get; set;}
        string Amount{get; set;}
        string Currency{get; set;}
        CollectionCtrl Payment{get; set;}
        CollectionCtrl Cheque{get; set;}
        CollectionCtrl Extensions{get; set;}
        /// <summary>
        /// The Add methods return an int, not the added item.
        /// </summary>
        int AddPaymentItem(_DloyconPaymentItem piItem);
        int AddChequeItem(_DloyconChequeItem piItem);
        int AddExtension(_Dextensions piItem);
        int ClearPaymentItems();
        int ClearChequeItems();
        int ClearExtensions();
        int GetChequeItemCount();
        /// <summary>
        /// Pair this with GetChequeItemCount when iterating. The valid range of nIndex is set by
        /// the implementing object.
        /// </summary>
        _DloyconChequeItem GetChequeItemAt(int nIndex);
        int GetExtensionCount();
        _Dextensions GetExtensionAt(int nIndex);
        int GetPaymentItemCount();
        _DloyconPaymentItem GetPaymentItemAt(int nIndex);
    }
    /// <summary>
    /// This interface alone is dual, so early-bound calls go through vtable slots in declaration
    /// order. Inserting, removing or reordering members shifts every later slot and breaks binary
    /// compatibility.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface _DloyconAuthResponseData
    {
        /// <summary>
        /// The transaction appears both as a TransactionID string and as a _DloyconTransaction
        /// object. That object can be passed to Reverse.
        /// </summary>
        string TransactionID{get; set;}
        string ChequeMessage{get; set;}
        string OperatorMessage{get; set;}
        _DloyconTransaction Transaction{get; set;}
        string MaxChequePoints{get; set;}
        CollectionCtrl CardInfo{get; set;}
        CollectionCtrl FmtCardInfo{get; set;}
        CollectionCtrl Cheque{get; set;}
        CollectionCtrl Extensions{get; set;}
        int GetCardInfoItemCount();
        int GetFmtCardInfoItemCount();
        int GetExtensionCount();
        int GetChequeItemCount();
        _DloyconCardInfoItem GetCardInfoItemAt(int nIndex);
        FmtCardInfo GetFmtCardInfoItemAt(int nIndex);
        ChequeItem GetChequeItemAt(int nIndex);
        _Dextensions GetExtensionAt(int nIndex);
        /// <summary>
        /// Unlike the request interfaces, these Add methods take object for cheque and card-info
        /// items, so their types are not checked at compile time.
        /// </summary>
        int AddChequeItem(object piItem);
        int AddCardInfoItem(object piItem);
        int AddFmtCardInfoItem(object piItem);
        int AddExtension(_Dextensions piItem);
        int ClearCardInfoItems();
        int ClearFmtCardInfoItems();
        int ClearChequeItems();
        int ClearExtensions();
    }
    /// <summary>
    /// Unlike _DloyconFmtCardInfoItem, which has only Name and Value, this item also carries Type
    /// and Relation.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DloyconCardInfoItem
    {
        string Name{get; set;}
        string Value{get; set;}
        string Type{get; set;}
        string Relation{get; set;}
    }
    /// <summary>
    /// Quantity is a double, but Amount is a string like every other amount in these interfaces, so
    /// its format is not fixed here.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DloyconChequeItem
    {
        string Product{get; set;}
        double Quantity{get; set;}
        string Amount{get; set;}
    }
    /// <summary>
    /// Parameters are name-value string pairs, read by index through GetParamName and GetParamValue
    /// or looked up with GetParamByName.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DloyconExtension
    {
        string Type{get; set;}
        int Critical{get; set;}
        /// <summary>
        /// The whole parameter set is also exposed as an untyped object.
        /// </summary>
        object Params{get; set;}
        int AddParam(string Name, string Value);
        int ClearParams();
        string GetParamName(int nIndex);
        int GetParamCount();
        string GetParamValue(int nIndex);
        string GetParamByName(string Name);
    }

    /// <summary>
    /// This holds the same Name and Value pair as a card-info item but without Type or Relation.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DloyconFmtCardInfoItem
    {
        string Name{get; set;}
        string Value{get; set;}
    }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DloyconPaymentItem
    {
        string PayMeans{get; set;}
        string Amount{get; set;}
    }
    /// <summary>
    /// This has the same fields as the auth request, plus the Orig properties.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DloyconRefundRequest
    {
        string ClientID{get; set;}
        int ClientIDType{get; set;}
        string Amount{get; set;}
        string Currency{get; set;}
        /// <summary>
        /// These refer to the earlier transaction through the same kind of values that
        /// _DloyconTransaction holds as ID, Terminal, Location and PartnerID.
        /// </summary>
        string OrigID{get; set;}
        string OrigTerminal{get; set;}
        string OrigLocation{get; set;}
        string OrigPartnerID{get; set;}
        CollectionCtrl Payments{get; set;}
        CollectionCtrl Cheque{get; set;}
        CollectionCtrl Extensions{get; set;}
        int AddPaymentItem(_DloyconPaymentItem piItem);
        int AddChequeItem(_DloyconChequeItem piItem);
        int AddExtension(_Dextensions piItem);
        int ClearPaymentItems();
        int ClearChequeItems();
        int ClearExtensions();
        int GetChequeItemCount();
        _DloyconChequeItem GetChequeItemAt(int nIndex);
        int GetExtensionCount();
        _Dextensions GetExtensionAt(int nIndex);
        int GetPaymentItemCount();
        _DloyconPaymentItem GetPaymentItemAt(int nIndex);
    }

    /// <summary>
    /// Unlike the auth response, this response carries payment items instead of cheque items, and
    /// its Add methods are typed.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DloyconRefundResponse
    {
        string TransactionID{get; set;}
        string ChequeMessage{get; set;}
        string OperatorMessage{get; set;}
        _DloyconTransaction Transaction{get; set;} 
        CollectionCtrl CardInfo{get; set;} 
        CollectionCtrl FmtCardInfo{get; set;} 
        CollectionCtrl Payments{get; set;} 
        CollectionCtrl Extensions{get; set;}
        int AddPaymentItem(_DloyconPaymentItem piItem); 
        int AddCardInfoItem(_DloyconCardInfoItem piItem); 
        int AddFmtCardInfoItem(_DloyconFmtCardInfoItem piItem); 
        int AddExtension(_Dextensions piItem); 
        int ClearCardInfoItems(); 
        int ClearFmtCardInfoItems(); 
        int ClearPaymentItems(); 
        int ClearExtensions(); 
        int GetCardInfoItemCount(); 
        int GetFmtCardInfoItemCount(); 
        int GetExtensionCount(); 
        int GetPaymentItemCount(); 
        _DloyconCardInfoItem GetCardInfoItemAt(int nIndex); 
        _DloyconFmtCardInfoItem GetFmtCardInfoItemAt(int nIndex); 
        _DloyconPaymentItem GetPaymentItemAt(int nIndex); 
        _Dextensions GetExtensionAt(int nIndex); 
   }

    /// <summary>
    /// This is the object handed back in auth and refund responses and accepted by Reverse.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DloyconTransaction
    {
        string ID{get; set;}
        string Terminal{get; set;}
        string Location{get; set;}
        string PartnerID{get; set;}
        string ClientID{get; set;}
        int ClientIDType{get; set;}
        string DateTime{get; set;}
        CollectionCtrl Extensions{get; set;}
        int AddExtension(_Dextensions piItem);
        int ClearExtensions();
        int GetExtensionCount();
        /// <summary>
        /// The ID is exposed both as a property and through GetID and PutID.
        /// </summary>
        string GetID();
        int PutID(string id);
        _Dextensions GetExtensionAt(int nIndex);
    }
}
