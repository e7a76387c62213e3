/*
 * Dispatch-only COM interface for one cheque line: product as text, quantity as a double and
 * amount as a string.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IChequeItem
  {
    // Properties
    string Product { get; set; }
    double Quantity { get; set; }
    string Amount { get; set; }
  }
}
