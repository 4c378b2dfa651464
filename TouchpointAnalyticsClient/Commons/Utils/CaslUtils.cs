/*
 * The client's access to the firmware command interface (CASL): whether it is present, its
 * version, named values it reports and commands it runs on a request of bytes.
 */
using System;
using System.Globalization;
using Casl;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class CaslUtils
    {
        public static bool CaslPresent => CaslDevice.Present;

        public static string CaslVersion => CaslDevice.Version;

        /// <summary>
        /// Reads a named value, converted to T.
        /// </summary>
        public static T GetCaslValue<T>(string name)
        {
            return (T)Convert.ChangeType(CaslDevice.GetValue(name), typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs a command with the request bytes and gives its reply.
        /// </summary>
        public static T ExecuteCaslCommand<T>(string command, byte[] data)
        {
            return (T)(object)CaslDevice.Execute(command, data);
        }
    }
}
