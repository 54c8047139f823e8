/*
 * Top-level settings profile for the export activity. It wraps one ArchiveXlsSettings and the
 * Overwrite flag, and routes XML save and load, validation and migration to the base profile and
 * the nested settings.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CECommon;
using CECommon.Forms;
using CECommon.Interfaces;
using CECommon.Settings;

namespace CEActExtInfoExport.Settings
{
    [Serializable]
    public class ExtInfoExportSettings : SettingsProfile, IValidate, IMigrate
    {
        /// <summary>
        /// The nested settings always exist after construction, so LoadFromXml fills an existing
        /// object instead of replacing it.
        /// </summary>
        public ExtInfoExportSettings()
        {
            ArchiveXlsSettings = new ArchiveXlsSettings();
        }

        public ArchiveXlsSettings ArchiveXlsSettings { get; set; }
        public bool Overwrite { get; set; }

        /// <summary>
        /// The element is named after the full type name. Base fields come first, then the nested
        /// ArchiveXlsSettings element, then Overwrite as True or False.
        /// </summary>
        public override XmlElement SaveToXml(XmlDocument xml)
        {
            var xn = xml.CreateElement(this.GetType().FullName);
            xn = SaveBaseToXml(xml, xn);
            var xnFolder = ArchiveXlsSettings.SaveToXml(xml);
            xn.AppendChild(xnFolder);

            XmlElement xnOverwrite = xml.CreateElement("Overwrite");
            xnOverwrite.InnerText = Overwrite.ToString();
            xn.AppendChild(xnOverwrite);

            return xn;
        }

        public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            LoadBaseToXml(xnMain);

            // The nested node is looked up as a direct child named ArchiveXlsSettings, matching
            // what SaveToXml writes.
            ArchiveXlsSettings.LoadFromXml(xnMain.SelectSingleNode("ArchiveXlsSettings"), optional);
            this.Overwrite = SettingsLoader.LoadBoolean(xnMain, "Overwrite", optional);

            return this;
        }

        /// <summary>
        /// Only the nested settings are checked; Overwrite is a plain flag with nothing to
        /// validate.
        /// </summary>
        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> validateResults = new List<ValidateResult>();
            validateResults.AddRange(ArchiveXlsSettings.Validate());
            return validateResults;
        }

        public override void Migrate(ConfigMigration migration)
        {
            ArchiveXlsSettings.Migrate(migration);
        }
    }
}
