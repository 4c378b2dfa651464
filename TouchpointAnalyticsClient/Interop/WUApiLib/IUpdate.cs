/*
 * Declares the update properties the provider reads: title, description, identity, download and
 * install flags, the two download sizes, severity, type and download priority. Strings are
 * marshalled as BSTR and Identity as an interface. The provider copies each value into a string row
 * keyed by field name.
 */
using System;
using global::System.Reflection;
using global::System.Runtime.CompilerServices;
using global::System.Runtime.InteropServices;

namespace Interop.WUApiLib
{
  /// <summary>
  /// <para>The IUpdate interface describes an individual software or driver update.</para>
  /// </summary>
  [TypeIdentifier, ComImport, Guid("6A92B07A-D821-4682-B423-5C805022CC4D"), DefaultMember("Title")]
  public interface IUpdate
  {
    /// <summary>
    /// <para>Gets the title of the update.</para>
    /// </summary>
    [DispId(0)]
    string Title
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }
    
    [DispId(1610743816)]
    string Description
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743816)] [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    /// <summary>
    /// A separate interface; the provider reads only its UpdateID.
    /// </summary>
    [DispId(1610743820)]
    IUpdateIdentity Identity
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743820)] [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    [DispId(1610743824)]
    bool IsDownloaded
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743824)]
      get;
    }

    /// <summary>
    /// The provider checks this before IsDownloaded, so it decides the Installed status.
    /// </summary>
    [DispId(1610743826)]
    bool IsInstalled
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743826)]
      get;
    }

    /// <summary>
    /// The provider turns both sizes into text with ToString and later parses them back to decimal.
    /// </summary>
    [DispId(1610743831)]
    decimal MaxDownloadSize
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743831)]
      get;
    }

    [DispId(1610743832)]
    decimal MinDownloadSize
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743832)]
      get;
    }

    /// <summary>
    /// Copied unchanged into the record's Severity field.
    /// </summary>
    [DispId(1610743834)]
    string MsrcSeverity
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743834)] [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    /// <summary>
    /// Its enum member name, minus the prefix, becomes the reported type text.
    /// </summary>
    [DispId(1610743842)]
    UpdateType Type
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743842)]
      get;
    }

    /// <summary>
    /// Its enum member name, minus the prefix, becomes the reported priority text.
    /// </summary>
    [DispId(1610743851)]
    DownloadPriority DownloadPriority
    {
      [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743851)]
      get;
    }
    
  }
}
