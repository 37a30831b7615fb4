namespace EvroRia.SOASecurity
{
    /// <summary>
    /// The broker log-on: the user name and password sent with Authenticate, and what the broker's
    /// replies carry back (the security token sent with every later request, the transaction id).
    /// </summary>
    public static class LoginCredentials
    {
        public static string LogonUserName { get; set; }

        public static string LogonPassword { get; set; }

        public static string BinarySecurityTokenValue { get; set; }

        public static string TransactionIdentifier { get; set; }
    }
}
