/*
 * Lists the download priorities. The provider strips the "dp" prefix from the member name, so
 * dpExtraHigh is reported as "ExtraHigh", and renaming a member changes the reported text.
 */
namespace Interop.WUApiLib
{
  /// <summary>
  /// <para>The WUApiLib.DownloadPriority enumeration identifies the relative scheduling priority used when downloading an update.</para>
  /// </summary>
  [global::System.Runtime.InteropServices.TypeIdentifierAttribute("B596CC9F-56E5-419E-A622-E01BB457431E", "Interop.WUApiLib.DownloadPriority")]
  public enum DownloadPriority
  {
    dpLow = 1,
    dpNormal = 2,
    dpHigh = 3,
    dpExtraHigh = 4,
  }
}
