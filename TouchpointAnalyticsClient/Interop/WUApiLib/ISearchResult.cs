/*
 * Exposes the updates found by a search. The provider reads their Count for logging and enumerates
 * them as IUpdate items, each reached through its dispatch id.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.WUApiLib
{
  /// <summary>
  /// <para>The ISearchResult interface describes the results of an update search.</para>
  /// </summary>
  [ComImport,Guid("D40CFF62-E08C-4498-941A-01E25F0FD33C"),TypeIdentifier]
  public interface ISearchResult
  {
    [DispId(1610743811)]
    UpdateCollection Updates
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743811)] [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

  }
}
