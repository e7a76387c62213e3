/*
 * Dispatch-only COM interface for an extension: a type string, an integer Critical value and a
 * parameter set. Parameters can be read by index through the name and value getters, or looked up
 * by name.
 */
namespace profit
{
  using System;

  [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
  public interface IExtension
  {
    // Properties
    string Type { get; set; }
    int Critical { get; set; }
    object Params { get; set; }

    // Methods
    int AddParam(string Name, string Value);
    int ClearParams();
    /// <summary>
    /// GetParamName and GetParamValue take the same index, so calling both with one index reads one
    /// name and value pair. GetParamCount gives how many pairs there are.
    /// </summary>
    string GetParamName(int nIndex);
    int GetParamCount();
    string GetParamValue(int nIndex);
    string GetParamByName(string Name);
  }
}
