/*
 * Parses the helper's command line into static members that Program reads. The token after -m
 * becomes MethodName, the token after -a becomes Arguments and the token after -c becomes
 * ProviderName, each with double quotes stripped.
 */
using IXVEVO.TouchpointAnalyticsClient.Commons;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TouchpointGpuInfo.Util
{
    class ArgumentParser
    {
        public static TouchpointGraphicEnums.MethodNameEnum MethodName;
        public static string Arguments { get; private set; }
        public static string ProviderName { get; private set; }

        /// <summary>
        /// Returns the token that follows paramKey with every double quote removed. If paramKey is
        /// absent or the last token, the value is an empty string.
        /// </summary>
        private static string GetBuildArgsValue(List<string> arguments, string paramKey)
        {
            int keyIndex = arguments.IndexOf(paramKey);
            string paramValue = keyIndex < 0 ? null : arguments.ElementAtOrDefault(keyIndex + 1);
            if (!string.IsNullOrEmpty(paramValue))
            {
                paramValue = paramValue.Replace("\"", string.Empty);
            }
            else
            {
                paramValue = string.Empty;
            }

            return paramValue;
        }

        public static void SplitMethodInfo(string[] args)
        {
            if (args != null && args.Length > 0)
            {
                List<string> arguments = args.ToList();
                // This Enum.TryParse overload is case-sensitive and, on failure, sets MethodName
                // to the enum's default value. Example: -m GWMI -a "x" -c y gives GWMI, x and y.
                Enum.TryParse(GetBuildArgsValue(arguments, "-m"),out MethodName);
                Arguments = GetBuildArgsValue(arguments, "-a");
                ProviderName = GetBuildArgsValue(arguments, "-c");
            }
            else
            {
                throw new ArgumentNullException();
            }
        }

        public static void SplitMethodInfo(string args)
        {
            // Splits on spaces and drops empty entries, so repeated spaces make no empty tokens.
            SplitMethodInfo(args.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries));
        }

    }
}
