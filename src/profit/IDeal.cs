/*
 * Dispatch-only COM interface for a deal reference holding a string ID and a type ID.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IDeal
  {
    // Properties
    string ID { get; set; }
    string TypeId { get; set; }
  }
}
