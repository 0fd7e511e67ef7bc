// Stand-in for the TorlaVexZip library: request signing and time helpers of the Lenovo cloud SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TorlaVexZip.LySdk.ApiSign
{
    public static class SignGenereate
    {
        /// <summary>
        /// Signs the parameters in key order: "k1=v1&amp;k2=v2..." over the non-empty values except sign
        /// itself, digested with SHA-256 and written as upper-case hex.
        /// </summary>
        public static string CreateRequestMySign(SortedDictionary<string, string> parameters)
        {
            var content = string.Join("&", parameters
                .Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value))
                .Select(p => p.Key + "=" + p.Value));
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(content)).Select(b => b.ToString("X2")));
            }
        }
    }

    public static class TimeHelper
    {
        /// <summary>Unix time of the given local time: 13 digits = milliseconds, otherwise seconds.</summary>
        public static long DtDateTime2Unix(DateTime time, int length)
        {
            var offset = new DateTimeOffset(time);
            return length == 13 ? offset.ToUnixTimeMilliseconds() : offset.ToUnixTimeSeconds();
        }
    }
}
