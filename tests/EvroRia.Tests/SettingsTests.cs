using System;
using System.Collections;
using System.IO;
using System.Linq;
using EvroRia.Common;
using EvroRia.Interfaces;
using EvroRia.Settings;
using Xunit;

namespace EvroRia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingIsWrittenReadBackFromTheFileAndAnnounced()
        {
            string name = "TestTheme";
            SettingChangedEventArgs changed = null;
            EventHandler<SettingChangedEventArgs> handler = (s, e) => changed = e;
            SettingsManager.GlobalInstance.SettingChanged += handler;
            try
            {
                SettingsManager.GlobalInstance.SetValue(name, "Tests", new ThemeSettings { Name = "Night", TextSize = 1.5 }, true);
                SettingsManager.GlobalInstance.SetValue(name + "Date", "Tests", new DateTime(2026, 1, 2, 3, 4, 5), false);
            }
            finally
            {
                SettingsManager.GlobalInstance.SettingChanged -= handler;
            }

            Assert.Equal(name + "Date", changed.Name);
            Assert.Equal("Tests", changed.Group);
            Assert.Equal("Night", SettingsManager.GlobalInstance.GetValue<ThemeSettings>(name, "Tests", null).Name);
            Assert.Equal("none", SettingsManager.GlobalInstance.GetValue(name + "Missing", "Tests", "none"));

            // What a new SettingsManager reads: the file, with the encrypted setting decrypted.
            ArrayList errors;
            ArrayList stored = SettingsXmlDocument.Deserialize(Directories.DrumrollSettingsFile, out errors);
            Assert.Empty(errors);
            SettingInformation theme = null, date = null;
            foreach (SettingInformation info in stored)
            {
                if (info.Name == name) theme = info;
                if (info.Name == name + "Date") date = info;
            }
            Assert.True(theme.Encrypt);
            Assert.Equal(1.5, ((ThemeSettings)theme.Obj).TextSize);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), date.Obj);
            Assert.DoesNotContain("Night", File.ReadAllText(Directories.DrumrollSettingsFile));
        }

        [Fact]
        public void DocumentThatFailsItsSchemaReportsTheError()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "<DrumrollXmlDocument xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"settings_1.xsd\"><Object type=\"EvroRia.Settings.SettingInformation, EvroRia\" colour=\"red\" /></DrumrollXmlDocument>");
                ArrayList errors;
                SettingsXmlDocument.Deserialize(path, out errors);
                Assert.Contains(errors.ToArray(), e => e is System.Xml.Schema.XmlSchemaValidationException);

                File.WriteAllText(path, "<DrumrollXmlDocument xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"theme_1.xsd\" />");
                SettingsXmlDocument.Deserialize(path, out errors);
                Assert.Contains(errors.ToArray(), e => e is NotSupportedException);

                File.WriteAllText(path, "<DrumrollXmlDocument />");
                SettingsXmlDocument.Deserialize(path, out errors);
                Assert.Contains(errors.ToArray(), e => e is System.Xml.XmlException);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DamagedEncryptedSettingIsLeftOutWhileTheOthersRead()
        {
            string path = Path.GetTempFileName();
            string name = EvroRia.Security.Cryptography.EncryptionProvider.Encrypt("A damaged setting of two cipher blocks");
            try
            {
                File.WriteAllText(path, "<DrumrollXmlDocument xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"settings_1.xsd\">" +
                    "<Object type=\"EvroRia.Settings.SettingInformation, EvroRia\"><Property name=\"Name\">" + (name[0] == 'A' ? "B" : "A") + name.Substring(1) + "</Property>" +
                    "<Property name=\"Group\">" + EvroRia.Security.Cryptography.EncryptionProvider.Encrypt("Tests") + "</Property><Property name=\"Encrypt\">True</Property></Object>" +
                    "<Object type=\"EvroRia.Settings.SettingInformation, EvroRia\"><Property name=\"Name\">Plain</Property><Property name=\"Group\">Tests</Property></Object></DrumrollXmlDocument>");
                ArrayList errors;
                ArrayList stored = SettingsXmlDocument.Deserialize(path, out errors);
                Assert.Equal(new[] { null, "Plain" }, stored.Cast<SettingInformation>().Select(info => info.Name));
                Assert.Equal("Tests", ((SettingInformation)stored[0]).Group);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LicenceIsExpiredWithNoRegistrationAnExpiredOneOrAfterLockout()
        {
            int changes = 0;
            EventHandler handler = (s, e) => changes++;
            // Once the licence manager is up (FileConversionTests), each change rewrites its licence token.
            string token = EvroRia.Security.Cryptography.FileEncryptionProvider.EncryptFileName(Path.Combine(Directories.DrumrollDownloadData, "DDDLLicense.xml"));
            bool tokenExisted = File.Exists(token);
            ServerRegistration.GlobalInstance.ServerRegistrationChanged += handler;
            try
            {
                ServerRegistration.Lockout();
                Assert.False(ServerRegistration.GlobalInstance.Valid);
                Assert.Equal(0, ServerRegistration.GlobalInstance.WriteLevel);
                using (LicenseManager licence = new LicenseManager())
                {
                    Assert.True(licence.Expired);
                    Assert.Equal(0, licence.AccessLevel);
                }

                // A server answer whose licence has already run out.
                ServerRegistration.PopulateFromServerData(2, 3, -1, "expired");
                Assert.False(ServerRegistration.GlobalInstance.Valid);
                Assert.Equal(0, ServerRegistration.GlobalInstance.ReadLevel);
                using (LicenseManager licence = new LicenseManager())
                {
                    Assert.True(licence.Expired);
                }

                ServerRegistration.Lockout();
                Assert.False(ServerRegistration.GlobalInstance.Valid);
                Assert.Equal(3, changes);
            }
            finally
            {
                ServerRegistration.GlobalInstance.ServerRegistrationChanged -= handler;
                if (!tokenExisted)
                {
                    File.Delete(token);
                }
            }
        }
    }
}
