// Stand-in for Aspose.Cells (a paid licence, not served here): only what CEActExtInfoExport calls,
// handing the real work on to ClosedXML. Indexes here are 0-based, ClosedXML's 1-based.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;
using Aspose.Cells.Tables;

namespace Aspose.Cells
{
    public enum TextAlignmentType
    {
        Center,
        Left
    }

    public enum BackgroundType
    {
        None,
        Solid
    }

    public enum SortOrder
    {
        Ascending,
        Descending
    }

    public record Font
    {
        public string Name { get; set; } = "Calibri";
        public double Size { get; set; } = 11;
        public bool IsBold { get; set; }
        public Color Color { get; set; } = Color.Black;
    }

    public record Style
    {
        public Font Font { get; set; } = new Font();
        public TextAlignmentType VerticalAlignment { get; set; } = TextAlignmentType.Center;
        public TextAlignmentType HorizontalAlignment { get; set; } = TextAlignmentType.Left;
        public BackgroundType Pattern { get; set; }
        public Color ForegroundColor { get; set; } = Color.White;

        internal Style Copy()
        {
            return this with { Font = Font with { } };
        }

        internal void ApplyTo(IXLStyle target)
        {
            target.Font.FontName = Font.Name;
            target.Font.FontSize = Font.Size;
            target.Font.Bold = Font.IsBold;
            target.Font.FontColor = XLColor.FromColor(Font.Color);
            target.Alignment.Vertical = VerticalAlignment == TextAlignmentType.Center ? XLAlignmentVerticalValues.Center : XLAlignmentVerticalValues.Top;
            target.Alignment.Horizontal = HorizontalAlignment == TextAlignmentType.Center ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.Left;
            target.Fill.PatternType = Pattern == BackgroundType.Solid ? XLFillPatternValues.Solid : XLFillPatternValues.None;
            target.Fill.BackgroundColor = XLColor.FromColor(ForegroundColor);
        }
    }

    public class Workbook : IDisposable
    {
        private readonly XLWorkbook book = new XLWorkbook();
        private Style defaultStyle = new Style();

        public Workbook()
        {
            Worksheets.Add(new Worksheet(this, book.AddWorksheet()));
        }

        public XLWorkbookProperties BuiltInDocumentProperties => book.Properties;
        /// <summary>
        /// Only the one sheet made by the constructor can be here, because Worksheet's constructor
        /// is internal and callers cannot create sheets, unlike Aspose.Cells, whose
        /// Worksheets.Add() creates a new sheet.
        /// </summary>
        public List<Worksheet> Worksheets { get; } = new List<Worksheet>();
        public DataSorter DataSorter { get; } = new DataSorter();

        public Style DefaultStyle
        {
            get => defaultStyle.Copy();
            set
            {
                defaultStyle = value.Copy();
                Worksheets.ForEach(sheet => defaultStyle.ApplyTo(sheet.Sheet.Style));
            }
        }

        public Style CreateStyle()
        {
            return new Style();
        }

        public void Save(string path)
        {
            book.SaveAs(path);
        }

        public void Dispose()
        {
            book.Dispose();
        }
    }

    public class Worksheet
    {
        internal Worksheet(Workbook workbook, IXLWorksheet sheet)
        {
            Sheet = sheet;
            Cells = new Cells(workbook, sheet);
            Pictures = new Pictures(sheet);
            ListObjects = new ListObjectCollection(sheet);
        }

        internal IXLWorksheet Sheet { get; }
        public Cells Cells { get; }
        public Pictures Pictures { get; }
        public ListObjectCollection ListObjects { get; }

        public string Name
        {
            get => Sheet.Name;
            set => Sheet.Name = value;
        }

        public void AutoFitColumns()
        {
            Sheet.Columns().AdjustToContents();
        }
    }

    public class Cells
    {
        internal Cells(Workbook workbook, IXLWorksheet sheet)
        {
            Workbook = workbook;
            Sheet = sheet;
        }

        internal Workbook Workbook { get; }
        internal IXLWorksheet Sheet { get; }
        internal Dictionary<string, Style> Styles { get; } = new Dictionary<string, Style>();

        public Cell this[string name] => new Cell(this, name);

        public void SetRowHeight(int row, double height)
        {
            Sheet.Row(row + 1).Height = height;
        }

