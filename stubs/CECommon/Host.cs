// Stand-ins for what the document-workflow host hands the activity: its document process and its
// field populator. The host's database is not here: ExtInfos stands in for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CECommon.Interfaces;
using CECommon.Structures;

namespace CECommon
{
    public class DocumentProcess : IDocumentProcess
    {
        public int ProcessId { get; set; }
        public string ProcessTagDescription { get; set; } = "";
        public List<WorkflowDocument> AllExportDocuments { get; set; } = new List<WorkflowDocument>();
        public List<WorkflowDocument> AllExportDocumentsExcluded { get; set; } = new List<WorkflowDocument>();
        public List<WorkflowDocument> Attachments { get; set; } = new List<WorkflowDocument>();
        public List<ExtInfo> ExtInfos { get; set; } = new List<ExtInfo>();

        public void UpdateExtInfoDb(List<string> tags, object context, int validConfLevel)
        {
        }

        public List<ExtInfo> GetExtInfoList(bool includeAll, object context)
        {
            return ExtInfos;
        }
    }

    // Replaces each {Name} with the value of the process's public property Name; unknown names stay.
    public class FieldPopulator : IFieldPopulator
    {
        public string ConvertText(string text, IDocumentProcess docProcess)
        {
            return Populate(text, docProcess, value => value);
        }

        public string ConvertPath(string text, IDocumentProcess docProcess)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            return Populate(text, docProcess, value => new string(value.Select(c => invalid.Contains(c) ? '_' : c).ToArray()));
        }

        private static string Populate(string text, IDocumentProcess docProcess, Func<string, string> clean)
        {
            return Regex.Replace(text, @"\{(\w+)\}", match =>
            {
                var property = docProcess.GetType().GetProperty(match.Groups[1].Value);
                return property == null ? match.Value : clean(Convert.ToString(property.GetValue(docProcess)));
            });
        }
    }
}
