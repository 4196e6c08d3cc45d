using System;
using System.Linq;
using System.Drawing;

namespace ExcelCalc
{
    /// <summary>
    /// This class encapsulates connection to the Microsoft Excel via Microsoft.Office.Interop.Excel
    /// </summary>
    public class MsExcelWorksheet : IWorksheet
    {
        /// <summary>
        /// Every read and write goes through Cells[row, column], and Excel counts rows and columns
        /// from 1, so cell A1 is (1, 1).
        /// </summary>
        private Microsoft.Office.Interop.Excel.Worksheet wks;

        /// <summary>
        /// Constructor accepts Microsoft.Office.Interop.Excel.Worksheet as a parameter
        /// </summary>
        public MsExcelWorksheet(Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {
            // The worksheet is stored without a null check, so a null worksheet only fails at the
            // first cell access.
            wks = worksheet;
        }

        /// <summary>
        /// Read numeric value from a cell
        /// </summary>
        /// <param name="row">Row where the cell is located</param>
        /// <param name="column">Column where the cell is located</param>
        public double ReadValueFromCell(int row, int column)
        {
            // Value2 gives a date as its serial number; a cell without a number (empty or text) reads as 0
            return wks.Cells[row, column].Value2 is double value ? value : 0;
        }

        /// <summary>
        /// Read string value from a cell
        /// </summary>
        /// <param name="row">Row where the cell is located</param>
        /// <param name="column">Column where the cell is located</param>
        public string ReadStringFromCell(int row, int column)
        {
            // check if the cell has content
            if (wks.Cells[row, column].Value == null) return "";

            // if it has, return the content
            return wks.Cells[row, column].Value.ToString();
        }

        /// <summary>
        /// Read formula from a cell
        /// </summary>
        /// <param name="row">Row where the cell is located</param>
        /// <param name="column">Column where the cell is located</param>
        public string ReadFormulaFromCell(int row, int column)
        {
            // check if the cell has content
            if (wks.Cells[row, column].Value == null) return "";

            // if it has, return the formula
            return wks.Cells[row, column].Formula.ToString();
        }

        /// <summary>
        /// Write numeric value to a cell
        /// </summary>
        /// <param name="row">Row where the cell is located</param>
        /// <param name="column">Column where the cell is located</param>
        /// <param name="value">Value to be written to the cell</param>
        public void WriteValueToCell(int row, int column, double value)
        {
            // Row and column must be at least 1 and inside the sheet's limits, or Excel raises a
            // COM exception.
            wks.Cells[row, column].Value = value;
        }

        /// <summary>
        /// Write string value to a cell
        /// </summary>
        /// <param name="row">Row where the cell is located</param>
        /// <param name="column">Column where the cell is located</param>
        /// <param name="value">Value to be written to the cell</param>
        public void WriteValueToCell(int row, int column, string value)
        {
            wks.Cells[row, column].Value = value;
        }

        /// <summary>
        /// Write boolean value to a cell
        /// </summary>
        /// <param name="row">Row where the cell is located</param>
        /// <param name="column">Column where the cell is located</param>
        /// <param name="value">Value to be written to the cell</param>
        public void WriteValueToCell(int row, int column, bool value)
        {
            // A bool is stored as an Excel logical value and shows as TRUE or FALSE, not as text.
            wks.Cells[row, column].Value = value;
        }

        /// <summary>
        /// Write data time in short string format to a cell
        /// </summary>
        /// <param name="row">Row where the cell is located</param>
        /// <param name="column">Column where the cell is located</param>
        /// <param name="value">Value to be written to the cell</param>
        public void WriteShortDateToCell(int row, int column, DateTime value)
        {
            // The date is written as text from ToShortDateString, so its layout follows the
            // current thread culture, for example 3/14/2024 under en-US and 14.03.2024 under
            // de-DE. Excel may then parse that text as a date in its own locale.
            wks.Cells[row, column].Value = value.ToShortDateString();
        }

        /// <summary>
        /// Write the background color of the cell
        /// </summary>
        /// <param name="row">Row where the cell is located</param>
        /// <param name="column">Column where the cell is located</param>
        /// <param name="color">Background color to be write to the cell</param>
        public void WriteBackColor(int row, int column, Color color)
        {
            // ColorTranslator.ToOle packs the colour as an OLE colour integer, which is the form
            // Interior.Color takes; assigning a Color object directly would not be understood by
            // Excel.
            wks.Cells[row, column].Interior.Color = ColorTranslator.ToOle(color);
        }
    }
}
