/*
 * Checks of files the client runs or loads.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class SecurityUtils
    {
        /// <summary>
        /// True when the file exists and the base64 SHA-512 of its content equals the expected
        /// value.
        /// </summary>
        public static bool VerifyFileSignature(FileInfo file, string expectedHash)
        {
            if (!file.Exists)
            {
                return false;
            }
            using (var sha512 = SHA512.Create())
            using (var stream = file.OpenRead())
            {
                return Convert.ToBase64String(sha512.ComputeHash(stream)) == expectedHash;
            }
        }
    }
}
