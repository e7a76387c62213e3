/*
 * Dispatch-only COM interface for a transaction record: ID, terminal, location, partner, client ID
 * and type, a date-time held as a string, and extensions.
 */
namespace profit
{
  using System;

  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface ILoyTransaction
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
    int AddExtension(object piItem);
    int ClearExtensions();
    int GetExtensionCount();
    Extension GetExtensionAt(int nIndex);
  }
}
