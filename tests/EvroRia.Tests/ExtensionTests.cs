using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EvroRia.Common;
using EvroRia.Extensions;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>
    /// Extensions (006) as a user puts them into ApplicationData/Extensions: the samples in Data/Extensions (a fake
    /// instrument, a shared procedure), written as .extension files and compiled at start.
    /// </summary>
    public class ExtensionTests : IDisposable
    {
        private static readonly string TestDirectory = Path.GetDirectoryName(typeof(ExtensionTests).Assembly.Location);

        private readonly string extensions = Directories.DrumrollExtensions;

        public void Dispose()
        {
            foreach (string name in new[] { "EstimatedInstruments", "Broken", Path.Combine("SharedProcedures", "EngineProcedures") })
            {
                foreach (string extension in new[] { ".cs", ".extension", ".dll", ".dll.mdb", ".pdb" })
                {
                    File.Delete(Path.Combine(extensions, name + extension));
                }
            }
        }

        /// <summary>Writes a sample (its .cs form) as the .extension file the program reads, as its author does.</summary>
        private string Install(string sample)
        {
            string source = Path.Combine(extensions, sample + ".cs");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            // The program compiles references from its own folder; the tests' program folder is the runner's, so the
            // program's assemblies are named where the tests have them.
            File.WriteAllText(source, File.ReadAllText(Path.Combine(TestDirectory, "Data", "Extensions", sample + ".cs"))
                .Replace("<Reference>EvroRia.dll", "<Reference>" + Path.Combine(TestDirectory, "EvroRia.dll"))
                .Replace("<Reference>SapiLayer1.dll", "<Reference>" + Path.Combine(TestDirectory, "SapiLayer1.dll")));
            Signed(() => ExtensionLoader.Create(source).WriteExtension());
            File.Delete(source);

            return Path.ChangeExtension(source, ".extension");
        }

        /// <summary>
        /// The host's start-up step. AssemblyVersionCheck's domain takes the program's folder from the first domain,
        /// whose folder is here the runner's: for the start, the first domain's folder is the tests' (as the program's
        /// folder holds EvroRia.dll).
        /// </summary>
        private static void Start()
        {
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            string runner = setup.ApplicationBase;
            setup.ApplicationBase = TestDirectory;
            try
            {
                Signed(() => ExtensionLibrary.UpdateExtensions(null));
            }
            finally
            {
                setup.ApplicationBase = runner;
            }
        }

        /// <summary>
        /// Runs the action on a thread of its own, where the strong-name check sees only signed callers, and back in
        /// the working folder it changes.
        /// </summary>
        private static void Signed(Action action)
        {
            Exception error = null;
            string current = Directory.GetCurrentDirectory();
            Thread thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            Directory.SetCurrentDirectory(current);
            Assert.Null(error);
        }

        [Fact]
        public void AnExtensionIsCompiledAtTheFirstStartAndNotAtTheNext()
        {
            string extension = Install("EstimatedInstruments");
            string assembly = Path.ChangeExtension(extension, ".dll");
            Start();
            Assert.True(File.Exists(assembly));
            DateTime compiled = File.GetLastWriteTimeUtc(assembly);
            Assert.Equal(typeof(ExtensionLibrary).Assembly.GetName().Version, AssemblyName.GetAssemblyName(assembly).Version);

            Start();
            Assert.Equal(compiled, File.GetLastWriteTimeUtc(assembly));
        }
    }
}
