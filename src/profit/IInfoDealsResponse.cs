/*
 * Dispatch-only COM interface bundling an AuthResponse with collections of deals and deal types.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IInfoDealsResponse
  {
    // Properties
    AuthResponse AuthResp { get; set; }
    CollectionCtrl Deals { get; set; }
    CollectionCtrl DealTypes { get; set; }
  }
}
