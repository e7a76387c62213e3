/*
 * Dispatch-only COM interface in namespace profit that carries the name IDispatch but is a
 * separate type from the COM IDispatch interface. Its eight properties match ILoyTransaction
 * exactly, but extensions go in and come out as _Dextensions rather than object and Extension.
 */
namespace profit
{
  using System;

  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IDispatch
  {
    // Properties
    string ID { get; set; }
    string Terminal { get; set; }
    string Location { get; set; }
    string PartnerID { get; set; }
    string ClientID { get; set; }
    int ClientIDType { get; set; }
    string DateTime { get; set; }
    CollectionCtrl Extensions { get; set; }

    // Methods
    int AddExtension(_Dextensions piItem);
    int ClearExtensions();
    int GetExtensionCount();
    _Dextensions GetExtensionAt(int nIndex);
  }
}
