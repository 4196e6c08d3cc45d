using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Pensionsplanung.Tests
{
    // Was die Tests der beiden Tabellen-Ersatzteile gemeinsam brauchen
    internal static class Arbeitsmappe
    {
        // Eine Mappe mit den Blättern "Eins" (A1 = 2), "Versteckt" (verborgen) und "Zwei"
        public static FileInfo Erstelle(string ordner, string name)
        {
            Directory.CreateDirectory(ordner);
            var datei = new FileInfo(Path.Combine(ordner, name));
            using (var x = new XLWorkbook())
            {
                x.AddWorksheet("Eins").Cell(1, 1).Value = 2;
                x.AddWorksheet("Versteckt").Visibility = XLWorksheetVisibility.Hidden;
                x.AddWorksheet("Zwei");
                x.SaveAs(datei.FullName);
            }
            return datei;
        }

        // Führt zeigen aus und gibt die Datei zurück, deren Pfad der Ersatz beim Zeigen ausgibt
        public static string Gezeigt(Action zeigen)
        {
            TextWriter konsole = Console.Out;
            var ausgabe = new StringWriter();
            Console.SetOut(ausgabe);
            try { zeigen(); }
            finally { Console.SetOut(konsole); }
            return ausgabe.ToString().Split('\n').Select(l => l.Trim()).Last(l => l.EndsWith(".xlsx"));
        }
    }
}
