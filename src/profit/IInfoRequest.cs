/*
 * Dispatch-only COM interface for an information request: client ID and type, plus extension and
 * cheque collections with Count, At, Add and Clear methods.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IInfoRequest
  {
    // Properties
    string ClientID { get; set; }
    int ClientIDType { get; set; }
    CollectionCtrl Extensions { get; set; }
    CollectionCtrl Cheque { get; set; }

    // Methods
    int AddChequeItem(object piItem);
    int AddExtension(object piItem);
    int ClearChequeItems();
    int ClearExtensions();
    int GetExtensionCount();
    int GetChequeItemCount();
    ChequeItem GetChequeItemAt(int nIndex);
    Extension GetExtensionAt(int nIndex);
  }
}
