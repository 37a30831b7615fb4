using System;
using System.IO;
using EvroRia.Common;
using EvroRia.CrashHandling;
using Xunit;

namespace EvroRia.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ExpiredTraceLogsAreDeletedByTheirAge()
        {
            string directory = Directories.TraceFiles;
            Directory.CreateDirectory(directory);
            ExpirationAge age = TraceLogManager.TraceLogExpirationAge;
            string old = Path.Combine(directory, "old test.DrumrollTrace");
            string recent = Path.Combine(directory, "recent test.DrumrollTrace");
            try
            {
                File.WriteAllText(old, "old");
                File.WriteAllText(recent, "recent");
                // Three days back puts the old log past OneDay. The recent log, written just now,
                // stays inside it.
                File.SetLastWriteTime(old, DateTime.Now.AddDays(-3));
                // The old log is made read-only on purpose. The OneDay pass must still remove it,
                // so deletion cannot stop at that attribute.
                File.SetAttributes(old, FileAttributes.ReadOnly);

                TraceLogManager.TraceLogExpirationAge = ExpirationAge.Never;
                // With Never nothing is deleted, even the three-day-old read-only log.
                Assert.Equal(0, TraceLogManager.DeleteExpiredTraceLogs());
                TraceLogManager.TraceLogExpirationAge = ExpirationAge.OneDay;
                // This is at least one rather than exactly one because expired logs already in the
                // shared trace folder are counted too.
                Assert.True(TraceLogManager.DeleteExpiredTraceLogs() >= 1);
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(recent));
                TraceLogManager.TraceLogExpirationAge = ExpirationAge.Immediate;
                TraceLogManager.DeleteExpiredTraceLogs();
                Assert.False(File.Exists(recent));
            }
            finally
            {
                // The expiration age is global, so it is put back for the tests that follow.
                // File.Delete does nothing when the file is already gone.
                TraceLogManager.TraceLogExpirationAge = age;
                File.Delete(recent);
            }
        }

        [Fact]
        public void LoadAssemblyGivesNullForAFileThatIsNoAssembly()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "not an assembly");
                Assert.Null(FileManagement.LoadAssembly(path));
                // A path to an assembly that is already loaded gives that same Assembly instance.
                Assert.Same(typeof(FileManagement).Assembly, FileManagement.LoadAssembly(typeof(FileManagement).Assembly.Location));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AdapterInformationTellsWhetherTheConnectedAdaptersSupportConcurrentProtocols()
        {
            // The stand-in's ECUs are reached through "Simulated adapter".
            Directory.CreateDirectory(Path.GetDirectoryName(Directories.DrumrollAdapterInformationFile));
            File.WriteAllText(Directories.DrumrollAdapterInformationFile,
                "<DrumrollXmlDocument xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"adapterInformation_1.xsd\">" +
                "<Adapter name=\"Simulated adapter\"><Property name=\"ConcurrentProtocols\" value=\"true\" /></Adapter>" +
                "<Adapter name=\"Other adapter\"><Property name=\"ConcurrentProtocols\" value=\"false\" /></Adapter></DrumrollXmlDocument>");
            try
            {
                // The file names two adapters, but only the one the connected ECUs use is listed.
                Assert.Equal(new[] { "Simulated adapter" }, AdapterInformation.GlobalInstance.ConnectedAdapterNames);
                Assert.Equal("false", AdapterInformation.GlobalInstance.GetProperty("Other adapter", "ConcurrentProtocols"));
                // Support follows the connected adapter only. Other adapter's "false" does not
                // count against it.
                Assert.Equal(FeatureSupport.Supported, AdapterInformation.SupportsConcurrentProtocols);
            }
            finally
            {
                File.Delete(Directories.DrumrollAdapterInformationFile);
            }
        }
    }
}
