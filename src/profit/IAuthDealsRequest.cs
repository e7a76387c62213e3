/*
 * Dispatch-only COM interface for a request that holds a client identifier, its integer type code
 * and a Deals collection.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IAuthDealsRequest
  {
    // Properties
    string ClientID { get; set; }
    int ClientIDType { get; set; }
    CollectionCtrl Deals { get; set; }
  }
}
