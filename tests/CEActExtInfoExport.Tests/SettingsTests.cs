/*
 * Checks ExtInfoExportSettings on its own: a round trip through SaveToXml and LoadFromXml, the
 * messages Validate gives, and path rewriting through Migrate with a ConfigMigration.
 */
using System.Linq;
using System.Xml;
using CEActExtInfoExport.Settings;
using CECommon;
using Xunit;

namespace CEActExtInfoExport.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsLoadBack()
        {
            var saved = new ExtInfoExportSettings { Overwrite = true };
            saved.ArchiveXlsSettings = new ArchiveXlsSettings { ArchiveFolder = "/archive/{ProcessId}", FileName = "Inventaris", LogoFilename = "/logo.png", ParseValuesAsText = true };
            var xml = new XmlDocument();
            // Appending the saved element makes it the document element, which LoadFromXml then
            // reads.
            xml.AppendChild(saved.SaveToXml(xml));

            // The cast is needed because LoadFromXml is declared to return ISettingsObject.
            var loaded = (ExtInfoExportSettings)new ExtInfoExportSettings().LoadFromXml(xml.DocumentElement, false);

            Assert.True(loaded.Overwrite);
            Assert.Equal("/archive/{ProcessId}", loaded.ArchiveXlsSettings.ArchiveFolder);
            Assert.Equal("Inventaris", loaded.ArchiveXlsSettings.FileName);
            Assert.Equal("/logo.png", loaded.ArchiveXlsSettings.LogoFilename);
            Assert.True(loaded.ArchiveXlsSettings.ParseValuesAsText);
        }

        [Fact]
        public void ValidateReportsMissingSettingsAndSkipsPlaceholders()
        {
            // A default object sets none of the three paths, so all five messages are expected, in
            // this order: three for unset values, then two for a folder and a file that do not
            // exist.
            Assert.Equal(new[]
            {
                "XLSFiles: Folder not set",
                "XLSFiles: Filename not set",
                "XLSFiles: Logo filename not set",
                "XLSFiles: Export folder does not exist",
                "XLSFiles: Logofile does not exist"
            }, new ExtInfoExportSettings().Validate().Select(r => r.Message));

            var settings = new ExtInfoExportSettings();
            // Both paths hold a placeholder and point to a folder that does not exist, yet no
            // message is expected, so paths with placeholders are not checked on disk.
            settings.ArchiveXlsSettings = new ArchiveXlsSettings { ArchiveFolder = "/missing/{ProcessId}", FileName = "Inventaris", LogoFilename = "/missing/{ProcessId}.png" };
            Assert.Empty(settings.Validate());
        }

        [Fact]
        public void MigrateReplacesOldPaths()
        {
            var settings = new ExtInfoExportSettings();
            settings.ArchiveXlsSettings = new ArchiveXlsSettings { ArchiveFolder = @"\\old\archive", FileName = @"\\old\name", LogoFilename = @"\\old\logo.png" };

            // Each (old, new) pair is replaced wherever it occurs, so '\\old\archive' becomes
            // '\\new\archive'; FileName is expected to be migrated along with the two paths.
            settings.Migrate(new ConfigMigration((@"\\old", @"\\new")));

            Assert.Equal(@"\\new\archive", settings.ArchiveXlsSettings.ArchiveFolder);
            Assert.Equal(@"\\new\name", settings.ArchiveXlsSettings.FileName);
            Assert.Equal(@"\\new\logo.png", settings.ArchiveXlsSettings.LogoFilename);
        }
    }
}
