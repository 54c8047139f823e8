// Stand-in for CECommon, the SDK of the document-workflow host, which can't be had here:
// only the types and members that CEActExtInfoExport uses.
using System;
using System.Collections.Generic;
using System.Xml;
using CECommon.Forms;
using CECommon.Settings;
using CECommon.Structures;

namespace CECommon
{
    public class ValidateResult
    {
        public ValidateResult(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public static class SettingsLoader
    {
        public static string LoadString(XmlNode node, string name, bool optional)
        {
            XmlNode child = node?.SelectSingleNode(name);
            if (child != null)
            {
                return child.InnerText;
            }
            if (optional)
            {
                return "";
            }
            throw new Exception($"Setting '{name}' is missing");
        }

        public static bool LoadBoolean(XmlNode node, string name, bool optional)
        {
            string text = LoadString(node, name, optional);
            return text != "" && bool.Parse(text);
        }
    }

    public class ConfigMigration
    {
        private readonly (string OldText, string NewText)[] replacements;

        public ConfigMigration(params (string OldText, string NewText)[] replacements)
        {
            this.replacements = replacements;
        }

        public string Migrate(string value)
        {
            foreach (var replacement in replacements)
            {
                value = value.Replace(replacement.OldText, replacement.NewText);
            }
            return value;
        }
    }
}

namespace CECommon.Forms
{
    public enum ProgressTypes
    {
        ProcessLog
    }

    public class ProgressMessage
    {
        public ProgressMessage(string message, int processId, ProgressTypes type)
        {
            Message = message;
            ProcessId = processId;
            Type = type;
        }

        public string Message { get; }
        public int ProcessId { get; }
        public ProgressTypes Type { get; }
    }
}

namespace CECommon.Interfaces
{
    public interface IActivity
    {
        bool Execute(IDocumentProcess docProcess, SettingsProfile baseSettings, IFieldPopulator pop);
    }

    public interface IFieldPopulator
    {
        string ConvertText(string text, IDocumentProcess docProcess);
        string ConvertPath(string text, IDocumentProcess docProcess);
    }

    public interface IDocumentProcess
    {
        List<WorkflowDocument> AllExportDocuments { get; }
        List<WorkflowDocument> AllExportDocumentsExcluded { get; }
        List<WorkflowDocument> Attachments { get; }
        string ProcessTagDescription { get; }
        void UpdateExtInfoDb(List<string> tags, object context, int validConfLevel);
        List<ExtInfo> GetExtInfoList(bool includeAll, object context);
    }

    public interface IValidate
    {
        List<ValidateResult> Validate();
    }

    public interface IMigrate
    {
        void Migrate(ConfigMigration migration);
    }
}

namespace CECommon.Structures
{
    public enum OriginTypes
    {
        Document,
        DocumentRestored,
        Attachment
    }

    public class WorkflowDocument
    {
        public int DocumentId { get; set; }
        public OriginTypes OriginType { get; set; }
        public bool IsSelectedForBulkOperation { get; set; }
        public List<WorkflowDocument> ExportDocuments { get; set; } = new List<WorkflowDocument>();
        public List<string> DocumentTags { get; set; } = new List<string>();
    }

    public class ExtInfo
    {
        public int ProcessId { get; set; }
        public int DocumentId { get; set; }
        public string FileName { get; set; }
        public string UserFileName { get; set; }
        public string RemovalGrounds { get; set; } = "";
        public string Note { get; set; }
        public int? DuplicatesCount { get; set; }
        public int? PageCount1 { get; set; }
        public int? PageCount2 { get; set; }
        public DateTime? DateReceived { get; set; }
        public bool? Deleted { get; set; }
        public bool? Ignored { get; set; }
    }
}

namespace CECommon.Settings
{
    public interface ISettingsObject
    {
        XmlElement SaveToXml(XmlDocument xml);
        ISettingsObject LoadFromXml(XmlNode xnMain, bool optional);
    }

    [Serializable]
    public abstract class SettingsProfile : ISettingsObject
    {
        public abstract XmlElement SaveToXml(XmlDocument xml);
        public abstract ISettingsObject LoadFromXml(XmlNode xnMain, bool optional);

        public virtual List<ValidateResult> Validate()
        {
            return new List<ValidateResult>();
        }

        public virtual void Migrate(ConfigMigration migration)
        {
        }

        // The host's base profile keeps settings of its own; here it keeps none.
        protected XmlElement SaveBaseToXml(XmlDocument xml, XmlElement xn)
        {
            return xn;
        }

        protected void LoadBaseToXml(XmlNode xnMain)
        {
        }
    }
}
