using System;
using System.IO;
using EvroRia.Common;
using Xunit;

namespace EvroRia.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ExpiredFilesAreDeletedByTheirAge()
        {
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                string old = Path.Combine(directory, "old.DrumrollTrace");
                string recent = Path.Combine(directory, "recent.DrumrollTrace");
                File.WriteAllText(old, "old");
                File.WriteAllText(recent, "recent");
                File.SetLastWriteTime(old, DateTime.Now.AddDays(-3));
                File.SetAttributes(old, FileAttributes.ReadOnly);

                Assert.Equal(0, FileManagement.DeleteExpiredFiles(directory, ExpirationAge.Never));
                Assert.Equal(1, FileManagement.DeleteExpiredFiles(directory, ExpirationAge.OneDay));
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(recent));
                Assert.Equal(1, FileManagement.DeleteExpiredFiles(directory, ExpirationAge.Immediate));
                Assert.Empty(Directory.GetFiles(directory));
                Assert.Equal(0, FileManagement.DeleteExpiredFiles(Path.Combine(directory, "missing"), ExpirationAge.Immediate));
            }
            finally
            {
                Directory.Delete(directory, true);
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
                Assert.Equal(new[] { "Simulated adapter" }, AdapterInformation.GlobalInstance.ConnectedAdapterNames);
                Assert.Equal("false", AdapterInformation.GlobalInstance.GetProperty("Other adapter", "ConcurrentProtocols"));
                Assert.Equal(FeatureSupport.Supported, AdapterInformation.SupportsConcurrentProtocols);
            }
            finally
            {
                File.Delete(Directories.DrumrollAdapterInformationFile);
            }
        }
    }
}
