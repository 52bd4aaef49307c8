/*
 * Converts Unix timestamps to local DateTime values and checks whether a string looks like an
 * email address.
 */
using MilerelDriveCore.WebDavClient.Model;
using System;
using System.Globalization;
using System.Security;
using System.Text.RegularExpressions;

namespace Launcher.Studio.Common.WebDavClient.Helpers
{
    public class WebDavUtility
    {
        public static DateTime GetTime(string timeStamp)
        {
            // 用Timezone.CurrentTimeZone.ToLocalTime实现世界时间转换为本地时间
            // 但这样的结果是将时间转换了两次
            DateTime startTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);//获取时间戳

            // Appending seven zeros multiplies the seconds by 10,000,000 to get 100-nanosecond
            // ticks, e.g. "60" becomes 600000000 ticks, one minute after the epoch; text that is
            // not an integer throws FormatException.
            long lTime = long.Parse(timeStamp + "0000000");

            TimeSpan toNow = new TimeSpan(lTime);

            return System.TimeZone.CurrentTimeZone.ToLocalTime(startTime.Add(toNow));

        }

        /// <summary>
        /// This overload takes milliseconds, not seconds as the string overload does.
        /// </summary>
        public static DateTime GetTime(long timeStamp)
        {
            return System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(timeStamp));
        }

        /// <summary>
        /// Returns false, instead of throwing, for blank input, for a domain that IdnMapping
        /// rejects, or when either regex exceeds its time limit.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                // Normalize the domain
                email = Regex.Replace(email, @"(@)(.+)$", delegate (Match match)
                {
                    // Use IdnMapping class to convert Unicode domain names.
                    var idn = new IdnMapping();

                    // Pull out and process domain name (throws ArgumentException on invalid)
                    string domainName = idn.GetAscii(match.Groups[2].Value);

                    // The domain comes back in ASCII form, e.g. "bücher.example" becomes
                    // "xn--bcher-kva.example", so the check below runs on the ASCII domain.
                    return match.Groups[1].Value + domainName;
                }, RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }

            try
            {
                return Regex.IsMatch(email,
                     @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                     RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }
    }

}
