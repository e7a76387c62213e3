/*
 * Dispatch-only COM interface for a string collection. Unlike ICollectionCtrl, Clear returns an
 * int and items are typed string.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IStrCollection
  {
    // Methods
    int AddItem(string str);
    int Clear();
    int GetCount();
    string GetItem(int nIndex);
  }
}
