/*
 * Exposes an update's identifier. The provider copies UpdateID into the record's Id, which is one
 * of the fields that decide record equality.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.WUApiLib
{
  /// <summary>
  /// <para>The IUpdateIdentity interface identifies an individual software or driver update.</para>
  /// </summary>
  [TypeIdentifierAttribute, ComImport, Guid("46297823-9940-4C09-AED9-CD3EA6D05968")]

  public interface IUpdateIdentity
  {
    
    [DispId(1610743811)]
    string UpdateID
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743811)] [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

  }
}
