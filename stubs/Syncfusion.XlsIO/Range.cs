// Stand-in für Syncfusion.XlsIO über ClosedXML: nur die vom Add-in aufgerufenen Member.
// Zellbereiche, Zellformat, Schrift und Rahmen.
#nullable enable
using System.Drawing;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    /// <summary>
    /// Syncfusion also offers top, bottom, horizontal and diagonal borders; only these three exist
    /// here.
    /// </summary>
    public enum ExcelBordersIndex { EdgeLeft, EdgeRight, InsideVertical }

    public enum ExcelLineStyle { None, Thin }

    // Werte = Index in der Excel-Standardpalette
    public enum ExcelKnownColors { Black = 8, White = 9, Grey_25_percent = 22 }

    public interface IRange
    {
        IRange this[string address] { get; }
        IRange this[int row, int column] { get; }
        string Text { get; set; }
        string DisplayText { get; }
        string Value { get; }
        object? Value2 { get; }
        IRange[] Cells { get; }
        IStyle CellStyle { get; }
        string NumberFormat { get; set; }
        int LastRow { get; }
        int LastColumn { get; }
        void AutofitColumns();
    }

    public interface IStyle
    {
        Color Color { set; }
        IFont Font { get; }
        IBorders Borders { get; }
    }

    public interface IFont
    {
        ExcelKnownColors Color { set; }
        bool Bold { set; }
    }

    public interface IBorders
    {
        IBorder this[ExcelBordersIndex index] { get; }
    }

    public interface IBorder
    {
        ExcelLineStyle LineStyle { set; }
        ExcelKnownColors Color { set; }
    }

    /// <summary>Rechteck r1/c1..r2/c2 (1-basiert) auf einem Blatt.</summary>
    internal sealed class Range : IRange, IStyle, IFont, IBorders
    {
        private readonly IXLWorksheet _ws;
        private readonly int _r1, _c1, _r2, _c2;

        public Range(IXLWorksheet ws, int r1, int c1, int r2, int c2)
        {
            _ws = ws;
            (_r1, _c1, _r2, _c2) = (r1, c1, r2, c2);
        }

        internal static Range Of(IXLRange xl)
        {
            var a = xl.RangeAddress;
            return new Range(xl.Worksheet, a.FirstAddress.RowNumber, a.FirstAddress.ColumnNumber,
                a.LastAddress.RowNumber, a.LastAddress.ColumnNumber);
        }

        internal IXLRange Xl => _ws.Range(_r1, _c1, _r2, _c2);
        private IXLCell First => _ws.Cell(_r1, _c1);

        // Adressen gelten absolut auf dem Blatt
        public IRange this[string address] => Of(_ws.Range(address));
        public IRange this[int row, int column] => new Range(_ws, row, column, row, column);

        // Setzen schreibt immer als Text, damit "12345" ein String bleibt
        public string Text
        {
            get => Raw(First);
            set
            {
                foreach (var cell in Xl.Cells())
                {
                    cell.Value = value == null ? Blank.Value : value;
                }
            }
        }

        public string DisplayText => First.GetFormattedString();
        public string Value => Raw(First);

        public object? Value2 => First.Value switch
        {
            { IsBlank: true } => null,
            { IsBoolean: true } v => v.GetBoolean(),
            { IsNumber: true } v => v.GetNumber(),
            { IsDateTime: true } v => v.GetDateTime(),
            { IsTimeSpan: true } v => v.GetTimeSpan(),
            _ => Raw(First),
        };

        // Einzelzellen zeilenweise
        public IRange[] Cells =>
            Enumerable.Range(_r1, _r2 - _r1 + 1)
                .SelectMany(r => Enumerable.Range(_c1, _c2 - _c1 + 1).Select(c => this[r, c]))
                .ToArray();

        public string NumberFormat
        {
            get => First.Style.NumberFormat.Format is { Length: > 0 } f ? f : "General";
            set => Xl.Style.NumberFormat.Format = value;
        }

        public int LastRow => _r2;
        public int LastColumn => _c2;

        public void AutofitColumns() => _ws.Columns(_c1, _c2).AdjustToContents(_r1, _r2);

        private static string Raw(IXLCell cell) =>
            cell.Value.IsText ? cell.Value.GetText() : cell.Value.ToString(CultureInfo.CurrentCulture);

        // --- IStyle / IFont / IBorders: Formate werden nur gesetzt und wirken direkt auf den Bereich ---
        public IStyle CellStyle => this;
        public IFont Font => this;
        public IBorders Borders => this;

        Color IStyle.Color
        {
            set => Xl.Style.Fill.BackgroundColor = XLColor.FromColor(value);
        }

        ExcelKnownColors IFont.Color
        {
            set => Xl.Style.Font.FontColor = XLColor.FromIndex((int)value);
        }

        public bool Bold
        {
            set => Xl.Style.Font.Bold = value;
        }

        // EdgeLeft = linke Kante der ersten Spalte, EdgeRight = rechte Kante der letzten,
        // InsideVertical = rechte Kante aller Spalten außer der letzten
        public IBorder this[ExcelBordersIndex index]
        {
            get
            {
                switch (index)
                {
                    case ExcelBordersIndex.EdgeLeft: return new Border(_ws.Range(_r1, _c1, _r2, _c1), true);
                    case ExcelBordersIndex.EdgeRight: return new Border(_ws.Range(_r1, _c2, _r2, _c2), false);
                    default: return new Border(_c2 > _c1 ? _ws.Range(_r1, _c1, _r2, _c2 - 1) : null, false);
                }
            }
        }

        private sealed class Border : IBorder
        {
            private readonly IXLRange? _cells;
            private readonly bool _left;

            public Border(IXLRange? cells, bool left)
            {
                _cells = cells;
                _left = left;
            }

            public ExcelLineStyle LineStyle
            {
                set
                {
                    if (_cells == null) return;
                    var s = value == ExcelLineStyle.Thin ? XLBorderStyleValues.Thin : XLBorderStyleValues.None;
                    if (_left) _cells.Style.Border.LeftBorder = s;
                    else _cells.Style.Border.RightBorder = s;
                }
            }

            public ExcelKnownColors Color
            {
                set
                {
                    if (_cells == null) return;
                    var c = XLColor.FromIndex((int)value);
                    if (_left) _cells.Style.Border.LeftBorderColor = c;
                    else _cells.Style.Border.RightBorderColor = c;
                }
            }
        }
    }
}
