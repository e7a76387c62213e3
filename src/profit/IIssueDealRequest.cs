/*
 * Dispatch-only COM interface for a request to issue a deal: a client ID with its type code and an
 * IssuedDeal.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IIssueDealRequest
  {
    // Properties
    string ClientID { get; set; }
    int ClientIDType { get; set; }
    IssuedDeal Deal { get; set; }
  }
}
