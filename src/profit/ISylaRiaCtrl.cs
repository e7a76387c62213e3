/*
 * Dispatch-only COM interface for the main control object. It holds connection, proxy,
 * certificate, key and timeout settings as properties, has Init, Initialize and Finalize members,
 * and carries the operations: info, points, refund, reverse, gift, link, replace, deal and
 * direct-points calls. Several Create members return exactly the types other members take, for
 * example CreateLinkRequest for LinkCard, CreateInfoRequest for GetInfo_V1 and
 * CreateIssueDealRequest with CreateIssueDealResponse for IssueDeal. Find helpers search a
 * collection by name, means of payment or type.
 */
namespace profit
{
  using System;

  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface ISylaRiaCtrl
  {
    // Properties
    string ConnectionString { get; set; }
    string Terminal { get; set; }
    string Location { get; set; }
    string PartnerID { get; set; }
    int FlushTimeout { get; set; }
    int BackgndFlushPeriod { get; set; }
    int ConnectTimeout { get; set; }
    int SendRecvTimeout { get; set; }
    string ProxyHost { get; set; }
    int ProxyPort { get; set; }
    string ProxyUserId { get; set; }
    string ProxyUserPass { get; set; }
    string CertSubjectName { get; set; }
    string CertIssuerName { get; set; }
    string CertFilePath { get; set; }
    string KeyFilePath { get; set; }
    string KeyPassword { get; set; }

    // Methods
    int Init();
    int Initialize(string sWorkDir);
    int Finalize();
    int GetInfo(string ClientID, int ClientIDType, ref AuthResponse arsObj);
    int GetInfo_V1(InfoRequest irRequest, AuthResponse arsResponse);
    CardInfoItem FindCardInfoItem(object ciiObj, string Name, string Type, string Relation);
    int AuthPoints(AuthRequest arqRequest, AuthResponse arsResponse);
    /// <summary>
    /// The _V1 members add an int nFlags argument. AuthPoints_V1, Reverse, Refund and Refund_V1
    /// take their request and response as object, so the compiler does not check their types.
    /// </summary>
    int AuthPoints_V1(object arqObj, object arsObj, int nFlags);
    int Reverse(object tObj);
    int Reverse_V1(object tObj, int nFlags);
    int Refund(object rrqObj, object rrsObj);
    int Refund_V1(object rrqObj, object rrsObj, int nFlags);
    string GetErrorMessage(int errCode);
    string GetErrorInfo(int errCode);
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
    /// <summary>
    /// EnableBkgndFlush takes an int switch. Flush, CommitOfflineOperations and
    /// CancelOfflineOperations take no arguments. FlushTimeout and BackgndFlushPeriod are set
    /// through properties.
    /// </summary>
    int EnableBkgndFlush(int enable);
    int Flush();
    string GetVersion();
    int SetCardMapping(string Mask);
    int ResetCardMapping();
    int CommitOfflineOperations();
    int CancelOfflineOperations();
    FmtCardInfo FindFmtCardInfoItem(CollectionCtrl c, string Name);
    PaymentItem FindPaymentItem(CollectionCtrl c, string Mean);
    _Dextensions FindExtension(CollectionCtrl c, string Type, int Critical);
    string SHA1(string str);
    int GetInfoDeals(string ClientID, int ClientIDType, InfoDealsResponse id);
    int AuthDeals(AuthDealsRequest arq, AuthResponse ars);
    int DirectPoints(DirectRequest drq, AuthResponse ars);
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
    /// CreateCardInfoItemt returns CardInfoItem and CreateCardInfoItem returns FmtCardInfo, so
    /// choose between them by return type.
    /// </summary>
    CardInfoItem CreateCardInfoItemt();
    FmtCardInfo CreateCardInfoItem();
  }
}
