/*
 * Drives application start-up and holds the in-memory tree of Berater, Kunde, Szenario and
 * SpezielleBuchung objects, keeping it in step with the database through one shared DbConnection.
 * Run sets the culture, may start an update, loads data behind a splash screen, requires a valid
 * serial, sends system info once and then opens the main form. LoadData must run before the add,
 * update and delete methods, since it creates the connection they all use. Some mutating methods
 * also adjust the matching in-memory list. A static workbook slot chooses the spreadsheet backend
 * for exports.
 */
using Pensionsplanung.DataLayer;
using Pensionsplanung.WinForms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ExcelCalc;
using System.Diagnostics;

namespace Pensionsplanung.BusinessLayer
{
    public class MainModel
    {
        /// <summary>
        /// Root of the loaded object tree. LoadData replaces it wholesale, so a reference taken
        /// before that still points to the empty list made by the constructor.
        /// </summary>
        private List<Berater> _beraterlist;
        /// <summary>
        /// Booking types, with descriptions translated to French when the stored culture is fr-CH.
        /// </summary>
        private List<Buchungstyp> _buchungstyplist;
        /// <summary>
        /// Filled in LoadData with only the Vermoegenssteuer rows whose KonId is Guid.Empty.
        /// </summary>
        private List<Vermoegenssteuer> _vermoegenssteuerStandard;
        /// <summary>
        /// Created in LoadData. Every persistence call goes through it, so calling those methods
        /// before LoadData fails with a null reference.
        /// </summary>
        private DbConnection _conn;

        public MainModel()
        {
            _beraterlist = new List<Berater>();
        }

        /// <summary>
        /// Compared as an exact string with the text fetched by CheckUpdates. Any difference counts
        /// as a new version, including a trailing newline in the fetched file.
        /// </summary>
        public string Version { get { return "1.7.2"; } }

        public List<Berater> Berater { get { return _beraterlist; } }

        public List<Buchungstyp> Buchungstypen
        {
            get { return _buchungstyplist; }
        }


