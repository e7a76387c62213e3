/*
 * Dispatch-only COM interface for an authorisation response: transaction ID, cheque and operator
 * messages, a Transaction object, MaxChequePoints as a string, and collections of card info,
 * formatted card info, cheque lines and extensions. Each collection has its own Count, At, Add and
 * Clear methods.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IAuthResponse
  {
    // Properties
    string TransactionID { get; set; }
    string ChequeMessage { get; set; }
    string OperatorMessage { get; set; }
    Transaction Transaction { get; set; }
    string MaxChequePoints { get; set; }
    CollectionCtrl CardInfo { get; set; }
    CollectionCtrl FmtCardInfo { get; set; }
    CollectionCtrl Cheque { get; set; }
    CollectionCtrl Extensions { get; set; }

    // Methods
    int GetCardInfoItemCount();
    int GetFmtCardInfoItemCount();
    int GetExtensionCount();
    int GetChequeItemCount();
    CardInfoItem GetCardInfoItemAt(int nIndex);
    FmtCardInfo GetFmtCardInfoItemAt(int nIndex);
    ChequeItem GetChequeItemAt(int nIndex);
    Extension GetExtensionAt(int nIndex);
    /// <summary>
    /// The Add methods take object, while the At methods return concrete types such as ChequeItem,
    /// so the compiler does not check that what goes in matches what comes out.
    /// </summary>
    int AddChequeItem(object piItem);
    int AddCardInfoItem(object piItem);
    int AddFmtCardInfoItem(object piItem);
    int AddExtension(object piItem);
    int ClearCardInfoItems();
    int ClearFmtCardInfoItems();
    int ClearChequeItems();
    int ClearExtensions();
  }
}
