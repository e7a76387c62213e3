/*
 * Dispatch-only COM interface for one payment line: means of payment and amount as strings.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IPaymentItem
  {
    // Properties
    string PayMeans { get; set; }
    string Amount { get; set; }
  }
}
