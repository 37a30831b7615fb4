using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;

namespace EvroRia.Common
{
  public static class StrongNameValidator
  {
    /// <summary>
    /// Locations that already passed, shared by every call for the life of the process. A location
    /// is added only after it passes.
    /// </summary>
    static List<String> checkedPaths = new List<string>();

    private static class NativeMethods
    {
      [DllImport("mscorwks.dll", SetLastError=true)]
      [return: MarshalAs(UnmanagedType.U1)]
      public static extern bool StrongNameSignatureVerificationEx([MarshalAs(UnmanagedType.LPWStr)] string wszFilePath,
        [MarshalAs(UnmanagedType.U1)]bool fForceVerification, [MarshalAs(UnmanagedType.U1)] ref bool pfWasVerified);
    }

    public static void CheckClientStrongName()
    {
      System.Diagnostics.StackTrace stackTrace = new StackTrace();
      // Starts at 1 to skip this method's own frame. Every other assembly on the call stack must
      // pass.
      for (int index = 1; index < stackTrace.FrameCount; ++index)
      {
        System.Reflection.Assembly assembly = stackTrace.GetFrame(index).GetMethod().DeclaringType.Assembly;
        System.Reflection.AssemblyName assemblyName = assembly.GetName();

        // Find out if the assembly that CheckClientStrongName is trying to check has been checked before
        // if it has, then move on to the next assembly, if it hasn't, then check this one and make sure that
        // it is signed correctly with one of our keys or Microsoft.
        if (checkedPaths.Contains(assembly.Location) == false)
        {
          // Both the signature and the key token must pass. Either failure throws, naming the
          // assembly.
          if (VerifyStrongNameSignature(assembly.Location) == false || CompareToKnownKeyTokens(assemblyName.GetPublicKeyToken()) == false)
          {
            throw new SecurityException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Not permitted: {0}", assemblyName));
          }

          checkedPaths.Add(assembly.Location); // Dogear this assembly so that it doesn't get processed again.
        }
      }
    }

    private static bool CompareToKnownKeyTokens(byte[] token)
    {
      return GetKeySource(token) != KeySource.Unknown; // Any known key is good.
    }

    public static KeySource GetKeySource(byte[] publicKeyToken)
    {
      KeySource source = KeySource.Unknown;
      if (publicKeyToken != null)
      {
        // The token becomes uppercase hex without dashes and is compared case-insensitively. A
        // null token, as from an unsigned assembly, stays Unknown.
        String key = BitConverter.ToString(publicKeyToken).Replace("-", String.Empty);

        // The project's own key, EvroRia.snk at the repository's root.
        if (String.Equals(key, "F8D8B07D4DCEB38B", StringComparison.OrdinalIgnoreCase)) source = KeySource.EvroRia;
        else if (String.Equals(key, "B77A5C561934E089", StringComparison.OrdinalIgnoreCase) ||
            String.Equals(key, "B03F5F7F11D50A3A", StringComparison.OrdinalIgnoreCase) || 
            String.Equals(key, "31BF3856AD364E35", StringComparison.OrdinalIgnoreCase)) source = KeySource.Microsoft;
      }
      return source;
    }

    public static bool VerifyStrongNameSignature(string path)
    {
      // Mono.Security checks the signature against the assembly's public key, or against the key that
      // the runtime's machine.config maps its token to (<strongNames>), as the runtime's sn -v does: that is
      // how the runtime's own assemblies, carrying the ECMA placeholder or Microsoft's keys, verify. A file
      // that is no assembly or has no key fails.
      try
      {
        System.Reflection.AssemblyName name = System.Reflection.AssemblyName.GetAssemblyName(path);
        System.Xml.XmlDocument config = new System.Xml.XmlDocument();
        config.Load(RuntimeEnvironment.SystemConfigurationFile);
        System.Xml.XmlElement map = (System.Xml.XmlElement)config.SelectSingleNode("/configuration/strongNames/pubTokenMapping/map[@Token='"
          + BitConverter.ToString(name.GetPublicKeyToken()).Replace("-", String.Empty).ToLowerInvariant() + "']");
        byte[] key = map != null ? System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary.Parse(map.GetAttribute("PublicKey")).Value : name.GetPublicKey();
        return key != null && key.Length > 0 && new Mono.Security.StrongName(key).Verify(path);
      }
      catch (Exception e) when (e is ArgumentException || e is System.IO.IOException || e is BadImageFormatException)
      {
        return false;
      }
    }
  }
}
