/*
 * Interop declaration of the update agent's session, as its COM type library gives it. The
 * provider calls only CreateUpdateSearcher.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.WUApiLib
{
  /// <summary>
  /// <para>The IUpdateSession interface represents a session in which the caller can perform operations that involve updates.</para>
  /// </summary>
  [ComImport, Guid("816858A4-260D-4260-933A-2585F1ABC76B"), TypeIdentifier]
  public interface IUpdateSession
  {
    [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)]
    IUpdateSearcher CreateUpdateSearcher();
  }
}
