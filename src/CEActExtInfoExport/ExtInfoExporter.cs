/*
 * Builds an .xlsx inventory workbook for a document process. It resolves the target folder and
 * file name through the field populator, turns each ExtInfo record into a DataTable row, and
 * imports that table below a styled title row and a header row. It then sorts the rows by a hidden
 * key column and saves the file. Execute is the activity entry point: it stores the populator in
 * FieldPop, which CreateExcelFile needs, and goes through ArchiveBatch, which runs the final
 * export and rewraps any failure. CreateExcelFile can also be called directly for a preview with
 * isFinal false, optionally limited to documents selected for bulk operations.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Aspose.Cells;
using Aspose.Cells.Tables;
using CECommon;
using CECommon.Forms;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActExtInfoExport.Settings;

namespace CEActExtInfoExport
{
    public class ExtInfoExporter : IActivity, IDisposable
    {
        /// <summary>
        /// Progress sink used for every log message in CreateExcelFile; each message is tagged with
        /// processId.
        /// </summary>
        protected IProgress<ProgressMessage> progress;
        protected int processId;
        protected CancellationToken ct;

        public IFieldPopulator FieldPop { get; set; }

        /// <summary>
        /// Stores the reporting context only. FieldPop is not set here, so a caller that skips
        /// Execute must assign it before calling CreateExcelFile.
        /// </summary>
        public ExtInfoExporter(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
            this.progress = progress;
            this.processId = processId;
            this.ct = ct;
        }
        /// <summary>
        /// Sets FieldPop first because CreateExcelFile resolves paths through it. The settings are
        /// cast with as, so a profile of another type arrives as null and fails inside
        /// ArchiveBatch, where it is rethrown with the folder message. Returns true whenever no
        /// exception escapes.
        /// </summary>
        public bool Execute(IDocumentProcess docProcess, CECommon.Settings.SettingsProfile baseSettings, IFieldPopulator pop)
        {
            FieldPop = pop;
            var archiveSettings = baseSettings as ExtInfoExportSettings;
            ArchiveBatch(docProcess, archiveSettings);
            return true;
        }

        /// <summary>
        /// Runs a final export with no context and no selection filtering. Any exception, including
        /// a refused overwrite, is replaced by a new Exception whose message carries the original
        /// message text.
        /// </summary>
        protected void ArchiveBatch(IDocumentProcess docProcess, ExtInfoExportSettings archiveSettings)
        {
            string archivePath = "";
            try
            {
                archivePath = CreateExcelFile(docProcess, archiveSettings, null);
            }
            catch(Exception e)
            {
                throw new Exception($"Error creating XLS file in folder '{archivePath}'. Please make sure the folder is reachable and has a unique name or overwriting is enabled." +
                    $"\n\nDetails: {e.Message}");
            }
        }
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the full path of the saved workbook. isFinal chooses between all export
        /// documents and a preview built from attachments, and useSelection only has an effect in
        /// preview. context goes to both the ext-info update and the lookup; validConfLevel goes to
        /// the update only.
        /// </summary>
        public string CreateExcelFile(IDocumentProcess docProcess, ExtInfoExportSettings archiveSettings, object context, bool useSelection = false, bool isFinal = true, int validConfLevel = -1)
        {
            string folder =  string.Empty;
            // ParseValuesAsText picks ConvertText over ConvertPath for both the folder and the
            // file name, so the two are always resolved the same way.
            if (archiveSettings.ArchiveXlsSettings.ParseValuesAsText)
            {
                folder = FieldPop.ConvertText(archiveSettings.ArchiveXlsSettings.ArchiveFolder, docProcess);
            }
            else
            {
                folder = FieldPop.ConvertPath(archiveSettings.ArchiveXlsSettings.ArchiveFolder, docProcess);
            }
            progress.Report(new ProgressMessage($"Folder: {folder}", processId, ProgressTypes.ProcessLog));
            // CreateDirectory also creates any missing parent folders, so a resolved nested path
            // needs no pre-existing parents.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            string filename = archiveSettings.ArchiveXlsSettings.ParseValuesAsText ?
                FieldPop.ConvertText(archiveSettings.ArchiveXlsSettings.FileName, docProcess) :
                FieldPop.ConvertPath(archiveSettings.ArchiveXlsSettings.FileName, docProcess);
            // The resolved name always gets .xlsx appended. For example, a resolved name report in
            // the resolved folder becomes folder\report.xlsx.
            filename = Path.Combine(folder, filename + ".xlsx");
            progress.Report(new ProgressMessage($"Filename: {filename}", processId, ProgressTypes.ProcessLog));
            // Called before the ext-info list is read below, with the same context.
            docProcess.UpdateExtInfoDb(new List<string>() { "Ignore"}, context, validConfLevel);
            List<WorkflowDocument> docs = null;
            if (isFinal)
            {
                docs = docProcess.AllExportDocuments;
            }
            else
            {
                //preview
                docs = new List<WorkflowDocument>();
                // Preview uses the export documents of attachments whose origin is neither
                // Document nor DocumentRestored. These are flattened into one list, and the order
                // of that list gives the document numbers below.
                IEnumerable<WorkflowDocument> attachments = docProcess.Attachments.Where(p => p.OriginType != OriginTypes.DocumentRestored && p.OriginType != OriginTypes.Document);
                foreach(WorkflowDocument doc in attachments)
                {
                    docs.AddRange(doc.ExportDocuments);
                }
            }
            List<ExtInfo> extInfoList = docProcess.GetExtInfoList(true, context);
            // Column order is positional: the row[n] indexes below and the sheet columns A to N
            // both depend on it. Inserting a column shifts every index, including the hidden sort
            // column.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("ProcessId", typeof(int));
            dataTable.Columns.Add("Document nummer");
            dataTable.Columns.Add("Bestandsnaam import");
            dataTable.Columns.Add("Bestandsnaam export");
            dataTable.Columns.Add("Duplicaten", typeof(int));
            dataTable.Columns.Add("Weigeringsgrond");
            dataTable.Columns.Add("Uitval ja/nee");
            dataTable.Columns.Add("Document verwijderd ja/nee");
            dataTable.Columns.Add("Aantal pagina's voor", typeof(int));
            dataTable.Columns.Add("Aantal pagina's na", typeof(int));
            dataTable.Columns.Add("Creatiedatum bestand");
            dataTable.Columns.Add("Document notitie");
            dataTable.Columns.Add("Tags");
            // Index 13 (sheet column N) holds only the sort key. The sheet is sorted on it, the
            // column is then hidden, and it is left outside the table object.
            dataTable.Columns.Add("Document nummer sortering", typeof(long));
            var row = dataTable.NewRow();
            int index = 1;
            // Selection filtering applies only when three things hold: useSelection is set, the
            // export is a preview, and at least one document in docs is selected. If no document
            // is selected, every record is exported.
            bool anyDocSelected = docs.Any(d => d.IsSelectedForBulkOperation);
            if (!useSelection)
            {
                anyDocSelected = false;
            }
            foreach (var extInfo in extInfoList)
            {
                // Records whose document is not among docs fall back to the excluded export
                // documents. doc can still be null, which only affects selection filtering and
                // tags.
                var doc = docs.FirstOrDefault(d => d.DocumentId == extInfo.DocumentId);
                if (doc == null)
                {
                    doc = docProcess.AllExportDocumentsExcluded.FirstOrDefault(p => p.DocumentId == extInfo.DocumentId);
                }
                // With filtering on, a record is dropped when its document was not found or is not
                // selected.
                if (anyDocSelected && isFinal == false && (doc == null || !doc.IsSelectedForBulkOperation))
                {
                    continue;
                }
                row = dataTable.NewRow(); //make sure row is always a new row
                // Ignored records get no document number, date, note or tags, and are marked Ja in
                // the Uitval ja/nee column.
                if (extInfo.Ignored == true)
                {
                    // FindIndex returns -1 when the document is not in docs, which gives a sort
                    // key of 9000000. The key only orders rows within the ignored block.
                    int rowIndex = docs.FindIndex(p => p.DocumentId == extInfo.DocumentId);
                    row[0] = extInfo.ProcessId;
                    row[2] = extInfo.FileName.Replace(";", ",");
                    row[3] = extInfo.FileName.Replace(";", ",");
                    row[4] = extInfo.DuplicatesCount ?? 0;
                    row[6] = "Ja";
                    row[7] = "Nee";
                    row[8] = extInfo.PageCount1 ?? 0;
                    row[9] = extInfo.PageCount2 ?? 0;
                    row[13] = 9000001 + rowIndex;
                }
                else
                {
                    int rowIndex = docs.FindIndex(p => p.DocumentId == extInfo.DocumentId);
                    // Document numbers are 1-based and zero-padded to five digits: the third
                    // document (rowIndex 2) becomes 00003, and a document missing from docs gets
                    // 00000. Numbers follow the position in docs, so they can have gaps when
                    // records are skipped or ignored.
                    string docIndex = (rowIndex + 1).ToString("D5");
                    if (extInfo.Deleted == true)
                    {
                        row[0] = extInfo.ProcessId;
                        // Deleted records show numbers like Del_00003 only in preview; the final
                        // export leaves the number blank.
                        row[1] = isFinal == true ? "" : $"Del_{docIndex}";
                        row[2] = extInfo.FileName.Replace(";", ",");
                        // The export name is the user-chosen name when set, otherwise the import
                        // name. Semicolons become commas in both name columns.
                        row[3] = extInfo.UserFileName == null ? extInfo.FileName.Replace(";", ",") : extInfo.UserFileName.Replace(";", ",");
                        row[4] = extInfo.DuplicatesCount ?? 0;
                        row[6] = "Nee";
                        row[7] = "Ja"; //document verwijderd
                        row[8] = extInfo.PageCount1 ?? 0;
                        row[9] = extInfo.PageCount2 ?? 0;
                        row[10] = extInfo.DateReceived;
                        row[11] = extInfo.Note;
                        // The sort key ranges keep three blocks in order: normal rows start at 1,
                        // deleted rows at 8000001 and ignored rows at 9000001. For example,
                        // rowIndex 2 gives 3, 8000003 or 9000003. The blocks stay separate while
                        // docs has fewer than 8000000 entries.
                        row[13] = 8000001 + rowIndex;
                    }
                    else
                    {
                        row[0] = extInfo.ProcessId;
                        row[1] = docIndex;
                        row[2] = extInfo.FileName.Replace(";", ",");
                        row[3] = extInfo.UserFileName == null ? extInfo.FileName.Replace(";", ",") : extInfo.UserFileName.Replace(";", ",");
                        row[4] = extInfo.DuplicatesCount ?? 0;
                        // RemovalGrounds separators become a comma plus a space, so a;b shows as
                        // a, b.
                        row[5] = extInfo.RemovalGrounds.Replace(";", ", ");
                        row[6] = "Nee";
                        row[7] = "Nee";
                        row[8] = extInfo.PageCount1 ?? 0;
                        row[9] = extInfo.PageCount2 ?? 0;
                        row[10] = extInfo.DateReceived;
                        row[11] = extInfo.Note;
                        row[13] = rowIndex + 1;
                    }
                    // Tags are written for deleted and normal rows only, comma-joined, and only
                    // when the document was found.
                    if (doc != null && doc.DocumentTags.Count > 0)
                    {
                        row[12] = string.Join(',', doc.DocumentTags);
                    }
                }
                dataTable.Rows.Add(row);
                // index ends as the number of added rows plus one. The sort area and the table end
                // cell below rely on that offset.
                index++;
            }
            progress.Report(new ProgressMessage($"Number of files: {(index-1)}", processId, ProgressTypes.ProcessLog));
            progress.Report(new ProgressMessage("Creating Workbook", processId, ProgressTypes.ProcessLog));
            Workbook workbook = new Workbook();
            workbook.BuiltInDocumentProperties.Title = "Inventarislijst";
            workbook.BuiltInDocumentProperties.Subject = docProcess.ProcessTagDescription;
            workbook.BuiltInDocumentProperties.Author = "Contoso Archive Services";
            Style defaultStyle = workbook.CreateStyle();
            defaultStyle.Font.Name = "Calibri";
            defaultStyle.Font.Size = 11;
            defaultStyle.VerticalAlignment = TextAlignmentType.Center;
            defaultStyle.HorizontalAlignment = TextAlignmentType.Left;
            workbook.DefaultStyle = defaultStyle;

            Worksheet worksheet = workbook.Worksheets[0];
            worksheet.Name = "Inventarislijst";
            // Zero-based row 0 is the title band; its height leaves room for the logo placed at
            // the top-left.
            worksheet.Cells.SetRowHeight(0, 60.0);
            //first row
            var style = worksheet.Cells["A1"].GetStyle();
            style.Pattern = BackgroundType.Solid;
            style.ForegroundColor = System.Drawing.Color.LightGray;
            style.Font.IsBold = true;
            style.Font.Size = 22;
            // The title style is applied from A1 to M1, the visible width of the table; the hidden
            // column N is not styled.
            worksheet.Cells["A1"].SetStyle(style);
            worksheet.Cells["B1"].SetStyle(style);
            worksheet.Cells["C1"].SetStyle(style);
            worksheet.Cells["D1"].SetStyle(style);
            worksheet.Cells["E1"].SetStyle(style);
            worksheet.Cells["F1"].SetStyle(style);
            worksheet.Cells["G1"].SetStyle(style);
            worksheet.Cells["H1"].SetStyle(style);
            worksheet.Cells["I1"].SetStyle(style);
            worksheet.Cells["J1"].SetStyle(style);
            worksheet.Cells["K1"].SetStyle(style);
            worksheet.Cells["L1"].SetStyle(style);
            worksheet.Cells["M1"].SetStyle(style);

            // Add Logo file
            string logoFile = archiveSettings.ArchiveXlsSettings.LogoFilename;
            if (!string.IsNullOrWhiteSpace(logoFile) && File.Exists(logoFile))
            {
                // Pictures[0] is the logo just added, since the workbook is new. A blank or
                // missing logo path leaves the title band without an image.
                worksheet.Pictures.Add(0, 0, logoFile);
                worksheet.Pictures[0].Width = 200;
                worksheet.Pictures[0].Height = 65;
                worksheet.Pictures[0].Top = 8;
                worksheet.Pictures[0].Left = 10;
            }
            worksheet.Cells["C1"].PutValue("Inventarislijst");

            // Import the DataTable for Cells A2
            progress.Report(new ProgressMessage("Formatting Workbook", processId, ProgressTypes.ProcessLog));
            ImportTableOptions importOptions = new ImportTableOptions();
            importOptions.IsFieldNameShown = false;
            // Data is imported from zero-based row 2 (sheet row 3) without field names. That
            // leaves sheet row 2 for the headers written by hand below.
            worksheet.Cells.ImportData(dataTable, 2, 0, importOptions);

            //second row
            worksheet.Cells["A2"].PutValue("ProcessId");
            // Headers are written into sheet row 2 after the import. N2 is labelled but not
            // styled, because column N ends up hidden.
            worksheet.Cells["B2"].PutValue("Document nummer");
            worksheet.Cells["C2"].PutValue("Bestandsnaam import");
            worksheet.Cells["D2"].PutValue("Bestandsnaam export");
            worksheet.Cells["E2"].PutValue("Duplicaten");
            worksheet.Cells["F2"].PutValue("Weigeringsgrond");
            worksheet.Cells["G2"].PutValue("Uitval ja/nee");
            worksheet.Cells["H2"].PutValue("Document verwijderd ja/nee");
            worksheet.Cells["I2"].PutValue("Aantal pagina's voor");
            worksheet.Cells["J2"].PutValue("Aantal pagina's na");
            worksheet.Cells["K2"].PutValue("Creatiedatum bestand");
            worksheet.Cells["L2"].PutValue("Document notitie");
            worksheet.Cells["M2"].PutValue("Tags");
            worksheet.Cells["N2"].PutValue("Document nummer sortering");

            var style2 = worksheet.Cells["A2"].GetStyle();
            style2.Pattern = BackgroundType.Solid;
            style2.ForegroundColor = System.Drawing.Color.Black;
            style2.Font.Color = System.Drawing.Color.White;
            style2.Font.IsBold = true;
            worksheet.Cells["A2"].SetStyle(style2); //ProcessId
            worksheet.Cells["B2"].SetStyle(style2); //Document nummer
            worksheet.Cells["C2"].SetStyle(style2); //Bestandsnaam import
            worksheet.Cells["D2"].SetStyle(style2); //Bestandsnaam export (user)
            worksheet.Cells["E2"].SetStyle(style2); //Duplicaten
            worksheet.Cells["F2"].SetStyle(style2); //Weigeringsgrond
            worksheet.Cells["G2"].SetStyle(style2); //Uitval ja/nee
            worksheet.Cells["H2"].SetStyle(style2); //Document verwijderd ja/nee
            worksheet.Cells["I2"].SetStyle(style2); //Aantal pagina's voor
            worksheet.Cells["J2"].SetStyle(style2); //Aantal pagina's na
            worksheet.Cells["K2"].SetStyle(style2); //Creatiedatum bestand
            worksheet.Cells["L2"].SetStyle(style2); //Document notitie
            worksheet.Cells["M2"].SetStyle(style2); //Document tags

            progress.Report(new ProgressMessage("Sorting the data", processId, ProgressTypes.ProcessLog));
            var dataSorter = workbook.DataSorter;
            dataSorter.Order1 = Aspose.Cells.SortOrder.Ascending;
            dataSorter.Key1 = 13; //sort on column nr 14, via get no 13 -zero based- a hidden column!
            // The sort covers only the data rows, from zero-based row 2 to index, across columns A
            // to N so the key column moves with its row. For three rows, index is 4, so rows 2 to
            // 4 are sorted.
            var cellArea = new CellArea();
            cellArea.StartRow = 2;
            cellArea.StartColumn = 0;
            cellArea.EndRow = index;
            cellArea.EndColumn = 13; //index for hidden column
            dataSorter.Sort(worksheet.Cells, cellArea);
            
            // After this increment, index is the 1-based sheet row of the last data row. Three
            // rows give M5, so the table spans header row 2 and data rows 3 to 5.
            index++;
            string endCell = "M" + index.ToString();
            // The table ends at column M, keeping the sort key column outside it.
            ListObject list = worksheet.ListObjects[worksheet.ListObjects.Add("A2", endCell, true)];
            list.TableStyleType = TableStyleType.None;
            
            worksheet.AutoFitColumns();
            // Column 13 (N) is hidden after autofit; the sorted keys stay in the saved file.
            worksheet.Cells.HideColumn(13);

            progress.Report(new ProgressMessage("Saving the Workbook", processId, ProgressTypes.ProcessLog));

            // The existence check happens only after the workbook is built. Without Overwrite the
            // export fails here, and ArchiveBatch rewraps the message.
            if (File.Exists(filename))
            {
                if (archiveSettings.Overwrite)
                {
                    File.Delete(filename);
                }
                else
                {
                    throw new Exception("File already exists and overwrite is not enabled");
                }
            }
            workbook.Save(filename);
            workbook.Dispose();

            return filename;
        }
    }
}
