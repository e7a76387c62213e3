/*
 * Dispatch-only COM interface for calculation inputs: a fixed value and the minimum and maximum
 * results as strings, and an integer percent.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface ICalculationParams
  {
    // Properties
    string Fix { get; set; }
    int Percent { get; set; }
    string MinResult { get; set; }
    string MaxResult { get; set; }
  }
}
