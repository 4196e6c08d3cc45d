/*
 * Checks that what MainModel and DbConnection write to the database comes back the same in a
 * freshly loaded model: most tests write through one model, reload through TestDb.NeuesModell or
 * LadeKunde and compare with Text. Other tests cover refused deletes through MitMeldung, booking
 * types that depend on the culture, and the export counts, partly by inserting export rows
 * straight into tb_exporte of the "Belmero" instance. The "Config" collection keeps xUnit from
 * running these tests alongside other tests of that collection, which matters because one test
 * changes Config.Default.CurrentCulture.
 */
using Pensionsplanung.BusinessLayer;
using Pensionsplanung.DataLayer;
using System;
using System.Data.SqlClient;
using System.Data.SqlLocalDb;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Pensionsplanung.Tests
{
    // Jeder Test legt eigene Berater und Kunden an und findet sie mit einem neu geladenen Modell wieder
    [Collection("Config")]
    public class DataLayerTests
    {
        /// <summary>
        /// Ids of two Buchungstypen that the loaded types must contain: the language test checks
        /// their descriptions, and the booking test books on PkBezug.
        /// </summary>
        private static readonly Guid PkBezug = new Guid("A633D57D-07C3-464E-AAE0-D2CF2CCA2076");
        private static readonly Guid Amortisation = new Guid("81916820-6059-4d81-9427-05c383784311");

        // Alle einfachen Eigenschaften als Text, um Gespeichertes und Geladenes zu vergleichen
        private static string Text(object o)
        {
            // Only value-type and string properties are printed, so the comparison covers each of
            // these but leaves out lists such as Kunden or Szenarien.
            return string.Join("|", o.GetType().GetProperties()
                .Where(p => p.PropertyType.IsValueType || p.PropertyType == typeof(string))
                .Select(p => p.Name + "=" + p.GetValue(o)));
        }

        /// <summary>
        /// A SpezielleBuchung holds its Szenario and its Buchungstyp, so only the type's id is
        /// printed; the method group Select(Text) further down picks this overload for bookings.
        /// </summary>
        private static string Text(SpezielleBuchung b)
        {
            return string.Join("|", b.SpezielleBuchungsId, b.SzenarioId, b.Buchungstyp.BuchungstypId, b.Beschreibung, b.VonJahr, b.BisJahr,
                b.Betrag, b.WertvermehrungEigentum, b.AufloesungRestbetrag, b.SteuersatzKapitalbezug, b.BetragIstProJahr);
        }

        private static Kunde LadeKunde(Guid kundeId)
        {
            // Null when no Berater of a fresh model lists the Kunde any more, which the delete
            // checks rely on.
            return TestDb.NeuesModell().Berater.SelectMany(b => b.Kunden).SingleOrDefault(k => k.KundeId == kundeId);
        }

        // Schliesst die MessageBox, die die Aktion auf diesem Thread zeigt, und sagt, ob eine kam
        private static bool MitMeldung(Action aktion)
        {
            bool gezeigt = false;
            // A Windows Forms timer ticks on this thread's message loop, which keeps running while
            // the modal message box is open; that is how the check gets in while aktion is
            // blocked.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // Found by the name of its form type; !InvokeRequired keeps the search to boxes
                // created on this thread.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && !f.InvokeRequired);
                if (box != null)
                {
                    gezeigt = true;
                    box.Close();
                }
            };
            // Started before aktion, since aktion only returns once the box is closed; if no box
            // is shown, the ticks find nothing and the result stays false.
            timer.Start();
            aktion();
            timer.Dispose();
            return gezeigt;
        }

        [Fact]
        public void BeraterWirdGespeichertGeaendertUndGeloescht()
        {
            MainModel model = TestDb.NeuesModell();
            Berater berater = new Berater { Name = "Aebi", Vorname = "Anna", Tel = "031 111 11 11", Email = "anna@example.ch" };
            model.AddBerater(berater);
            // Compared with a copy from a fresh model, so the check covers the database and not
            // the object kept in memory.
            Assert.Equal(Text(berater), Text(TestDb.NeuesModell().Berater.Single(b => b.BeraterId == berater.BeraterId)));

            berater.Name = "Bühler";
            model.UpdateBerater(berater);
            Assert.Equal("Bühler", TestDb.NeuesModell().Berater.Single(b => b.BeraterId == berater.BeraterId).Name);

            model.DeleteBerater(berater);
            Assert.DoesNotContain(TestDb.NeuesModell().Berater, b => b.BeraterId == berater.BeraterId);
        }

        [Fact]
        public void KundeWirdGespeichertGeaendertUndGeloescht()
        {
            MainModel model = TestDb.NeuesModell();
            Berater berater = new Berater { Name = "Aebi" }, zweiter = new Berater { Name = "Brand" };
            model.AddBerater(berater);
            model.AddBerater(zweiter);
            Kunde kunde = new Kunde(berater.BeraterId)
            {
                Name = "Zürcher", Vorname = "Zoë", Adresse = "Bahnhofstrasse", Hausnummer = "1a", Plz = "8001", Ort = "Zürich",
                Tel = "044 000 00 00", Tel2 = "079 000 00 00", Email = "z@example.ch", Bemerkungen = "Notiz",
                Jahrgang1 = 1960, IstVeheiratet = true, PkVorbezugJaNein = 1
            };
            model.AddKunde(kunde);
            Assert.Equal(Text(kunde), Text(LadeKunde(kunde.KundeId)));

            // Geändert, auch der Wechsel zum anderen Berater
            kunde.Ort = "Winterthur";
            kunde.Jahrgang2 = 1962;
            kunde.IstVeheiratet = false;
            // This moves the Kunde: the reloaded zweiter must then list exactly this one Kunde,
            // which Single checks.
            kunde.BeraterId = zweiter.BeraterId;
            model.UpdateKunde(kunde);
            Assert.Equal(Text(kunde), Text(TestDb.NeuesModell().Berater.Single(b => b.BeraterId == zweiter.BeraterId).Kunden.Single()));

            model.DeleteKunde(kunde);
            Assert.Null(LadeKunde(kunde.KundeId));
        }

        [Theory]
        [InlineData(7)]
        [InlineData(null)]
        public void SzenarioWirdGespeichertKopiertGeaendertUndGeloescht(int? zeitpunkte)
        {
            MainModel model = TestDb.NeuesModell();
            Kunde kunde = TestDb.NeuerKunde(model);
            Szenario szenario = model.AddSzenario(kunde);
            Assert.Equal(Text(szenario), Text(LadeKunde(kunde.KundeId).Szenarien.Single()));

            // Jede Zahl anders, die Jahre und Monate der Zeitpunkte gesetzt oder leer
            int n = 0;
            // Each writable property gets a value from its position n: for n = 3 a double becomes
            // 3.25, an int 1903, and an int? 10 with zeitpunkte = 7, or null with null, because
            // adding to a null int? gives null.
            foreach (PropertyInfo p in typeof(Szenario).GetProperties().Where(p => p.CanWrite))
            {
                n++;
                if (p.PropertyType == typeof(double))
                    p.SetValue(szenario, n + 0.25);
                if (p.PropertyType == typeof(int))
                    p.SetValue(szenario, 1900 + n);
                if (p.PropertyType == typeof(int?))
                    p.SetValue(szenario, zeitpunkte + n);
            }
            szenario.Titel = "Frühpension";
            szenario.Beschreibung = "Mit 60";
            model.UpdateSzenario(szenario);
            // The copy gets its own SzenarioId, so it is compared with its own reloaded row;
            // deleting the original below must leave the copy standing.
            Szenario kopie = model.AddSzenario(kunde, szenario);
            Kunde geladen = LadeKunde(kunde.KundeId);
            Assert.Equal(Text(szenario), Text(geladen.Szenarien.Single(s => s.SzenarioId == szenario.SzenarioId)));
            Assert.Equal(Text(kopie), Text(geladen.Szenarien.Single(s => s.SzenarioId == kopie.SzenarioId)));

            model.DeleteSzenario(szenario);
            Assert.Equal(new[] { kopie.SzenarioId }, LadeKunde(kunde.KundeId).Szenarien.Select(s => s.SzenarioId));
        }

        [Fact]
        public void SpezielleBuchungWirdGespeichertGeaendertUndGeloescht()
        {
            MainModel model = TestDb.NeuesModell();
            Kunde kunde = TestDb.NeuerKunde(model);
            Szenario szenario = model.AddSzenario(kunde);
            Buchungstyp typ = model.Buchungstypen.Single(b => b.BuchungstypId == PkBezug);
            SpezielleBuchung buchung = new SpezielleBuchung(Guid.NewGuid(), szenario, typ)
            {
                Beschreibung = "Vorbezug", VonJahr = 2030, BisJahr = 2032, Betrag = 50000, WertvermehrungEigentum = 1.5,
                AufloesungRestbetrag = true, SteuersatzKapitalbezug = 6.5, BetragIstProJahr = false
            };
            SpezielleBuchung zweite = new SpezielleBuchung(Guid.NewGuid(), szenario, typ) { VonJahr = 2040, BisJahr = 2040, BetragIstProJahr = true };
            szenario.SpezielleBuchungen.Add(zweite);
            // Added against year order (2040 before 2030), so the order checked after the reload
            // shows that the bookings are sorted by year.
            szenario.SpezielleBuchungen.Add(buchung);
            model.UpdateSzenario(szenario);

            // Neu geladen: nach Jahren geordnet und als gespeichert markiert
            MainModel neu = TestDb.NeuesModell();
            Szenario geladen = neu.Berater.SelectMany(b => b.Kunden).Single(k => k.KundeId == kunde.KundeId).Szenarien.Single();
            Assert.Equal(new[] { Text(buchung), Text(zweite) }, geladen.SpezielleBuchungen.Select(Text));
            Assert.All(geladen.SpezielleBuchungen, b => Assert.True(b.IsSaved));

            // Eine ungespeicherte Änderung wird beim Speichern des Szenarios neu geschrieben
            geladen.SpezielleBuchungen[0].Betrag = 60000;
            // Betrag is changed and the booking marked unsaved; the reload showing 60000 proves
            // that UpdateSzenario wrote it again.
            geladen.SpezielleBuchungen[0].IsSaved = false;
            neu.UpdateSzenario(geladen);
            Assert.Equal(60000, LadeKunde(kunde.KundeId).Szenarien.Single().SpezielleBuchungen[0].Betrag);

            // Gelöscht: die eine als gelöscht markiert, die andere direkt
            geladen.SpezielleBuchungen[1].IsDeleted = true;
            // Index 1 is the 2040 booking; after this save it is gone from the list too, so the
            // remaining booking is at index 0 for the direct delete.
            neu.UpdateSzenario(geladen);
            neu.DeleteSpezielleBuchung(geladen.SpezielleBuchungen[0]);
            Assert.Empty(geladen.SpezielleBuchungen);
            Assert.Empty(LadeKunde(kunde.KundeId).Szenarien.Single().SpezielleBuchungen);
        }

        [Fact]
        public void VermoegenssteuersatzWirdGespeichertGeaendertUndGeloescht()
        {
            MainModel model = TestDb.NeuesModell();
            Kunde kunde = TestDb.NeuerKunde(model);
            Vermoegenssteuer satz = new Vermoegenssteuer(Guid.NewGuid(), "", 250000, 0.3, kunde.KundeId);
            model.AddVermoegenssteuersaetz(satz);
            Assert.True(satz.IsSaved);
            Vermoegenssteuer geladen = LadeKunde(kunde.KundeId).Vermoegenssteuer.Single();
            Assert.Equal((satz.Id, 250000.0, 0.3, ""), (geladen.Id, geladen.Vermoegen, geladen.Zinssatz, geladen.Beschreibung));

            satz.Zinssatz = 0.4;
            model.UpdateVermoegenssteuer(satz);
            Assert.Equal(0.4, LadeKunde(kunde.KundeId).Vermoegenssteuer.Single().Zinssatz);

            model.DeleteSteuersatz(satz);
            Assert.Empty(LadeKunde(kunde.KundeId).Vermoegenssteuer);
        }

        [Fact]
        public void BeraterUndKundeBleibenBisIhreKinderGeloeschtSind()
        {
            MainModel model = TestDb.NeuesModell();
            Kunde kunde = TestDb.NeuerKunde(model);
            Berater berater = model.Berater.Single(b => b.BeraterId == kunde.BeraterId);
            Szenario szenario = model.AddSzenario(kunde);
            // The Szenario gets a booking and the Kunde a wealth-tax rate, so both have rows
            // hanging on them.
            szenario.SpezielleBuchungen.Add(new SpezielleBuchung(Guid.NewGuid(), szenario, model.Buchungstypen[0]));
            model.UpdateSzenario(szenario);
            model.AddVermoegenssteuersaetz(new Vermoegenssteuer(Guid.NewGuid(), "", 0, 0.1, kunde.KundeId));

            // Die Meldungen "Delete all Customers first" und "Delete all Szenarien first" kommen, gelöscht wird nichts
            Assert.True(MitMeldung(() => model.DeleteBerater(berater)));
            Assert.True(MitMeldung(() => model.DeleteKunde(kunde)));
            // Refused: the Berater still lists the Kunde in memory, and the Szenario is still in
            // the database.
            Assert.Equal(new[] { kunde }, berater.Kunden);
            Assert.Single(LadeKunde(kunde.KundeId).Szenarien);

            // Ohne Szenarien und Kunden wird gelöscht; der nächste Start lädt ohne Zeilen des Beraters
            model.DeleteSzenario(szenario);
            model.DeleteKunde(kunde);
            model.DeleteBerater(berater);
            Assert.DoesNotContain(TestDb.NeuesModell().Berater, b => b.BeraterId == berater.BeraterId);
            // The wealth-tax rate added above did not block DeleteKunde, yet no row for the Kunde
            // is left, so the rate goes with the Kunde.
            Assert.DoesNotContain(new DbConnection("localdb.mdb").LoadVermoegenssteuerListe(), v => v.KonId == kunde.KundeId);
        }

        [Theory]
        [InlineData("BE", new[] { 0.0, 100000.0, 500000.0 })]
        [InlineData("XX", new double[0])]
        public void NeuerKundeErhaeltDieStandardsaetzeSeinesKantons(string kanton, double[] schwellen)
        {
            MainModel model = TestDb.NeuesModell();
            Berater berater = new Berater();
            model.AddBerater(berater);
            Kunde kunde = new Kunde(berater.BeraterId);
            // With a canton, AddKunde gives the Kunde copies of that canton's standard rates,
            // which are stored with KonId Guid.Empty and the canton as Beschreibung; for BE these
            // are the thresholds 0, 100000 and 500000, for XX there are none.
            model.AddKunde(kunde, kanton);

            Assert.Equal(schwellen, kunde.Vermoegenssteuer.Select(v => v.Vermoegen));
            Assert.All(kunde.Vermoegenssteuer, v => Assert.Equal(kunde.KundeId, v.KonId));
            Assert.Equal(schwellen, LadeKunde(kunde.KundeId).Vermoegenssteuer.Select(v => v.Vermoegen));
            // Die Standardsätze selbst bleiben ohne Kunde stehen
            Assert.Equal(schwellen.Length, new DbConnection().LoadVermoegenssteuerListe().Count(v => v.Beschreibung == kanton && v.KonId == Guid.Empty));
        }

        [Theory]
        [InlineData("de-CH", "PK Bezug", "Ausserordentliche Amotisation")]
        [InlineData("fr-CH", "Paiement LPP", "Amotisation extraordinaire")]
        public void BuchungstypenWerdenInDerGewaehltenSpracheGeladen(string kultur, string pkBezug, string amortisation)
        {
            // The culture matters here only while the model loads, so it is reset in finally right
            // after, even if loading fails, and the other tests of the Config collection see the
            // old value.
            string vorher = Config.Default.CurrentCulture;
            Config.Default.CurrentCulture = kultur;
            MainModel model;
            try
            {
                model = TestDb.NeuesModell();
            }
            finally
            {
                Config.Default.CurrentCulture = vorher;
            }

            // Both languages give the same 14 types, 7 of them with IsGutschrift.
            Assert.Equal(14, model.Buchungstypen.Count);
            Assert.Equal(7, model.Buchungstypen.Count(b => b.IsGutschrift));
            Assert.Equal(pkBezug, model.Buchungstypen.Single(b => b.BuchungstypId == PkBezug).Beschreibung);
            Assert.Equal(amortisation, model.Buchungstypen.Single(b => b.BuchungstypId == Amortisation).Beschreibung);
        }

        [Fact]
        public void ExporteWerdenMitDatumGespeichertUndGezaehlt()
        {
            MainModel model = TestDb.NeuesModell();
            Szenario szenario = model.AddSzenario(TestDb.NeuerKunde(model));
            DbConnection conn = new DbConnection();
            // Two exports of the same Szenario must count as 2 in the one row for this Kunde and
            // the current year.
            conn.SaveExcelExport(szenario);
            conn.SaveExcelExport(szenario);

            ExporteProJahrUndKunde export = conn.GetExporteProJahrUndKunde().Single(e => e.konId == szenario.KundeId);
            Assert.Equal(DateTime.Now.Year, export.Jahr);
            Assert.Equal(2, export.Anzahl);
            Assert.InRange(export.MinDate, DateTime.Now.AddMinutes(-10), export.MaxDate);
            // At least 1 rather than an exact count, because exports that other tests write to the
            // same database count for this year too.
            Assert.True(model.GetAnzahlExporte()[DateTime.Now.Year] >= 1);
        }

        // Ein Kundenjahr zählt nicht, wenn der Kunde im November/Dezember des Vorjahres exportierte
        // und dieses Jahr ab Januar nur bis Februar
        [Theory]
        [InlineData(1981, null, 1, 1, 1)]
        [InlineData(1983, 10, 1, 1, 1)]
        [InlineData(1985, 12, 2, 2, 1)]
        [InlineData(1987, 12, 1, 3, 1)]
        [InlineData(1989, 11, 1, 2, 0)]
        public void ExportjahrZaehltJeNachVorjahr(int jahr, int? vorjahrMonat, int ersterMonat, int letzterMonat, int erwartet)
        {
            // The cases use odd years and put their previous-year rows in even years, so no case's
            // rows land in a year that another case counts. Traced: 1989 has an export in November
            // 1988 and this year's exports run from January to February, so it counts 0; 1987
            // (December, then January to March) runs past February and 1985 (December, then
            // February only) does not start in January, so each counts 1.
            MainModel model = TestDb.NeuesModell();
            Guid kundeId = Guid.NewGuid();
            if (vorjahrMonat != null)
                Exportiert(kundeId, new DateTime(jahr - 1, vorjahrMonat.Value, 15));
            Exportiert(kundeId, new DateTime(jahr, ersterMonat, 10));
            Exportiert(kundeId, new DateTime(jahr, letzterMonat, 20));

            Assert.Equal(erwartet, model.GetAnzahlExporte()[jahr]);
        }

        // Ein Export mit gewähltem Datum (SaveExcelExport datiert immer auf jetzt)
        private static void Exportiert(Guid kundeId, DateTime datum)
        {
            // Written straight into tb_exporte through the Belmero instance, with a fresh random
            // id in exp_sze_id and the given Kunde and date.
            SqlConnection conn = new SqlLocalDbProvider().GetInstance("Belmero").CreateConnection();
            conn.Open();
            using (SqlCommand com = new SqlCommand("INSERT INTO Belmero.tb_exporte (exp_id, exp_kon_id, exp_sze_id, exp_datum) VALUES (@id, @konId, @szeId, @datum)", conn))
            {
                com.Parameters.AddWithValue("@id", Guid.NewGuid());
                com.Parameters.AddWithValue("@konId", kundeId);
                com.Parameters.AddWithValue("@szeId", Guid.NewGuid());
                com.Parameters.AddWithValue("@datum", datum);
                com.ExecuteNonQuery();
            }
            conn.Close();
        }
    }
}
