/*
 * Dispatch-only COM interface for a condition rule: a minimum quantity, a ProductGroup and a usage
 * string for that group.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IConditionRule
  {
    // Properties
    double MinQnt { get; set; }
    ProductGroup ProdGrp { get; set; }
    string ProdGrpUse { get; set; }
  }
}
