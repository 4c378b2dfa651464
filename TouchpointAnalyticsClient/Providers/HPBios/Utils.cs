/*
 * Provides the lookups the provider shares: short keys map to the setting names that appear in the
 * WMI Name column, a lookup finds a setting's value by that name in the list read from WMI, and
 * two converters shape the text. Missing keys, missing settings and unreadable numbers come back
 * as null or -1 instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.HPBios
{
    class Utils
    {
        /// <summary>
        /// Each value must match the Name text of a setting row exactly, since matching uses
        /// ordinal string equality; a key absent here makes every lookup for it return null.
        /// </summary>
        static Dictionary<string, string> Attributes = new Dictionary<string, string>()
        {
            {"UUID", "Universally Unique Identifier (UUID)"},
            {"FeatureByte", "Feature Byte" },
            {"EnterFeatureByte", "Enter Feature Byte" },
            {"BuildId", "Build ID"},
            {"EnterBuildId", "Enter Build ID" },
            {"RunPowMgt", "Runtime Power Management"},
            {"IdlePower", "Idle Power Savings"},
            {"MouseWakeUp","ACPI S3 PS2 Mouse Wake Up"},
            {"BlinkRates","Unique Sleep State Blink Rates"},
            {"PowerSavings", "S5 Maximum Power Savings"},
            {"SATAPwrMgt", "SATA Power Management"},
            {"Multiprocessor", "Multi-processor"},
            {"Hyperthreading","Hyperthreading"},
            {"IntgVideo", "Integrated Video"},
            {"TurboMode", "Turbo-boost"},
            {"VTx", "Virtualization Technology (VTx)"},
            {"ChassisNo", "Serial Number"},
            {"FamilyName", "Product Family"},
            {"FirmwareVer", "ME Firmware Version"},
            {"MgtMode", "Active Management (AMT)"},
            {"AsstTrack", "Asset Tracking Number"},

            {"BIOSAPS", "Setup Password"},
            {"POSTPS", "Power-On Password"},
            {"RBIOSDGU", "Ready BIOS for Device Guard Use"},
            {"FASTBOOT", "Fast Boot" },
            {"USBSBoot", "USB Storage Boot" },
            {"NetPXEBoot", "Network (PXE) Boot" },
            {"LBO", "Legacy Boot Order"},
            {"UEFIBO", "UEFI Boot Order"},
            {"SSBIOSSP", "Sure Start BIOS Settings Protection"},
            {"EHPFIPD", "Enhanced IXVEVO Firmware Runtime Intrusion Prevention and Detection"},
            {"SSSEP", "Sure Start Security Event Policy"},
            {"VTD", "Virtualization Technology for Directed I/O (VTd)"},
            {"FASTCHARGE", "Fast Charge"},
            {"DPTF", "Dynamic Platform and Thermal Framework (DPTF)"},
            {"VMS", "Video Memory Size"},
            {"VMSWIN7", "UMA Video Memory Size"},
            {"BHM", "Battery Health Manager"},
            {"LANWLANswitching", "LAN / WLAN Auto Switching"},
            {"LANWWANswitching", "LAN / WWAN Auto Switching"}
        };

        /// <summary>
        /// Returns the Value of the first row whose Name equals attribute. It returns null when
        /// none matches or when attribute is null, since nothing equals null. It also returns null
        /// when data is null, because Where then throws and the catch handles it. With duplicate
        /// names only the first row counts.
        /// </summary>
        internal static string GetBiosAttributeValue(List<BiosData> data, string attribute)
        {
            string value = null;

            try
            {
                var setting = data.Where(x => x.Name.Equals(attribute)).FirstOrDefault();
                if (setting == null)
                    return null;

                value = setting.Value;
            }
            catch (Exception)
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Indexer lookup that turns KeyNotFoundException into null; a null key throws
        /// ArgumentNullException, which this catch does not handle.
        /// </summary>
        internal static string GetBiosAttribute(string key)
        {
            try
            {
                return Attributes[key];
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns its input unchanged, including null.
        /// </summary>
        internal static string GetNewBiosAttributeValue(string attribute)
        {
            return attribute;
        }
        /// <summary>
        /// Parses with Convert.ToInt32. Null skips parsing and gives -1. Text that is empty, not a
        /// number or outside the int range throws into the catch and also gives -1. So "42" gives
        /// 42 and "" gives -1.
        /// </summary>
        internal static int GetNewBiosAttributeIntValue(string attribute)
        {
            int value = -1;

            try
            {
                if(attribute != null)
                    value = Convert.ToInt32(attribute);
            }
            catch (Exception)
            {
                return -1;
            }

            return value;
        }
    }
}
