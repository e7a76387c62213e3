/*
 * Dispatch-only COM interface for a discount rule: calculation parameters, a quantity range given
 * by LowBoundQnt and HighBoundQnt as doubles, and a product group with its usage string.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IDiscountRule
  {
    // Properties
    CalculationParams CalcParams { get; set; }
    double LowBoundQnt { get; set; }
    double HighBoundQnt { get; set; }
    ProductGroup ProdGrp { get; set; }
    string ProdGrpUse { get; set; }
  }
}
