using System;
using System.Linq;
using SapiLayer1;

namespace EvroRia.Security
{
    /// <summary>
    /// Unlocks a control module through its password backdoor: the key, pairs of hexadecimal digits
    /// (spaces allowed), is sent to the module by its backdoor service.
    /// </summary>
    public class PasswordManager
    {
        private const string BackdoorService = "RT_Password_Backdoor";

        private readonly Channel channel;

        public PasswordManager(Channel channel)
        {
            this.channel = channel;
        }

        public Channel Channel
        {
            get { return this.channel; }
        }

        /// <summary>
        /// Sends the key to the module. A malformed key throws FormatException before anything is
        /// sent; a key the module refuses throws CaesarException with the module's negative response
        /// code.
        /// </summary>
        public void UnlockWithBackdoorKey(string key)
        {
            string digits = key.Replace(" ", string.Empty);
            if (digits.Length == 0 || digits.Length % 2 != 0 || !digits.All(Uri.IsHexDigit))
            {
                throw new FormatException("The key must be pairs of hexadecimal digits.");
            }

            Service service = this.channel.Services[BackdoorService];
            if (service == null)
            {
                throw new InvalidOperationException("The module " + this.channel.Ecu.Name + " has no password backdoor.");
            }

            service.InputValues[0].Value = digits.ToUpperInvariant();
            service.Execute(true);
        }
    }
}
