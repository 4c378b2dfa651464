/*
 * Decides whether a package's display name is an unexpanded resource reference, but only for
 * packages installed under a WindowsApps folder. GetWinStoreAppsResourceString checks its inputs,
 * then tests the location with GetIsWindowsApp, and only then tests the shape of the name with
 * GetDisplayNameIsResourceString.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.ApplicationsInstalled.Util
{
    class StoreAppHelper
    {
        /// <summary>
        /// Shell function that expands an indirect string such as "@{...}" into the caller's buffer
        /// of cchOutBuf characters and returns an HRESULT.
        /// </summary>
        [DllImport("shlwapi.dll", BestFitMapping = false, CharSet = CharSet.Unicode, ExactSpelling = true, ThrowOnUnmappableChar = true)]
        public static extern int SHLoadIndirectString(string pszSource, StringBuilder pszOutBuf, int cchOutBuf, IntPtr ppvReserved);
        private static bool GetDisplayNameIsResourceString(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return false;
            }
            if (name.StartsWith("@{") && name.EndsWith("}"))
            {
                return true;
            }
            return false;

        }
        private static string[] _whiteListAppLocationKey = { "WindowsApps" };
        /// <summary>
        /// Case-insensitive substring match, so "C:\Program Files\WindowsApps\App" matches
        /// "WindowsApps".
        /// </summary>
        private static bool GetIsWindowsApp(string installedLocation)
        {
            foreach (var item in _whiteListAppLocationKey ?? Enumerable.Empty<string>())
            {
                if (installedLocation.ToLower().Contains(item.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Throws for an empty resourceString, an empty location or a location outside WindowsApps,
        /// so a false return only means the name is not in "@{...}" form.
        /// </summary>
        public static bool GetWinStoreAppsResourceString(string resourceString, string installedLocation)
        {
            bool isResourceString = false;
            try
            {
                if (!String.IsNullOrEmpty(resourceString))
                {
                    if (!String.IsNullOrEmpty(installedLocation))
                    {
                        if (GetIsWindowsApp(installedLocation))
                        {
                            isResourceString = GetDisplayNameIsResourceString(resourceString);
                        }
                        else
                        {
                            throw new Exception("No 'PackageName' Found");
                        }
                    }
                    else
                    {
                        throw new Exception("Installed Location can't be 'NULL'");
                    }

                }
                else
                {
                    throw new Exception("ResourceString can't be 'NULL'");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isResourceString;

        }
    }
}
