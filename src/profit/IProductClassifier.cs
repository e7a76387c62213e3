/*
 * Dispatch-only COM interface for a classifier given as a name and value pair of strings.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IProductClassifier
  {
    // Properties
    string Name { get; set; }
    string Value { get; set; }
  }
}
