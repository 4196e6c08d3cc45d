/*
 * Wraps one UNO spreadsheet as an IWorksheet. Each call turns the interface's 1-based row and
 * column into UNO's 0-based cell position, with the column given first. Numbers go through
 * getValue/setValue, text and formulas through getFormula/setFormula, and colour through the
 * cell's property set.
 */
using System;
using System.Drawing;
using System.Globalization;
using uno;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.sheet;
using unoidl.com.sun.star.table;
using unoidl.com.sun.star.uno;

namespace ExcelCalc
{
    public class OOCalcWorksheet : IWorksheet
    {

        private XSpreadsheet xSheet;

        public OOCalcWorksheet(XSpreadsheet spreadsheet)
        {
            xSheet = spreadsheet;
        }

        public string ReadFormulaFromCell(int row, int column)
        {
            // Row 3, column 2 becomes getCellByPosition(1, 2): the column comes first and both
            // drop by one, so a row or column of 0 falls outside the sheet.
            return ((XCellRange)xSheet).getCellByPosition(column - 1, row - 1).getFormula();
        }

        public string ReadStringFromCell(int row, int column)
        {
            return ((XCellRange)xSheet).getCellByPosition(column - 1, row - 1).getFormula();
        }

        public double ReadValueFromCell(int row, int column)
        {
            return ((XCellRange)xSheet).getCellByPosition(column - 1, row - 1).getValue();
        }

        public void WriteBackColor(int row, int column, Color color)
        {
            var cell = (XPropertySet)((XCellRange)xSheet).getCellByPosition(column - 1, row - 1);
            // ToArgb packs alpha into the high byte, so Color.Red gives 0xFFFF0000. Clearing the
            // transparency flag on the next line makes the colour show.
            cell.setPropertyValue("CellBackColor", new Any(color.ToArgb()));
            cell.setPropertyValue("IsCellBackgroundTransparent", new Any(false));
        }

        public void WriteValueToCell(int row, int column, bool value)
        {
            var cell = ((XCellRange)xSheet).getCellByPosition(column - 1, row - 1);
            // Booleans are stored as the numbers 1 and 0, not as a separate boolean cell type.
            if (value)
            {
                cell.setValue(1);
            } else
            {
                cell.setValue(0);
            }
        }

        public void WriteValueToCell(int row, int column, string value)
        {
            var cell = ((XCellRange)xSheet).getCellByPosition(column - 1, row - 1);
            // setFormula stores the text as if typed in, so a value that begins with = becomes a
            // formula.
            cell.setFormula(value);
        }

        public void WriteValueToCell(int row, int column, double value)
        {
            var cell = ((XCellRange)xSheet).getCellByPosition(column - 1, row - 1);
            cell.setValue(value);
        }

        public void WriteShortDateToCell(int row, int column, DateTime value)
        {
            var cell = ((XCellRange)xSheet).getCellByPosition(column - 1, row - 1);
            // The date is written as month/day/year text with slashes whatever the current
            // culture, so how the office reads it depends on its locale.
            cell.setFormula(value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
        }
    }
}
