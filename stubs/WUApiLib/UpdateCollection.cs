/*
 * Interop declaration of the UpdateCollection coclass, the type ISearchResult.Updates returns.
 */
using System.Runtime.InteropServices;

namespace Interop.WUApiLib
{
  [ComImport, Guid("07F7438C-7709-4CA5-B518-91279288134E"), TypeIdentifier]
  public interface UpdateCollection : IUpdateCollection
  {
  }
}
