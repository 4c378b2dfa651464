/*
 * Interop declaration of the UpdateSession coclass: "new UpdateSession()" creates the class named
 * in CoClass, which is the update agent (here its stand-in, UpdateAgent.cs).
 */
using System.Runtime.InteropServices;

namespace Interop.WUApiLib
{
  [ComImport, Guid("816858A4-260D-4260-933A-2585F1ABC76B"), CoClass(typeof(UpdateSessionClass))]
  public interface UpdateSession : IUpdateSession
  {
  }
}
