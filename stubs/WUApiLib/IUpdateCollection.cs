/*
 * Interop declaration of an ordered list of updates. The provider reads Count and enumerates it.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.WUApiLib
{
  /// <summary>
  /// <para>The IUpdateCollection interface represents an ordered list of updates.</para>
  /// </summary>
  [ComImport, Guid("07F7438C-7709-4CA5-B518-91279288134E"), TypeIdentifier]
  public interface IUpdateCollection : IEnumerable
  {
    [DispId(1610743809)]
    int Count
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743809)]
      get;
    }
  }
}
