/*
 * Dispatch-only COM interface for a refund response: transaction ID, cheque and operator messages,
 * a _DloyconTransaction, and collections of card info, formatted card info, payments and
 * extensions. Each collection has typed Add, Clear, Count and At methods.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IRefundResponse
  {
    // Properties
    string TransactionID { get; set; }
    string ChequeMessage { get; set; }
    string OperatorMessage { get; set; }
    /// <summary>
    /// The Transaction property is typed _DloyconTransaction here but Transaction in IAuthResponse,
    /// so the two responses do not share a property type.
    /// </summary>
    _DloyconTransaction Transaction { get; set; }
    CollectionCtrl CardInfo { get; set; }
    CollectionCtrl FmtCardInfo { get; set; }
    CollectionCtrl Payments { get; set; }
    CollectionCtrl Extensions { get; set; }

    // Methods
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
}
