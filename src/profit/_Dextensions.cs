/*
 * Dispatch-only COM interface whose members exactly match IExtension. IDispatch, IRefundRequest
 * and IRefundResponse use it for extension items, and ISylaRiaCtrl returns it from CreateExtension
 * and FindExtension.
 */
namespace profit
{
  using System;

  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface _Dextensions
  {
    // Properties
    string Type { get; set; }
    int Critical { get; set; }
    object Params { get; set; }

    // Methods
    int AddParam(string Name, string Value);
    int ClearParams();
    string GetParamName(int nIndex);
    int GetParamCount();
    string GetParamValue(int nIndex);
    string GetParamByName(string Name);
  }
}
