// Stand-in for Microsoft.Office.Interop.Excel (Application, Workbooks, Workbook, Worksheet, Range, Interior, XlSheetVisibility, XlWindowState), kept on ClosedXML.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }

    public enum XlWindowState { xlMaximized = -4137 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        public bool UserControl { get; set; }
        public XlWindowState WindowState { get; set; }

        private bool visible;

        // Showing writes every open workbook to a new .xlsx in the temp folder and prints its path;
        // the opened file is never written.
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                if (!value) return;
                foreach (var wb in Workbooks.Opened)
                {
                    var path = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(wb.FileName) + "-" + Guid.NewGuid().ToString("N") + ".xlsx");
                    wb.Xl.SaveAs(path);
                    Console.WriteLine(path);
                }
            }
        }

        // Ends this Excel: its workbooks are closed unsaved.
        public void Quit()
        {
            Workbooks.Opened.Clear();
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Opened = new List<Workbook>();

        // Of the further arguments the fourth (the fifth in all) is the password: no encryption is
        // modelled, so the file opens as it is.
        public Workbook Open(string fileName, params object[] further)
        {
            var wb = new Workbook(fileName, new XLWorkbook(fileName));
            Opened.Add(wb);
            return wb;
        }
    }

    public class Workbook
    {
        internal readonly string FileName;
        internal readonly XLWorkbook Xl;

        internal Workbook(string file, XLWorkbook xl) { FileName = file; Xl = xl; }

        public IEnumerable<Worksheet> Worksheets => Xl.Worksheets.Select(ws => new Worksheet(ws));

        // Late bound: Cells is called like a method there.
        public dynamic ActiveSheet => new ActiveSheet(Xl.Worksheets.FirstOrDefault(ws => ws.TabActive) ?? Xl.Worksheet(1));
    }

    public class ActiveSheet
    {
        private readonly IXLWorksheet ws;
        internal ActiveSheet(IXLWorksheet ws) { this.ws = ws; }
        public Range Cells(int row, int column) => new Range(ws.Cell(row, column));
    }

    public class Worksheet
    {
        private readonly IXLWorksheet ws;
        internal Worksheet(IXLWorksheet ws) { this.ws = ws; }

        public string Name => ws.Name;

        public XlSheetVisibility Visible =>
            ws.Visibility == XLWorksheetVisibility.Visible ? XlSheetVisibility.xlSheetVisible
            : ws.Visibility == XLWorksheetVisibility.Hidden ? XlSheetVisibility.xlSheetHidden : XlSheetVisibility.xlSheetVeryHidden;

        public Cells Cells => new Cells(ws);
    }

    public class Cells
    {
        private readonly IXLWorksheet ws;
        internal Cells(IXLWorksheet ws) { this.ws = ws; }

        // Late bound like Excel's: rows and columns count from 1.
        public dynamic this[int row, int column] => new Range(ws.Cell(row, column));
    }

    public class Range
    {
        private readonly IXLCell cell;
        internal Range(IXLCell cell) { this.cell = cell; }

        // Numbers read back as double, flags as bool, texts as string, empty as null; a formula
        // cell gives its computed value. A text starting with "=" becomes a formula.
        public object Value
        {
            get { var v = cell.Value; return v is string s && s.Length == 0 ? null : v; }
            set
            {
                if (value is string s && s.StartsWith("=")) cell.FormulaA1 = s;
                else cell.Value = value;
            }
        }

        // As Value, but a date reads as its serial number.
        public object Value2 => Value is DateTime date ? date.ToOADate() : Value;

        // A formula with its "=", else the value as text.
        public object Formula => cell.HasFormula ? "=" + cell.FormulaA1.TrimStart('=') : Convert.ToString(Value, CultureInfo.InvariantCulture) ?? "";

        public Interior Interior => new Interior(cell);

        public void Select() => cell.Select();
    }

    public class Interior
    {
        private readonly IXLCell cell;
        internal Interior(IXLCell cell) { this.cell = cell; }

        // An OLE colour (ColorTranslator.ToOle) becomes the cell's fill.
        public int Color { set { cell.Style.Fill.BackgroundColor = XLColor.FromColor(ColorTranslator.FromOle(value)); } }
    }
}
