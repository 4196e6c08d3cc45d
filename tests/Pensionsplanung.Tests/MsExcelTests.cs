/*
 * Checks the MsExcelWorkbook and MsExcelWorksheet wrappers on a workbook that Arbeitsmappe creates
 * with the sheets Eins, Versteckt (hidden) and Zwei. xUnit builds a new instance for each test, so
 * every test gets its own temp folder and a fresh file, and Dispose deletes the folder. A test
 * opens the file, takes a sheet by name, and writes and reads cells by 1-based row and column. The
 * showing test then checks the saved copy with ClosedXML and confirms that the source file is
 * unchanged.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using ExcelCalc;
using Xunit;

namespace Pensionsplanung.Tests
{
    // Through MsExcelWorkbook/MsExcelWorksheet on the Excel stand-in; in "Console" because showing
    // prints the written file's path and the test reads it from Console.Out.
    [Collection("Console")]
    public class MsExcelTests : IDisposable
    {
        /// <summary>
        /// A GUID folder under the temp path keeps each test's files apart from any other run.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly FileInfo datei;
        private readonly MsExcelWorkbook wb = new MsExcelWorkbook();

        public MsExcelTests()
        {
            datei = Arbeitsmappe.Erstelle(dir, "MsExcelTest.xlsx");
        }

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void OpenFile_ListsOnlyVisibleSheets()
        {
            wb.OpenFile(datei, false);
            // Versteckt is missing from the list because hidden sheets are left out.
            Assert.Equal(new[] { "Eins", "Zwei" }, wb.GetAllWorksheetNames());
        }

        [Fact]
        public void Worksheet_ReadsBackWhatWasWritten()
        {
            wb.OpenFile(datei, false);
            var s = wb.GetWorksheet("Eins");
            s.WriteValueToCell(2, 1, 1.5);
            s.WriteValueToCell(3, 1, "Hallo");
            s.WriteValueToCell(4, 1, "=A1+A2");
            s.WriteValueToCell(5, 1, true);
            s.WriteShortDateToCell(6, 1, new DateTime(2024, 3, 14));
            Assert.Equal(1.5, s.ReadValueFromCell(2, 1));
            Assert.Equal("Hallo", s.ReadStringFromCell(3, 1));
            // Both this 3.5 and the 6 in the showing test mean Eins!A1 holds 2 in the created
            // workbook: 2 + 1.5 = 3.5.
            Assert.Equal(3.5, s.ReadValueFromCell(4, 1));
            Assert.Equal("=A1+A2", s.ReadFormulaFromCell(4, 1));
            Assert.Equal("True", s.ReadStringFromCell(5, 1));
            // A date reads back as the DateTime's ToString in the current culture, not as a short
            // date.
            Assert.Equal(new DateTime(2024, 3, 14).ToString(), s.ReadStringFromCell(6, 1));
            // An empty cell reads as 0, "" and "".
            Assert.Equal(0, s.ReadValueFromCell(9, 1));
            Assert.Equal("", s.ReadStringFromCell(9, 1));
            Assert.Equal("", s.ReadFormulaFromCell(9, 1));
        }

        [Fact]
        public void ShowAndMaximiseWorkbook_WritesNewFileWithWhatWasWritten()
        {
            wb.OpenFile(datei, false, "geheim");
            var s = wb.GetWorksheet("Zwei");
            s.WriteValueToCell(1, 1, "=Eins!A1*3");
            s.WriteBackColor(1, 2, Color.Red);
            var pfad = Arbeitsmappe.Gezeigt(wb.ShowAndMaximiseWorkbook);
            Assert.Contains("MsExcelTest-", pfad);
            using (var x = new XLWorkbook(pfad))
            {
                // The formula is evaluated in the saved copy: Eins!A1 = 2, times 3 gives 6.
                Assert.Equal(6.0, x.Worksheet("Zwei").Cell(1, 1).Value);
                Assert.Equal(Color.Red.ToArgb(), x.Worksheet("Zwei").Cell(1, 2).Style.Fill.BackgroundColor.Color.ToArgb());
                // The hidden sheet keeps its visibility in the copy.
                Assert.Equal(XLWorksheetVisibility.Hidden, x.Worksheet("Versteckt").Visibility);
            }
            File.Delete(pfad);
            // The source file's cell is still empty, so the writes reached only the copy.
            using (var x = new XLWorkbook(datei.FullName))
                Assert.True(x.Worksheet("Zwei").Cell(1, 1).IsEmpty());
        }

        [Theory]
        [InlineData("Fehlt")]
        [InlineData("Versteckt")]
        public void GetWorksheet_FailsForUnknownOrHiddenName(string name)
        {
            wb.OpenFile(datei, false);
            // Unknown and hidden names fail alike, with a plain Exception carrying this message.
            Assert.Equal("Worksheet not found", Assert.Throws<Exception>(() => wb.GetWorksheet(name)).Message);
        }

        [Fact]
        public void Workbook_FailsWithoutOpenedFile()
        {
            // Listing sheets before OpenFile fails with this message; opening a file that does not
            // exist raises FileNotFoundException.
            Assert.Equal("Open Excel file first", Assert.Throws<Exception>(() => wb.GetAllWorksheetNames()).Message);
            Assert.Throws<FileNotFoundException>(() => wb.OpenFile(new FileInfo(Path.Combine(dir, "fehlt.xlsx")), false));
        }
    }
}
