/*
 * Dates the providers read as text: parsing in given layouts, and the manufacture date a serial
 * number carries.
 */
using System;
using System.Globalization;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class TimeUtils
    {
        /// <summary>
        /// The text read in the first of the layouts it matches exactly, independent of the
        /// machine's culture; null when it matches none or names no real date.
        /// </summary>
        public static DateTime? ParseDateTime(string value, string[] formats)
        {
            DateTime result;
            return DateTime.TryParseExact(value, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                ? result
                : (DateTime?)null;
        }

        /// <summary>
        /// The manufacture date decoded from a device serial number. The client gives no layout
        /// for the date inside the serial, so none is decoded and the result is null.
        /// </summary>
        public static DateTime? DecodeManufactureDateTimeFromSerialNumber(string serialNumber)
        {
            return null;
        }
    }
}
