/*
 * The interactive user: the SID of the user last logged on at the console, as Windows' logon
 * screen records it in the machine registry.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using Microsoft.Win32;

namespace TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Utils
{
    public static class InteractiveProcess
    {
        private const string LogonUIKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI";

        /// <summary>
        /// The SID string, or empty when no user has logged on.
        /// </summary>
        public static string GetSid() => RegistryUtils.ReadValue<string>(RegistryHive.LocalMachine, LogonUIKey, "LastLoggedOnUserSID") ?? string.Empty;
    }
}
