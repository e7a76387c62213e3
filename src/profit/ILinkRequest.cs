/*
 * Dispatch-only COM interface for a link request with two identifiers, ClientID and LinkID, each
 * with its own integer type code, plus an extension collection and the usual extension methods.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface ILinkRequest
  {
    // Properties
    string ClientID { get; set; }
    int ClientIDType { get; set; }
    string LinkID { get; set; }
    int LinkIDType { get; set; }
    CollectionCtrl Extensions { get; set; }

    // Methods
    int AddExtension(object piItem);
    int ClearExtensions();
    int GetExtensionCount();
    Extension GetExtensionAt(int nIndex);
  }
}
