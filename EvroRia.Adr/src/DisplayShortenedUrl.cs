using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace EvroRia.Adr
{
    public static class DisplayShortenedUrl
    {
        /// <summary>
        /// Reconstructs the complete url for the target and hands it to the default browser.
        /// </summary>
        /// <param name="target">The shortened url for the browser to display.</param>
        public static void Display(string target)
        {
            //The prefix will depend on how many slashes we start out with...
            string prefix;

            // Slashes are counted first because the branch taken depends on them. For example,
            // "AB123" has none and becomes ExtranetContentUrl + "/AB/AB123". With no slash the
            // target needs at least two characters, or Substring throws.
            int slashCount = GetSlashCount(target);

            if (slashCount == 0)
            {
                //Manual number-to-url
                prefix = Settings.ExtranetContentUrl + "/" + target.Substring(0, 2) + "/";
            }
            else if (slashCount == 1)
            {
                //Other backslash-forward url
                prefix = Settings.ExtranetContentUrl + "/";
            }
            else if (target.Substring(0, 2) == "//")
            {
                //Typical forward-forward url
                prefix = "http:";
            }
            else if (target[0] == '/')
            {
                //Missing the preceding "//" or ":"
                prefix = Settings.ExtranetUrl;
            }
            else
            {
                //Anything else
                prefix = Settings.ExtranetUrl + "/";
            }

            string complete = prefix + target;

            DisplayUrl(complete);
        }

        /// <summary>
        /// Hands a url to the default browser.
        /// </summary>
        /// <param name="link">The url to display.</param>
        public static void DisplayUrl(string link)
        {
            // The browser command is the default (unnamed) value of this registry key, and the
            // link is passed to it as the argument.
            string key = "CLSID\\{0002DF01-0000-0000-C000-000000000046}\\LocalServer32";
            RegistryKey browserPath = Registry.ClassesRoot.OpenSubKey(key);

            string command = browserPath.GetValue("").ToString();
            Process.Start(command, link);
        }

        /// <summary>
        /// Count slashes.
        /// </summary>
        /// <param name="shortenedUrl">a twee display url.</param>
        private static int GetSlashCount(string shortenedUrl)
        {
            Int32 idx = 0;
            Int32 cnt = 0;

            // Every '/' counts, including adjacent ones, so "//a/b" gives 3.
            while ((idx = shortenedUrl.IndexOf('/', idx)) >= 0)
            {
                cnt++;
                idx++;
                // A trailing slash ends the scan, since no characters remain to search.
                if (idx == shortenedUrl.Length)
                {
                    break;
                }
            }

            return cnt;
        }
    }
}
