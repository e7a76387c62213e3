/*
 * Dispatch-only COM interface describing a deal type: ID, name, description, an integer Exclusive
 * value, and separate collections of condition rules and discount rules.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IDealType
  {
    // Properties
    string ID { get; set; }
    string Name { get; set; }
    string Desc { get; set; }
    int Exclusive { get; set; }
    CollectionCtrl CondRules { get; set; }
    CollectionCtrl DscRules { get; set; }
  }
}
