/*
 * Dispatch-only COM interface for one formatted card entry, a name and value pair of strings.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IFmtCardInfo
  {
    // Properties
    string Name { get; set; }
    string Value { get; set; }
  }
}
