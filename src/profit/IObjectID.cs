/*
 * Dispatch-only COM interface exposing a single integer ObjectID.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IObjectID
  {
    // Properties
    int ObjectID { get; set; }
  }
}
