/*
 * Drives an Excel instance through COM interop to open one workbook and list or fetch its visible
 * worksheets. OpenFile starts a hidden Excel, opens the file, with a password if one is given, and
 * can hand the window to the user. The worksheet methods read the stored workbook and throw until
 * an open has succeeded. Whether Excel is visible also decides whether the next OpenFile quits the
 * old instance.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace ExcelCalc
{
    public class MsExcelWorkbook : IWorkbook
    {
        /// <summary>
        /// Both are set by OpenFile; a null oWB means no workbook is open.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application oXL;
        private Workbook oWB;

        public IEnumerable<string> GetAllWorksheetNames()
        {
            var names = new List<string>();

            if (null == oWB) { throw new Exception("Open Excel file first"); }
            foreach (Worksheet wk in oWB.Worksheets)
            {
                // Hidden and very hidden sheets are skipped, so the list holds only sheets the
                // user can see.
                if (wk.Visible == XlSheetVisibility.xlSheetVisible) { names.Add(wk.Name); }
            }

            return names;
        }

        public IWorksheet GetWorksheet(string name)
        {
            if (null == oWB) { throw new Exception("Open Excel file first"); }
            foreach (Worksheet wk in oWB.Worksheets)
            {
                // The name match is case-sensitive, and a hidden sheet with the same name counts
                // as not found.
                if (wk.Name.Equals(name) && wk.Visible == XlSheetVisibility.xlSheetVisible)
                    return new MsExcelWorksheet(wk);
            }
            throw new Exception("Worksheet not found");
        }

        public void OpenFile(FileInfo file, bool showFile)
        {
            // An empty password tells the overload to open without one.
            OpenFile(file, showFile, "");
        }

        public void OpenFile(FileInfo file, bool showFile, string pw)
        {
            if (!file.Exists) { throw new FileNotFoundException("Excel doesn't exists", file.FullName); }
            // The workbook of an earlier call is dropped, and its Excel quit unless it was handed to
            // the user, so a failed open leaves no workbook and no hidden Excel stays behind.
            oWB = null;
            if (oXL != null && !oXL.Visible) { oXL.Quit(); }
            try
            {
                // The wait cursor is set back to the default in ShowAndMaximiseWorkbook.
                Cursor.Current = Cursors.WaitCursor;

                //Start Excel and open the workbook.
                oXL = new Microsoft.Office.Interop.Excel.Application();

                //Set the workbook so that Excel stays invisible until we say otherwise
                oXL.Visible = false;

                //Open the workbook
                if (pw != "")
                {
                    // The fifth positional argument of Workbooks.Open is the password;
                    // Type.Missing keeps Excel's default for every other one.
                    oWB = oXL.Workbooks.Open(file.FullName, Type.Missing, Type.Missing, Type.Missing, pw, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
                else
                {
                    oWB = oXL.Workbooks.Open(file.FullName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
                if (showFile) { ShowAndMaximiseWorkbook(); }
            }
            catch (Exception e)
            {
                // Excel is shown and handed to the user so that it is not left running hidden. The
                // error appears in a message box and is not rethrown, so the caller sees a normal
                // return.
                if (oXL != null)
                {
                    oXL.Visible = true;
                    oXL.UserControl = true;
                }
                MessageBox.Show("Error: " + e.Message + " Line: " + e.Source, "Error on export");
                return;
            }
            return;
        }

        public void ShowAndMaximiseWorkbook()
        {
            // This needs an open workbook; cell A1 of the active sheet is selected before the
            // window is shown.
            oWB.ActiveSheet.Cells(1, 1).Select();
            oXL.Visible = true;
            oXL.UserControl = true;
            oXL.WindowState = XlWindowState.xlMaximized;
            Cursor.Current = Cursors.Default;
        }
    }
}
