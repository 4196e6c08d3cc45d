/*
 * Checks the scenario export into the workbook template and the Calculator rules under it. The
 * export test builds one scenario with NeuesSzenario and exports it through Exportiere once per
 * registry key. It then reads the written file with ClosedXML and recomputes the expected cells by
 * hand. Exportiere changes process-wide state (a registry key, the thread culture, the current
 * directory) and restores it in finally. CalculatorTests calls Calculator directly on scenarios
 * built in memory by Neu and Buchung.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using ExcelCalc;
using Microsoft.Win32;
using Pensionsplanung.BusinessLayer;
using Xunit;

namespace Pensionsplanung.Tests
{
    // The export as the main window runs it, through the back end whose key is in HKEY_CLASSES_ROOT;
    // the stand-in prints the path of the shown workbook.
    [Collection("Registry")]
    public class ExportTests
    {
        /// <summary>
        /// Folder of the test assembly: the template is read from its "de" subfolder, and
        /// Exportiere makes it the current directory.
        /// </summary>
        private static readonly string Ordner = Path.GetDirectoryName(typeof(ExportTests).Assembly.Location);

        [Theory]
        [InlineData("Excel.Application")]
        [InlineData("com.sun.star.ServiceManager")]
        public void Export_FillsTheTemplateAndIsRecorded(string schluessel)
        {
            MainModel model = TestDb.NeuesModell();
            Szenario s = NeuesSzenario(model);
            int jahr = DateTime.Now.Year;
            // Stays 0 when the year has no entry yet, so the check after the export also holds on
            // a fresh database.
            int vorher = model.GetAnzahlExporte().TryGetValue(jahr, out int n) ? n : 0;
            // Das Jahr, das die Vorlage vor dem Export in D4 hat, ist die Basis der AHV-Teuerung
            int basis;
            using (var vorlage = new XLWorkbook(Path.Combine(Ordner, "de", "Pensionsplanung.xlsx")))
                basis = (int)vorlage.Worksheet("Nominell").Cell(4, 4).GetDouble();

            string pfad = Exportiere(model, s, schluessel);

            Assert.Equal(vorher + 1, model.GetAnzahlExporte()[jahr]);
            using (var wb = new XLWorkbook(pfad))
            {
                var ws = wb.Worksheet("Nominell");
                // Turns a year into a column by subtracting 2022, so 2055 lands in column 33.
                IXLCell Z(int zeile, int j) => ws.Cell(zeile, j - 2022); // 2026 in Spalte D
                double W(int zeile, int j) => Z(zeile, j).GetDouble();
                // Compares ARGB values because Color equality also checks whether a color is
                // named, which a fill read back from the file is not.
                bool Gruen(int zeile, int j) => Z(zeile, j).Style.Fill.BackgroundColor.Color.ToArgb() == Color.LightGreen.ToArgb();
                void Ist(int zeile, int j, double erwartet, bool? gruen = null)
                {
                    Assert.Equal(erwartet, W(zeile, j), 6);
                    if (gruen != null) Assert.Equal(gruen, Gruen(zeile, j));
                }

                Assert.Equal("Pensionsplanung Test Kunde; Variante A", ws.Cell(2, 2).GetString());
                Assert.Equal((2025.0, 2055.0, ""), (ws.Cell(4, 3).GetDouble(), W(4, 2055), Z(4, 2056).GetString()));
                // Inputs copied to the sheet: both birth years, the married flag as 1, and the
                // rates as fractions, so the scenario's 1, 0.5, 2, 3 and BVG 1 percent become
                // 0.01, 0.005, 0.02, 0.03 and 0.01.
                Assert.Equal(new[] { 1962, 1964, 1, 0.01, 0.005, 0.02, 0.03, 0.01 },
                    new[] { ws.Cell(41, 2), ws.Cell(42, 2), ws.Cell(43, 2), ws.Cell(44, 2), ws.Cell(45, 2), ws.Cell(45, 3), ws.Cell(45, 4), ws.Cell(34, 2) }.Select(c => c.GetDouble()));

                // Einkommen: geschrieben in den Jahren des Wechsels (mit Monatsanteilen), dazwischen aus der Vorlage
                foreach (var (zeile, j, betrag) in new[] { (6, 2026, 100000), (6, 2030, 100000 * 6 / 12 + 20000 * 6 / 12), (6, 2031, 20000),
                    (6, 2032, 20000 * 6 / 12), (6, 2033, 0), (9, 2026, 60000), (9, 2033, 60000 * 3 / 12), (9, 2034, 0) })
                    Assert.Equal(((double)betrag, false), (W(zeile, j), Z(zeile, j).HasFormula));
                // Years between changes are not written and keep the template formula, yet still
                // give the old amounts. A written change year mixes both amounts: 2030 with month
                // 6 gives 100000 × 6/12 + 20000 × 6/12 = 60000.
                Assert.Equal((100000.0, 60000.0, true), (W(6, 2029), W(9, 2032), Z(6, 2029).HasFormula && Z(9, 2032).HasFormula));

                // Renten: erstes Jahr nach Monaten; AHV mit der Teuerung ab dem Jahr der Vorlage
                Assert.Equal(new double[] { 0, 30000 * 6 / 12, 30000, 30000, 0, 12000, 12000 },
                    new[] { W(8, 2029), W(8, 2030), W(8, 2031), W(8, 2045), W(11, 2032), W(11, 2033), W(11, 2045) });
                // AHV 1 starts in month 4, so 2031 counts 9 of 12 months. AHV grows 1 % a year
                // from the template year, while the PK pensions above do not.
                Ist(7, 2031, Math.Pow(1.01, 2031 - basis) * 20000 * 9 / 12);
                Ist(7, 2040, Math.Pow(1.01, 2040 - basis) * 20000);
                Ist(10, 2034, Math.Pow(1.01, 2034 - basis) * 16000 * 6 / 12);
                Ist(10, 2040, Math.Pow(1.01, 2040 - basis) * 16000);

                // Laufende Kosten, Hypothek (Zins auf der Schuld des Jahres, ab der Rückzahlung 2029 kleiner) und spezielle Buchungen (grün)
                Ist(17, 2027, -42000 * 1.01);
                // The mortgage is -500000 in column C (2025), and 1.5 % interest gives -7500.
                // After the 100000 repayment in 2029 the debt of 400000 gives -6000. Row 17 is the
                // yearly cost (2000 + 1500) × 12 = 42000, grown by 1 %.
                Assert.Equal((-500000.0, -7500.0, -6000.0, -6000.0), (ws.Cell(36, 3).GetDouble(), W(18, 2028), W(18, 2029), W(18, 2048)));
                Ist(36, 2029, -400000, true);
                Ist(12, 2026, 5000, true);
                Ist(22, 2030, -12000, true);
                // A total not marked per year is spread over its years: 60000 over 2027–2028 gives
                // 30000 each.
                Ist(24, 2028, -30000, true);
                // The 40000 value increase is spread likewise, adding 20000 to the 800000 property
                // in 2027.
                Ist(35, 2027, 820000, true);
                // Equities grow 3 % twice before the 30000 sale. 3b gets half of the 10000 paid in
                // over 2026–2027, and 8 % capital tax falls on the 100000 PK withdrawal.
                Ist(32, 2027, 100000 * 1.03 * 1.03 - 30000, true);
                Ist(31, 2026, 30000 * 1.02 + 5000, true);
                Ist(21, 2031, -8000, true);

                // BVG: Zuwächse bis zu ihrem Jahr (im letzten nach Monaten und grün), dann der PK-Bezug
                double bvg = 400000;
                // Recomputes BVG with a 1 % return. Increment 1 adds 12000 until 2029 and, with
                // month 6, half of it in 2030. Increment 2 has no month and counts fully through
                // 2028. The 100000 PK withdrawal comes off in 2031.
                for (int j = 2026; j <= 2031; j++)
                    bvg = bvg * 1.01 + (j < 2030 ? 12000 : j == 2030 ? 6000 : 0) + (j <= 2028 ? 6000 : 0) - (j == 2031 ? 100000 : 0);
                Ist(34, 2031, bvg);
                // The last year of each increment is green (2028, 2030); 2027 is not.
                Assert.Equal((false, true, true), (Gruen(34, 2027), Gruen(34, 2028), Gruen(34, 2030)));

                // Bezug 3a (Restbetrag) und 3b (mehr als da ist): beide auf den Stand gekappt
                double konto3a = 50000, konto3b = 30000;
                // 3a balance: 2 % return plus 7000 per year through 2029. Withdrawing the
                // remainder in 2030 leaves row 30 at 0 and costs 5 % tax on that balance.
                for (int j = 2026; j <= 2030; j++) konto3a = konto3a * 1.02 + (j < 2030 ? 7000 : 0);
                // 3b balance grows 2 % with 5000 paid in during 2026 and 2027. By 2032 it stays
                // below the 50000 requested, so the withdrawal is capped to it.
                for (int j = 2026; j <= 2032; j++) konto3b = konto3b * 1.02 + (j < 2028 ? 5000 : 0);
                Ist(30, 2030, 0);
                Ist(21, 2030, -konto3a * 0.05, true);
                Assert.True(konto3b < 50000);
                Ist(31, 2032, 0);
                // The capped 3b withdrawal is the last summand of the row 28 formula for 2032;
                // invariant culture because the formula uses a decimal point.
                Assert.Equal(konto3b, double.Parse(Z(28, 2032).FormulaA1.Split('+').Last(), CultureInfo.InvariantCulture), 6);

                // Steuern aus den Summen des Blatts: Einkommen nach drei Stufen, Vermögen ohne BVG nach Schwellen
                Ist(14, 2026, 165000);
                // 165000 is 100000 + 60000 + 5000 income. Net income deducts 42000 costs, 7500
                // interest and 33000 income tax (20 %), less the 3a and 3b payments. Assets add
                // liquidity grown 0.5 %, 3a 58000, 3b 35600, equities 103000, funds 51500 and
                // property, less both debts, without BVG. The sum is above 500000, so 0.25 %
                // applies.
                Ist(20, 2026, -0.0025 * (50000 * 1.005 + (165000 - 42000 - 7500 - 33000) - 7000 - 5000
                    + 58000 + 35600 + 103000 + 51500 + 800000 - 500000 - 20000));
                for (int j = 2026; j <= 2055; j++)
                {
                    // Income tax: 20 % through the earlier pension year 2030, 15 % through the
                    // later 2033, 10 % afterwards.
                    Ist(19, j, -W(14, j) * (j <= 2030 ? 0.2 : j <= 2033 ? 0.15 : 0.1));
                    // Assets for the wealth tax: total wealth in row 38, with the negative tax of
                    // row 20 added back and BVG in row 34 taken out. The rate is that of the
                    // highest threshold below v.
                    double v = W(38, j) - W(20, j) - W(34, j);
                    Ist(20, j, -v * (v > 1000000 ? 0.004 : v > 500000 ? 0.0025 : 0.001));
                }
                Assert.True(W(38, 2040) - W(34, 2040) > 1000000);

                // Das reale Blatt: dieselben Buchungen ohne Teuerung
                var real = wb.Worksheet("Real");
                // E17 is 2027 and R7 is 2038: the same cost and AHV amounts as the nominal sheet,
                // without the 1 % growth.
                Assert.Equal((-42000.0, 20000.0), (real.Cell(17, 5).GetDouble(), real.Cell(7, 18).GetDouble()));

                // Etappenplan: die Enden der Etappen und das Vermögen am Ende der ersten
                var etappen = wb.Worksheet("Etappenplan nominell");
                // Stage ends sit in row 6, every second column from D; D7 holds the total wealth
                // at the end of 2030.
                Assert.Equal(new double[] { 2030, 2034, 2038, 2042, 2046 }, new[] { 4, 6, 8, 10, 12 }.Select(c => etappen.Cell(6, c).GetDouble()));
                Assert.Equal(W(38, 2030), etappen.Cell(7, 4).GetDouble(), 6);

                var werte = wb.Worksheet("Werte dieses Szenario");
                double Wert(int zeile, int spalte) => Convert.ToDouble(werte.Cell(zeile, spalte).Value);
                // Inputs echoed on the values sheet, e.g. 42000 as the yearly costs (2000 + 1500)
                // × 12, and the AHV 2 amount, year and month.
                Assert.Equal(new double[] { 100000, 2030, 6, 16000, 2034, 7, 800000, 500000, 1.5, 42000, 20, 10, 1, 1 },
                    new[] { Wert(5, 2), Wert(5, 3), Wert(5, 4), Wert(12, 2), Wert(12, 3), Wert(12, 4), Wert(18, 2), Wert(21, 2), Wert(22, 2), Wert(27, 2), Wert(31, 2), Wert(33, 2), Wert(35, 2), Wert(36, 2) });
                // Die Buchungen ab Zeile 40 in ihrer Reihenfolge; die zweite ist der Bezug 3a mit Restbetrag
                Assert.Equal(s.SpezielleBuchungen.Select(b => b.Beschreibung).Concat(new[] { "" }), Enumerable.Range(40, 11).Select(r => werte.Cell(r, 1).GetString()));
                Assert.Equal(s.SpezielleBuchungen[1].Buchungstyp.Beschreibung, werte.Cell(41, 2).GetString());
                Assert.Equal(new double[] { 2030, 2030, 0, 0, 1 }, Enumerable.Range(3, 5).Select(c => Wert(41, c)));
            }
            File.Delete(pfad);
        }

        // Exportiert mit nur diesem Schlüssel, auf Deutsch, im Ausgabeordner; gibt die gezeigte Datei zurück.
        private static string Exportiere(MainModel model, Szenario s, string schluessel)
        {
            CultureInfo kultur = Thread.CurrentThread.CurrentCulture;
            string aktuell = Directory.GetCurrentDirectory();
            try
            {
                // Creates just this key for the export and closes the returned handle at once.
                Registry.ClassesRoot.CreateSubKey(schluessel).Close();
                Assert.Equal(schluessel == "Excel.Application", CheckExcelOrCalcExists.ExcelAvailable);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-CH");
                Directory.SetCurrentDirectory(Ordner);
                return Arbeitsmappe.Gezeigt(() => model.ExportSzenario2Excel(s));
            }
            finally
            {
                Directory.SetCurrentDirectory(aktuell);
                Thread.CurrentThread.CurrentCulture = kultur;
                // The key is removed last, and with false the call does not throw if it is already
                // gone, so the next case starts without it.
                Registry.ClassesRoot.DeleteSubKeyTree(schluessel, false);
            }
        }

        private static Szenario NeuesSzenario(MainModel model)
        {
            Kunde kunde = TestDb.NeuerKunde(model);
            kunde.Jahrgang1 = 1962; kunde.Jahrgang2 = 1964; kunde.IstVeheiratet = true;
            foreach (var (schwelle, satz) in new[] { (500000.0, 0.25), (0.0, 0.1), (1000000.0, 0.4) })
                kunde.Vermoegenssteuer.Add(new Vermoegenssteuer(Guid.NewGuid(), "", schwelle, satz, kunde.KundeId));

            Szenario s = model.AddSzenario(kunde);
            s.Titel = "Variante A"; s.Startjahr = 2025;
            s.Einkommen1 = 100000; s.Pensionsjahr1 = 2030; s.Pensionsmonat1 = 6;
            s.Einkommen1NachTp1 = 20000; s.Einkommen1NachTp1Jahr = 2032; s.Einkommen1NachTp1Monat = 6;
            s.Einkommen2 = 60000; s.Pensionsjahr2 = 2033; s.Pensionsmonat2 = 3;
            s.AhvRente1 = 20000; s.AnspruchAhvJahr1 = 2031; s.AnspruchAhvMonat1 = 4;
            s.AhvRente2 = 16000; s.AnspruchAhvJahr2 = 2034; s.AnspruchAhvMonat2 = 7;
            s.PkRente1 = 30000; s.AnspruchPkJahr1 = 2030; s.AnspruchPkMonat1 = 7;
            s.PkRente2 = 12000; s.AnspruchPkJahr2 = 2033; s.AnspruchPkMonat2 = 1;
            s.Teuerung = 1; s.RenditeLiquiditaet = 0.5; s.Rendite3a3b = 2; s.RenditeAktienfonds = 3; s.BvgRendite = 1; s.Zinssatz = 1;
            s.Steuersatz1 = 20; s.Steuersatz2 = 15; s.Steuersatz3 = 10;
            s.Liquiditaet = 50000; s.Vorsorge3a = 50000; s.Vorsorge3b = 30000; s.ObligationenAktien = 100000; s.Fonds = 50000;
            s.BvgGuthaben = 400000; s.Wohneigentum = 800000; s.Hyposchulden = 500000; s.HypothekZinssatz = 1.5; s.AndereSchulden = 20000;
            s.Wohnkosten = 2000; s.Haushaltskosten = 1500;
            s.BvgZuwachs1 = 12000; s.BvgZuwachs1Jahr = 2030; s.BvgZuwachs1Monat = 6; s.BvgZuwachs2 = 6000; s.BvgZuwachs2Jahr = 2028;
            s.EndeEtappe1 = 2030; s.EndeEtappe2 = 2034; s.EndeEtappe3 = 2038; s.EndeEtappe4 = 2042; s.EndeEtappe5 = 2046;

            // Finds the booking type by its GUID among the model's loaded types; Single throws if
            // it is missing or listed twice. The description comes from the type, which the values
            // sheet check compares.
            void Buchung(string typ, int von, int bis, double betrag, double satz = 0, bool proJahr = false, bool rest = false, double wert = 0)
            {
                Buchungstyp bt = model.Buchungstypen.Single(b => b.BuchungstypId == new Guid(typ));
                s.SpezielleBuchungen.Add(new SpezielleBuchung(Guid.NewGuid(), s, bt)
                {
                    Beschreibung = bt.Beschreibung, VonJahr = von, BisJahr = bis, Betrag = betrag, SteuersatzKapitalbezug = satz,
                    BetragIstProJahr = proJahr, AufloesungRestbetrag = rest, WertvermehrungEigentum = wert
                });
            }
            // The order of these calls is the row order from row 40 on the values sheet; the 3a
            // remainder withdrawal must stay second.
            Buchung(CalculatorTests.PkBezug, 2031, 2031, 100000, satz: 8);
            Buchung("3CA055A5-10E4-4ED8-9F50-E56A8B833E20", 2030, 2030, 0, satz: 5, rest: true); // Bezug 3a
            Buchung("58584bd6-52ee-4a8f-9291-5f7dfef5c699", 2032, 2032, 50000); // Bezug 3b
            Buchung("B7DD5D61-4CEE-46A5-AC96-D13DAAC3DA7C", 2027, 2027, 30000); // Verkauf Aktien
            Buchung("12fc694c-f6ca-4d84-be19-68f0d95b3f1b", 2029, 2029, 100000); // Rückzahlung Hypo
            Buchung(CalculatorTests.Einzahlung3a, 2026, 2029, 7000, proJahr: true);
            Buchung("F5B217E1-7A59-4FA1-888F-2798B474F2A2", 2026, 2027, 10000); // Einzahlung 3b
            Buchung("56E347B5-EA05-430E-A27D-86F488D88ADC", 2027, 2028, 60000, wert: 40000); // Wohneigentum
            Buchung("F7C44A7A-D8BB-4AE9-9AEB-DDB97F7167EF", 2026, 2035, 5000, proJahr: true); // Diverse Einkommen 1
            Buchung("E766B45C-5B2B-42A7-80FB-5283895B6FEF", 2030, 2030, 12000); // Diverse Ausgaben 1
            return s;
        }
    }

    // The rules the export rests on.
    public class CalculatorTests
    {
        internal const string Einzahlung3a = "D9FAE111-D768-4E34-9609-48FE028621DD", PkBezug = "A633D57D-07C3-464E-AAE0-D2CF2CCA2076";

        private static Szenario Neu() => new Szenario(new Kunde(Guid.NewGuid())) { SpezielleBuchungen = new List<SpezielleBuchung>() };

        private static void Buchung(Szenario s, string typ, int von, int bis, double betrag, double satz = 0, bool proJahr = false, bool rest = false) =>
            s.SpezielleBuchungen.Add(new SpezielleBuchung(Guid.NewGuid(), s, new Buchungstyp(new Guid(typ), "", true))
            { VonJahr = von, BisJahr = bis, Betrag = betrag, SteuersatzKapitalbezug = satz, BetragIstProJahr = proJahr, AufloesungRestbetrag = rest });

        [Fact]
        public void GetEinkommen_MonthSharesAtEachChangeAndNothingAfterTheLast()
        {
            Szenario s = Neu();
            s.Einkommen1 = 120000; s.Pensionsjahr1 = 2030; s.Pensionsmonat1 = 4;
            s.Einkommen1NachTp1 = 60000; s.Einkommen1NachTp1Jahr = 2033; s.Einkommen1NachTp1Monat = 6;
            s.Einkommen1NachTp2 = 24000; s.Einkommen1NachTp2Jahr = 2036; s.Einkommen1NachTp2Monat = 9;
            s.Einkommen2 = 50000; s.Pensionsjahr2 = 2031; s.Pensionsmonat2 = 12; s.Einkommen2NachTp1 = 15000;
            // 2030 with month 4: 120000 × 4/12 + 60000 × 8/12 = 80000. The last change, in 2036
            // month 9, gives 24000 × 9/12 = 18000, then 0 from 2037. The 12.0 keeps the month
            // shares out of integer division.
            Assert.Equal(new double[] { 120000, 120000 * 4 / 12.0 + 60000 * 8 / 12.0, 60000, 60000 * 6 / 12.0 + 24000 * 6 / 12.0, 24000, 24000 * 9 / 12.0, 0 },
                new[] { 2029, 2030, 2032, 2033, 2035, 2036, 2037 }.Select(j => Calculator.GetEinkommen(s, j, true)));
            // Die zweite Person hat ihre eigenen Felder; ein Wechsel ohne Jahr gilt für immer
            Assert.Equal(new double[] { 50000, 50000, 15000 }, new[] { 2030, 2031, 2040 }.Select(j => Calculator.GetEinkommen(s, j, false)));
        }

        [Fact]
        public void GetEinkommen_SortsTheChangesByYear()
        {
            // Jeder Betrag gilt bis zu seinem Jahr, auch in umgekehrter Reihenfolge eingegeben
            Szenario s = Neu();
            s.Einkommen1 = 90000; s.Pensionsjahr1 = 2035; s.Pensionsmonat1 = 6;
            s.Einkommen1NachTp1 = 60000; s.Einkommen1NachTp1Jahr = 2032;   // ohne Monat: ganzes Jahr
            s.Einkommen1NachTp2 = 100000; s.Einkommen1NachTp2Jahr = 2030; s.Einkommen1NachTp2Monat = 3;
            // Sorted by year: 100000 until 2030 (month 3: 25000 + 45000 = 70000). Then 60000
            // through 2032, which has no month and counts whole, then 90000 until 2035 (month 6:
            // 45000), then 0.
            Assert.Equal(new double[] { 100000, 100000 * 3 / 12.0 + 60000 * 9 / 12.0, 60000, 60000, 90000, 90000 * 6 / 12.0, 0 },
                new[] { 2029, 2030, 2031, 2032, 2034, 2035, 2036 }.Select(j => Calculator.GetEinkommen(s, j, true)));
        }

        [Fact]
        public void GetSteuersatz_ThreeStagesByTheTwoPensionYears()
        {
            Szenario s = Neu();
            s.Pensionsjahr1 = 2034; s.Pensionsjahr2 = 2030;
            s.Steuersatz1 = 30; s.Steuersatz2 = 20; s.Steuersatz3 = 10;
            // The pension years are given in reverse. The earlier one, 2030, ends 30 %; the later
            // one, 2034, ends 20 %; then 10 %. Percents become fractions.
            Assert.Equal(new[] { 0.3, 0.2, 0.2, 0.1 }, new[] { 2030, 2031, 2034, 2035 }.Select(j => Calculator.GetSteuersatz(j, s)));
        }

        [Fact]
        public void GetSteuersatzVermoegen_RateOfTheHighestThresholdBelow()
        {
            var k = new Kunde(Guid.NewGuid());
            foreach (var (schwelle, satz) in new[] { (1000000.0, 0.5), (100000.0, 0.125), (500000.0, 0.25) })
                k.Vermoegenssteuer.Add(new Vermoegenssteuer(Guid.NewGuid(), "", schwelle, satz, k.KundeId));
            // Rates are percents: 0.125 becomes 0.00125. A threshold must be exceeded, so 100000
            // and 500000 still take the lower rate, and nothing below the first threshold is
            // taxed.
            Assert.Equal(new[] { 0, 0, 0.00125, 0.00125, 0.0025, 0.005 },
                new[] { -5000.0, 100000, 100001, 500000, 500001, 2000000 }.Select(v => Calculator.GetSteuersatzVermoegen(k, v)));
        }

        [Fact]
        public void GetSpezielleBuchungen_PerYearSpreadAndRemainder()
        {
            Szenario s = Neu();
            Buchung(s, Einzahlung3a, 2026, 2030, 7000, proJahr: true);
            Buchung(s, Einzahlung3a, 2028, 2030, 9000);
            Buchung(s, Einzahlung3a, 2030, 2030, 500, proJahr: true);   // ein zweiter Betrag pro Jahr zählt dazu
            Buchung(s, PkBezug, 2030, 2031, 0, rest: true);
            // 2028: 7000 per year plus 9000 spread over three years gives 10000. 2030 adds the
            // second per-year 500 for 10500, and 2031 has nothing.
            Assert.Equal(new double[] { 7000, 7000 + 3000, 10500, 0 },
                new[] { 2026, 2028, 2030, 2031 }.Select(j => Calculator.GetSpezielleBuchungen(j, new Guid(Einzahlung3a), s)));
            // A remainder booking reports double.MaxValue in each of its years and 0 outside them.
            Assert.Equal(new double[] { 0, double.MaxValue, double.MaxValue }, new[] { 2029, 2030, 2031 }.Select(j => Calculator.GetSpezielleBuchungen(j, new Guid(PkBezug), s)));
        }

        [Fact]
        public void GetSpezielleBuchungenDict_SumsPerTaxRate()
        {
            Szenario s = Neu();
            Buchung(s, PkBezug, 2030, 2031, 20000, satz: 8);
            Buchung(s, PkBezug, 2030, 2030, 5000, satz: 8);
            Buchung(s, PkBezug, 2030, 2030, 30000, satz: 10);
            Buchung(s, PkBezug, 2031, 2031, 0, satz: 10, rest: true);
            Buchung(s, PkBezug, 2031, 2031, 4000, satz: 10);
            Buchung(s, Einzahlung3a, 2030, 2030, 1000, satz: 8);
            // Per rate in 2030: 8 % gets 20000 over two years = 10000 plus 5000, and 10 % gets
            // 30000. The 3a booking is another type and is left out.
            Assert.Equal(new Dictionary<double, double> { { 8, 15000 }, { 10, 30000 } }, Calculator.GetSpezielleBuchungenDict(2030, new Guid(PkBezug), s));
            // In 2031 the 10 % remainder gives double.MaxValue, which the added 4000 does not
            // change.
            Assert.Equal(new Dictionary<double, double> { { 8, 10000 }, { 10, double.MaxValue } }, Calculator.GetSpezielleBuchungenDict(2031, new Guid(PkBezug), s));
            Assert.Empty(Calculator.GetSpezielleBuchungenDict(2032, new Guid(PkBezug), s));
        }

        [Fact]
        public void GerundetAuf1000_WhenTheYearlyCostsStayBelow1000()
        {
            Szenario s = Neu();
            s.Wohnkosten = 50; s.Gesundheitskosten = 30;
            // Monthly costs 50 + 30 = 80 give 960 a year, below 1000.
            Assert.True(s.GerundetAuf1000());
            s.Verkehrskosten = 4;
            // Adding 4 gives 84 × 12 = 1008, no longer below.
            Assert.False(s.GerundetAuf1000());
        }
    }
}
