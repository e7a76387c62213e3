/*
 * Dispatch-only COM interface for replacing one client identifier with another. Each identifier
 * has its own type code, and the request carries extensions with the usual methods.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IReplaceRequest
  {
    // Properties
    string NewClientID { get; set; }
    int NewClientIDType { get; set; }
    string OldClientID { get; set; }
    int OldClientIDType { get; set; }
    CollectionCtrl Extensions { get; set; }

    // Methods
    int AddExtension(object piItem);
    int ClearExtensions();
    int GetExtensionCount();
    Extension GetExtensionAt(int nIndex);
  }
}
