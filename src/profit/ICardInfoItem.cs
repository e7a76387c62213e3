/*
 * Dispatch-only COM interface for one named entry with Value, Type and Relation strings.
 * ISylaRiaCtrl.FindCardInfoItem takes a name, type and relation of its own.
 */
namespace profit
{
  using System;

  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface ICardInfoItem
  {
    // Properties
    string Name { get; set; }
    string Value { get; set; }
    string Type { get; set; }
    string Relation { get; set; }
  }
}