        public void ImportData(DataTable table, int firstRow, int firstColumn, ImportTableOptions options)
        {
            int row = firstRow + 1;
            if (options.IsFieldNameShown)
            {
                for (int column = 0; column < table.Columns.Count; column++)
                {
                    Sheet.Cell(row, firstColumn + column + 1).Value = table.Columns[column].ColumnName;
                }
                row++;
            }
            foreach (DataRow dataRow in table.Rows)
            {
                for (int column = 0; column < table.Columns.Count; column++)
                {
                    Sheet.Cell(row, firstColumn + column + 1).Value = XLCellValue.FromObject(dataRow[column]);
                }
                row++;
            }
        }

        public void HideColumn(int column)
        {
            Sheet.Column(column + 1).Hide();
        }
    }

    public class Cell
    {
        private readonly Cells cells;
        private readonly string name;

        internal Cell(Cells cells, string name)
        {
            this.cells = cells;
            this.name = name;
        }

        public Style GetStyle()
        {
            return cells.Styles.TryGetValue(name, out Style style) ? style.Copy() : cells.Workbook.DefaultStyle;
        }

        public void SetStyle(Style style)
        {
            cells.Styles[name] = style.Copy();
            style.ApplyTo(cells.Sheet.Cell(name).Style);
        }

        public void PutValue(string value)
        {
            cells.Sheet.Cell(name).Value = value;
        }
    }

    public class Picture
    {
        private readonly IXLPicture picture;
        private readonly IXLCell cell;
        private int top;
        private int left;

        internal Picture(IXLPicture picture, IXLCell cell)
        {
            this.picture = picture;
            this.cell = cell;
        }

        public int Width
        {
            get => picture.Width;
            set => picture.Width = value;
        }

        public int Height
        {
            get => picture.Height;
            set => picture.Height = value;
        }

        public int Top
        {
            get => top;
            set
            {
                top = value;
                picture.MoveTo(cell, left, top);
            }
        }

        public int Left
        {
            get => left;
            set
            {
                left = value;
                picture.MoveTo(cell, left, top);
            }
        }
    }

    // What a sheet holds a list of, by 0-based index.
    public abstract class SheetItems<T>
    {
        private readonly List<T> items = new List<T>();

        internal SheetItems(IXLWorksheet sheet)
        {
            Sheet = sheet;
        }

        internal IXLWorksheet Sheet { get; }

        public T this[int index] => items[index];

        internal int AddItem(T item)
        {
            items.Add(item);
            return items.Count - 1;
        }
    }

    public class Pictures : SheetItems<Picture>
    {
        internal Pictures(IXLWorksheet sheet) : base(sheet)
        {
        }

        public int Add(int row, int column, string file)
        {
            IXLCell cell = Sheet.Cell(row + 1, column + 1);
            return AddItem(new Picture(Sheet.AddPicture(file).MoveTo(cell), cell));
        }
    }

    public class ImportTableOptions
    {
        public bool IsFieldNameShown { get; set; }
    }

    public struct CellArea
    {
        public int StartRow;
        public int StartColumn;
        public int EndRow;
        public int EndColumn;
    }

    public class DataSorter
    {
        public SortOrder Order1 { get; set; }
        public int Key1 { get; set; }

        public void Sort(Cells cells, CellArea area)
        {
            if (area.EndRow < area.StartRow)
            {
                return; // an area with no rows: nothing to sort
            }
            cells.Sheet.Range(area.StartRow + 1, area.StartColumn + 1, area.EndRow + 1, area.EndColumn + 1)
                .Sort(Key1 - area.StartColumn + 1, Order1 == SortOrder.Ascending ? XLSortOrder.Ascending : XLSortOrder.Descending);
        }
    }
}

namespace Aspose.Cells.Tables
{
    public enum TableStyleType
    {
        None
    }

    public class ListObject
    {
        private readonly IXLTable table;

        internal ListObject(IXLTable table)
        {
            this.table = table;
        }

        // None is the only style that the activity sets.
        public TableStyleType TableStyleType
        {
            set => table.Theme = XLTableTheme.None;
        }
    }

    public class ListObjectCollection : SheetItems<ListObject>
    {
        internal ListObjectCollection(IXLWorksheet sheet) : base(sheet)
        {
        }

        public int Add(string firstCell, string lastCell, bool hasHeaders)
        {
            IXLTable table = Sheet.Range(firstCell + ":" + lastCell).CreateTable();
            table.ShowHeaderRow = hasHeaders;
            return AddItem(new ListObject(table));
        }
    }
}
