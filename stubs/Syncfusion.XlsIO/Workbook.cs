// Stand-in für Syncfusion.XlsIO über ClosedXML: nur die vom Add-in aufgerufenen Member.
// Engine, Workbooks, Worksheets und Tabellen (ListObjects).
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Xlsx }

    public enum WorksheetVisibility { Visible, Hidden }

    public enum TableBuiltInStyles { TableStyleMedium5 }

    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Create(int sheetCount);
        IWorkbook Open(string path);
        IWorkbook Open(Stream stream);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        void SaveAs(Stream stream);
        void Close();
    }

    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        int Count { get; }
        IWorksheet this[int index] { get; }
        IWorksheet Create(string name);
    }

    public interface IWorksheet
    {
        string Name { get; set; }
        IRange Range { get; }
        IRange this[int row, int column] { get; }
        IRange this[int row, int column, int lastRow, int lastColumn] { get; }
        IRange UsedRange { get; }
        IListObjects ListObjects { get; }
        WorksheetVisibility Visibility { get; set; }
        void Activate();
    }

    public interface IListObjects
    {
        IListObject Create(string name, IRange range);
    }

    public interface IListObject
    {
        TableBuiltInStyles BuiltInTableStyle { set; }
    }

    /// <summary>Einstieg wie bei Syncfusion; schließt beim Dispose alle offenen Mappen.</summary>
    public sealed class ExcelEngine : IDisposable
    {
        private readonly Application _app = new Application();

        public IApplication Excel => _app;

        public void Dispose()
        {
            foreach (var wb in _app.Open.ToList())
            {
                wb.Close();
            }
        }
    }

    internal sealed class Application : IApplication, IWorkbooks
    {
        internal readonly List<Workbook> Open = new List<Workbook>();

        /// <summary>
        /// Stored but never read: ClosedXML always reads and writes xlsx. Syncfusion uses this
        /// value for the format of new workbooks.
        /// </summary>
        public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Xlsx;
        public IWorkbooks Workbooks => this;

        // Neue Mappe mit Sheet1..N
        public IWorkbook Create(int sheetCount)
        {
            var xl = new XLWorkbook();
            for (int i = 1; i <= sheetCount; i++)
            {
                xl.Worksheets.Add("Sheet" + i);
            }
            return Track(xl);
        }

        IWorkbook IWorkbooks.Open(string path) => Track(new XLWorkbook(path));

        IWorkbook IWorkbooks.Open(Stream stream) => Track(new XLWorkbook(stream));

        private IWorkbook Track(XLWorkbook xl)
        {
            var wb = new Workbook(xl, this);
            Open.Add(wb);
            return wb;
        }
    }

    internal sealed class Workbook : IWorkbook
    {
        private readonly XLWorkbook _xl;
        private readonly Application _owner;

        public Workbook(XLWorkbook xl, Application owner)
        {
            _xl = xl;
            _owner = owner;
            Worksheets = new Worksheets(xl);
        }

        public IWorksheets Worksheets { get; }

        public void SaveAs(Stream stream) => _xl.SaveAs(stream);

        public void Close()
        {
            _owner.Open.Remove(this);
            _xl.Dispose();
        }
    }

    internal sealed class Worksheets : IWorksheets
    {
        private readonly XLWorkbook _xl;

        public Worksheets(XLWorkbook xl) => _xl = xl;

        public int Count => _xl.Worksheets.Count;

        // Syncfusion zählt ab 0, ClosedXML ab 1
        public IWorksheet this[int index] => new Worksheet(_xl.Worksheet(index + 1));

        public IWorksheet Create(string name) => new Worksheet(_xl.Worksheets.Add(name));

        public IEnumerator<IWorksheet> GetEnumerator() =>
            _xl.Worksheets.Select(ws => (IWorksheet)new Worksheet(ws)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class Worksheet : IWorksheet, IListObjects
    {
        private readonly IXLWorksheet _ws;

        public Worksheet(IXLWorksheet ws) => _ws = ws;

        public string Name
        {
            get => _ws.Name;
            set => _ws.Name = value;
        }

        // Ganzes Blatt; die Indexer von IRange adressieren absolut
        public IRange Range => new Range(_ws, 1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber);

        public IRange this[int row, int column] => new Range(_ws, row, column, row, column);

        public IRange this[int row, int column, int lastRow, int lastColumn] =>
            new Range(_ws, row, column, lastRow, lastColumn);

        // Leeres Blatt: A1, damit LastRow - 1 nie negativ wird
        public IRange UsedRange
        {
            get
            {
                var used = _ws.RangeUsed();
                return used == null ? this[1, 1] : XlsIO.Range.Of(used);
            }
        }

        public IListObjects ListObjects => this;

        public WorksheetVisibility Visibility
        {
            // A very hidden sheet in ClosedXML reads as Hidden here, because the stub has no
            // separate value for it.
            get => _ws.Visibility == XLWorksheetVisibility.Visible ? WorksheetVisibility.Visible : WorksheetVisibility.Hidden;
            set => _ws.Visibility = value == WorksheetVisibility.Visible ? XLWorksheetVisibility.Visible : XLWorksheetVisibility.Hidden;
        }

        public void Activate() => _ws.SetTabActive();

        // Tabellennamen sind mappenweit eindeutig; bei Kollision Suffix anhängen
        public IListObject Create(string name, IRange range)
        {
            var taken = _ws.Workbook.Worksheets.SelectMany(w => w.Tables).Select(t => t.Name)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            string unique = name;
            for (int i = 2; taken.Contains(unique); i++)
            {
                unique = name + "_" + i;
            }
            // The cast means only ranges made by this stub can be turned into tables.
            return new ListObject(((Range)range).Xl.CreateTable(unique));
        }
    }

    internal sealed class ListObject : IListObject
    {
        private readonly IXLTable _table;

        public ListObject(IXLTable table) => _table = table;

        // Enum-Namen entsprechen den ClosedXML-Themes
        public TableBuiltInStyles BuiltInTableStyle
        {
            set => _table.Theme = XLTableTheme.FromName(value.ToString());
        }
    }
}
