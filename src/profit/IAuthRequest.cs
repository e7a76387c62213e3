/*
 * Dispatch-only COM interface for an authorisation request: client ID and type, amount and
 * currency as strings, and collections of payments, cheque lines and extensions. Each collection
 * can be replaced whole through its property or edited item by item through the matching Add,
 * Clear, Count and At methods.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IAuthRequest
  {
    // Properties
    string ClientID { get; set; }
    int ClientIDType { get; set; }
    string Amount { get; set; }
    string Currency { get; set; }
    CollectionCtrl Payment { get; set; }
    CollectionCtrl Cheque { get; set; }
    CollectionCtrl Extensions { get; set; }

    // Methods
    int AddPaymentItem(object piItem);
    int AddChequeItem(object piItem);
    int AddExtension(object piItem);
    int ClearPaymentItems();
    int ClearChequeItems();
    int ClearExtensions();
    int GetChequeItemCount();
    ChequeItem GetChequeItemAt(int nIndex);
    int GetExtensionCount();
    Extension GetExtensionAt(int nIndex);
    int GetPaymentItemCount();
    PaymentItem GetPaymentItemAt(int nIndex);
  }
}
