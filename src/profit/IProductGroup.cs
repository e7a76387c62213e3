/*
 * Dispatch-only COM interface for a product group built from three collections: products,
 * templates and classifiers.
 */
namespace profit
{
  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IProductGroup
  {
    // Properties
    CollectionCtrl Products { get; set; }
    CollectionCtrl Templates { get; set; }
    CollectionCtrl Classifiers { get; set; }
  }
}
