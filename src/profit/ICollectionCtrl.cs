/*
 * Dispatch-only COM interface for an untyped collection. Items go in and come out as object, so
 * callers must cast what GetItem returns.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface ICollectionCtrl
  {
    // Methods
    int AddItem(object pObj);
    void Clear();
    int GetCount();
    object GetItem(int nIndex);
  }
}
