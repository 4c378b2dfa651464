/*
 * Forward-only reader over the rows of a query. This part runs WQL through System.Management, as
 * on Windows. Each row is kept as a function that gives a property's value by name and throws
 * when the row has no such property, so rows from other sources are read the same way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public partial class ProviderDataQuery
    {
        private const string DefaultScope = @"root\cimv2";

        private IEnumerator<Func<string, object>> _rows;

        public ProviderDataQuery(string wql) : this(wql, DefaultScope)
        {
        }

        public ProviderDataQuery(string wql, string scope)
        {
            _rows = new ManagementObjectSearcher(scope, wql).Get()
                .Cast<ManagementBaseObject>()
                .Select(row => (Func<string, object>)row.GetPropertyValue)
                .GetEnumerator();
        }

        /// <summary>
        /// Steps to the next row; false when there is none.
        /// </summary>
        public bool MoveNext()
        {
            return _rows.MoveNext();
        }

        internal object Read(string name)
        {
            return _rows.Current(name);
        }

        /// <summary>
        /// The value as text, or null when it is null.
        /// </summary>
        public string ReadString(string name)
        {
            var value = Read(name);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The numeric and bool readers convert the value; a null value reads as 0 or false.
        /// </summary>
        public int ReadInt(string name)
        {
            return Convert.ToInt32(Read(name), CultureInfo.InvariantCulture);
        }

        public int? ReadNullableInt(string name)
        {
            var value = Read(name);
            return value == null ? (int?)null : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public uint ReadUint(string name)
        {
            return Convert.ToUInt32(Read(name), CultureInfo.InvariantCulture);
        }

        public ulong ReadUlong(string name)
        {
            return Convert.ToUInt64(Read(name), CultureInfo.InvariantCulture);
        }

        public ushort ReadUshort(string name)
        {
            return Convert.ToUInt16(Read(name), CultureInfo.InvariantCulture);
        }

        public long ReadLong(string name)
        {
            return Convert.ToInt64(Read(name), CultureInfo.InvariantCulture);
        }

        public bool ReadBool(string name)
        {
            return Convert.ToBoolean(Read(name), CultureInfo.InvariantCulture);
        }

        public DateTime ReadDateTime(string name)
        {
            return Convert.ToDateTime(Read(name), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An array value (such as WMI's uint16[] character codes) as ushort[], or null.
        /// </summary>
        public ushort[] ReadUshortArray(string name)
        {
            return (Read(name) as Array)?.Cast<object>().Select(code => Convert.ToUInt16(code, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
