/*
 * Drives the main window on a model loaded through TestDb and checks each command three ways: in
 * the model, in the selected tree node, and in a model loaded again from the database via Frisch
 * or TestDb.NeuesModell. Helpers create adviser, client and booking through the window's own
 * commands and read each new object from the selected node's Tag. Each step therefore depends on
 * the selection the previous one left. SchliesseMeldungen closes forms that a command opens while
 * it runs.
 */
using Pensionsplanung.BusinessLayer;
using Pensionsplanung.DataLayer;
using Pensionsplanung.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Pensionsplanung.Tests
{
    /// <summary>
    /// Das Hauptfenster auf einem Modell aus der Datenbank (hinter der Seriennummernprüfung): jeder
    /// Befehl, sein Ergebnis im Modell, im Baum und nach neuem Laden.
    /// </summary>
    [Collection("Hauptfenster")]
    public class FrmMainTests : IDisposable
    {
        /// <summary>
        /// The same booking type IDs as the strings used in ExportTests.
        /// </summary>
        private static readonly Guid Wohneigentum = new Guid("56E347B5-EA05-430E-A27D-86F488D88ADC");
        private static readonly Guid PkBezug = new Guid("A633D57D-07C3-464E-AAE0-D2CF2CCA2076");

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own model and shown window,
        /// disposed in Dispose.
        /// </summary>
        private readonly MainModel _model = TestDb.NeuesModell();
        private readonly FrmMain _frm;

        public FrmMainTests()
        {
            _frm = new FrmMain(_model);
            _frm.Show();
        }

        public void Dispose()
        {
            _frm.Dispose();
        }

        /// <summary>
        /// Führt aktion aus; was sie an Fenstern öffnet (eine MessageBox), schliesst ein Timer auf
        /// diesem Thread. Gibt die Zahl der geschlossenen Fenster zurück.
        /// </summary>
        internal static int SchliesseMeldungen(Action aktion)
        {
            // Forms open before the action are left alone; only ones that appear during it are
            // closed.
            Form[] vorher = Application.OpenForms.Cast<Form>().ToArray();
            HashSet<Form> geschlossen = new HashSet<Form>();
            // A WinForms timer ticks through this thread's message loop, so it fires only while
            // aktion pumps messages, for example inside a modal dialog. Without such a loop it
            // never ticks and the result is 0.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToArray copies the list first, because closing a form changes
                    // Application.OpenForms.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Except(vorher).ToArray())
                    {
                        // The set counts a form once even if later ticks still find it.
                        geschlossen.Add(box);
                        box.Close();
                    }
                };
                timer.Start();
                aktion();
            }
            return geschlossen.Count;
        }

        /// <summary>
        /// Exactly one control named "baum" must exist anywhere in the window; its selected node's
        /// Tag is the model object the commands just made or chose.
        /// </summary>
        private TreeNode Knoten => ((TreeView)_frm.Controls.Find("baum", true).Single()).SelectedNode;

        /// <summary>
        /// Null when no node is selected, as after deleting an adviser.
        /// </summary>
        private object Gewaehlt => Knoten?.Tag;

        /// <summary>
        /// The new adviser is read from the selection; its name is built from its ID and saved so a
        /// reloaded model can find it.
        /// </summary>
        private Berater NeuerBerater()
        {
            _frm.NeuerBerater();
            Berater berater = (Berater)Gewaehlt;
            berater.Name = "Test " + berater.BeraterId;
            _frm.Speichern();
            return berater;
        }

        /// <summary>
        /// A client needs an adviser selected first; "ZH" picks the canton whose wealth-tax rates
        /// are copied to it.
        /// </summary>
        private Kunde NeuerKunde()
        {
            NeuerBerater();
            _frm.NeuerKunde("ZH");
            return (Kunde)Gewaehlt;
        }

        private SpezielleBuchung NeueBuchung(Guid typ)
        {
            _frm.NeueBuchung(_model.Buchungstypen.Single(t => t.BuchungstypId == typ));
            return (SpezielleBuchung)Gewaehlt;
        }

        /// <summary>
        /// Reloads the client through a new model; null if it was never saved or has been deleted.
        /// </summary>
        private static Kunde Frisch(Kunde kunde)
        {
            return TestDb.NeuesModell().Berater.SelectMany(b => b.Kunden).SingleOrDefault(k => k.KundeId == kunde.KundeId);
        }

        /// <summary>
        /// All values a booking copy must keep, as a tuple so Assert.Equal compares them by value.
        /// </summary>
        private static object Werte(SpezielleBuchung b)
        {
            return (b.Buchungstyp.BuchungstypId, b.Beschreibung, b.VonJahr, b.BisJahr, b.Betrag, b.WertvermehrungEigentum,
                b.AufloesungRestbetrag, b.SteuersatzKapitalbezug, b.BetragIstProJahr);
        }

        [Fact]
        public void BeraterNeuSpeichernLoeschen()
        {
            Assert.Equal("Pensionsplanung " + _model.Version, _frm.Text);
            Berater berater = NeuerBerater();
            Assert.Contains(berater, _model.Berater);
            Assert.Equal(berater.Name, Knoten.Text.Trim());
            Assert.Equal(berater.Name, TestDb.NeuesModell().Berater.Single(b => b.BeraterId == berater.BeraterId).Name);

            _frm.Loeschen();
            Assert.DoesNotContain(berater, _model.Berater);
            Assert.Null(Gewaehlt);
            Assert.DoesNotContain(TestDb.NeuesModell().Berater, b => b.BeraterId == berater.BeraterId);
        }

        [Fact]
        public void KundeNimmtDieSaetzeSeinesKantonsUndSpeichertSie()
        {
            Berater berater = NeuerBerater();
            _frm.NeuerKunde("ZH");
            Kunde kunde = (Kunde)Gewaehlt;
            Assert.Same(berater, Knoten.Parent.Tag);
            Assert.Equal(new[] { kunde }, berater.Kunden);
            // Read straight from the database, to compare values and order with the client's
            // copied rates.
            List<Vermoegenssteuer> zh = new DbConnection().LoadVermoegenssteuerListe().Where(v => v.Beschreibung == "ZH").ToList();
            Assert.NotEmpty(zh);
            Assert.Equal(zh.Select(v => (v.Vermoegen, v.Zinssatz)), kunde.Vermoegenssteuer.Select(v => (v.Vermoegen, v.Zinssatz)));

            kunde.Name = "Meier";
            _frm.Speichern();
            // ein übernommener Satz ist gespeichert: Speichern ändert ihn, statt ihn ein zweites Mal einzufügen
            Vermoegenssteuer satz = kunde.Vermoegenssteuer.Last();
            _frm.Waehle(satz);
            satz.Zinssatz = 0.2;
            _frm.Speichern();

            Kunde frisch = Frisch(kunde);
            Assert.Equal("Meier", frisch.Name);
            // Equal IDs and values after reload show the edited rate was updated rather than
            // inserted again.
            Assert.Equal(kunde.Vermoegenssteuer.Select(v => (v.Id, v.Vermoegen, v.Zinssatz)), frisch.Vermoegenssteuer.Select(v => (v.Id, v.Vermoegen, v.Zinssatz)));
        }

        [Fact]
        public void SteuersatzNeuSpeichernAendernLoeschen()
        {
            Kunde kunde = NeuerKunde();
            _frm.NeuerSteuersatz();
            Vermoegenssteuer satz = (Vermoegenssteuer)Gewaehlt;
            Assert.Contains(satz, kunde.Vermoegenssteuer);
            Assert.Equal(kunde.KundeId, satz.KonId);
            Assert.False(satz.IsSaved);

            satz.Vermoegen = 2000000;
            satz.Zinssatz = 0.3;
            _frm.Speichern();
            Assert.True(satz.IsSaved);
            Assert.Equal(0.3, Frisch(kunde).Vermoegenssteuer.Single(v => v.Id == satz.Id).Zinssatz);
            satz.Zinssatz = 0.4;
            _frm.Speichern();
            // The second save overwrote the same row: the amount stays and the rate changed.
            Assert.Equal((2000000.0, 0.4), Frisch(kunde).Vermoegenssteuer.Where(v => v.Id == satz.Id).Select(v => (v.Vermoegen, v.Zinssatz)).Single());

            _frm.Loeschen();
            Assert.DoesNotContain(satz, kunde.Vermoegenssteuer);
            // Deleting a rate selects its client.
            Assert.Same(kunde, Gewaehlt);
            Assert.DoesNotContain(Frisch(kunde).Vermoegenssteuer, v => v.Id == satz.Id);
        }

        [Fact]
        public void SzenarioUndBuchungNeuSpeichernLoeschen()
        {
            Kunde kunde = NeuerKunde();
            _frm.NeuesSzenario();
            Szenario szenario = (Szenario)Gewaehlt;
            Assert.Equal(new[] { szenario }, kunde.Szenarien);
            szenario.Titel = "Pension mit 60";
            _frm.Speichern();
            Assert.Equal("Pension mit 60", Knoten.Text);

            SpezielleBuchung buchung = NeueBuchung(PkBezug);
            Assert.Equal(new[] { buchung }, szenario.SpezielleBuchungen);
            Assert.False(buchung.IsSaved);
            buchung.Betrag = 50000;
            _frm.Speichern();
            Szenario frisch = Frisch(kunde).Szenarien.Single();
            Assert.Equal("Pension mit 60", frisch.Titel);
            Assert.Equal(50000, frisch.SpezielleBuchungen.Single().Betrag);

            // Deleting a booking selects its scenario; deleting a scenario selects its client.
            _frm.Loeschen();
            Assert.Empty(szenario.SpezielleBuchungen);
            Assert.Same(szenario, Gewaehlt);
            Assert.Empty(Frisch(kunde).Szenarien.Single().SpezielleBuchungen);

            _frm.Loeschen();
            Assert.Empty(kunde.Szenarien);
            Assert.Same(kunde, Gewaehlt);
            Assert.Empty(Frisch(kunde).Szenarien);
        }

        [Fact]
        public void GeaenderteGespeicherteBuchungWirdNeuGeschrieben()
        {
            Kunde kunde = NeuerKunde();
            _frm.NeuesSzenario();
            NeueBuchung(PkBezug);
            _frm.Speichern();

            // A second model and window loaded from the database, so the booking starts as saved
            // and the edit path for stored bookings is exercised.
            MainModel model = TestDb.NeuesModell();
            using (FrmMain frm = new FrmMain(model))
            {
                frm.Show();
                SpezielleBuchung geladen = model.Berater.SelectMany(b => b.Kunden).Single(k => k.KundeId == kunde.KundeId).Szenarien.Single().SpezielleBuchungen.Single();
                Assert.True(geladen.IsSaved);
                frm.Waehle(geladen);
                // wie im Editor: der Wert geändert, dann meldet der PropertyGrid die Änderung
                PropertyGrid editor = (PropertyGrid)frm.Controls.Find("editor", true).Single();
                // Sets Betrag as the grid would, then calls the protected OnPropertyValueChanged
                // by reflection to raise PropertyValueChanged with 0.0 as the old value. The
                // window must then mark the booking unsaved and refresh the node text.
                TypeDescriptor.GetProperties(geladen)["Betrag"].SetValue(geladen, 80000.0);
                typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(editor, new object[] { new PropertyValueChangedEventArgs(editor.SelectedGridItem, 0.0) });
                Assert.False(geladen.IsSaved);
                Assert.EndsWith("80000", ((TreeView)frm.Controls.Find("baum", true).Single()).SelectedNode.Text);
                frm.Speichern();
            }
            Assert.Equal(80000, Frisch(kunde).Szenarien.Single().SpezielleBuchungen.Single().Betrag);
        }

        [Fact]
        public void KopieBehaeltDieWerteDerBuchungen()
        {
            Kunde kunde = NeuerKunde();
            _frm.NeuesSzenario();
            Szenario original = (Szenario)Gewaehlt;
            original.Titel = "Original";
            original.Teuerung = 1.2;
            SpezielleBuchung buchung = NeueBuchung(Wohneigentum);
            buchung.Beschreibung = "Umbau";
            buchung.VonJahr = 2030;
            buchung.BisJahr = 2032;
            buchung.Betrag = 250000;
            buchung.WertvermehrungEigentum = 1.5;
            buchung.AufloesungRestbetrag = true;
            buchung.SteuersatzKapitalbezug = 0.06;
            buchung.BetragIstProJahr = true;
            _frm.Waehle(original);
            _frm.Speichern();

            _frm.SzenarioKopieren();
            Szenario kopie = (Szenario)Gewaehlt;
            Assert.Equal(new[] { original, kopie }, kunde.Szenarien);
            Assert.NotEqual(original.SzenarioId, kopie.SzenarioId);
            // The copy has a new ID, but its booking keeps every value, in memory and after
            // reload.
            Assert.Equal(Werte(buchung), Werte(kopie.SpezielleBuchungen.Single()));

            Szenario frisch = Frisch(kunde).Szenarien.Single(s => s.SzenarioId == kopie.SzenarioId);
            Assert.Equal(1.2, frisch.Teuerung);
            Assert.Equal(Werte(buchung), Werte(frisch.SpezielleBuchungen.Single()));
        }

        [Fact]
        public void KundeMitSzenarienLoeschenMeldetEsUndBehaeltIhn()
        {
            Kunde kunde = NeuerKunde();
            Berater berater = (Berater)Knoten.Parent.Tag;
            _frm.NeuesSzenario();
            _frm.Waehle(kunde);

            // Deleting a client that has scenarios opens one form, which is closed. The client
            // stays, in memory and in the database, and the selection moves to the adviser.
            Assert.Equal(1, SchliesseMeldungen(_frm.Loeschen));
            Assert.Equal(new[] { kunde }, berater.Kunden);
            Assert.Same(berater, Gewaehlt);
            Assert.Single(Frisch(kunde).Szenarien);
        }

        [Fact]
        public void ExporteProJahrZeigenEineZeileProJahr()
        {
            Kunde kunde = NeuerKunde();
            _frm.NeuesSzenario();
            int jahr = DateTime.Now.Year;
            // vorher stays 0 when this year has no entry.
            _model.GetAnzahlExporte().TryGetValue(jahr, out int vorher);
            // Records one export directly, without running it.
            new DbConnection().SaveExcelExport((Szenario)Gewaehlt);

            using (Form dialog = _frm.ExporteProJahr())
            {
                dialog.Show();
                // The grid is the dialog's first control; its Key and Value columns give year and
                // count.
                DataGridView grid = (DataGridView)dialog.Controls[0];
                Dictionary<int, int> zeilen = grid.Rows.Cast<DataGridViewRow>().ToDictionary(r => (int)r.Cells["Key"].Value, r => (int)r.Cells["Value"].Value);
                Assert.Equal(_model.GetAnzahlExporte(), zeilen);
                Assert.Equal(vorher + 1, zeilen[jahr]);
            }
        }

        [Fact]
        public void SpracheZeigtDieBuchungstypenInDerNeuenSprache()
        {
            NeuerKunde();
            _frm.NeuesSzenario();
            SpezielleBuchung buchung = NeueBuchung(PkBezug);
            // The language is stored in Config.Default and saved, so finally restores and saves
            // it, and the thread cultures, for later tests and runs.
            string sprache = Config.Default.CurrentCulture;
            CultureInfo kultur = Thread.CurrentThread.CurrentCulture, ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Switching reloads the booking type names. The existing booking's type shows the
                // French name, and it stays selected with a new node text.
                _frm.SpracheWechseln("fr-CH");
                Assert.Equal("fr-CH", Config.Default.CurrentCulture);
                Assert.Equal("fr-CH", CultureInfo.CurrentUICulture.Name);
                Assert.Contains(_model.Buchungstypen, t => t.Beschreibung == "Paiement LPP");
                Assert.Equal("Paiement LPP", buchung.Buchungstyp.Beschreibung);
                Assert.Same(buchung, Gewaehlt);
                Assert.StartsWith("Paiement LPP", Knoten.Text);

                // Switching back makes the node text German again.
                _frm.SpracheWechseln("de-CH");
                Assert.StartsWith("PK Bezug", Knoten.Text);
            }
            finally
            {
                Config.Default.CurrentCulture = sprache;
                Config.Default.Save();
                Thread.CurrentThread.CurrentCulture = kultur;
                Thread.CurrentThread.CurrentUICulture = ui;
            }
        }
    }

    // Allein, nach den parallelen Sammlungen: die Tests zählen Exporte und wechseln die Sprache (Config)
    [CollectionDefinition("Hauptfenster", DisableParallelization = true)]
    public class HauptfensterSammlung
    {
    }
}
