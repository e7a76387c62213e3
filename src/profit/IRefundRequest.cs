/*
 * Dispatch-only COM interface for a refund request: client ID and type, amount and currency, and
 * the OrigID, OrigTerminal, OrigLocation and OrigPartnerID fields that identify the earlier
 * operation. Payments, cheque lines and extensions are held in collections with matching Add,
 * Clear, Count and At methods.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IRefundRequest
  {
    // Properties
    string ClientID { get; set; }
    int ClientIDType { get; set; }
    string Amount { get; set; }
    string Currency { get; set; }
    string OrigID { get; set; }
    string OrigTerminal { get; set; }
    string OrigLocation { get; set; }
    string OrigPartnerID { get; set; }
    CollectionCtrl Payments { get; set; }
    CollectionCtrl Cheque { get; set; }
    CollectionCtrl Extensions { get; set; }

    // Methods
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
}
