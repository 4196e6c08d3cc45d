/*
 * Describes cell access on one worksheet: reading numbers, text and formulas, and writing numbers,
 * text, booleans, short dates and background colours.
 */
using System;
using System.Drawing;

namespace ExcelCalc
{
    public interface IWorksheet
    {
        double ReadValueFromCell(int row, int column);
        string ReadStringFromCell(int row, int column);
        string ReadFormulaFromCell(int row, int column);
        void WriteValueToCell(int row, int column, double value);
        void WriteValueToCell(int row, int column, string value);
        void WriteValueToCell(int row, int column, bool value);
        void WriteShortDateToCell(int row, int column, DateTime value);
        void WriteBackColor(int row, int column, Color color);
    }
}
