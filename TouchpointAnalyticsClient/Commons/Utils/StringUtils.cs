/*
 * Text helpers.
 */
using System.Linq;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Turns WMI's character-code arrays into text, up to the first zero.
        /// </summary>
        public static string ConvertASCIIToString(ushort[] codes)
        {
            return codes == null ? null : new string(codes.TakeWhile(code => code != 0).Select(code => (char)code).ToArray());
        }
    }
}
