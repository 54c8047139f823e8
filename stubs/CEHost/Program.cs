// Stand-in for the document-workflow host program, which can't be had here: it loads a settings
// profile and a document process from files and runs the activity on them, as the host does.
// Usage: CEHost SETTINGS.xml PROCESS.json [preview]
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Xml;
using CEActExtInfoExport;
using CEActExtInfoExport.Settings;
using CECommon;
using CECommon.Forms;

namespace CEHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                var xml = new XmlDocument();
                xml.Load(args[0]);
                var settings = new ExtInfoExportSettings();
                settings.LoadFromXml(xml.DocumentElement, true);
                var results = settings.Validate();
                results.ForEach(result => Console.WriteLine(result.Message));
                if (results.Count > 0)
                {
                    return 1;
                }
                var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
                var process = JsonSerializer.Deserialize<DocumentProcess>(File.ReadAllText(args[1]), options);
                using var exporter = new ExtInfoExporter(new ConsoleProgress(), process.ProcessId, CancellationToken.None);
                if (args.Length > 2 && args[2] == "preview")
                {
                    exporter.FieldPop = new FieldPopulator();
                    Console.WriteLine(exporter.CreateExcelFile(process, settings, null, true, false));
                }
                else
                {
                    exporter.Execute(process, settings, new FieldPopulator());
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }

        // Reports at once, on this thread: Progress<T> reports later, on another one.
        private class ConsoleProgress : IProgress<ProgressMessage>
        {
            public void Report(ProgressMessage value)
            {
                Console.WriteLine(value.Message);
            }
        }
    }
}
