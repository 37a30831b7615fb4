using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Security;
using System.Threading;
using EvroRia.Common;
using Xunit;

namespace EvroRia.Tests
{
  // StrongNameValidator accepts the project's own key (EvroRia.snk) and the runtime's keys, and only
  // signatures that verify.
  public class StrongNameValidatorTests
  {
    /// <summary>
    /// Path of the assembly that holds StrongNameValidator, which is the project's own signed
    /// build.
    /// </summary>
    static readonly string EvroRiaDll = typeof(StrongNameValidator).Assembly.Location;

    /// <summary>
    /// The key source is judged only from the public key token in the file's metadata. The file is
    /// not loaded to read it.
    /// </summary>
    static KeySource SourceOf(string path) => StrongNameValidator.GetKeySource(AssemblyName.GetAssemblyName(path).GetPublicKeyToken());

    static string TempDir()
    {
      // Each call gets a new directory, so tests never overwrite one another's files.
      string dir = Path.Combine(Path.GetTempPath(), "EvroRia.Tests." + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }

    [Fact]
    public void OwnSignedAssemblyVerifiesAndIsEvroRias()
    {
      Assert.True(StrongNameValidator.VerifyStrongNameSignature(EvroRiaDll));
      Assert.Equal(KeySource.EvroRia, SourceOf(EvroRiaDll));
    }

    [Fact]
    public void RuntimeAssembliesVerifyAndAreMicrosofts()
    {
      // mscorlib carries the ECMA placeholder key, System.Drawing Microsoft's; the runtime maps both.
      foreach (Type type in new[] { typeof(object), typeof(System.Drawing.Color) })
      {
        Assert.True(StrongNameValidator.VerifyStrongNameSignature(type.Assembly.Location));
        Assert.Equal(KeySource.Microsoft, SourceOf(type.Assembly.Location));
      }
    }

    [Fact]
    public void UnsignedAssemblyIsRefused()
    {
      string dir = TempDir();
      // No key pair is given, so the saved file has no strong-name signature.
      AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Unsigned"), AssemblyBuilderAccess.Save, dir);
      builder.DefineDynamicModule("Unsigned.dll", "Unsigned.dll");
      builder.Save("Unsigned.dll");
      string path = Path.Combine(dir, "Unsigned.dll");

      Assert.False(StrongNameValidator.VerifyStrongNameSignature(path));
      Assert.Equal(KeySource.Unknown, SourceOf(path));
    }

    [Fact]
    public void AlteredCopyOfOwnAssemblyIsRefused()
    {
      string path = Path.Combine(TempDir(), "EvroRia.dll");
      byte[] bytes = File.ReadAllBytes(EvroRiaDll);
      // Inverting one byte in the middle changes the image after signing, so verification has to
      // fail even though the key is still ours.
      bytes[bytes.Length / 2] ^= 0xFF;
      File.WriteAllBytes(path, bytes);

      Assert.False(StrongNameValidator.VerifyStrongNameSignature(path));
    }

    [Fact]
    public void ForeignSignedAssemblyVerifiesButItsKeyIsUnknown()
    {
      // xunit.core has a valid signature, but its key is neither the project's nor the runtime's.
      string xunitCore = typeof(FactAttribute).Assembly.Location;
      Assert.True(StrongNameValidator.VerifyStrongNameSignature(xunitCore));
      Assert.Equal(KeySource.Unknown, SourceOf(xunitCore));
    }

    [Fact]
    public void StackOfOwnAndRuntimeAssembliesPasses()
    {
      // A thread of its own holds only this (signed) assembly and the runtime's.
      Exception error = null;
      // Any exception is carried back to the test thread. Thrown on the new thread, it would not
      // reach xunit as a test failure.
      Thread thread = new Thread(() => { try { StrongNameValidator.CheckClientStrongName(); } catch (Exception e) { error = e; } });
      thread.Start();
      thread.Join();
      Assert.Null(error);
    }

    [Fact]
    public void ForeignAssemblyOnTheStackIsRefused()
    {
      // Called by xunit: this assembly and the runtime's reflection pass, xunit's own is refused.
      SecurityException refused = null;
      try { StrongNameValidator.CheckClientStrongName(); }
      catch (SecurityException e) { refused = e; }
      Assert.NotNull(refused);
      // The message names the refused assembly, so this pins xunit as the first one found.
      Assert.StartsWith("Not permitted: xunit", refused.Message);
    }
  }
}