        /// <summary>
        /// Runs the whole start-up sequence and blocks inside Application.Run until the main form
        /// closes. It returns early, without showing the form, when an update installer was started
        /// or serial registration was cancelled.
        /// </summary>
        public void Run()
        {
            Log.LogInfo("Start Application");

            // Loops until a culture is stored. de-CH and fr-CH are taken from the system; for any
            // other system culture the user is asked. If the dialog yields an empty string, the
            // question repeats.
            while (Config.Default.CurrentCulture.Equals(""))
            {
                if (CultureInfo.CurrentCulture.Name.Equals("de-CH") || CultureInfo.CurrentCulture.Name.Equals("fr-CH"))
                {
                    Config.Default.CurrentCulture = CultureInfo.CurrentCulture.Name;
                }
                else
                {
                    FrmSelectCulture frml = new FrmSelectCulture();
                    frml.ShowDialog();
                    Config.Default.CurrentCulture = frml.SelectedCulture;
                }
            }

            // Both culture and UI culture are set, so number formats and resource texts follow the
            // chosen language for everything on this thread afterwards.
            CultureInfo ci = new CultureInfo(Config.Default.CurrentCulture);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;


            // When the installer was launched, Run stops here, before any data is loaded.
            bool updatesFound = CheckUpdates();
            if(updatesFound)
            {
                return;
            }

            SplashScreen.ShowSplashScreen();
            // The splash stays up for at least about three seconds. After LoadData the loop sleeps
            // in one-second steps until 3000 ms have passed; for example, a 1.2 s load is followed
            // by two sleeps and ends near 3.2 s.
            DateTime start = DateTime.Now;
            
            LoadData();

            while ((DateTime.Now - start).TotalMilliseconds < 3000)
            {
                System.Threading.Thread.Sleep(1000);
            }
            SplashScreen.CloseForm();


            // Shows the registration dialog again until the stored serial passes Keys.ValidKey.
            // Cancelling any dialog ends Run without opening the main form.
            while (!Keys.ValidKey(WriteToRegistry.GetValue("Serial")))
            {
                FrmSerialRegistration frm = new FrmSerialRegistration();
                if (frm.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
            }
            
            // The MailSend flag makes the system-info mail go out once. If SendMail returns false
            // the flag stays unset and the next start tries again. The demo flag passed in is the
            // negation of Keys.FullVersion for the stored serial.
            if(WriteToRegistry.GetValue("MailSend") != "1")
            {
                if(MailSender.SendMail(SystemInfoGetter.GetSystemInfo(!Keys.FullVersion(WriteToRegistry.GetValue("Serial"))), Version))
                {
                    WriteToRegistry.SetValue("MailSend", "1");
                }
            }

            Log.LogInfo("Start Application: Load Form");
            Application.Run(new FrmMain(this));
        }

        /// <summary>
        /// Opens a new connection and reloads everything. Booking types are loaded and translated
        /// first because that list goes into _conn.LoadData, together with all asset-tax rows
        /// rather than only the standard ones.
        /// </summary>
        public void LoadData()
        {
            _conn = new DbConnection();
            _buchungstyplist = _conn.LoadBuchungstypListe();
            TranslateBuchungstypListe(_buchungstyplist);
            List<Vermoegenssteuer> vermoegenssteuerListe = _conn.LoadVermoegenssteuerListe();
            _vermoegenssteuerStandard = new List<Vermoegenssteuer>();
            foreach(Vermoegenssteuer vs in vermoegenssteuerListe)
            {
                // Rows with an empty KonId form the standard set; the full list is still passed to
                // LoadData below.
                if (vs.KonId.Equals(Guid.Empty))
                {
                    _vermoegenssteuerStandard.Add(vs);
                }
            }

            _beraterlist = _conn.LoadData(_buchungstyplist, vermoegenssteuerListe);
        }

        /// <summary>
        /// Returns true only when the user accepted an update and the installer process was
        /// started. A WebException during either the version fetch or the download is swallowed and
        /// yields false, so start-up continues; other exceptions propagate.
        /// </summary>
        private bool CheckUpdates()
        {
            try
            {
                string version;

                using (var response = WebRequest.Create("http://www.updates.example/version.txt").GetResponse())
                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    version = reader.ReadToEnd();
                }
                if (!version.Equals(Version))
                {
                    if(MessageBox.Show(ResSentences.MainModel_NewVersion, ResSentences.MainModel_NewVersionTitle, MessageBoxButtons.YesNo)== DialogResult.Yes)
                    {
                        // The installer is saved to the Downloads folder and started with /S and a
                        // /D= argument pointing at the directory of the running executable.
                        string downloadpath = KnownFolders.GetPath(KnownFolder.Downloads);
                        using (WebClient webClient = new WebClient())
                        {
                            webClient.DownloadFile(@"http://updates.example/files/BelmeroUpdate.exe", downloadpath + @"\SamaredaUpdate.exe");
                        }

                        var executablepath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
                        Process.Start(downloadpath + @"\SamaredaUpdate.exe", string.Format(@"/S /D={0}", executablepath));
                        return true;
                    }
                }
            }
            catch (WebException)
            {
            }
            return false;
        }

