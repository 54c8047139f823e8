/*
 * Runs ExtInfoExporter against the stub DocumentProcess and FieldPopulator, then reopens the
 * written workbook with ClosedXML to check its cells. Each test gets its own temporary folder,
 * which Dispose deletes, and Settings points the archive folder into it with placeholders for the
 * populator to fill. The three tests cover the full Execute run, the preview path through
 * CreateExcelFile, and what the Overwrite setting does when the target file already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CEActExtInfoExport;
using CEActExtInfoExport.Settings;
using CECommon;
using CECommon.Forms;
using CECommon.Structures;
using ClosedXML.Excel;
using Xunit;

namespace CEActExtInfoExport.Tests
{
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and calls Dispose after it, so every test gets
        /// a fresh folder under the temp path and no run sees another run's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // A test that fails before anything is written leaves no folder, hence the check; the
            // recursive delete also removes the archive subfolders.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Every info belongs to process 7, the same id that the exporter and the test processes
        /// get; Deleted and Ignored are false rather than null unless a test asks for them.
        /// </summary>
        private static ExtInfo Info(int documentId, string fileName, bool deleted = false, bool ignored = false)
        {
            return new ExtInfo { ProcessId = 7, DocumentId = documentId, FileName = fileName, Deleted = deleted, Ignored = ignored };
        }

        private ExtInfoExportSettings Settings(bool overwrite = false)
        {
            var settings = new ExtInfoExportSettings { Overwrite = overwrite };
            // The folder ends in a placeholder so the tests can see how the populator's value
            // lands in the path; the expected paths below show it resolving, with {ProcessId} in
            // the file name, to names such as 'Case A_B' and 'Inventaris 7'.
            settings.ArchiveXlsSettings.ArchiveFolder = Path.Combine(folder, "{ProcessTagDescription}");
            settings.ArchiveXlsSettings.FileName = "Inventaris {ProcessId}";
            return settings;
        }

        private static ExtInfoExporter Exporter()
        {
            // A Progress with no handler drops every report; 7 matches the ProcessId of the test
            // processes.
            return new ExtInfoExporter(new Progress<ProgressMessage>(), 7, CancellationToken.None);
        }

        private static List<string> Column(IXLWorksheet sheet, string column)
        {
            // Reads one column from row 3 down to the sheet's last used row as displayed text, so
            // expected values are strings such as "00001"; starting at row 3 means the assertions
            // ignore whatever the first two rows hold.
            return sheet.Range($"{column}3:{column}{sheet.LastRowUsed().RowNumber()}").Cells().Select(c => c.GetFormattedString()).ToList();
        }

        [Fact]
        public void ExecuteWritesTheInventoryListSortedByDocumentNumber()
        {
            // The two tags on document 11 are what column M must show, joined as "a,b".
            var tagged = new WorkflowDocument { DocumentId = 11, DocumentTags = { "a", "b" } };
            var process = new DocumentProcess
            {
                ProcessId = 7,
                ProcessTagDescription = "Case A/B",
                AllExportDocuments = { tagged, new WorkflowDocument { DocumentId = 12 }, new WorkflowDocument { DocumentId = 13 }, new WorkflowDocument { DocumentId = 14 } },
                ExtInfos = { Info(14, "ignored.pdf", ignored: true), Info(13, "deleted.pdf", deleted: true), Info(12, "two.pdf"), Info(11, "x;y.pdf") }
            };

            Assert.True(Exporter().Execute(process, Settings(), new FieldPopulator()));

            // The '/' in the tag description becomes '_' in the folder name, as
            // FieldPopulator.ConvertPath does to substituted values; '.xlsx' is added to the
            // configured file name.
            string path = Path.Combine(folder, "Case A_B", "Inventaris 7.xlsx");
            using var book = new XLWorkbook(path);
            var sheet = book.Worksheet("Inventarislijst");
            // Column N holds the sort key: the two plain documents get 1 and 2, and the deleted
            // and ignored ones get larger keys, which keeps them after the numbered rows.
            Assert.Equal(new[] { "1", "2", "8000003", "9000004" }, Column(sheet, "N"));
            // Only rows that are neither deleted nor ignored get a five-digit number; the other
            // two are left blank.
            Assert.Equal(new[] { "00001", "00002", "", "" }, Column(sheet, "B"));
            // The ';' in x;y.pdf is expected to appear as ',' in the sheet.
            Assert.Equal(new[] { "x,y.pdf", "two.pdf", "deleted.pdf", "ignored.pdf" }, Column(sheet, "C"));
            // G flags Ignored and H flags Deleted, each as Ja or Nee.
            Assert.Equal(new[] { "Nee", "Nee", "Nee", "Ja" }, Column(sheet, "G"));
            Assert.Equal(new[] { "Nee", "Nee", "Ja", "Nee" }, Column(sheet, "H"));
            Assert.Equal(new[] { "a,b", "", "", "" }, Column(sheet, "M"));
            Assert.True(sheet.Column("N").IsHidden);
        }

        [Fact]
        public void PreviewListsOnlySelectedExportDocumentsOfAttachments()
        {
            // The attachment list mixes an item of origin Document with one of origin Attachment;
            // only the latter's selected export documents (3 and 4) are expected, so document 1
            // and the unselected document 5 must drop out.
            var attachment = new WorkflowDocument { OriginType = OriginTypes.Attachment };
            attachment.ExportDocuments.AddRange(new[]
            {
                new WorkflowDocument { DocumentId = 3, IsSelectedForBulkOperation = true },
                new WorkflowDocument { DocumentId = 4, IsSelectedForBulkOperation = true },
                new WorkflowDocument { DocumentId = 5 }
            });
            var document = new WorkflowDocument { OriginType = OriginTypes.Document };
            document.ExportDocuments.Add(new WorkflowDocument { DocumentId = 1, IsSelectedForBulkOperation = true });
            var process = new DocumentProcess
            {
                ProcessId = 7,
                Attachments = { document, attachment },
                ExtInfos = { Info(1, "document.pdf"), Info(5, "unselected.pdf"), Info(4, "deleted.pdf", deleted: true), Info(3, "selected.pdf") }
            };
            var exporter = Exporter();
            // CreateExcelFile is called directly here, so FieldPop is set by hand first, as CEHost
            // does in preview mode.
            exporter.FieldPop = new FieldPopulator();

            // This passes a null context, with selection on and a non-final file; the returned
            // path is opened straight away.
            string path = exporter.CreateExcelFile(process, Settings(), null, useSelection: true, isFinal: false);

            using var book = new XLWorkbook(path);
            var sheet = book.Worksheet(1);
            Assert.Equal(new[] { "selected.pdf", "deleted.pdf" }, Column(sheet, "C"));
            // In this non-final list the deleted row is still numbered, with a Del_ prefix, unlike
            // the blank it gets in the Execute test.
            Assert.Equal(new[] { "00001", "Del_00002" }, Column(sheet, "B"));
        }

        [Fact]
        public void ExistingFileIsReplacedOnlyWhenOverwriteIsOn()
        {
            var process = new DocumentProcess { ProcessId = 7, ProcessTagDescription = "Case", ExtInfos = { Info(1, "one.pdf") } };
            string path = Path.Combine(folder, "Case", "Inventaris 7.xlsx");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Puts a file that is not a workbook where the export will write, to see whether it
            // gets replaced.
            File.WriteAllText(path, "old");

            // Assert.Throws needs the exact type Exception; the old content must survive the
            // failed run.
            var error = Assert.Throws<Exception>(() => Exporter().Execute(process, Settings(), new FieldPopulator()));
            Assert.StartsWith("Error creating XLS file", error.Message);
            Assert.Equal("old", File.ReadAllText(path));

            // With Overwrite on, the same run replaces the file with a real workbook holding the
            // one row.
            Exporter().Execute(process, Settings(overwrite: true), new FieldPopulator());
            using var book = new XLWorkbook(path);
            Assert.Equal(new[] { "one.pdf" }, Column(book.Worksheet(1), "C"));
        }
    }
}
