/*
 * Describes a spreadsheet workbook that can be opened from a file, can list and return its
 * worksheets by name, and can be shown on screen.
 */
using System.Collections.Generic;

namespace ExcelCalc
{
    public interface IWorkbook
    {
        void OpenFile(System.IO.FileInfo file, bool showFile);
        void OpenFile(System.IO.FileInfo file, bool showFile, string password);
        IEnumerable<string> GetAllWorksheetNames();
        IWorksheet GetWorksheet(string name);
        void ShowAndMaximiseWorkbook();
    }
}
