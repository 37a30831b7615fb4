// The program's version. EvroRia.dll is built with it, and ExtensionLibrary compiles it (an embedded resource) into
// every extension, so that AssemblyVersionCheck finds an extension built by this program up to date.
[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]
