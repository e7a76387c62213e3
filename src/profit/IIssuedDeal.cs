/*
 * Dispatch-only COM interface for a deal to issue: a type ID and start and end dates, all held as
 * strings.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IIssuedDeal
  {
    // Properties
    string TypeId { get; set; }
    string StartDate { get; set; }
    string EndDate { get; set; }
  }
}
