/*
 * Turns raw monitor identification values into stored fields. A manufacture week and year become
 * the Monday that starts that week, and a PnP device ID becomes the upper-cased instance name used
 * to match WMI monitor records. Numeric connector and display-type codes become text through fixed
 * tables, and input that fails or is not listed gives null or a placeholder string instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IXVEVO.TouchpointAnalyticsClient.Providers.Display
{
    static class Utils
    {
        /// <summary>
        /// Returns the Monday of the given week, where weeks start on Monday and week 1 holds the
        /// year's first Thursday. A "0" for either part gives null, as does any text that int.Parse
        /// or the DateTime constructor rejects.
        /// </summary>
        internal static DateTime? FirstDateOfWeek(string weekData, string yearData)
        {
            if (weekData.Equals("0") || yearData.Equals("0"))
                return null;

            var date = DateTime.MinValue;

            try
            {
                var week = int.Parse(weekData);
                var year = int.Parse(yearData);

                var jan1 = new DateTime(year, 1, 1);
                // Example: if January 1 is a Tuesday the offset is 2, so firstThursday is January
                // 3; if it is a Saturday the offset is -2 and firstThursday falls in the previous
                // December.
                var daysOffset = DayOfWeek.Thursday - jan1.DayOfWeek;

                var firstThursday = jan1.AddDays(daysOffset);
                var cal = CultureInfo.CurrentCulture.Calendar;
                var firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                var weekNum = week;

                // When firstThursday is already in week 1, week N lies N-1 weeks after it; when it
                // still belongs to the previous year's last week, N full weeks are added. Going
                // back three days from that Thursday gives the Monday, so week 1 with a Tuesday
                // January 1 gives Monday, December 31 of the year before.
                if (firstWeek <= 1)
                    weekNum -= 1;

                var result = firstThursday.AddDays(weekNum * 7);

                date = result.AddDays(-3);
            }
            catch (Exception)
            {
                return null;
            }

            return date;
        }

        /// <summary>
        /// Appends "_0" and upper-cases, so a PnP device ID compares with the trimmed, upper-cased
        /// InstanceName read from WMIMonitorID; "display\x\y" becomes "DISPLAY\X\Y_0". Null or
        /// empty input gives "Unknown".
        /// </summary>
        internal static string GetMonitorId(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "Unknown";

            return (value + "_0").Trim().ToUpper();
        }

        static Dictionary<uint?, string> VideoOutputTechnology = new Dictionary<uint?, string>()
        {
            {0, "Device connected to an external display device through an HD15 (VGA) connector"},
            {1, "Device connected to an external display device through an S-video connector"},
            {2, "Device connected to an external display device through composite video connectors"},
            {3, "Device connected to an external display device through component video connectors"},
            {4, "Device connected to an external display device through a Digital Video Interface (DVI) connector"},
            {5, "Device connected to an external display device through an High-Definition Multimedia Interface (HDMI)"},
            {6, "Device connected to an external display device through an Low Voltage Differential Swing (LVDS) or Mobile"},
            {8, "Device connected to an external display device through a D-Jpn connector"},
            {9, "Device connected to an external display device through an SDI connector"},
            {10, "Connector type is an external display port"},
            {11, "Connector type is an embedded display port"},
            {12, "Connector type is an external Unified Display Interface (UDI)"},
            {13, "Connector type is an embedded UDI"},
            {14, "Device connected to an external display device through a dongle cable that supports SDTV"},
            {15, "Device connected to an external display device wirelessly through a Miracast connected session"},
            {0x80000000, "Device connected internally to a display device(laptop)"}
        };

        /// <summary>
        /// Codes missing from the table, such as 7, and a null code give "Unknown".
        /// </summary>
        internal static string GetVideoOutputTechnology(uint? value)
        {
            try
            {
                return VideoOutputTechnology[value];
            }
            catch (Exception exception) when (exception is KeyNotFoundException || exception is ArgumentNullException)
            {
                return "Unknown";
            }
        }

        static Dictionary<uint, string> DisplayType = new Dictionary<uint, string>()
        {
            { 0, "Unknown" },
            { 1, "Other" },
            { 2, "Multiscan Color" },
            { 3, "Multiscan Monochrome" },
            { 4, "Fixed Frequency Color" },
            { 5, "Fixed Frequency Monochrome" },
        };

        /// <summary>
        /// Codes outside 0 to 5 give "Not Defined", which differs from code 0's "Unknown".
        /// </summary>
        internal static string GetDisplayType(uint value)
        {
            try
            {
                return DisplayType[value];
            }
            catch (KeyNotFoundException)
            {
                return "Not Defined";
            }
        }
    }
}
