namespace Pensionsplanung.BusinessLayer
{
    using ExcelCalc;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;


    public class Export2Excel
    {
        public static void ExportSzenario2Excel(Szenario szenario)
        {
            // The wait cursor is set here and only reset after the workbook is shown. An exception
            // anywhere in between leaves the wait cursor in place.
            Cursor.Current = Cursors.WaitCursor;
            string filename = Config.Default.ExportFilename;

            if (!filename.Contains("\\"))
            {
                filename = System.IO.Directory.GetCurrentDirectory()
                    + "\\"
                    + System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToLower() +
                    "\\"
                    + filename;
            }

            // The template is opened and filled in place, and every sheet is matched against the
            // configured names. A template without a matching sheet is simply left untouched.
            IWorkbook wb = MainModel.GetWorkbook();
            wb.OpenFile(new System.IO.FileInfo(filename), false);
            IEnumerable<string> sheetNames = wb.GetAllWorksheetNames();        

            // A sheet name may match more than one branch. Each matching transfer runs on the same
            // sheet.
            foreach (string sheetName in sheetNames)
            {
                if (sheetName.Equals(Config.Default.ExportSheetNameReal)
                    || sheetName.Equals(Config.Default.ExportSheetNameNominell))
                {
                    UebertrageDaten(wb.GetWorksheet(sheetName), szenario);
                }
                if (sheetName.Equals(Config.Default.ExportSheetNameRealEtappe)
                    || sheetName.Equals(Config.Default.ExportSheetNameNominellEtappe))
                {
                    UebertrageEtappenplan(wb.GetWorksheet(sheetName), szenario);
                }
                if (sheetName.Equals("Werte dieses Szenario"))
                {
                    UebertrageSzenarioDaten(wb.GetWorksheet(sheetName), szenario);
                }                
            }
            wb.ShowAndMaximiseWorkbook();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Überträgt die Daten des Etappenplans nach Excel
        /// </summary>
        /// <param name="wks">Das Arbeitsblatt, auf das die Daten geschrieben werden</param>
        /// <param name="szenario">Das Szenario</param>
        private static void UebertrageEtappenplan(IWorksheet wks, Szenario szenario)
        {            
            // The stage ends go into row 6, in every second column (4, 6, 8, 10, 12). The template
            // keeps the columns in between for its own values.
            WriteValueToCell(6, 4, wks, szenario.EndeEtappe1);
            WriteValueToCell(6, 6, wks, szenario.EndeEtappe2);
            WriteValueToCell(6, 8, wks, szenario.EndeEtappe3);
            WriteValueToCell(6, 10, wks, szenario.EndeEtappe4);
            WriteValueToCell(6, 12, wks, szenario.EndeEtappe5);
        }

        /// <summary>
        /// Überträgt die Werte des Szenarios nach Excel
        /// </summary>
        /// <param name="wks">Das Arbeitsblatt, auf das die Daten geschrieben werden</param>
        /// <param name="szenario">Das Szenario</param>
        private static void UebertrageSzenarioDaten(IWorksheet wks, Szenario szenario)
        {
                       
            //Einkommen
            WriteValueToCell(5, 2, wks, szenario.Einkommen1);
            // Each person has one block: income in row 5 or 11, state pension one row below,
            // occupational pension two rows below. Column 2 holds the amount, column 3 the year
            // and column 4 the month the entitlement starts.
            WriteValueToCell(5, 3, wks, szenario.Pensionsjahr1);
            WriteValueToCell(5, 4, wks, szenario.Pensionsmonat1);
            
            WriteValueToCell(6, 2, wks, szenario.AhvRente1);
            WriteValueToCell(6, 3, wks, szenario.AnspruchAhvJahr1);
            WriteValueToCell(6, 4, wks, szenario.AnspruchAhvMonat1);

            WriteValueToCell(7, 2, wks, szenario.PkRente1);
            WriteValueToCell(7, 3, wks, szenario.AnspruchPkJahr1);
            WriteValueToCell(7, 4, wks, szenario.AnspruchPkMonat1);
            
            WriteValueToCell(11, 2, wks, szenario.Einkommen2);
            WriteValueToCell(11, 3, wks, szenario.Pensionsjahr2);
            WriteValueToCell(11, 4, wks, szenario.Pensionsmonat2);
            
            WriteValueToCell(12, 2, wks, szenario.AhvRente2);
            WriteValueToCell(12, 3, wks, szenario.AnspruchAhvJahr2);
            WriteValueToCell(12, 4, wks, szenario.AnspruchAhvMonat2);

            WriteValueToCell(13, 2, wks, szenario.PkRente2);
            WriteValueToCell(13, 3, wks, szenario.AnspruchPkJahr2);
            WriteValueToCell(13, 4, wks, szenario.AnspruchPkMonat2);
            
            //Vermögen
            WriteValueToCell(18, 2, wks, szenario.Wohneigentum);
            // The asset and debt rows run contiguously from 18 to 23. Debts are written with a
            // positive sign here, unlike the year-by-year sheets.
            WriteValueToCell(19, 2, wks, szenario.Vorsorge3a);
            WriteValueToCell(20, 2, wks, szenario.Vorsorge3b);
            WriteValueToCell(21, 2, wks, szenario.Hyposchulden);
            WriteValueToCell(22, 2, wks, szenario.HypothekZinssatz);
            WriteValueToCell(23, 2, wks, szenario.AndereSchulden);
            
            //Kosten
            WriteValueToCell(27, 2, wks, szenario.GetLaufendeKosten());

            //Steuern
            WriteValueToCell(31, 2, wks, szenario.Steuersatz1);
            WriteValueToCell(32, 2, wks, szenario.Steuersatz2);
            WriteValueToCell(33, 2, wks, szenario.Steuersatz3);
            
            //Prognose
            WriteValueToCell(35, 2, wks, szenario.Zinssatz);
            WriteValueToCell(36, 2, wks, szenario.Teuerung);
            
            //Spezielle Buchungen
            int cRow = 40;
            // Special bookings are listed one per row from row 40 downwards, in collection order.
            // An empty collection writes nothing below row 39.
            foreach (SpezielleBuchung spezBuchung in szenario.SpezielleBuchungen)
            {
                exportSpezBuchung(wks, spezBuchung, cRow);
                cRow++;
            }

        }

        /// <summary>
        /// Exportiert die Spezielle Buchung in eine bestimmte Zeile
        /// </summary>
        /// <param name="wks">Worksheet</param>
        /// <param name="spezBuchung">Spez. Buchung</param>
        /// <param name="currentRow">Zeile</param>
        private static void exportSpezBuchung(IWorksheet wks, SpezielleBuchung spezBuchung, int currentRow)
        {
            // Column layout of one booking row: description, type, from year, to year, amount,
            // increase in value, and resolution of the remainder.
            WriteValueToCell(currentRow, 1, wks, spezBuchung.Beschreibung);
            WriteValueToCell(currentRow, 2, wks, spezBuchung.Buchungstyp.Beschreibung);
            WriteValueToCell(currentRow, 3, wks, spezBuchung.VonJahr);
            WriteValueToCell(currentRow, 4, wks, spezBuchung.BisJahr);
            WriteValueToCell(currentRow, 5, wks, spezBuchung.Betrag);
            WriteValueToCell(currentRow, 6, wks, spezBuchung.WertvermehrungEigentum);
            WriteValueToCell(currentRow, 7, wks, spezBuchung.AufloesungRestbetrag);
        }

        /// <summary>
        /// Schreibt die Werte des Szenarios in ein Exceldokument als neues Szenario
        /// </summary>
        /// <param name="wks">Das Arbeitsblatt, in welches geschrieben wird</param>
        /// <param name="szenario">Das Szenario, welches geschrieben wird</param>
        private static void UebertrageDaten(IWorksheet wks, Szenario szenario)
        {
            //// EINSTELLUNGEN
            // Die Zeile, in der das Jahr eingetragen werden soll (im Format yyyy)
            int rowJahr = Config.Default.ExportZeileJahr;

            // Die Spalte, in die als Erstes geschrieben wird
            int colErstesJahr = Config.Default.ExportErsteJahrSpalte;

            // Die Zeile, in die das Erwerbseinkommen von Erwin geschrieben werden soll
            int rowErwinEink = Config.Default.ExportZeileErwerbseinkommenNettoMann;

            // Die Zeile, in die die Betriebliche PK Rente von Erwin geschrieben werden soll
            int rowErwinPK = Config.Default.ExportZeilePKRenteMann;
            
            // Die Zeile, in die das Erwerbseinkommen von Erwine geschrieben werden soll
            int rowErwineEink = Config.Default.ExportZeileErwerbseinkommenNettoFrau;
            
            // Die Zeile, in die die Betriebliche PK Rente von Erwine geschrieben werden soll
            int rowErwinePK = Config.Default.ExportZeilePKRenteFrau;
            
            // Die Zeile, in der die Berechnung die Gesamten weiteren Einkommen machen soll
            int rowDiversesWeiteresEinkommen1 = Config.Default.ExportZeileDiversesWeiteresEinkommen1;

            //////
            // AHV

            // Die Zeile, in die die AHV-Rente von Erwin geschrieben werden soll
            int rowErwinAHV = Config.Default.ExportZeileAHVRenteMann;

            // Die Zeile, in die die AHV-Rente von Erwine geschrieben werden soll
            int rowErwineAHV = Config.Default.ExportZeileAHVRenteFrau;

            // Die Zeile, in der die AHV-Limite angegeben wird für Paare
            int rowAHVLimite = Config.Default.ExportZeileAHVLimie;
                                                                                                  
                                                                                                  
            // Die Zeile, in der die Berechnung die Gesamten weiteren Einkommen machen soll
            int rowDiversesWeiteresEinkommen2 = Config.Default.ExportZeileDiversesWeiteresEinkommen2;

            //////
            // Total 

            // Die Zeile, in der die Berechnung das Totale Einkommen machen soll
            int rowTotalEinkommen = Config.Default.ExportZeileTotalEinkommen;

            //////
            //// AUSGABEN
            // Die Zeile, in der die Berechnung die Laufenden Kosten machen soll
            int rowLaufendeKosten = Config.Default.ExportZeileLaufendeKosten;

            // Die Zeile, in denen die Schuldzinsen der Hypothek aufgerechnet werden
            int rowSchuldzinsenHypothek = Config.Default.ExportZeileHypoZinsen;
                        
            // Die Zeile, in der die Steuern aufgeführt werden
            int rowSteuernAufEinkommen = Config.Default.ExportZeileSteuernEinkommen;

            // Die Zeile, in der die Steuern aufgeführt werden
            int rowSteuernAufVermögen = Config.Default.ExportZeileSteuernVermoegen;
                        
            // Die Zeile, in der die Steuern des Kapitalbezugs aufgeführt werden
            int rowSteuernAufKapitalbezug = Config.Default.ExportZeileSteuernKapitalbezug;

            // Die Zeile, in der die Berechnung die Gesamten weiteren Auslagen machen soll
            int rowDiversesWeitereAusgaben1 = Config.Default.ExportZeileDiversesWeitereAusgaben1;

            // Die Zeile, in der die Berechnung die Gesamten weiteren Auslagen II machen soll
            int rowDiversesWeitereAusgaben2 = Config.Default.ExportZeileDiversesWeitereAusgaben2;

            // Die Zeile, in der die Berechnung die Gesamten Projekt Auslagen machen soll
            int rowDiversesWeitereAusgabenProjekte = Config.Default.ExportZeileDiversesWeitereAusgabenProjekte;



            //////
            // Vermögen

            // Die Zeile, in der die Berechnung Bankkonto 3a machen soll
            int rowKonto3a = Config.Default.ExportZeileKonto3a;

            // Die Zeile, in der die Berechnung Bankkonto 3b machen soll
            int rowKonto3b = Config.Default.ExportZeileKonto3b;

            // Die Zeile, in der die Berechnung Eigentumswohnung machen soll
            int rowEigentumswohnung = Config.Default.ExportZeileEigentumswohnung;

            // Die Zeile, in der die Berechnung Hypothekarschulden machen soll
            int rowHypothekarschulden = Config.Default.ExportZeileHypothekarschulden;
                        
            // Die Zeile, in der die Berechnung AndereSchulden machen soll
            int rowAndereSchulden = Config.Default.ExportZeileAndereSchulden;

            //////
            //// PARAMETER 
            // Das Geburtsjahr von Erwin
            int rowJahrErwin = Config.Default.ExportZeileJahrgangMann;
            // Each parameter cell is addressed by a configured row and column pair, not by a year
            // column.
            int colJahrErwin = Config.Default.ExportSpalteJahrgangMann;

            // Das Geburtsjahr von Erwine
            int rowJahrErwine = Config.Default.ExportZeileJahrgangFrau;                                                          
            int colJahrErwine = Config.Default.ExportSpalteJahrgangFrau;

            // Ob sie verheiratet sind
            int rowVerheiratet = Config.Default.ExportZeileVerheiratet;
            int colVerheiratet = Config.Default.ExportSpalteVerheiratet;

            // Die Teuerung
            int rowProzentTeuerung = Config.Default.ExportZeileTeuerung;
            int colProzentTeuerung = Config.Default.ExportSpalteTeuerung;

            // Die Rendite des Liquiditätskontos
            int rowProzentRendite = Config.Default.ExportZeileRendite;
            // The three return rates sit side by side in consecutive columns of the same row.
            int colProzentRendite = Config.Default.ExportSpalteRendite;
            // Die Rendite des Säule3
            int colProzentRendite2 = Config.Default.ExportSpalteRendite + 1;
            // Die Rendite des Obligationen und Aktienkonto
            int colProzentRendite3 = Config.Default.ExportSpalteRendite + 2;

            //////
            // Finanz

            // Totales Vermögen
            int rowTotalVermögen = Config.Default.ZeileTotalVermoegen;

            // Das Liquiditätskonto
            int rowLiquiditaetskonto = Config.Default.ExportZeileLiquiditaet;

            // Das Obligationen und Aktienkonto
            int rowObliUndAktien = Config.Default.ExportZeileObliUndAktion;

            // Das Fondskonto
            int rowFonds = Config.Default.ExportZeileFonds;

            // Die Pensionskasse
            int rowPensionskasse = Config.Default.ExportZeileBvg;

            // Die Zeile, in der die Rendite der Pensionskasse steht
            int rowBvgRendite = Config.Default.ExportZeileBvg;

            //// WERTE
            // Der Mindestlohn
            double mindestLohn = 42.3;

            // Forfait oder acutal values
            bool forfait = szenario.GerundetAuf1000();
            // The minimum amount is 42.3 when values are rounded to thousands. Otherwise it is
            // scaled to full units, e.g. 42.3 becomes 42300. It serves as the base of the couple's
            // state pension cap.
            if (!forfait)
            {
                mindestLohn *= 1000;
            }

            // Die Zeile, in der die Formel erweitert werden soll
            int rowFormellAnpassen = 2;

            // Das Startjahr gemäss Excel
            int startJahrExcel = 0;

            // Die Formel, die angepasst werden muss
            int colFormeln = 2;
                       

            //// BERECHNUNGEN
            // Lese das Startjahr
            startJahrExcel = ReadIntValueFromCell(rowJahr, colErstesJahr, wks);

            // Den Titel setzen
            WriteValueToCell(rowJahr, colErstesJahr - 1, wks, szenario.Startjahr);

            // Frontabdruck
            WriteShortDateToCell(29, colErstesJahr - 1, wks, new DateTime(szenario.Startjahr, 12, 31));

            // Die Formel verändern wie im Frontabdruck
            WriteValueToCell(rowFormellAnpassen, colFormeln,  wks, ReadStringFromCell(rowFormellAnpassen, colFormeln, wks) + " " + szenario.GetKunde().Name + " " + szenario.GetKunde().Vorname + "; " + szenario.Titel);

            // Verheiratet
            if (szenario.GetKunde().IstVeheiratet)
            {
                // The married flag is written as 1 or 0 so that template formulas can multiply by
                // it.
                WriteValueToCell(rowVerheiratet, colVerheiratet, wks, 1);
            }
            else
            {
                WriteValueToCell(rowVerheiratet, colVerheiratet, wks, 0);
            }

            // Teuerung
            WriteValueToCell(rowProzentTeuerung, colProzentTeuerung, wks, szenario.Teuerung / 100);

            // Rendite
            WriteValueToCell(rowProzentRendite, colProzentRendite, wks, szenario.RenditeLiquiditaet/100);
            WriteValueToCell(rowProzentRendite, colProzentRendite2, wks, szenario.Rendite3a3b/100);
            WriteValueToCell(rowProzentRendite, colProzentRendite3, wks, szenario.RenditeAktienfonds/100);
            // The occupational-pension return goes two columns left of the first year column, in
            // the same row as the pension fund balance.
            WriteValueToCell(rowBvgRendite, colErstesJahr-2, wks, szenario.BvgRendite / 100);
            
            double lastEinkommenMann = -1;

            // Birth years of 0 or less count as not entered. The template's value is then left as
            // it is.
            if (szenario.GetKunde().Jahrgang1 > 0)
            {
                WriteValueToCell(rowJahrErwin, colJahrErwin, wks, szenario.GetKunde().Jahrgang1);
            }

            if (szenario.GetKunde().Jahrgang2 > 0)
            {
                WriteValueToCell (rowJahrErwine, colJahrErwine, wks, szenario.GetKunde().Jahrgang2);
            }

            // Berechnung des Einkommens von Erwin
            for (int spalte = colErstesJahr; spalte <= 100; spalte++)
            {
                // Lese das Jahr von Excel
                int jahr = ReadIntValueFromCell(rowJahr, spalte, wks);

                // Berechne das Einkommen für Erwins
                double berechnetesEinkommenMann = Calculator.GetEinkommen(szenario, jahr, true);                

                // Stelle das Einkommen richtig dar, wenn es einem anderen als im letzten Jahr entspricht
                if (lastEinkommenMann != berechnetesEinkommenMann)
                {
                    WriteValueToCell(rowErwinEink, spalte, wks, berechnetesEinkommenMann);
                    lastEinkommenMann = berechnetesEinkommenMann;
                }

                // Falls das Zahlungsende erreicht ist, dann -> Schleifenende
                if (ReadStringFromCell(rowJahr, spalte + 1, wks) == string.Empty)
                {
                    spalte = 101;
                }
            }

            // PK-Rente M
            if (ReadValueFromCell(rowJahr, colErstesJahr, wks) > szenario.AnspruchPkJahr1)
            {
                WriteValueToCell(rowErwinPK, colErstesJahr, wks, szenario.PkRente1 * (1 + ReadValueFromCell(rowErwinPK, 2, wks)));
            }

            for (int spalte = colErstesJahr; spalte <= 100; spalte++)
            {
                // Wenn erreicht ist das Jahr, in dem Erwin eine PKRente bezieht -> entweder / 12 und dann Monat, oder einfach eine Summe
                if (ReadValueFromCell(rowJahr, spalte, wks) == szenario.AnspruchPkJahr1 && !string.IsNullOrEmpty(ReadStringFromCell(rowJahr,spalte,wks)))
                {
                    // In the entitlement year only the months from the start month onward count.
                    // Example: 24000 a year from month 7 gives 24000 / 12 × 6 = 12000. The
                    // following year gets the full amount with the growth factor, and later years
                    // are left to the template.
                    WriteValueToCell(rowErwinPK, spalte, wks, szenario.PkRente1 / 12 * (12 - szenario.AnspruchPkMonat1 + 1));
                    WriteValueToCell(rowErwinPK, spalte + 1, wks, szenario.PkRente1 * (1 + ReadValueFromCell(rowErwinPK, 2, wks)));
                    spalte = 101;
                }
            }

            // AHV-Rente Medianinflation berechnung
            double inflation = wks.ReadValueFromCell(rowErwinAHV, 2) * 100;                                             

            // Berechnung der AHV M
            for (int spalte = colErstesJahr; spalte <= 100; spalte++)
            {
                double ahvErwin = 0;
                int monatErwin = 0;
                double ahvErwine = 0;
                int monatErwine = 0;

                // Die AHV Rente für Erwin im Jahr des Bezugs
                if (ReadValueFromCell(rowJahr, spalte, wks) == szenario.AnspruchAhvJahr1 && !string.IsNullOrEmpty(ReadStringFromCell(rowJahr,spalte,wks)))
                {
                    // The pension is indexed from the template start year to the entitlement year,
                    // then pro-rated by month. Example: 1% inflation, 5 years, 20000 a year,
                    // starting in month 10 gives 1.01^5 × 20000 / 12 × 3 ≈ 5255.
                    ahvErwin = Math.Pow(1 + inflation / 100, szenario.AnspruchAhvJahr1 - startJahrExcel) * szenario.AhvRente1 / 12 * (12 - szenario.AnspruchAhvMonat1 + 1);
                    monatErwin = (12 - szenario.AnspruchAhvMonat1 + 1);
                }

                // Die AHV Rente für Erwin (danach)
                if (ReadValueFromCell(rowJahr, spalte, wks) > szenario.AnspruchAhvJahr1 && !string.IsNullOrEmpty(ReadStringFromCell(rowJahr, spalte, wks)))
                {
                    // From the year after the entitlement year onward, the full annual pension is
                    // indexed to that column's year.
                    ahvErwin = Math.Pow(1 + inflation / 100, ReadValueFromCell(rowJahr, spalte, wks) - startJahrExcel) * szenario.AhvRente1;
                    monatErwin = 12;
                }

                // Die AHV Rente für Erwine im Jahr des Bezugs
                if (ReadValueFromCell(rowJahr, spalte, wks) == szenario.AnspruchAhvJahr2 && !string.IsNullOrEmpty(ReadStringFromCell(rowJahr,spalte,wks)))
                {
                    ahvErwine = Math.Pow(1 + inflation / 100, szenario.AnspruchAhvJahr2 - startJahrExcel) * szenario.AhvRente2 / 12 * (12 - szenario.AnspruchAhvMonat2 + 1);
                    monatErwine = (12 - szenario.AnspruchAhvMonat2 + 1);
                }

                // Die AHV Rente für Erwine (danach)
                if (ReadValueFromCell(rowJahr, spalte, wks) > szenario.AnspruchAhvJahr2 && !string.IsNullOrEmpty(ReadStringFromCell(rowJahr, spalte, wks)))
                {
                    ahvErwine = Math.Pow(1 + inflation / 100, ReadValueFromCell(rowJahr, spalte, wks) - startJahrExcel) * szenario.AhvRente2;
                    monatErwine = 12;
                }

                // Falls es keine Paar ist, wird AHV-Limite irrelevant auf die Berechnung
                if (!szenario.GetKunde().IstVeheiratet || ahvErwin == 0 || ahvErwine == 0)
                {
                    WriteValueToCell(rowErwinAHV, spalte, wks, ahvErwin);
                    WriteValueToCell(rowErwineAHV, spalte, wks, ahvErwine);
                }
                else
                {
                    // Falls es ein Paar ist, wird die AHV-Limite relevant auf die Berechnung
                    // AHV-Limite muss von Hand berechnet werden, da in Excel die definierte Funktion nicht funktioniert 
                    double ahvLimite = RechneAhvLimite(mindestLohn, wks.ReadValueFromCell(rowJahr, spalte), inflation);

                     // Falls die beide Monate im Jahr hat, dann wird eine prozentuale Aufteilung gemach (wobei AHV-Limie eingehalten werden muss)
                    if (monatErwin == 12 && monatErwine == 12)
                    {
                        // With both pensions running all year, the cap is split in proportion to
                        // each pension, and no one receives more than their own amount. Example:
                        // 30000 and 20000 with a cap of 45000 gives 27000 and 18000.
                        WriteValueToCell(rowErwinAHV, spalte, wks, Math.Min(ahvErwin, ahvLimite * ahvErwin / (ahvErwin + ahvErwine)));
                        WriteValueToCell(rowErwineAHV, spalte, wks, Math.Min(ahvErwine, ahvLimite * ahvErwine / (ahvErwin + ahvErwine)));
                    }
                    else
                    {
                        // Dies ist extrem Kompliziert, da bei jedem Monat neu beurteilen muss, ob die AHV-Limite überschritten wird
                        double monatsbetragErwin = ahvErwin / monatErwin * 12;
                        double monatsbetragErwine = ahvErwine / monatErwine * 12;
                        WriteValueToCell(rowErwinAHV, spalte, wks, 0);
                        WriteValueToCell(rowErwineAHV, spalte, wks, 0);

                        // This per-month accumulation reads the cell back after each write, so it
                        // depends on the sheet returning the value just written.
                        for (int monat = 1; monat <= 12; monat++)
                        {
                            double ahvLimiteMonat = 0;

                            // Prozentuale Aufteilung im Wert, in dem es keine AHV-Limite überschreitet 
                            if (monatErwin >= monat || monatErwin == 12)
                            {
                                ahvLimiteMonat = ahvLimiteMonat + monatsbetragErwin;
                            }

                            if (monatErwine >= monat || monatErwine == 12)
                            {
                                ahvLimiteMonat = ahvLimiteMonat + monatsbetragErwine;
                            }

                            // Wert schreiben
                            if (monatErwin >= monat || monatErwin == 12)
                            {
                                WriteValueToCell (rowErwinAHV, spalte, wks, ReadValueFromCell(rowErwinAHV, spalte, wks) + Math.Min(monatsbetragErwin, ahvLimite * monatsbetragErwin / ahvLimiteMonat) / 12);
                            }

                            if (monatErwine >= monat || monatErwine == 12)
                            {
                                WriteValueToCell(rowErwineAHV, spalte, wks, ReadValueFromCell(rowErwineAHV, spalte, wks) + Math.Min(monatsbetragErwine, ahvLimite * monatsbetragErwine / ahvLimiteMonat) / 12);
                            }
                        }
                    }
                }

                // Entitlements before 2010 are treated as running all year for the end test only;
                // the values written above are not affected.
                if (szenario.AnspruchAhvJahr1 < 2010)
                {
                    monatErwin = 12;
                }

                if (szenario.AnspruchAhvJahr2 < 2010)
                {
                    monatErwine = 12;
                }

                // Falls der Bezug vorbei ist, wird nicht weiter berechnet
                if (monatErwin + monatErwine == 24)
                {
                    spalte = 101;
                }
            }

            // PK-Rente F

            lastEinkommenMann = -1;

            // Berechung des Einkommen von Erwine
            for (int spalte = colErstesJahr; spalte <= 100; spalte++)
            {
                int jahr = ReadIntValueFromCell(rowJahr, spalte, wks);
                double berechnetesEinkommenFrau = Calculator.GetEinkommen(szenario, jahr, false);

                if (lastEinkommenMann != berechnetesEinkommenFrau)
                {
                    WriteValueToCell(rowErwineEink, spalte, wks, berechnetesEinkommenFrau);
                    lastEinkommenMann = berechnetesEinkommenFrau;
                }

                // Falls das Zahlungsende erreicht ist, dann -> Endschleife
                if (ReadStringFromCell(rowJahr, spalte + 1, wks) == string.Empty)
                {
                    spalte = 101;
                }
            }

            // PK-Rente
            if (ReadValueFromCell(rowJahr, colErstesJahr, wks) > szenario.AnspruchPkJahr2)
            {
                // Same start-year handling as for the first person, with the second person's
                // growth factor in column 2.
                WriteValueToCell(rowErwinePK, colErstesJahr, wks, szenario.PkRente2 * (1 + ReadValueFromCell(rowErwinePK, 2, wks)));
            }

            for (int spalte = colErstesJahr; spalte <= 100; spalte++)
            {
                // Wenn erreicht ist das Jahr, in dem Erwin eine PKRente bezieht -> entweder / 12 und dann Monat, oder einfach eine Summe
                if (ReadValueFromCell(rowJahr, spalte, wks) == szenario.AnspruchPkJahr2 && !string.IsNullOrEmpty(ReadStringFromCell(rowJahr,spalte,wks)))
                {
                    // Entry year is pro-rated by month, and the next year gets the full amount
                    // with growth, as for the first person.
                    WriteValueToCell(rowErwinePK, spalte, wks, szenario.PkRente2 / 12 * (12 - szenario.AnspruchPkMonat2 + 1));
                    WriteValueToCell(rowErwinePK, spalte + 1, wks, szenario.PkRente2 * (1 + ReadValueFromCell(rowErwinePK, 2, wks)));
                    spalte = 101;
                }
            }                                    
            

            // BVG 
            WriteValueToCell(rowPensionskasse, colErstesJahr - 1, wks, szenario.BvgGuthaben);
            for (int spalte = colErstesJahr; spalte <= 100; spalte++)
            {
                if (!string.IsNullOrEmpty(ReadStringFromCell(rowJahr,spalte,wks)))
                {
                    int jahr = ReadIntValueFromCell(rowJahr, spalte, wks);

                    // Before the increment year ends, the full annual increment is added without
                    // colouring the cell. In the end year it is pro-rated by month, defaulting to
                    // 12. Example: 6000 with month 6 gives 3000.
                    if (szenario.BvgZuwachs1Jahr != null && szenario.BvgZuwachs1Jahr > jahr)
                    {
                        SetSpezBuchung(wks, rowPensionskasse, spalte,   szenario.BvgZuwachs1, false);
                    }
                    
                    if (szenario.BvgZuwachs1Jahr != null && szenario.BvgZuwachs1Jahr == jahr)
                    {
                        SetSpezBuchung(wks, rowPensionskasse, spalte,   szenario.BvgZuwachs1 * (szenario.BvgZuwachs1Monat ?? 12) / 12);
                    }                    

                    if (szenario.BvgZuwachs2Jahr != null && szenario.BvgZuwachs2Jahr > jahr)
                    {
                        SetSpezBuchung(wks, rowPensionskasse, spalte,   szenario.BvgZuwachs2, false);
                    }
                    
                    if (szenario.BvgZuwachs2Jahr != null && szenario.BvgZuwachs2Jahr == jahr)
                    {
                        SetSpezBuchung(wks, rowPensionskasse, spalte,   szenario.BvgZuwachs2 * (szenario.BvgZuwachs2Monat ?? 12) / 12);
                    }
                }
            }
            
            // Running costs are written as a negative amount into the first year only.
            WriteValueToCell(rowLaufendeKosten, colErstesJahr, wks, -szenario.GetLaufendeKosten());
            // Running costs above 500 are taken as full units, and the cap cell of the first year
            // is then scaled by 1000 as well.
            if (szenario.GetLaufendeKosten() > 500)
            {
                WriteValueToCell(rowAHVLimite, colErstesJahr, wks, ReadValueFromCell(rowAHVLimite, colErstesJahr, wks) * 1000);
            }

            // Vermögen
            WriteValueToCell(rowKonto3a, colErstesJahr - 1, wks, szenario.Vorsorge3a);
            WriteValueToCell(rowKonto3b, colErstesJahr - 1, wks, szenario.Vorsorge3b);
            // Liquidity is appended to the existing formula rather than overwritten, so the
            // template's own opening formula stays.
            SetSpezBuchung(wks, rowLiquiditaetskonto, colErstesJahr - 1, szenario.Liquiditaet, false);
            WriteValueToCell(rowObliUndAktien, colErstesJahr - 1, wks, szenario.ObligationenAktien);
            WriteValueToCell(rowFonds, colErstesJahr - 1, wks, szenario.Fonds);
            WriteValueToCell(rowEigentumswohnung, colErstesJahr - 1, wks, szenario.Wohneigentum);
            // Debts are stored as negative balances, so the interest below comes out negative as
            // an expense.
            WriteValueToCell(rowHypothekarschulden, colErstesJahr - 1, wks, -szenario.Hyposchulden);
            WriteValueToCell(rowAndereSchulden, colErstesJahr - 1, wks, -szenario.AndereSchulden);

            for (int spalte = colErstesJahr; spalte <= 100; spalte++)
            {
                if (!string.IsNullOrEmpty(ReadStringFromCell(rowJahr, spalte, wks)))
                {
                    // Mortgage interest for each year is a formula on that year's debt cell times the
                    // rate, so it follows the repayments booked below. Example: -300000 at 1.5 gives -4500.
                    WriteFormulaToCell(rowSchuldzinsenHypothek, spalte, wks, "=" + GetBuchstabe(spalte) + rowHypothekarschulden + " * " + (szenario.HypothekZinssatz / 100).ToString(CultureInfo.GetCultureInfo("en-US")));
                }
            }

            // Spezielle Buchungen
            for (int spalte = colErstesJahr; spalte <= 100; spalte++)
            {
                if (!string.IsNullOrEmpty(ReadStringFromCell(rowJahr, spalte, wks)))
                {
                    int jahr = ReadIntValueFromCell(rowJahr, spalte, wks);
                                        
                    // Income categories are added with a positive sign and expense categories with
                    // a negative sign. The Guid selects the booking type.
                    SetSpezBuchung(wks, rowDiversesWeiteresEinkommen1, spalte, Calculator.GetSpezielleBuchungen(jahr, new Guid("F7C44A7A-D8BB-4AE9-9AEB-DDB97F7167EF"), szenario));
                    SetSpezBuchung(wks, rowDiversesWeiteresEinkommen2, spalte, Calculator.GetSpezielleBuchungen(jahr, new Guid("58C6B68A-D2DE-4D1B-A052-05A08D42AA31"), szenario));
                    SetSpezBuchung(wks, rowDiversesWeitereAusgaben1, spalte, -Calculator.GetSpezielleBuchungen(jahr, new Guid("E766B45C-5B2B-42A7-80FB-5283895B6FEF"), szenario));
                    SetSpezBuchung(wks, rowDiversesWeitereAusgaben2, spalte, -Calculator.GetSpezielleBuchungen(jahr, new Guid("1000DF46-C5AB-4AA9-90DD-C7F4AFF75CE6"), szenario));
                    SetSpezBuchung(wks, rowDiversesWeitereAusgabenProjekte, spalte, -Calculator.GetSpezielleBuchungen(jahr, new Guid("56E347B5-EA05-430E-A27D-86F488D88ADC"), szenario));

                    if (Calculator.HasHaussanierungBezug(jahr, szenario))
                    {
                        double kostenHaussanierung = Calculator.GetHaussanierungBuchungen(jahr, new Guid("56E347B5-EA05-430E-A27D-86F488D88ADC"), szenario);
                        SetSpezBuchung(wks, rowEigentumswohnung, spalte, kostenHaussanierung);
                    }

                    // Bezug einer PK
                    if (Calculator.HasPkBezug(jahr, szenario))
                    {
                        Dictionary<double, double> buchungen = Calculator.GetSpezielleBuchungenDict(jahr, new Guid("A633D57D-07C3-464E-AAE0-D2CF2CCA2076"), szenario);
                        foreach (var buchung in buchungen)
                        {
                            // Each entry's key is a tax rate in percent and its value the amount.
                            // The amount is capped at the fund balance. Example: 100000 at 8 adds
                            // -8000 tax, +100000 liquidity and -100000 to the fund.
                            double entnahme = 0;
                            // Überprüfung, ob Bezug auch tatsächlich ausgeführt werden kann 
                            entnahme = Math.Min(buchung.Value, ReadValueFromCell(rowPensionskasse, spalte, wks));
                            
                            // Bankkonto: Bezug minus Steuern
                            SetSpezBuchung(wks, rowSteuernAufKapitalbezug, spalte, -(entnahme * buchung.Key / 100));
                            
                            // Liquiditätskonto 
                            SetSpezBuchung(wks, rowLiquiditaetskonto, spalte, entnahme);

                            // PK
                            SetSpezBuchung(wks, rowPensionskasse, spalte, -entnahme);
                        }                        
                    }

                    // Bezug von 3a
                    if (Calculator.Has3aBezug(jahr, szenario))
                    {
                        Dictionary<double, double> buchungen = Calculator.GetSpezielleBuchungenDict(jahr, new Guid("3CA055A5-10E4-4ED8-9F50-E56A8B833E20"), szenario);
                        foreach (var buchung in buchungen)
                        {
                            // Same capping and tax handling as the pension fund withdrawal,
                            // applied to the 3a account.
                            double entnahme = 0;
                            // Überprüfung, ob Bezug auch tatsächlich ausgeführt werden kann 
                            entnahme = Math.Min(buchung.Value, ReadValueFromCell(rowKonto3a, spalte, wks));

                            // Bankkonto: Bezug minus Steuern
                            SetSpezBuchung(wks, rowSteuernAufKapitalbezug, spalte, -(entnahme * buchung.Key / 100));

                            // Liquiditätskonto 
                            SetSpezBuchung(wks, rowLiquiditaetskonto, spalte, entnahme);

                            // 3a
                            SetSpezBuchung(wks, rowKonto3a, spalte, -entnahme);
                        }                                                                 
                    }

                    // Bezug von 3b 
                    if (Calculator.Has3bBezug(jahr, szenario))
                    {
                        // The 3b withdrawal is capped at the account balance and carries no tax
                        // booking.
                        double entnahme = Calculator.GetSpezielleBuchungen(jahr, new Guid("58584bd6-52ee-4a8f-9291-5f7dfef5c699"), szenario);

                        entnahme = Math.Min(entnahme, ReadValueFromCell(rowKonto3b, spalte, wks));
                        SetSpezBuchung(wks, rowLiquiditaetskonto, spalte, entnahme);
                        SetSpezBuchung(wks, rowKonto3b, spalte, -entnahme);
                    }

                    // Bezug von Obligationen und Aktien
                    double zugriffAktien = Calculator.GetSpezielleBuchungen(jahr, new Guid("B7DD5D61-4CEE-46A5-AC96-D13DAAC3DA7C"), szenario);
                    if (zugriffAktien != 0)
                    {
                        // Only non-zero withdrawals are processed. Each is capped at the balance
                        // and moved into the liquidity account.
                        zugriffAktien = Math.Min(zugriffAktien, ReadValueFromCell(rowObliUndAktien, spalte, wks));
                        SetSpezBuchung(wks, rowObliUndAktien, spalte, -zugriffAktien);
                        SetSpezBuchung(wks, rowLiquiditaetskonto, spalte, zugriffAktien);
                    }

                    // Bezug von Fonds                                           
                    double zugriffFonds = Calculator.GetSpezielleBuchungen(jahr, new Guid("061FE5CD-900C-42F9-A345-1EF2F45E5162"), szenario);
                    if (zugriffFonds != 0)
                    {
                        zugriffFonds = Math.Min(zugriffFonds, ReadValueFromCell(rowFonds, spalte, wks));
                        SetSpezBuchung(wks, rowFonds, spalte, -zugriffFonds);
                        SetSpezBuchung(wks, rowLiquiditaetskonto, spalte, zugriffFonds);
                    }

                    // Tilgung einer Hypothek
                    double tilgungHypo = Calculator.GetSpezielleBuchungen(jahr, new Guid("12fc694c-f6ca-4d84-be19-68f0d95b3f1b"), szenario);
                    if (tilgungHypo != 0)
                    {
                        // Repayment raises the (negative) debt balance by the amount and takes the
                        // same amount from liquidity.
                        SetSpezBuchung(wks, rowHypothekarschulden, spalte, tilgungHypo);
                        SetSpezBuchung(wks, rowLiquiditaetskonto, spalte, -tilgungHypo);
                    }

                    // 3a einzahlungen
                    double einzl3a = Calculator.GetSpezielleBuchungen(jahr, new Guid("D9FAE111-D768-4E34-9609-48FE028621DD"), szenario);
                    if (einzl3a != 0)
                    {
                        // Payments into 3a and 3b move money out of liquidity.
                        SetSpezBuchung(wks, rowKonto3a, spalte, einzl3a);
                        SetSpezBuchung(wks, rowLiquiditaetskonto, spalte, -einzl3a);
                    }

                    // 3b einzahlungen
                    double einzl3b = Calculator.GetSpezielleBuchungen(jahr, new Guid("F5B217E1-7A59-4FA1-888F-2798B474F2A2"), szenario);
                    if (einzl3b != 0)
                    {
                        SetSpezBuchung(wks, rowKonto3b, spalte, einzl3b);
                        SetSpezBuchung(wks, rowLiquiditaetskonto, spalte, -einzl3b);
                    }
               }
            }

            // Berechnung der Steuern auf das Einkommen
            for (int spalte = colErstesJahr; spalte <= 100; spalte++)
            {
                if (!string.IsNullOrEmpty(ReadStringFromCell(rowJahr, spalte, wks)))
                {
                    int jahr = ReadIntValueFromCell(rowJahr, spalte, wks);
                    SetSpezBuchung(wks, rowSteuernAufEinkommen, spalte, -ReadValueFromCell(rowTotalEinkommen, spalte, wks) * Calculator.GetSteuersatz(jahr, szenario), false);
                }
            }

            // Berechnung der Steuern auf Vermögen
            for (int spalte = colErstesJahr; spalte <= 100; spalte++)
            {
                if (!string.IsNullOrEmpty(ReadStringFromCell(rowJahr, spalte, wks)))
                {
                    int jahr = ReadIntValueFromCell(rowJahr, spalte, wks);
                    // Taxable assets are total assets minus the pension fund balance. The rate
                    // depends on the customer and on that amount.
                    double steuerbaresVerm = ReadValueFromCell(rowTotalVermögen, spalte, wks) - ReadValueFromCell(rowPensionskasse, spalte, wks);
                    SetSpezBuchung(wks, rowSteuernAufVermögen, spalte, -steuerbaresVerm * Calculator.GetSteuersatzVermoegen(szenario.GetKunde(), steuerbaresVerm), false);                    
                }
            }
        }

        /// <summary>
        /// AHV-Limite von Hand berechnen
        /// </summary>
        /// <param name="ahvLimite">AHV-Limite</param>
        /// <param name="jahr">Jahrgang</param>
        /// <param name="teuerung">Teuerung</param>
        /// <returns></returns>
        private static double RechneAhvLimite(double ahvLimite, double jahr, double teuerung)
        {            
            // In the current calendar year the base amount is returned unchanged. Otherwise it is
            // compounded by the rate per year of difference. Example: 42300 at 1% two years ahead
            // ≈ 43150.
            if (jahr == DateTime.Now.Year)
            {
                return ahvLimite;
            }

            return ahvLimite * Math.Pow(1 + teuerung / 100, jahr - DateTime.Now.Year);
        }

        private static void SetSpezBuchung(IWorksheet wks, int zeile, int spalte, double wert)
        {
            SetSpezBuchung(wks, zeile, spalte, wert, true);
            }
        /// <summary>
        /// Adds a value to the cell's existing formula instead of replacing it, so repeated calls
        /// on one cell accumulate. Zero is skipped, which leaves the cell and its colour unchanged.
        /// </summary>
        private static void SetSpezBuchung(IWorksheet wks, int zeile, int spalte, double wert, bool setBackcolor)
        {
            Log.LogInfo($"{zeile} , {spalte}, {wert}, {setBackcolor}");
            if (wert == 0)
            {
                return;
            }

            string formel = ReadFormulaFromCell(zeile, spalte, wks);

            if (!formel.StartsWith("="))
            {
                formel = "=" + formel;
            }

            // The en-US culture keeps the decimal point in the formula regardless of the user's
            // locale. Example: "=B5" and 1234.5 give "=B5 + 1234.5".
            formel = formel + " + " + wert.ToString(CultureInfo.GetCultureInfo("en-US"));

            WriteFormulaToCell(zeile, spalte, wks, formel);

            if (setBackcolor)
            {
                // Cells changed by a special booking are marked light green, unless the caller
                // turns this off for regular increments.
                WriteBackColor(zeile, spalte, wks, Color.LightGreen);
            }
        }

        private static double ReadValueFromCell(int row, int column, IWorksheet wks)
        {
            return wks.ReadValueFromCell(row, column);
        }

        private static int ReadIntValueFromCell(int row, int column, IWorksheet wks)
        {
            return Convert.ToInt32(wks.ReadValueFromCell(row, column));
        }

        private static string ReadStringFromCell(int row, int column, IWorksheet wks)
        {
            // A null cell is returned as an empty string, which the loops use as the end-of-years
            // marker.
            if (wks.ReadStringFromCell(row, column) == null)
            {
                return string.Empty;
            }
            return wks.ReadStringFromCell(row, column);
        }

        private static string ReadFormulaFromCell(int row, int column, IWorksheet wks)
        {
            return wks.ReadFormulaFromCell(row, column);
        }

        private static void WriteFormulaToCell(int row, int column, IWorksheet wks, string formula)
        {
            wks.WriteValueToCell(row, column, formula);
        }

        private static void WriteBackColor(int row, int column, IWorksheet wks, Color color)
        {
            wks.WriteBackColor(row, column, color);
        }

        private static string GetBuchstabe(int spalte)
        {
            // Turns a 1-based column number into letters. Example: 28 gives "A" from (28 - 1) / 26 = 1,
            // followed by "B" from (28 - 1) % 26 = 1, so "AB"; 26 gives "Z" and 52 "AZ".
            char a = (char)(((spalte - 1) % 26) + 65);
            string res = a.ToString();
            if (spalte > 26)
            {
                res = GetBuchstabe((spalte - 1) / 26) + res;
            }
            
            return res;
        }

        private static void WriteValueToCell(int row, int column, IWorksheet wks, double value)
        {
            wks.WriteValueToCell(row, column, value);
        }

        private static void WriteValueToCell(int row, int column, IWorksheet wks, string value)
        {
            wks.WriteValueToCell(row, column, value);
        }

        private static void WriteShortDateToCell(int row, int column, IWorksheet wks, DateTime value)
        {
            wks.WriteShortDateToCell(row, column, value);
        }

        private static void WriteValueToCell(int row, int column, IWorksheet wks, bool value)
        {
            wks.WriteValueToCell(row, column, value);
        }
    }
    }
