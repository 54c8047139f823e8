/*
 * Holds the folder, file name and logo path settings plus the ParseValuesAsText switch used by the
 * exporter, with XML save and load, validation and migration. SaveToXml writes one child element
 * per property under an ArchiveXlsSettings element. That element name is what
 * ExtInfoExportSettings looks up when loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using CECommon;
using CECommon.Interfaces;

namespace CEActExtInfoExport.Settings
{
    [Serializable]
    public class ArchiveXlsSettings: IMigrate
    {
        /// <summary>
        /// Strings start empty rather than null, so Validate can call Contains on them for a fresh
        /// instance.
        /// </summary>
        public ArchiveXlsSettings()
        {
            ArchiveFolder = "";
            FileName = "";
            LogoFilename = "";
        }
        public string ArchiveFolder { get; set; }
        public string FileName { get; set; }
        public string LogoFilename { get; set; }
        public bool ParseValuesAsText { get; set; }

        /// <summary>
        /// The boolean is stored as its ToString text, True or False.
        /// </summary>
        public XmlElement SaveToXml(XmlDocument xml)
        {
            var xnFolder = xml.CreateElement("ArchiveXlsSettings");
            SaveValueToXml(xml, xnFolder, ArchiveFolder, "ArchiveFolder");
            SaveValueToXml(xml, xnFolder, FileName, "FileName");
            SaveValueToXml(xml, xnFolder, LogoFilename, "LogoFilename");
            SaveValueToXml(xml, xnFolder, ParseValuesAsText.ToString(), "ParseValuesAsText");
            return xnFolder;
        }

        /// <summary>
        /// Fills this instance in place and returns it; optional is passed to SettingsLoader for
        /// every value.
        /// </summary>
        public ArchiveXlsSettings LoadFromXml(XmlNode xnMain, bool optional)
        {
            ArchiveFolder = SettingsLoader.LoadString(xnMain, "ArchiveFolder", optional);
            FileName = SettingsLoader.LoadString(xnMain, "FileName", optional);
            LogoFilename = SettingsLoader.LoadString(xnMain, "LogoFilename", optional);
            ParseValuesAsText = SettingsLoader.LoadBoolean(xnMain, "ParseValuesAsText", optional);

            return this;
        }

        private void SaveValueToXml(XmlDocument xml, XmlElement xnFolder, string propValue, string propName)
        {
            var xn = xml.CreateElement(propName);
            xn.InnerText = propValue;
            xnFolder.AppendChild(xn);
        }
        /// <summary>
        /// Collects every problem instead of stopping at the first. An empty folder produces both
        /// Folder not set and Export folder does not exist, because Directory.Exists is false for
        /// an empty string. An empty logo path behaves the same way.
        /// </summary>
        public virtual List<ValidateResult> Validate()
        {
            List<ValidateResult> validateResults = new List<ValidateResult>();
            if (String.IsNullOrEmpty(ArchiveFolder))
            {
                validateResults.Add(new ValidateResult("XLSFiles: Folder not set"));
            }
            if (String.IsNullOrEmpty(FileName))
            {
                validateResults.Add(new ValidateResult("XLSFiles: Filename not set"));
            }
            if (String.IsNullOrEmpty(LogoFilename))
            {
                validateResults.Add(new ValidateResult("XLSFiles: Logo filename not set"));
            }
            // Values containing '{' skip the disk check. For the folder, the exporter resolves
            // such text through the field populator before use.
            if (!ArchiveFolder.Contains('{') && !Directory.Exists(ArchiveFolder))
            {
                validateResults.Add(new ValidateResult("XLSFiles: Export folder does not exist"));
            }
            if (!LogoFilename.Contains('{') && !File.Exists(LogoFilename))
            {
                validateResults.Add(new ValidateResult("XLSFiles: Logofile does not exist"));
            }
            return validateResults;
        }

        /// <summary>
        /// Only the three strings pass through the migration; ParseValuesAsText is kept as it is.
        /// </summary>
        public virtual void Migrate(ConfigMigration migration)
        {
            ArchiveFolder = migration.Migrate(ArchiveFolder);
            FileName = migration.Migrate(FileName);
            LogoFilename = migration.Migrate(LogoFilename);
        }
    }
}
