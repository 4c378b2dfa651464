/*
 * Declares the two searcher members the provider uses: Online and Search. Online is set to false
 * first, so the search stays local. Search then takes the criteria string, marshalled as a BSTR,
 * and returns an ISearchResult.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.WUApiLib
{
  /// <summary>
  /// <para>The IUpdateSearcher interface enables the discovery of updates installed on or applicable to a computer, depending on the search criteria used.</para>
  /// </summary>
  [ComImport,Guid("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA"),TypeIdentifier]
  public interface IUpdateSearcher
  {
    [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743820)] [return: MarshalAs(UnmanagedType.Interface)]
    ISearchResult Search([In, MarshalAs(UnmanagedType.BStr)] string criteria);
    /// <summary>
    /// Writing false here before calling Search limits that search to data already on the machine.
    /// </summary>
    [DispId(1610743821)]
    bool Online
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743821)]
      get;
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743821)] [param: In]
      set;
    }

  }
}
