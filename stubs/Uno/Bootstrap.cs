// Stand-in for uno.util.Bootstrap and the office behind it (desktop, Calc document, sheets, cells), kept in ClosedXML.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using unoidl.com.sun.star.awt;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.container;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.sheet;
using unoidl.com.sun.star.table;
using unoidl.com.sun.star.uno;

namespace uno.util
{
    public static class Bootstrap
    {
        public static XComponentContext bootstrap() => new Office();
    }

    // Context, service manager and desktop in one.
    class Office : XComponentContext, XMultiServiceFactory, XComponentLoader
    {
        public object getServiceManager() => this;
        public object createInstance(string serviceName) => this;

        // Reads the .xlsx the file URL names; the password is ignored (no encryption modelled).
        public object loadComponentFromURL(string url, string targetFrame, int searchFlags, PropertyValue[] args)
        {
            return new Document(new XLWorkbook(new Uri(url).LocalPath))
            {
                Hidden = args.Any(a => a.Name == "Hidden" && (bool)a.Value.Value)
            };
        }
    }

    // The loaded document with its controller, frame, window and sheet collection.
    class Document : XSpreadsheetDocument, XModel, XController, XFrame, XWindow, XTopWindow2, XNameAccess
    {
        readonly XLWorkbook workbook;
        public bool Hidden;
        public bool IsMaximized { get; set; }

        public Document(XLWorkbook workbook) { this.workbook = workbook; }

        public XNameAccess getSheets() => this;
        public XController getCurrentController() => this;
        public XFrame getFrame() => this;
        public XWindow getContainerWindow() => this;

        public string[] getElementNames() => workbook.Worksheets.OrderBy(w => w.Position).Select(w => w.Name).ToArray();

        public Any getByName(string name)
        {
            if (!workbook.Worksheets.TryGetWorksheet(name, out var sheet))
            {
                throw new NoSuchElementException(name);
            }
            return new Any(new Sheet(sheet));
        }

        // Showing writes the document to a new file in the temp folder and prints its path.
        public void setVisible(bool visible)
        {
            Hidden = !visible;
            if (visible)
            {
                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
                workbook.SaveAs(path);
                Console.WriteLine(path);
            }
        }
    }

    class Sheet : XSpreadsheet
    {
        readonly IXLWorksheet sheet;

        public Sheet(IXLWorksheet sheet) { this.sheet = sheet; }

        public XCell getCellByPosition(int column, int row) => new Cell(sheet.Cell(row + 1, column + 1));
    }

    class Cell : XCell, XPropertySet
    {
        readonly IXLCell cell;

        public Cell(IXLCell cell) { this.cell = cell; }

        public string getFormula() => cell.HasFormula ? "=" + cell.FormulaA1 : Convert.ToString(cell.Value, CultureInfo.InvariantCulture);

        public void setFormula(string formula)
        {
            if (formula.StartsWith("="))
            {
                cell.FormulaA1 = formula;
            }
            else if (double.TryParse(formula, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            {
                cell.SetValue(number);
            }
            else
            {
                cell.SetValue(formula);
            }
        }

        // A formula's value is computed on reading; text and empty cells count 0.
        public double getValue()
        {
            switch (cell.Value)
            {
                case string _: return 0;
                case DateTime date: return date.ToOADate();
                default: return Convert.ToDouble(cell.Value);
            }
        }

        public void setValue(double value) => cell.SetValue(value);

        // Only the back colour is kept; other properties (such as transparency off) leave the cell as it is.
        public void setPropertyValue(string name, Any value)
        {
            if (name == "CellBackColor")
            {
                cell.Style.Fill.BackgroundColor = XLColor.FromColor(Color.FromArgb((int)value.Value));
            }
        }
    }
}
