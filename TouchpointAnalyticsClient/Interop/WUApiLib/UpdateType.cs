/*
 * Names the two kinds of update. The provider reports an update's kind with its prefix stripped:
 * utSoftware becomes "Software" and utDriver "Driver".
 */
namespace Interop.WUApiLib
{
  /// <summary>
  /// <para>The WUApiLib.UpdateType enumeration indicates the type of an update.</para>
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("B596CC9F-56E5-419E-A622-E01BB457431E", "Interop.WUApiLib.UpdateType")]
  public enum UpdateType
  {
    utSoftware = 1,
    utDriver = 2,
  }
}
