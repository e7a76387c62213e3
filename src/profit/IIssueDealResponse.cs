/*
 * Dispatch-only COM interface pairing an AuthResponse with the resulting Deal.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IIssueDealResponse
  {
    // Properties
    AuthResponse AuthResp { get; set; }
    Deal Deal { get; set; }
  }
}
