/*
 * Runs the same scenarios through OOCalcWorkbook and OOCalcWorksheet and pins where they behave
 * differently from the MsExcel wrapper. The sheet list includes hidden sheets, booleans and text
 * read as numbers, dates are written with slashes whatever the culture, and an unknown sheet
 * raises the container's NoSuchElementException. As in the other class, each test gets its own
 * instance, temp folder and workbook, and Dispose deletes the folder. The showing test checks the
 * copy written to the temp folder with ClosedXML, including the stored formula text.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using ExcelCalc;
using unoidl.com.sun.star.container;
using Xunit;

namespace Pensionsplanung.Tests
{
    // Through OOCalcWorkbook/OOCalcWorksheet on the UNO stand-in; in "Console" because showing
    // prints the written file's path and the test reads it from Console.Out.
    [Collection("Console")]
    public class OOCalcTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly FileInfo datei;
        private readonly OOCalcWorkbook wb = new OOCalcWorkbook();

        public OOCalcTests()
        {
            datei = Arbeitsmappe.Erstelle(dir, "OOCalcTest.xlsx");
        }

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void OpenFile_ListsAllSheetsInOrder()
        {
            // getElementNames gives every sheet, the hidden one too.
            wb.OpenFile(datei, false);
            Assert.Equal(new[] { "Eins", "Versteckt", "Zwei" }, wb.GetAllWorksheetNames());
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
            s.WriteValueToCell(6, 1, false);
            // With slashes under a culture whose date separator is another, too.
            CultureInfo kultur = CultureInfo.CurrentCulture;
            // de-CH writes dates with dots, so slashes in the text read back come from the writer,
            // not from the culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-CH");
            s.WriteShortDateToCell(7, 1, new DateTime(2024, 3, 14));
            // The culture is reset right after the write, so the later reads run under the
            // original one.
            CultureInfo.CurrentCulture = kultur;
            s.WriteValueToCell(8, 1, "42");
            Assert.Equal(1.5, s.ReadValueFromCell(2, 1));
            Assert.Equal("1.5", s.ReadStringFromCell(2, 1));
            Assert.Equal("Hallo", s.ReadStringFromCell(3, 1));
            Assert.Equal(0, s.ReadValueFromCell(3, 1));
            Assert.Equal(3.5, s.ReadValueFromCell(4, 1));
            Assert.Equal("=A1+A2", s.ReadFormulaFromCell(4, 1));
            // Booleans are stored as numbers, so true reads as 1 and false as 0.
            Assert.Equal(1, s.ReadValueFromCell(5, 1));
            Assert.Equal(0, s.ReadValueFromCell(6, 1));
            // The date comes back month first: 14 March 2024 reads as 03/14/2024.
            Assert.Equal("03/14/2024", s.ReadStringFromCell(7, 1));
            // Numeric text becomes a number.
            Assert.Equal(42, s.ReadValueFromCell(8, 1));
            // An empty cell reads as 0 and "".
            Assert.Equal(0, s.ReadValueFromCell(9, 1));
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
            // The shown copy is written under the system temp folder.
            Assert.StartsWith(Path.GetTempPath(), pfad);
            using (var x = new XLWorkbook(pfad))
            {
                // ClosedXML gives FormulaA1 without the leading equals sign, so the formula was
                // saved as written.
                Assert.Equal("Eins!A1*3", x.Worksheet("Zwei").Cell(1, 1).FormulaA1);
                // Eins!A1 is 2, so the saved value is 2 × 3 = 6.
                Assert.Equal(6.0, x.Worksheet("Zwei").Cell(1, 1).Value);
                Assert.Equal(Color.Red.ToArgb(), x.Worksheet("Zwei").Cell(1, 2).Style.Fill.BackgroundColor.Color.ToArgb());
                Assert.Equal(XLWorksheetVisibility.Hidden, x.Worksheet("Versteckt").Visibility);
            }
            File.Delete(pfad);
            // The source file's cell is still empty, so only the copy holds the write.
            using (var x = new XLWorkbook(datei.FullName))
                Assert.True(x.Worksheet("Zwei").Cell(1, 1).IsEmpty());
        }

        [Fact]
        public void Workbook_FailsForUnknownSheetOrMissingFile()
        {
            wb.OpenFile(datei, false);
            // Unlike the MsExcel wrapper, an unknown sheet raises the container exception rather
            // than a plain Exception.
            Assert.Throws<NoSuchElementException>(() => wb.GetWorksheet("Fehlt"));
            // A missing file raises FileNotFoundException, checked here on a fresh instance with
            // the flag set to true.
            Assert.Throws<FileNotFoundException>(() => new OOCalcWorkbook().OpenFile(new FileInfo(Path.Combine(dir, "fehlt.xlsx")), true));
        }
    }
}
