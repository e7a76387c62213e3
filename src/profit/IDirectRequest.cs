/*
 * Dispatch-only COM interface for a request with client ID and type, an amount as a string and a
 * promo ID.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IDirectRequest
  {
    // Properties
    string ClientID { get; set; }
    int ClientIDType { get; set; }
    string Amount { get; set; }
    string PromoID { get; set; }
  }
}
