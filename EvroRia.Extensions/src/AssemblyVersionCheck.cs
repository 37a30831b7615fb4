/*
 * Checks whether the assembly file at a given path has the same version as the assembly that
 * contains this class, without loading that file into the calling application domain.
 * VersionMatches builds an instance whose constructor creates a temporary AppDomain, stores the
 * path and a false result in it as named data, and runs Checker inside that domain. The result is
 * then read back from the same slot, and the domain is unloaded on Dispose. The path and the
 * result travel through SetData and GetData because a CrossAppDomainDelegate takes no arguments.
 */
namespace EvroRia.Extensions
{
    #region using...

    using System;
    using System.IO;
    using System.Reflection;

    #endregion using...

    public sealed class AssemblyVersionCheck : IDisposable
    {
        #region constants

        const string ResultsVariable = "RESULT_VERSIONSMATCH";
        const string PathVariable = "ASSEMBLYPATH";

        #endregion constants

        #region constructors

        AssemblyVersionCheck(string path)
        {
            domain = AppDomain.CreateDomain("VersionCheck");

            domain.SetData(PathVariable, path);
            // The slot starts as false, so a missing file or a file that is not an assembly reads
            // as a mismatch, since Checker then returns without setting it.
            domain.SetData(ResultsVariable, false);

            domain.DoCallBack(new CrossAppDomainDelegate(Checker));
        }

        ~AssemblyVersionCheck()
        {
            Dispose(false);
        }
        #endregion constructors

        #region methods

        public static bool VersionMatches(string path)
        {
            bool result = false;

            using (AssemblyVersionCheck avc = new AssemblyVersionCheck(path))
            {
                result = avc.VersionsMatch;
            }

            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); // GC - do not call my destructor
        }
        #endregion methods

        #region privates

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the explicit Dispose path unloads the domain, and unloading it also
                // releases the assembly that Checker loaded there.
                AppDomain.Unload(domain);
            }
        }
        #endregion privates

        #region properties

        bool VersionsMatch
        {
            get
            {
                return (bool) domain.GetData(ResultsVariable);
            }
        }
        #endregion properties

        #region functors

        static void Checker()
        {
            try
            {
                string assemblyPath = (string) AppDomain.CurrentDomain.GetData(PathVariable);

                // Reflection-only loading reads the assembly's metadata without running its code.
                // A bad image raises BadImageFormatException and a missing file raises
                // FileNotFoundException, and both are swallowed below.
                Assembly assemblyToCheck = Assembly.ReflectionOnlyLoadFrom(assemblyPath);

                // GetExecutingAssembly returns the assembly that holds Checker, which is this
                // class's own assembly even though the code runs in the other domain.
                if (assemblyToCheck.GetName().Version == Assembly.GetExecutingAssembly().GetName().Version)
                {
                    AppDomain.CurrentDomain.SetData(ResultsVariable, true);
                }
            }
            catch (BadImageFormatException)
            {
            }
            catch (FileNotFoundException)
            {
            }
        }
        #endregion functors

        #region fields

        AppDomain domain;

        #endregion fields
    }
}
