using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace EvroRia.Common
{
    /// <summary>Identifies this computer: a hash of its name and network adapter addresses.</summary>
    public static class ComputerIdentification
    {
        /// <summary>The identifier as four dash-separated groups of four hex digits.</summary>
        public static string FormattedComputerId
        {
            get
            {
                // Loopback is excluded. Addresses are sorted ordinally so adapter enumeration
                // order does not change the id.
                string addresses = string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(nic => nic.GetPhysicalAddress().ToString()).OrderBy(a => a, StringComparer.Ordinal));
                byte[] hash;
                using (SHA1 sha = SHA1.Create())
                {
                    hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + addresses));
                }
                // Only the first 8 of SHA-1's 20 bytes are used, giving 16 uppercase hex digits.
                // For example, "1A2B3C4D5E6F7081" becomes "1A2B-3C4D-5E6F-7081".
                string hex = BitConverter.ToString(hash, 0, 8).Replace("-", string.Empty);
                return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
            }
        }
    }
}