        /// <summary>
        /// Reloads booking types after they were edited and pushes the new descriptions into every
        /// SpezielleBuchung in the tree, matching by BuchungstypId. Only Beschreibung is copied
        /// into each booking's own Buchungstyp object, and a booking whose type id is no longer in
        /// the list keeps its old text.
        /// </summary>
        internal void ReloadBuchungstypen()
        {
            // Clear empties the old list object before it is replaced, so any other holder of that
            // list sees it empty.
            _buchungstyplist.Clear();
            _buchungstyplist = _conn.LoadBuchungstypListe();
            TranslateBuchungstypListe(_buchungstyplist);

            foreach (Berater b in _beraterlist)
            {
                foreach (Kunde k in b.Kunden)
                {
                    foreach (Szenario s in k.Szenarien)
                    {
                        foreach (SpezielleBuchung sb in s.SpezielleBuchungen)
                        {
                            Guid sbGuid = sb.Buchungstyp.BuchungstypId;
                            foreach (Buchungstyp bt in _buchungstyplist)
                            {
                                if (bt.BuchungstypId.Equals(sbGuid))
                                {
                                    sb.Buchungstyp.Beschreibung = bt.Beschreibung;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only fr-CH triggers translation; any other culture keeps the German descriptions as
        /// loaded.
        /// </summary>
        private void TranslateBuchungstypListe(List<Buchungstyp> buchungstypliste)
        {
            if (Config.Default.CurrentCulture.Equals("fr-CH"))
            {
                foreach(Buchungstyp b in buchungstypliste)
                {
                    b.Beschreibung = TranslateToFrench(b.Beschreibung);
                }

            }
        }

        /// <summary>
        /// Uses exact, case-sensitive matches on fixed German descriptions. Unmatched text is
        /// returned unchanged, and a null argument throws.
        /// </summary>
        private string TranslateToFrench(string german)
        {
            if (german.Equals("Diverse Ausgaben 2"))
                return "Dépenses diverses 2";
            if (german.Equals("Bezug 3a"))
                return "Paiement 3a";
            if (german.Equals("Investitionen Wohneigentum"))
                return "Investissement à propriété d'habitation";
            if (german.Equals("Diverse Einkommen 2"))
                return "Revenus divers 2";
            if (german.Equals("PK Bezug"))
                return "Paiement LPP";
            if (german.Equals("Rückzahlung Hypo-Schuld"))
                return "Remboursement hypothécaire";
            if (german.Equals("Diverse Ausgaben 1"))
                return "Dépenses diverses 1";
            if (german.Equals("Diverse Einkommen 1"))
                return "Revenus divers 1";
            if (german.Equals("Bezug 3b"))
                return "Paiement 3b";
            if (german.Equals("Einzahlung 3a"))
                return "Versement 3a";
            if (german.Equals("Einzahlung 3b"))
                return "Versement 3b";
            if (german.Equals("Ausserordentliche Amotisation"))
                return "Amotisation extraordinaire";
            if (german.Equals("Verkauf Obligationen / Aktien"))
                return "Vente d'une obligations / actions";
            if (german.Equals("Verkauf Fonds"))
                return "Vente du fonds";
            return german;
        }

        /// <summary>
        /// The in-memory list is updated before the database insert.
        /// </summary>
        public void AddBerater(Berater berater)
        {
            _beraterlist.Add(berater);
            _conn.InsertBerater(berater);
        }

        /// <summary>
        /// Only writes the database row; no in-memory list is touched.
        /// </summary>
        public void UpdateBerater(Berater berater)
        {
            
            _conn.UpdateBerater(berater);
        }

        /// <summary>
        /// Refuses with a message box while the Berater still has customers. Otherwise the row is
        /// deleted first and the object is then removed from the list.
        /// </summary>
        public void DeleteBerater(Berater berater)
        {
            if (berater.Kunden.Count > 0)
            {
                MessageBox.Show("Delete all Customers first");
                return;
            }
            _conn.DeleteBerater(berater);
            _beraterlist.Remove(berater);
        }

        /// <summary>
        /// Creates a scenario with zero incomes and rents and every year/month pair set to 2000 and
        /// 1. Stage ends lie 2, 6, 10, 14 and 18 years ahead and Startjahr is one year back; for
        /// current year Y that gives Y+2 through Y+18 and Y-1. Fields not set keep the Szenario
        /// defaults. The scenario is inserted before it is appended to the customer.
        /// </summary>
        public Szenario AddSzenario(Kunde kunde)
        {
            Szenario szenario = new Szenario(kunde);
            szenario.SzenarioId = Guid.NewGuid();
            szenario.KundeId = kunde.KundeId;
            szenario.Einkommen1 = 0;
            szenario.Pensionsjahr1 = 2000;
            szenario.Pensionsmonat1 = 1;
            szenario.AhvRente1 = 0;
            szenario.AnspruchAhvJahr1 = 2000;
            szenario.AnspruchAhvMonat1 = 1;
            szenario.PkRente1 = 0;
            szenario.AnspruchPkJahr1 = 2000;
            szenario.AnspruchPkMonat1 = 1;
            szenario.Einkommen2 = 0;
            szenario.Pensionsjahr2 = 2000;
            szenario.Pensionsmonat2 = 1;
            szenario.AhvRente2 = 0;
            szenario.AnspruchAhvJahr2 = 2000;
            szenario.AnspruchAhvMonat2 = 1;
            szenario.PkRente2 = 0;
            szenario.AnspruchPkJahr2 = 2000;
            szenario.AnspruchPkMonat2 = 1;
            szenario.SpezielleBuchungen = new List<SpezielleBuchung>();
            szenario.EndeEtappe1 = DateTime.Now.Year + 2;
            szenario.EndeEtappe2 = DateTime.Now.Year + 6;
            szenario.EndeEtappe3 = DateTime.Now.Year + 10;
            szenario.EndeEtappe4 = DateTime.Now.Year + 14;
            szenario.EndeEtappe5 = DateTime.Now.Year + 18;
            szenario.Startjahr = DateTime.Now.Year - 1;

            _conn.InsertSzenario(szenario);

            kunde.Szenarien.Add(szenario);

            return szenario;
        }

        /// <summary>
        /// Copies szenarioAlt under a new id into the given customer. Beschreibung is blanked here
        /// but overwritten further down, so the copy keeps the old description.
        /// </summary>
        public Szenario AddSzenario(Kunde kunde, Szenario szenarioAlt)
        {
            Szenario szenario = new Szenario(kunde);
            szenario.SzenarioId = Guid.NewGuid();
            szenario.KundeId = kunde.KundeId;
            szenario.Beschreibung = "";
            szenario.Einkommen1 = szenarioAlt.Einkommen1;
            szenario.Pensionsjahr1 = szenarioAlt.Pensionsjahr1;
            szenario.Pensionsmonat1 = szenarioAlt.Pensionsmonat1;
            szenario.AhvRente1 = szenarioAlt.AhvRente1;
            szenario.AnspruchAhvJahr1 = szenarioAlt.AnspruchAhvJahr1;
            szenario.AnspruchAhvMonat1 = szenarioAlt.AnspruchAhvMonat1;
            szenario.PkRente1 = szenarioAlt.PkRente1;
            szenario.AnspruchPkJahr1 = szenarioAlt.AnspruchPkJahr1;
            szenario.AnspruchPkMonat1 = szenarioAlt.AnspruchPkMonat1;
            szenario.Einkommen2 = szenarioAlt.Einkommen2;
            szenario.Pensionsjahr2 = szenarioAlt.Pensionsjahr2;
            szenario.Pensionsmonat2 = szenarioAlt.Pensionsmonat2;
            szenario.AhvRente2 = szenarioAlt.AhvRente2;
            szenario.AnspruchAhvJahr2 = szenarioAlt.AnspruchAhvJahr2;
            szenario.AnspruchAhvMonat2 = szenarioAlt.AnspruchAhvMonat2;
            szenario.PkRente2 = szenarioAlt.PkRente2;
            szenario.AnspruchPkJahr2 = szenarioAlt.AnspruchPkJahr2;
            szenario.AnspruchPkMonat2 = szenarioAlt.AnspruchPkMonat2;
            szenario.SpezielleBuchungen = new List<SpezielleBuchung>();
            szenario.Zinssatz = szenarioAlt.Zinssatz;
            szenario.Teuerung = szenarioAlt.Teuerung;
            szenario.Beschreibung = szenarioAlt.Beschreibung;
            szenario.Steuersatz1 = szenarioAlt.Steuersatz1;
            szenario.Steuersatz2 = szenarioAlt.Steuersatz2;
            szenario.Steuersatz3 = szenarioAlt.Steuersatz3;
            szenario.SteuersatzKapitalbezug = szenarioAlt.SteuersatzKapitalbezug;
            szenario.Liquiditaet = szenarioAlt.Liquiditaet;
            szenario.ObligationenAktien = szenarioAlt.ObligationenAktien;
            szenario.Fonds = szenarioAlt.Fonds;
            szenario.BvgGuthaben = szenarioAlt.BvgGuthaben;
            szenario.BvgRendite = szenarioAlt.BvgRendite;
            szenario.Wohneigentum = szenarioAlt.Wohneigentum;
            szenario.Vorsorge3a = szenarioAlt.Vorsorge3a;
            szenario.Vorsorge3b = szenarioAlt.Vorsorge3b;
            szenario.Hyposchulden = szenarioAlt.Hyposchulden;
            szenario.HypothekZinssatz = szenarioAlt.HypothekZinssatz;
            szenario.AndereSchulden = szenarioAlt.AndereSchulden;
            szenario.Wohnkosten = szenarioAlt.Wohnkosten;
            szenario.Haushaltskosten = szenarioAlt.Haushaltskosten;
            szenario.Gesundheitskosten = szenarioAlt.Gesundheitskosten;
            szenario.Verkehrskosten = szenarioAlt.Verkehrskosten;
            szenario.HobbysFerien = szenarioAlt.HobbysFerien;
            szenario.Versicherungskosten = szenarioAlt.Versicherungskosten;
            szenario.VerschiedeneKosten = szenarioAlt.VerschiedeneKosten;
            szenario.Einkommen1NachTp1 = szenarioAlt.Einkommen1NachTp1;
            szenario.Einkommen1NachTp1Jahr = szenarioAlt.Einkommen1NachTp1Jahr;
            szenario.Einkommen1NachTp1Monat = szenarioAlt.Einkommen1NachTp1Monat;
            szenario.Einkommen1NachTp2 = szenarioAlt.Einkommen1NachTp2;
            szenario.Einkommen1NachTp2Jahr = szenarioAlt.Einkommen1NachTp2Jahr;
            szenario.Einkommen1NachTp2Monat = szenarioAlt.Einkommen1NachTp2Monat;
            szenario.Einkommen2NachTp1 = szenarioAlt.Einkommen2NachTp1;
            szenario.Einkommen2NachTp1Jahr = szenarioAlt.Einkommen2NachTp1Jahr;
            szenario.Einkommen2NachTp1Monat = szenarioAlt.Einkommen2NachTp1Monat;
            szenario.Einkommen2NachTp2 = szenarioAlt.Einkommen2NachTp2;
            szenario.Einkommen2NachTp2Jahr = szenarioAlt.Einkommen2NachTp2Jahr;
            szenario.Einkommen2NachTp2Monat = szenarioAlt.Einkommen2NachTp2Monat;
            szenario.BvgZuwachs1 = szenarioAlt.BvgZuwachs1;
            szenario.BvgZuwachs1Jahr = szenarioAlt.BvgZuwachs1Jahr;
            szenario.BvgZuwachs1Monat = szenarioAlt.BvgZuwachs1Monat;
            szenario.BvgZuwachs2 = szenarioAlt.BvgZuwachs2;
            szenario.BvgZuwachs2Jahr = szenarioAlt.BvgZuwachs2Jahr;
            szenario.BvgZuwachs2Monat = szenarioAlt.BvgZuwachs2Monat;
            szenario.Rendite3a3b = szenarioAlt.Rendite3a3b;
            szenario.RenditeAktienfonds = szenarioAlt.RenditeAktienfonds;
            szenario.RenditeLiquiditaet = szenarioAlt.RenditeLiquiditaet;
            szenario.EndeEtappe1 = szenarioAlt.EndeEtappe1;
            szenario.EndeEtappe2 = szenarioAlt.EndeEtappe2;
            szenario.EndeEtappe3 = szenarioAlt.EndeEtappe3;
            szenario.EndeEtappe4 = szenarioAlt.EndeEtappe4;
            szenario.EndeEtappe5 = szenarioAlt.EndeEtappe5;
            szenario.Startjahr = szenarioAlt.Startjahr;

            // GetCopy gives each booking a new id. IsSaved is cleared and SzenarioId repointed, so
            // a later UpdateSzenario deletes any row with that id and inserts the booking under
            // the new scenario.
            foreach (SpezielleBuchung sbAlt in szenarioAlt.SpezielleBuchungen)
            {
                SpezielleBuchung sbNeu = sbAlt.GetCopy();
                sbNeu.IsSaved = false;
                sbNeu.SzenarioId = szenario.SzenarioId;
                szenario.SpezielleBuchungen.Add(sbNeu);
            }

            _conn.InsertSzenario(szenario);

            kunde.Szenarien.Add(szenario);

            return szenario;
        }

        /// <summary>
        /// Deletes the scenario's booking rows one by one before the scenario row, then detaches
        /// the scenario from the customer returned by GetKunde.
        /// </summary>
        public void DeleteSzenario(Szenario szenario)
        {
            foreach(SpezielleBuchung so in szenario.SpezielleBuchungen)
            {
                _conn.DeleteSpezielleBuchung(so.SpezielleBuchungsId);
            }
            _conn.DeleteSzenario(szenario.SzenarioId);
            szenario.GetKunde().Szenarien.Remove(szenario);
        }

        /// <summary>
        /// Writes the scenario row, then reconciles its bookings. IsDeleted ones are deleted and
        /// dropped from the list. Unsaved ones are written by delete-then-insert, which covers both
        /// new rows and edited stored rows. Saved ones are kept as they are. Example: [saved A,
        /// unsaved B, deleted C] leaves [A, B] with B rewritten and C gone. IsSaved is not set
        /// here, so B is written again on every later call.
        /// </summary>
        public void UpdateSzenario(Szenario szenarioNeu)
        {
            _conn.UpdateSzenario(szenarioNeu);

            List<SpezielleBuchung> nichtGeloeschtesb = new List<SpezielleBuchung>();
            foreach (SpezielleBuchung sb in szenarioNeu.SpezielleBuchungen)
            {
                if (sb.IsDeleted)
                {
                    _conn.DeleteSpezielleBuchung(sb.SpezielleBuchungsId);
                }
                else
                {
                    if (!sb.IsSaved)
                    {
                        _conn.DeleteSpezielleBuchung(sb.SpezielleBuchungsId);
                        _conn.InsertSpezielleBuchung(sb);
                        nichtGeloeschtesb.Add(sb);
                    }
                    else
                    {
                        nichtGeloeschtesb.Add(sb);
                    }
                }
            }
            szenarioNeu.SpezielleBuchungen = nichtGeloeschtesb;
        }

        /// <summary>
        /// Deletes the row, then searches the whole tree for the scenario whose id matches the
        /// booking's SzenarioId and removes the booking from it. With duplicate ids the last match
        /// wins.
        /// </summary>
        public void DeleteSpezielleBuchung(SpezielleBuchung spezBuchung)
        {
            _conn.DeleteSpezielleBuchung(spezBuchung.SpezielleBuchungsId);
            Szenario _szenario = null;
            foreach (Berater b in _beraterlist)
            {
                foreach (Kunde k in b.Kunden)
                {
                    foreach (Szenario s in k.Szenarien)
                    {
                        if (s.SzenarioId.Equals(spezBuchung.SzenarioId))
                        {
                            _szenario = s;
                        }
                    }
                }
            }
            _szenario.SpezielleBuchungen.Remove(spezBuchung);
        }

        /// <summary>
        /// Only writes the scenario row; unlike UpdateSzenario it does not reconcile the booking
        /// list.
        /// </summary>
        internal void UpdateSpezielleBuchung(Szenario szenarioNeu)
        {
            _conn.UpdateSzenario(szenarioNeu);
        }

        /// <summary>
        /// Only inserts the row; no Berater's Kunden list is changed here.
        /// </summary>
        public void AddKunde(Kunde kunde)
        {
            _conn.InsertKunde(kunde);
        }

        public void DeleteKunde(Kunde kunde)
        {
            // Refuses while the customer has scenarios. The owning Berater is found by KundeId,
            // but Remove then looks up the passed object by equality rather than by id.
            if (kunde.Szenarien.Count > 0)
            {
                MessageBox.Show("Delete all Szenarien first");
                return;
            }
            _conn.DeleteKunde(kunde);
            Berater _berater = null;
            foreach (Berater b in _beraterlist)
            {
                foreach (Kunde k in b.Kunden)
                {
                    if (kunde.KundeId.Equals(k.KundeId))
                    {
                        _berater = b;
                    }
                }
            }
            if (_berater != null)
            {
                _berater.Kunden.Remove(kunde);
            }
        }

        /// <summary>
        /// The customer row is inserted before CopyVermoegenssteuer runs for it with the given
        /// prefix.
        /// </summary>
        public void AddKunde(Kunde kunde, string vermoegenssteuerpraefix)
        {
            _conn.InsertKunde(kunde);
            _conn.CopyVermoegenssteuer(kunde, vermoegenssteuerpraefix);
        }
        
        public void UpdateKunde(Kunde kunde)
        {
            _conn.UpdateKunde(kunde);
        }

        /// <summary>
        /// The export is recorded before the spreadsheet is produced, so the record stays even if
        /// Export2Excel throws.
        /// </summary>
        internal void ExportSzenario2Excel(Szenario szenario)
        {
            _conn.SaveExcelExport(szenario);
            Export2Excel.ExportSzenario2Excel(szenario);
        }

        /// <summary>
        /// Counts the clearable export entries per year. Every year that appears gets a key, even
        /// when its count stays zero.
        /// </summary>
        internal Dictionary<int, int> GetAnzahlExporte()
        {
            Dictionary<int, int> toRes = new Dictionary<int, int>();
            List<ExporteProJahrUndKunde> exportList = _conn.GetExporteProJahrUndKunde();
            foreach (ExporteProJahrUndKunde export in exportList)
            {
                if (!toRes.ContainsKey(export.Jahr))
                {
                    toRes.Add(export.Jahr, 0);
                }
                if (ExportIsClearable(export, exportList))
                {
                    toRes[export.Jahr] ++;
                }
            }
            return toRes;
        }

        /// <summary>
        /// Looks for an entry with the same konId in the previous year; without one, the export
        /// counts. With one, it counts if that entry's MaxDate month is 10 or less, or this entry's
        /// MinDate month is 2 or more, or its MaxDate month is 3 or more. Example: previous MaxDate
        /// in month 12 and this MinDate and MaxDate both in month 1 gives false. Only the first
        /// matching earlier entry is checked.
        /// </summary>
        private bool ExportIsClearable(ExporteProJahrUndKunde export, List<ExporteProJahrUndKunde> exportList)
        {
            foreach (ExporteProJahrUndKunde e in exportList)
            {
                if (e.konId.Equals(export.konId) && export.Jahr - 1 == e.Jahr)
                {
                    if (e.MaxDate.Month <= 10)
                    {
                        return true;
                    }
                    else
                    {
                        if (export.MinDate.Month >= 2)
                        {
                            return true;
                        }
                        else
                        {
                            if (export.MaxDate.Month >= 3)
                            {
                                return true;
                            }
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes only the database row; no in-memory list is changed.
        /// </summary>
        internal void DeleteSteuersatz(Vermoegenssteuer _currentSteuersatz)
        {
            _conn.DeleteSteuersatz(_currentSteuersatz);
        }

        /// <summary>
        /// IsSaved is set only after the insert returns, so a failing insert leaves it false.
        /// </summary>
        internal void AddVermoegenssteuersaetz(Vermoegenssteuer _currentSteuersatz)
        {
            _conn.AddVermoegenssteuersaetz(_currentSteuersatz);
            _currentSteuersatz.IsSaved = true;
        }

        internal void UpdateVermoegenssteuer(Vermoegenssteuer _currentSteuersatz)
        {
            _conn.UpdateVermoegenssteuer(_currentSteuersatz);
            _currentSteuersatz.IsSaved = true;
        }

        /// <summary>
        /// Static, so one injected workbook serves every model instance and every export until it
        /// is replaced. Setting null restores detection.
        /// </summary>
        static IWorkbook _defaultWorkbook;

        public static void SetDefaultWorkbook(IWorkbook workbook)
        {
            _defaultWorkbook = workbook;
        }

        /// <summary>
        /// Returns the injected workbook if there is one; otherwise a new Excel workbook when Excel
        /// is found, otherwise an OpenOffice Calc one. With neither installed it shows a message
        /// and returns null, which callers must handle.
        /// </summary>
        internal static IWorkbook GetWorkbook()
        {
            if (_defaultWorkbook != null)
            {
                return _defaultWorkbook;
            }
            if (CheckExcelOrCalcExists.ExcelAvailable)
            {
                return new MsExcelWorkbook();
            }
            if (CheckExcelOrCalcExists.OOAvailable)
            {
                return new OOCalcWorkbook();
            }
            MessageBox.Show("Please Install MS Excel or OpenOffice Calc");
            return null;
        }
    }
}
