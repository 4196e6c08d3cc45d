/*
 * Maps the pension-planning object graph to and from a SQL Server LocalDB database with plain
 * ADO.NET commands. A constructor starts a named LocalDB instance. The data-access methods then
 * ask GetOpenSqlConnection for a fresh open connection set to the application database, run their
 * statement and close that connection themselves. LoadData rebuilds the hierarchy in a fixed
 * order: advisers, then customers, then scenarios, then special bookings. It links each level to
 * its parent through Guid-keyed dictionaries and relies on the lists that LoadBuchungstypListe and
 * LoadVermoegenssteuerListe return. The write methods persist one object per call through named
 * parameters, while the readers turn database NULLs into defaults and the writers turn C# nulls
 * into empty strings or DBNull.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data.SqlClient;
using System.Data.SqlLocalDb;
using Pensionsplanung.BusinessLayer;

namespace Pensionsplanung.DataLayer
{
    /// <summary>
    /// Holds one LocalDB instance for its lifetime and offers load methods that build new objects
    /// and write methods that persist one business object per call. Apart from
    /// CopyVermoegenssteuer, which appends to the customer's list, no write method touches the
    /// in-memory lists, so callers must keep those in step themselves.
    /// </summary>
    public class DbConnection
    {
        /// <summary>
        /// Set by the string constructor and changed by SetDbPath; after the parameterless
        /// constructor it stays null.
        /// </summary>
        private string _connectionString;
        /// <summary>
        /// Assigned only in the parameterless constructor. Because the string constructor chains to
        /// it with this(), both paths end with a started instance, and GetOpenSqlConnection also
        /// asks it whether it is still running.
        /// </summary>
        private ISqlLocalDbInstance instance;
        /// <summary>
        /// Stores the string and, like the constructor without it, sets up and starts the instance
        /// that GetOpenSqlConnection reads on every call.
        /// </summary>
        public DbConnection(string connectionString) : this()
        {
            // Runs after the chained constructor body, so the instance is already started by the
            // time the string is stored.
            _connectionString = connectionString;
        }

        /// <summary>
        /// Each construction first calls CreateTables.CreateInstanceAndTables and only then asks a
        /// new SqlLocalDbProvider for the named instance and starts it. Creating several
        /// DbConnection objects therefore repeats all three steps.
        /// </summary>
        public DbConnection()
        {
            CreateTables.CreateInstanceAndTables();
            
            
            var provider = new SqlLocalDbProvider();
            // The instance is looked up by a fixed name, and GetOpenSqlConnection's use statement
            // selects a database under the same literal.
            instance = provider.GetInstance("Belmero");
            // Start is called without first checking whether the instance is already running.
            // Later, GetOpenSqlConnection only starts it again when GetInstanceInfo reports it
            // stopped.
            instance.Start();

        }



        /// <summary>
        /// Rebuilds the full adviser tree from the database and returns only the top-level list;
        /// customers, scenarios and special bookings are reachable only through the nested lists.
        /// The two arguments come from LoadBuchungstypListe and LoadVermoegenssteuerListe, so those
        /// must run first. Every booking type referenced by a special booking must be in
        /// buchungstypen, or the lookup in LoadSpezBuchung throws KeyNotFoundException. An empty
        /// database yields an empty list.
        /// </summary>
        public List<Berater> LoadData(List<Buchungstyp> buchungstypen, List<Vermoegenssteuer> vermoegenssteuer)
        {
            // Lets LoadSpezBuchung resolve spe_but_id by key. Dictionary.Add throws
            // ArgumentException if two entries share a BuchungstypId, so the list must hold unique
            // ids.
            Dictionary<Guid, Buchungstyp> buchungstypenDict = new Dictionary<Guid, Buchungstyp>();
            foreach (var item in buchungstypen)
            {
                buchungstypenDict.Add(item.BuchungstypId, item);
            }
            
            
            List<Berater> beraterliste = new List<Berater>();
            Dictionary<Guid, Berater> beraterDict = new Dictionary<Guid, Berater>();
            // Fills both collections in one pass. The list keeps the name order for the caller,
            // and the dictionary lets LoadKunde attach each customer to its adviser by id.
            LoadBerater(beraterliste, beraterDict);

            // The order of these three calls is fixed, because each step looks up parents in the
            // dictionary the previous step returned: a customer needs its adviser, a scenario its
            // customer, and a special booking its scenario. Swapping them would make the lookups
            // throw KeyNotFoundException.
            Dictionary<Guid, Kunde> kundeDict = LoadKunde(beraterDict, vermoegenssteuer);
            Dictionary<Guid, Szenario> szenarioDict = LoadSzenario(kundeDict);
            LoadSpezBuchung(buchungstypenDict, szenarioDict);
            
            // The caller gets a list in surname and first-name order, with each nested list in the
            // order its own query sorted by.
            return beraterliste;
        }

        /// <summary>
        /// Reads every adviser sorted by surname and first name, appending each to the list and
        /// registering it in the dictionary under its id. Text columns go through ToString, so a
        /// NULL becomes an empty string. ber_id must be a non-null uniqueidentifier, since it is
        /// unboxed to Guid, and a duplicate id would make Dictionary.Add throw ArgumentException.
        /// </summary>
        private void LoadBerater(List<Berater> beraterliste, Dictionary<Guid, Berater> beraterDict)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            // Each loader takes its own connection, so one LoadData call opens and closes four
            // connections in sequence.
            mySqlCommand.Connection = GetOpenSqlConnection();

            // With select *, columns are read by name below, so their position in the table does
            // not matter, only their names.
            string commandstring = "select * from tb_berater order by ber_name, ber_vorname";
            mySqlCommand.CommandText = commandstring;

            SqlDataReader myRecords = mySqlCommand.ExecuteReader();
            // HasRows only guards the loop. With no rows, Read would return false at once anyway,
            // so both collections simply stay empty.
            if (myRecords.HasRows)
            {
                while (myRecords.Read())
                {
                    Berater basisBerater = new Berater();

                    basisBerater.BeraterId = (Guid)myRecords["ber_id"];
                    basisBerater.Name = myRecords["ber_name"].ToString();
                    basisBerater.Vorname = myRecords["ber_vorname"].ToString();
                    basisBerater.Tel = myRecords["ber_tel"].ToString();
                    basisBerater.Email = myRecords["ber_mail"].ToString();
                    // Created here so that LoadKunde can append to it without a null check.
                    basisBerater.Kunden = new List<Kunde>();

                    beraterliste.Add(basisBerater);
                    beraterDict.Add(basisBerater.BeraterId, basisBerater);
                }
                

            }
            // The reader is closed before its connection. The connection came from
            // GetOpenSqlConnection, and this method is responsible for closing it.
            myRecords.Close();
            mySqlCommand.Connection.Close();
        }

        /// <summary>
        /// Reads every customer sorted by surname and first name and appends each one to its
        /// adviser's Kunden list, so each adviser's customers appear in that order. kon_ber_id must
        /// name an adviser loaded by LoadBerater, or the indexer throws KeyNotFoundException. The
        /// returned dictionary, keyed by kon_id, is what LoadSzenario uses to find a scenario's
        /// customer.
        /// </summary>
        private Dictionary<Guid, Kunde> LoadKunde(Dictionary<Guid, Berater> beraterDict, List<Vermoegenssteuer> vermoegenssteuer)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();

            string commandstring = "select * from tb_kontakt order by kon_name, kon_vorname";
            mySqlCommand.CommandText = commandstring;

            SqlDataReader myRecords = mySqlCommand.ExecuteReader();
            Dictionary<Guid, Kunde> kundeDict = new Dictionary<Guid, Kunde>();

            if (myRecords.HasRows)
            {
                while (myRecords.Read())
                {
                    // The customer is added to its adviser before its fields are filled. The list
                    // holds the reference, so the assignments below are still visible through the
                    // adviser.
                    Kunde basisKunde = new Kunde((Guid)myRecords["kon_ber_id"]);
                    beraterDict[(Guid)myRecords["kon_ber_id"]].Kunden.Add(basisKunde);

                    basisKunde.KundeId = (Guid)myRecords["kon_id"];
                    basisKunde.Name = myRecords["kon_name"].ToString();
                    basisKunde.Vorname = myRecords["kon_vorname"].ToString();
                    basisKunde.Adresse = myRecords["kon_adresse"].ToString();
                    basisKunde.Hausnummer = myRecords["kon_hausnummer"].ToString();
                    basisKunde.Plz = myRecords["kon_plz"].ToString();
                    basisKunde.Ort = myRecords["kon_ort"].ToString();
                    basisKunde.Tel = myRecords["kon_tel"].ToString();
                    basisKunde.Tel2 = myRecords["kon_tel2"].ToString();
                    basisKunde.Email = myRecords["kon_mail"].ToString();
                    basisKunde.Bemerkungen = myRecords["kon_bemerkungen"].ToString();
                    // Nullable integer columns fall back to 0, so a NULL year and a stored 0 look
                    // the same after loading. Example: kon_jahrgang2 NULL gives Jahrgang2 = 0, and
                    // a later InsertKunde or UpdateKunde writes 0 back, not NULL. A non-null value
                    // must be an int column, because unboxing with (int) needs the exact boxed
                    // type.
                    basisKunde.Jahrgang1 = myRecords["kon_jahrgang1"] is DBNull ? 0 : (int)myRecords["kon_jahrgang1"];
                    basisKunde.Jahrgang2 = myRecords["kon_jahrgang2"] is DBNull ? 0 : (int)myRecords["kon_jahrgang2"];

                    // Same 0 default as the two year columns above, and the same requirement that
                    // a stored value be an int.
                    basisKunde.PkVorbezugJaNein = myRecords["kon_pk_vorbezug_ja_nein"] is DBNull ? 0 : (int)myRecords["kon_pk_vorbezug_ja_nein"];

                    // There is no DBNull check on this column, so it must be non-null; DBNull
                    // cannot be unboxed to bool, and the cast would throw InvalidCastException.
                    basisKunde.IstVeheiratet = (bool)myRecords["kon_ist_veheiratet"];

                    basisKunde.Szenarien = new List<Szenario>();
                    // Both lists are created before AddVermoegenssteuer appends into
                    // Vermoegenssteuer, and before LoadSzenario later appends into Szenarien.
                    basisKunde.Vermoegenssteuer = new List<Vermoegenssteuer>();
                    AddVermoegenssteuer(basisKunde, vermoegenssteuer);
                    // Added last. A duplicate kon_id would throw ArgumentException here, after the
                    // customer was already appended to its adviser.
                    kundeDict.Add(basisKunde.KundeId, basisKunde);

                }

            }
            myRecords.Close();
            mySqlCommand.Connection.Close();

            return kundeDict;
        }

        /// <summary>
        /// Scans the whole rate list once per customer, so loading costs customers times rates
        /// comparisons. Items are added by reference, in the list's order (canton,
        /// vst_zinssatz_ab_vermoegen, customer id), so the customer and the caller's list share the
        /// same objects. Example: with rates A (KonId k1), B (KonId k2) and C (KonId k1), customer
        /// k1 receives A then C, and B goes only to k2.
        /// </summary>
        private static void AddVermoegenssteuer(Kunde kunde, List<Vermoegenssteuer> vermoegenssteuer)
        {
            foreach (var item in vermoegenssteuer)
            {
                // Guid.Equals compares the value, so two separately boxed ids with the same value
                // still match.
                if (item.KonId.Equals(kunde.KundeId))
                {
                    kunde.Vermoegenssteuer.Add(item);
                }
                
            }

            
        }

        /// <summary>
        /// Reads every scenario sorted by title, creates it with its customer object and appends it
        /// to that customer's Szenarien list, so each customer's scenarios are in title order.
        /// sze_kon_id must match a customer from LoadKunde, or the indexer throws
        /// KeyNotFoundException. The returned dictionary, keyed by sze_id, lets LoadSpezBuchung
        /// find a booking's scenario.
        /// </summary>
        private Dictionary<Guid, Szenario> LoadSzenario(Dictionary<Guid, Kunde> kundeDict)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();

            string commandstring = "select * from tb_szenarien order by sze_szenariotitel";
            mySqlCommand.CommandText = commandstring;

            SqlDataReader myRecords = mySqlCommand.ExecuteReader();
            Dictionary<Guid, Szenario> szenarioDict = new Dictionary<Guid, Szenario>();

            if (myRecords.HasRows)
            {
                while (myRecords.Read())
                {
                    // The customer is looked up twice with the same key, once for the constructor
                    // and once for the list; both lookups return the same object.
                    Szenario szenario = new Szenario(kundeDict[(Guid)myRecords["sze_kon_id"]]);
                    kundeDict[(Guid)myRecords["sze_kon_id"]].Szenarien.Add(szenario);

                    szenario.SzenarioId = (Guid)myRecords["sze_id"];
                    szenario.KundeId = (Guid)myRecords["sze_kon_id"];
                    szenario.Titel = myRecords["sze_szenariotitel"].ToString();
                    szenario.Beschreibung = myRecords["sze_beschreibung"].ToString();
                    // Money and rate columns are unboxed straight to double, so they must hold
                    // non-null SQL float values. A NULL or a decimal column would throw
                    // InvalidCastException.
                    szenario.Zinssatz = (double)myRecords["sze_zinssatz"];
                    szenario.RenditeLiquiditaet = (double)myRecords["sze_liquiditaet_rendite"];
                    szenario.Rendite3a3b = (double)myRecords["sze_3a3b_rendite"];
                    szenario.RenditeAktienfonds = (double)myRecords["sze_aktionfonds_rendite"];

                    szenario.Einkommen1 = (double)myRecords["sze_einkommen1"];
                    // Year and month columns of the pension and entitlement dates are unboxed as
                    // Int16, which only succeeds for smallint columns. An int column would throw
                    // InvalidCastException even for a small value such as 2030, because unboxing
                    // needs the exact type.
                    szenario.Pensionsjahr1 = (Int16)myRecords["sze_pensionsjahr1"];
                    szenario.Pensionsmonat1 = (Int16)myRecords["sze_pensionsmonat1"];
                    szenario.AhvRente1 = (double)myRecords["sze_ahvrente1"];
                    szenario.AnspruchAhvJahr1 = (Int16)myRecords["sze_anspruchahvjahr1"];
                    szenario.AnspruchAhvMonat1 = (Int16)myRecords["sze_anspruchahvmonat1"];
                    szenario.PkRente1 = (double)myRecords["sze_pkrente1"];
                    szenario.AnspruchPkJahr1 = (Int16)myRecords["sze_anspruchpkjahr1"];
                    szenario.AnspruchPkMonat1 = (Int16)myRecords["sze_anspruchpkmonat1"];

                    szenario.Einkommen2 = (double)myRecords["sze_einkommen2"];
                    szenario.Pensionsjahr2 = (Int16)myRecords["sze_pensionsjahr2"];
                    szenario.Pensionsmonat2 = (Int16)myRecords["sze_pensionsmonat2"];
                    szenario.AhvRente2 = (double)myRecords["sze_ahvrente2"];
                    szenario.AnspruchAhvJahr2 = (Int16)myRecords["sze_anspruchahvjahr2"];
                    szenario.AnspruchAhvMonat2 = (Int16)myRecords["sze_anspruchahvmonat2"];
                    szenario.PkRente2 = (double)myRecords["sze_pkrente2"];
                    szenario.AnspruchPkJahr2 = (Int16)myRecords["sze_anspruchpkjahr2"];
                    szenario.AnspruchPkMonat2 = (Int16)myRecords["sze_anspruchpkmonat2"];

                    // The booking list must exist before LoadSpezBuchung appends to it. The
                    // scenario enters the dictionary before the remaining fields are set, which is
                    // harmless because the dictionary holds the reference. A duplicate sze_id
                    // would throw ArgumentException.
                    szenario.SpezielleBuchungen = new List<SpezielleBuchung>();
                    szenarioDict.Add(szenario.SzenarioId, szenario);

                    szenario.Teuerung = (double)myRecords["sze_teuerung"];
                    szenario.Hyposchulden = (double)myRecords["sze_hyposchulden"];
                    szenario.HypothekZinssatz = (double)myRecords["sze_hypo_zinssatz"];
                    szenario.Steuersatz1 = (double)myRecords["sze_steuersatz1"];
                    szenario.Steuersatz2 = (double)myRecords["sze_steuersatz2"];
                    szenario.Steuersatz3 = (double)myRecords["sze_steuersatz3"];
                    szenario.Vorsorge3a = (double)myRecords["sze_3a"];
                    szenario.Vorsorge3b = (double)myRecords["sze_3b"];
                    szenario.Liquiditaet = (double)myRecords["sze_liquiditaet"];
                    szenario.ObligationenAktien = (double)myRecords["sze_obligationen_aktien"];
                    szenario.Fonds = (double)myRecords["sze_fonds"];
                    szenario.BvgGuthaben = (double)myRecords["sze_bvg_guthaben"];
                    szenario.BvgRendite = (double)myRecords["sze_bvg_rendite"];
                    szenario.Wohneigentum = (double)myRecords["sze_wohneigentum"];
                    szenario.AndereSchulden = (double)myRecords["sze_andereschulden"];
                    szenario.SteuersatzKapitalbezug = (double)myRecords["sze_steuersatz_kapitalbezug"];

                    szenario.Wohnkosten = (double)myRecords["sze_wohnkosten"];
                    szenario.Haushaltskosten = (double)myRecords["sze_haushaltskosten"];
                    szenario.Gesundheitskosten = (double)myRecords["sze_gesundheitskosten"];
                    szenario.Verkehrskosten = (double)myRecords["sze_verkehrskosten"];
                    szenario.HobbysFerien = (double)myRecords["sze_hobbysFerien"];
                    szenario.Versicherungskosten = (double)myRecords["sze_versicherungenskosten"];
                    szenario.VerschiedeneKosten = (double)myRecords["sze_verschiedene_kosten"];

                    szenario.Einkommen1NachTp1 = (double)myRecords["sze_einkommen1_nach_tp1"];
                    // Optional year and month columns keep NULL as a null int?, unlike LoadKunde,
                    // which turns NULL into 0. The insert and update methods turn null back into
                    // DBNull, so NULL survives a save and reload. The amount column beside each
                    // pair has no such check and must be non-null.
                    szenario.Einkommen1NachTp1Jahr = (myRecords["sze_einkommen1_nach_tp1_jahr"] is DBNull ? (int?)null :(int)myRecords["sze_einkommen1_nach_tp1_jahr"]);
                    szenario.Einkommen1NachTp1Monat = (myRecords["sze_einkommen1_nach_tp1_monat"] is DBNull ? (int?)null : (int)myRecords["sze_einkommen1_nach_tp1_monat"]);
                    szenario.Einkommen1NachTp2 = (double)myRecords["sze_einkommen1_nach_tp2"];
                    szenario.Einkommen1NachTp2Jahr = (myRecords["sze_einkommen1_nach_tp2_jahr"] is DBNull ? (int?)null : (int)myRecords["sze_einkommen1_nach_tp2_jahr"]);
                    szenario.Einkommen1NachTp2Monat = (myRecords["sze_einkommen1_nach_tp2_monat"] is DBNull ? (int?)null : (int)myRecords["sze_einkommen1_nach_tp2_monat"]);
                    szenario.Einkommen2NachTp1 = (double)myRecords["sze_einkommen2_nach_tp1"];
                    szenario.Einkommen2NachTp1Jahr = (myRecords["sze_einkommen2_nach_tp1_jahr"] is DBNull ? (int?)null : (int)myRecords["sze_einkommen2_nach_tp1_jahr"]);
                    szenario.Einkommen2NachTp1Monat = (myRecords["sze_einkommen2_nach_tp1_monat"] is DBNull ? (int?)null : (int)myRecords["sze_einkommen2_nach_tp1_monat"]);
                    szenario.Einkommen2NachTp2 = (double)myRecords["sze_einkommen2_nach_tp2"];
                    szenario.Einkommen2NachTp2Jahr = (myRecords["sze_einkommen2_nach_tp2_jahr"] is DBNull ? (int?)null : (int)myRecords["sze_einkommen2_nach_tp2_jahr"]);
                    szenario.Einkommen2NachTp2Monat = (myRecords["sze_einkommen2_nach_tp2_monat"] is DBNull ? (int?)null : (int)myRecords["sze_einkommen2_nach_tp2_monat"]);
                    szenario.BvgZuwachs1 = (double)myRecords["sze_bvg_zuwachs1"];
                    szenario.BvgZuwachs1Jahr = (myRecords["sze_bvg_zuwachs1_jahr"] is DBNull ? (int?)null : (int)myRecords["sze_bvg_zuwachs1_jahr"]);
                    szenario.BvgZuwachs1Monat = (myRecords["sze_bvg_zuwachs1_monat"] is DBNull ? (int?)null : (int)myRecords["sze_bvg_zuwachs1_monat"]);
                    szenario.BvgZuwachs2 = (double)myRecords["sze_bvg_zuwachs2"];
                    szenario.BvgZuwachs2Jahr = (myRecords["sze_bvg_zuwachs2_jahr"] is DBNull ? (int?)null : (int)myRecords["sze_bvg_zuwachs2_jahr"]);
                    szenario.BvgZuwachs2Monat = (myRecords["sze_bvg_zuwachs2_monat"] is DBNull ? (int?)null : (int)myRecords["sze_bvg_zuwachs2_monat"]);

                    // EndeEtappe values and Startjahr are read as int without a NULL check, so
                    // these columns must always hold an int value.
                    szenario.EndeEtappe1 = (int)myRecords["sze_etappe_ende1"];
                    szenario.EndeEtappe2 = (int)myRecords["sze_etappe_ende2"];
                    szenario.EndeEtappe3 = (int)myRecords["sze_etappe_ende3"];
                    szenario.EndeEtappe4 = (int)myRecords["sze_etappe_ende4"];
                    szenario.EndeEtappe5 = (int)myRecords["sze_etappe_ende5"];
                    szenario.Startjahr = (int)myRecords["sze_startjahr"];
                    


                }

            }
            myRecords.Close();
            mySqlCommand.Connection.Close();

            return szenarioDict;
        }

        /// <summary>
        /// Reads every special booking ordered by start year, then end year, and appends it to its
        /// scenario's SpezielleBuchungen list, so each scenario's bookings end up in that order.
        /// Both foreign keys must resolve: spe_sze_id against the scenarios from LoadSzenario, and
        /// spe_but_id against the booking types handed to LoadData. Otherwise KeyNotFoundException
        /// stops the load partway.
        /// </summary>
        private void LoadSpezBuchung(Dictionary<Guid, Buchungstyp> buchungstypenDict, Dictionary<Guid, Szenario> szenarioDict)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();

            string commandstring = "select * from tb_spezielle_buchungen order by spe_von_jahr, spe_bis_jahr";
            mySqlCommand.CommandText = commandstring;

            SqlDataReader myRecords = mySqlCommand.ExecuteReader();

            if (myRecords.HasRows)
            {
                while (myRecords.Read())
                {
                    //get foreign keys
                    SpezielleBuchung spezielleBuchung = new SpezielleBuchung((Guid)myRecords["spe_id"], szenarioDict[(Guid)myRecords["spe_sze_id"]],
                        buchungstypenDict[(Guid)myRecords["spe_but_id"]]);


                    // The booking's id, scenario and booking type went into the constructor above.
                    // The scenario id is also kept as a plain Guid, which InsertSpezielleBuchung
                    // and UpdateSpezielleBuchung write back.
                    spezielleBuchung.SzenarioId = (Guid)myRecords["spe_sze_id"];
                    spezielleBuchung.Beschreibung = myRecords["spe_beschreibung"].ToString();
                    spezielleBuchung.VonJahr = (int)myRecords["spe_von_jahr"];
                    spezielleBuchung.BisJahr = (int)myRecords["spe_bis_jahr"];
                    spezielleBuchung.Betrag = (double)myRecords["spe_betrag"];
                    spezielleBuchung.WertvermehrungEigentum = (double)myRecords["spe_wertvermehrung_eigentum"];

                    spezielleBuchung.Buchungstyp = buchungstypenDict[(Guid)myRecords["spe_but_id"]];

                    // A bit column comes back as bool, whose ToString gives "True" or "False",
                    // both of which Boolean.Parse accepts. A NULL becomes an empty string and
                    // Parse throws FormatException, so these columns must be non-null.
                    spezielleBuchung.AufloesungRestbetrag = Boolean.Parse(myRecords["spe_aufloesung"].ToString());
                    spezielleBuchung.BetragIstProJahr = Boolean.Parse(myRecords["spe_betrag_pro_jahr"].ToString());
                    // The property SteuersatzKapitalbezug is stored in the column spe_zinssatz.
                    // The insert and update methods use the same pairing through their @zinssatz
                    // parameter, so the value round-trips.
                    spezielleBuchung.SteuersatzKapitalbezug = (double)myRecords["spe_zinssatz"];
                    // Marks the booking as coming from the database; every booking built by this
                    // loader carries true.
                    spezielleBuchung.IsSaved = true;
                    
                    // Looked up a third time by the same key; the scenario is the one already
                    // passed to the constructor.
                    szenarioDict[(Guid)myRecords["spe_sze_id"]].SpezielleBuchungen.Add(spezielleBuchung);

                }

            }
            myRecords.Close();
            mySqlCommand.Connection.Close();


        }

        /// <summary>
        /// Returns every booking type sorted by description, each built from but_id,
        /// but_beschreibung and the but_gutschrift flag. LoadData needs this list beforehand,
        /// because it resolves spe_but_id through it.
        /// </summary>
        internal List<Buchungstyp> LoadBuchungstypListe()
        {
            SqlCommand mySqlCommand = new SqlCommand();

            string commandstring = "select * from tb_sys_buchungstyp order by but_beschreibung";
            mySqlCommand.CommandText = commandstring;
            // Here the command text is set before the connection, unlike in the other loaders. The
            // order makes no difference, because nothing is sent until ExecuteReader.
            mySqlCommand.Connection = GetOpenSqlConnection();

            SqlDataReader myRecords = mySqlCommand.ExecuteReader();
            List<Buchungstyp> buchungstypliste = new List<Buchungstyp>();

            if (myRecords.HasRows)
            {
                while (myRecords.Read())
                {
                    Guid id = (Guid)myRecords["but_id"];
                    string beschreibung = myRecords["but_beschreibung"].ToString();
                    // Takes the same ToString and Boolean.Parse route as the booking flags, so
                    // but_gutschrift must be non-null.
                    bool gutschrift = Boolean.Parse(myRecords["but_gutschrift"].ToString());
                    buchungstypliste.Add(new Buchungstyp(id, beschreibung, gutschrift));
                }

            }
            myRecords.Close();
            mySqlCommand.Connection.Close();
            return buchungstypliste;
        }

        /// <summary>
        /// Returns every row of tb_vermoegenssteuersatz as Vermoegenssteuer objects, ordered by
        /// canton, then vst_zinssatz_ab_vermoegen, then customer id. AddVermoegenssteuer keeps this
        /// order per customer. The returned list holds both rows with a canton and rows linked to a
        /// customer.
        /// </summary>
        internal List<Vermoegenssteuer> LoadVermoegenssteuerListe()
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            // The columns are listed explicitly, so any other columns in the table are not read.
            string commandstring = "SELECT vst_id, vst_kanton, vst_zinssatz_ab_vermoegen, vst_zinssatz, vst_kon_id FROM tb_vermoegenssteuersatz ORDER BY vst_kanton, vst_zinssatz_ab_vermoegen, vst_kon_id";
            mySqlCommand.CommandText = commandstring;

            SqlDataReader myRecords = mySqlCommand.ExecuteReader();
            List<Vermoegenssteuer> vermoegenssteuerList = new List<Vermoegenssteuer>();

            if (myRecords.HasRows)
            {
                while (myRecords.Read())
                {
                    Guid id = (Guid)myRecords["vst_id"];
                    // A NULL canton becomes an empty string here, and the numeric columns below
                    // must be non-null floats.
                    string kanton = myRecords["vst_kanton"] is DBNull ? "" : myRecords["vst_kanton"].ToString();
                    double vermoegen = (double)myRecords["vst_zinssatz_ab_vermoegen"];
                    double zinssatz = (double)myRecords["vst_zinssatz"];
                    // A NULL customer id becomes Guid.Empty, so KonId is never null on the loaded
                    // objects.
                    Guid kundeId = myRecords["vst_kon_id"] is DBNull ? Guid.Empty : (Guid)myRecords["vst_kon_id"];
                    

                    vermoegenssteuerList.Add(new Vermoegenssteuer(id, kanton, vermoegen, zinssatz, kundeId));
                }

            }
            myRecords.Close();
            mySqlCommand.Connection.Close();
            return vermoegenssteuerList;
        }


        /// <summary>
        /// Writes one adviser row from the object's id and contact fields through named parameters.
        /// It returns true whenever ExecuteNonQuery returns; a SQL error surfaces as an exception,
        /// not as false. The string properties are passed unchanged and must be non-null, because
        /// only DBNull.Value, not a plain null, stores SQL NULL through a parameter.
        /// </summary>
        public bool InsertBerater(Berater berater)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"Insert into tb_berater (ber_id, ber_vorname, ber_name, ber_mail, ber_tel) values (
            @berId, 
            @vorname,
            @name,
            @mail,
            @tel
            )";
            mySqlCommand.CommandText = commandstring;

            // AddWithValue infers the SQL type from the .NET value, so the Guid id is sent as
            // uniqueidentifier.
            mySqlCommand.Parameters.AddWithValue("@berId", berater.BeraterId);
            mySqlCommand.Parameters.AddWithValue("@vorname", berater.Vorname);
            mySqlCommand.Parameters.AddWithValue("@name", berater.Name);
            mySqlCommand.Parameters.AddWithValue("@mail", berater.Email);
            mySqlCommand.Parameters.AddWithValue("@tel", berater.Tel);
            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }

        /// <summary>
        /// Overwrites the contact fields of the row whose ber_id matches; the id itself is never
        /// changed. The row count from ExecuteNonQuery is ignored, so an id with no row updates
        /// nothing and the method still returns true.
        /// </summary>
        public bool UpdateBerater(Berater berater)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"Update tb_berater set
            ber_vorname = @vorname,
            ber_name = @name,
            ber_mail = @mail,
            ber_tel = @tel
            WHERE ber_id = @berId";
            mySqlCommand.CommandText = commandstring;

            // SqlClient binds parameters by name, so adding @berId last here, but first in
            // InsertBerater, makes no difference.
            mySqlCommand.Parameters.AddWithValue("@vorname", berater.Vorname);
            mySqlCommand.Parameters.AddWithValue("@name", berater.Name);
            mySqlCommand.Parameters.AddWithValue("@mail", berater.Email);
            mySqlCommand.Parameters.AddWithValue("@tel", berater.Tel);
            mySqlCommand.Parameters.AddWithValue("@berId", berater.BeraterId);

            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }

        /// <summary>
        /// Deletes only the tb_berater row with this id. The object's Kunden list is not consulted,
        /// nothing in memory is removed, and true is returned even when no row matched.
        /// </summary>
        public bool DeleteBerater(Berater berater)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"Delete from tb_berater
            WHERE ber_id = @berId";
            mySqlCommand.CommandText = commandstring;
            mySqlCommand.Parameters.AddWithValue("@berId", berater.BeraterId);

            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }

        /// <summary>
        /// Inserts one customer row, taking the adviser link from kunde.BeraterId. All sixteen
        /// columns are set from the object, so a Jahrgang of 0 is stored as 0, not NULL. Scenarios
        /// and Vermoegenssteuer entries of the customer are not written here.
        /// </summary>
        public bool InsertKunde(Kunde kunde)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"
Insert into tb_kontakt (
    kon_id, 
    kon_name, 
    kon_vorname, 
    kon_adresse, 
    kon_hausnummer, 
    kon_plz, 
    kon_ort, 
    kon_tel, 
    kon_tel2, 
    kon_mail, 
    kon_bemerkungen, 
    kon_ber_id, 
    kon_jahrgang1, 
    kon_jahrgang2,
    kon_ist_veheiratet,
    kon_pk_vorbezug_ja_nein
) values
(
    @konId,
    @name,
    @vorname,
    @adresse,
    @hausnummer,
    @plz,
    @ort,
    @tel,
    @tel2,
    @mail,
    @bemerkungen,
    @berId,
    @jahrgang1,
    @jahrgang2,
    @istVeheiratet,
    @kon_pk_vorbezug_ja_nein
)";
            mySqlCommand.CommandText = commandstring;

            
            // Each parameter name must match a placeholder in the VALUES list. A placeholder with
            // no matching parameter makes the statement fail at ExecuteNonQuery.
            mySqlCommand.Parameters.AddWithValue("@konId", kunde.KundeId);
            mySqlCommand.Parameters.AddWithValue("@name", kunde.Name);
            mySqlCommand.Parameters.AddWithValue("@vorname", kunde.Vorname);
            mySqlCommand.Parameters.AddWithValue("@adresse", kunde.Adresse);
            mySqlCommand.Parameters.AddWithValue("@hausnummer", kunde.Hausnummer);
            mySqlCommand.Parameters.AddWithValue("@plz", kunde.Plz);
            mySqlCommand.Parameters.AddWithValue("@ort", kunde.Ort);
            mySqlCommand.Parameters.AddWithValue("@tel", kunde.Tel);
            mySqlCommand.Parameters.AddWithValue("@tel2", kunde.Tel2);
            mySqlCommand.Parameters.AddWithValue("@mail", kunde.Email);
            mySqlCommand.Parameters.AddWithValue("@bemerkungen", kunde.Bemerkungen);
            mySqlCommand.Parameters.AddWithValue("@berId", kunde.BeraterId);
            mySqlCommand.Parameters.AddWithValue("@jahrgang1", kunde.Jahrgang1);
            mySqlCommand.Parameters.AddWithValue("@jahrgang2", kunde.Jahrgang2);
            mySqlCommand.Parameters.AddWithValue("@istVeheiratet", kunde.IstVeheiratet);
            mySqlCommand.Parameters.AddWithValue("@kon_pk_vorbezug_ja_nein", kunde.PkVorbezugJaNein);
            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }

        /// <summary>
        /// Removes the single tb_kontakt row for this id. This method issues no statement for the
        /// customer's scenarios or rates, and removes nothing from memory.
        /// </summary>
        public bool DeleteKunde(Kunde kunde)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"
Delete from tb_kontakt WHERE
    kon_id =  @konId";
            mySqlCommand.CommandText = commandstring;
            mySqlCommand.Parameters.AddWithValue("@konId", kunde.KundeId);

            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }

        /// <summary>
        /// Overwrites every column except kon_id for the matching row. Because kon_ber_id is among
        /// them, a changed BeraterId moves the customer to another adviser in the database, while
        /// the advisers' Kunden lists in memory stay as they are. Returns true even when no row
        /// matched.
        /// </summary>
        public bool UpdateKunde(Kunde kunde)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"
UPDATE 
    tb_kontakt 
SET 
    tb_kontakt.kon_name = @name, 
    tb_kontakt.kon_vorname = @vorname, 
    tb_kontakt.kon_adresse = @adresse, 
    tb_kontakt.kon_hausnummer = @hausnummer, 
    tb_kontakt.kon_plz = @plz, 
    tb_kontakt.kon_ort = @ort, 
    tb_kontakt.kon_tel = @tel, 
    tb_kontakt.kon_tel2 = @tel2, 
    tb_kontakt.kon_mail = @mail, 
    tb_kontakt.kon_bemerkungen = @bemerkungen, 
    tb_kontakt.kon_ber_id = @berId, 
    tb_kontakt.kon_jahrgang1 = @jahrgang1, 
    tb_kontakt.kon_jahrgang2 = @jahrgang2,
    tb_kontakt.kon_ist_veheiratet = @istVeheiratet,
    kon_pk_vorbezug_ja_nein = @kon_pk_vorbezug_ja_nein
WHERE tb_kontakt.kon_id=@konId";
            mySqlCommand.CommandText = commandstring;

            
            
            mySqlCommand.Parameters.AddWithValue("@name", kunde.Name);
            mySqlCommand.Parameters.AddWithValue("@vorname", kunde.Vorname);
            mySqlCommand.Parameters.AddWithValue("@adresse", kunde.Adresse);
            mySqlCommand.Parameters.AddWithValue("@hausnummer", kunde.Hausnummer);
            mySqlCommand.Parameters.AddWithValue("@plz", kunde.Plz);
            mySqlCommand.Parameters.AddWithValue("@ort", kunde.Ort);
            mySqlCommand.Parameters.AddWithValue("@tel", kunde.Tel);
            mySqlCommand.Parameters.AddWithValue("@tel2", kunde.Tel2);
            mySqlCommand.Parameters.AddWithValue("@mail", kunde.Email);
            mySqlCommand.Parameters.AddWithValue("@bemerkungen", kunde.Bemerkungen);
            mySqlCommand.Parameters.AddWithValue("@berId", kunde.BeraterId);
            mySqlCommand.Parameters.AddWithValue("@jahrgang1", kunde.Jahrgang1);
            mySqlCommand.Parameters.AddWithValue("@jahrgang2", kunde.Jahrgang2);
            mySqlCommand.Parameters.AddWithValue("@istVeheiratet", kunde.IstVeheiratet);
            mySqlCommand.Parameters.AddWithValue("@kon_pk_vorbezug_ja_nein", kunde.PkVorbezugJaNein);
            // Bound by name to the WHERE clause, so only the row with this KundeId changes.
            mySqlCommand.Parameters.AddWithValue("@konId", kunde.KundeId);
            

            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }

        /// <summary>
        /// Inserts one scenario row with all of its values, including the customer link from
        /// KundeId. A null title or description is written as an empty string, and each null
        /// optional year or month becomes DBNull.Value. As a result, the only SQL NULLs this method
        /// stores are in those twelve optional columns. Special bookings of the scenario are not
        /// inserted here.
        /// </summary>
        public bool InsertSzenario(Szenario szenario)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"Insert into tb_szenarien 
 (
sze_id,
sze_kon_id, 
sze_szenariotitel, 
sze_einkommen1, 
sze_pensionsjahr1, 
sze_pensionsmonat1, 
sze_ahvrente1, 
sze_anspruchpkjahr1, 
sze_anspruchpkmonat1, 
sze_pkrente1, 
sze_anspruchahvjahr1, 
sze_anspruchahvmonat1, 
sze_einkommen2, 
sze_pensionsjahr2, 
sze_pensionsmonat2, 
sze_ahvrente2, 
sze_anspruchpkjahr2, 
sze_anspruchpkmonat2, 
sze_pkrente2, 
sze_anspruchahvjahr2, 
sze_anspruchahvmonat2, 
sze_beschreibung, 
sze_zinssatz,
sze_liquiditaet_rendite,
sze_3a3b_rendite,
sze_aktionfonds_rendite,
sze_teuerung,
sze_hyposchulden,
sze_hypo_zinssatz,
sze_steuersatz1,
sze_steuersatz2,
sze_steuersatz3,
sze_3a,
sze_3b,
sze_liquiditaet,       
sze_obligationen_aktien,
sze_fonds,
sze_bvg_guthaben,  
sze_bvg_rendite,      
sze_wohneigentum,
sze_andereschulden,
sze_steuersatz_kapitalbezug,
sze_wohnkosten,
sze_haushaltskosten,
sze_gesundheitskosten,
sze_verkehrskosten,
sze_hobbysFerien,
sze_versicherungenskosten,
sze_verschiedene_kosten,
sze_einkommen1_nach_tp1,
sze_einkommen1_nach_tp1_jahr,
sze_einkommen1_nach_tp1_monat,
sze_einkommen1_nach_tp2,
sze_einkommen1_nach_tp2_jahr,
sze_einkommen1_nach_tp2_monat,
sze_einkommen2_nach_tp1,
sze_einkommen2_nach_tp1_jahr,
sze_einkommen2_nach_tp1_monat,
sze_einkommen2_nach_tp2,
sze_einkommen2_nach_tp2_jahr,
sze_einkommen2_nach_tp2_monat,
sze_bvg_zuwachs1,
sze_bvg_zuwachs1_jahr,
sze_bvg_zuwachs1_monat,
sze_bvg_zuwachs2,
sze_bvg_zuwachs2_jahr,
sze_bvg_zuwachs2_monat,
sze_etappe_ende1, 
sze_etappe_ende2, 
sze_etappe_ende3, 
sze_etappe_ende4, 
sze_etappe_ende5, 
sze_startjahr 
) 
values
(
    @szeId,
    @konId, 
    @Titel, 
    @einkommen1, 
    @pensionsjahr1, 
    @pensionsmonat1, 
    @ahvrente1, 
    @anspruchpkjahr1, 
    @anspruchpkmonat1, 
    @pkrente1, 
    @anspruchahvjahr1, 
    @anspruchahvmonat1, 
    @einkommen2, 
    @pensionsjahr2, 
    @pensionsmonat2, 
    @ahvrente2, 
    @anspruchpkjahr2, 
    @anspruchpkmonat2, 
    @pkrente2, 
    @anspruchahvjahr2, 
    @anspruchahvmonat2, 
    @beschreibung, 
    @zinssatz,
@renditeLiquiditaet,
@rendite3a3b,
@renditeAktienfonds,
@teuerung,
@hyposchulden,
@hypozins,
@steuersatz1,
@steuersatz2,
@steuersatz3,
@vorsorge3a,
@vorsorge3b,
@liquiditaet,
@obligationen_aktien,
@fonds,
@bvg_guthaben,
@bvg_rendite,
@wohneigentum,
@andereschulden,
@steuersatz_kapitalbezug,
@wohnkosten,
@haushaltskosten,
@gesundheitskosten,
@verkehrskosten, 
@hobbysFerien,
@versicherungenskosten,
@verschiedeneKosten,
@einkommen1_nach_tp1,
@einkommen1_nach_tp1_jahr,
@einkommen1_nach_tp1_monat,
@einkommen1_nach_tp2,
@einkommen1_nach_tp2_jahr,
@einkommen1_nach_tp2_monat,
@einkommen2_nach_tp1,
@einkommen2_nach_tp1_jahr,
@einkommen2_nach_tp1_monat,
@einkommen2_nach_tp2,
@einkommen2_nach_tp2_jahr,
@einkommen2_nach_tp2_monat,
@bvg_zuwachs1,
@bvg_zuwachs1_jahr,
@bvg_zuwachs1_monat,
@bvg_zuwachs2,
@bvg_zuwachs2_jahr,
@bvg_zuwachs2_monat,
@etappe_ende1,
@etappe_ende2,
@etappe_ende3,
@etappe_ende4,
@etappe_ende5,
@startjahr
)";
            mySqlCommand.CommandText = commandstring;
            
            
            // The column list and the VALUES list in the SQL must line up one to one. The
            // AddWithValue calls may come in any order, since parameters are bound by name.
            mySqlCommand.Parameters.AddWithValue("@szeId", szenario.SzenarioId);
            mySqlCommand.Parameters.AddWithValue("@konId", szenario.KundeId);
            // A null Titel is replaced by an empty string, so the parameter always carries a
            // value.
            mySqlCommand.Parameters.AddWithValue("@Titel", (szenario.Titel == null ? "" : szenario.Titel));
            mySqlCommand.Parameters.AddWithValue("@einkommen1", szenario.Einkommen1);
            mySqlCommand.Parameters.AddWithValue("@pensionsjahr1", szenario.Pensionsjahr1);
            mySqlCommand.Parameters.AddWithValue("@pensionsmonat1", szenario.Pensionsmonat1);
            mySqlCommand.Parameters.AddWithValue("@ahvrente1", szenario.AhvRente1);
            mySqlCommand.Parameters.AddWithValue("@anspruchpkjahr1", szenario.AnspruchPkJahr1);
            mySqlCommand.Parameters.AddWithValue("@anspruchpkmonat1", szenario.AnspruchPkMonat1);
            mySqlCommand.Parameters.AddWithValue("@pkrente1", szenario.PkRente1);
            mySqlCommand.Parameters.AddWithValue("@anspruchahvjahr1", szenario.AnspruchAhvJahr1);
            mySqlCommand.Parameters.AddWithValue("@anspruchahvmonat1", szenario.AnspruchAhvMonat1);

            mySqlCommand.Parameters.AddWithValue("@einkommen2", szenario.Einkommen2);
            mySqlCommand.Parameters.AddWithValue("@pensionsjahr2", szenario.Pensionsjahr2);
            mySqlCommand.Parameters.AddWithValue("@pensionsmonat2", szenario.Pensionsmonat2);
            mySqlCommand.Parameters.AddWithValue("@ahvrente2", szenario.AhvRente2);
            mySqlCommand.Parameters.AddWithValue("@anspruchpkjahr2", szenario.AnspruchPkJahr2);
            mySqlCommand.Parameters.AddWithValue("@anspruchpkmonat2", szenario.AnspruchPkMonat2);
            mySqlCommand.Parameters.AddWithValue("@pkrente2", szenario.PkRente2);
            mySqlCommand.Parameters.AddWithValue("@anspruchahvjahr2", szenario.AnspruchAhvJahr2);
            mySqlCommand.Parameters.AddWithValue("@anspruchahvmonat2", szenario.AnspruchAhvMonat2);

            
            // Same replacement for Beschreibung, so a scenario without a description is stored
            // with an empty string.
            mySqlCommand.Parameters.AddWithValue("@beschreibung", (szenario.Beschreibung == null ? "" : szenario.Beschreibung));
            mySqlCommand.Parameters.AddWithValue("@zinssatz", szenario.Zinssatz);

            mySqlCommand.Parameters.AddWithValue("@renditeLiquiditaet", szenario.RenditeLiquiditaet);
            mySqlCommand.Parameters.AddWithValue("@rendite3a3b", szenario.Rendite3a3b);
            mySqlCommand.Parameters.AddWithValue("@renditeAktienfonds", szenario.RenditeAktienfonds);

            mySqlCommand.Parameters.AddWithValue("@teuerung", szenario.Teuerung);
            mySqlCommand.Parameters.AddWithValue("@hyposchulden", szenario.Hyposchulden);
            mySqlCommand.Parameters.AddWithValue("@hypozins", szenario.HypothekZinssatz);
            mySqlCommand.Parameters.AddWithValue("@steuersatz1", szenario.Steuersatz1);
            mySqlCommand.Parameters.AddWithValue("@steuersatz2", szenario.Steuersatz2);
            mySqlCommand.Parameters.AddWithValue("@steuersatz3", szenario.Steuersatz3);
            mySqlCommand.Parameters.AddWithValue("@vorsorge3a", szenario.Vorsorge3a);
            mySqlCommand.Parameters.AddWithValue("@vorsorge3b", szenario.Vorsorge3b);
            mySqlCommand.Parameters.AddWithValue("@liquiditaet", szenario.Liquiditaet);

            mySqlCommand.Parameters.AddWithValue("@obligationen_aktien", szenario.ObligationenAktien);
            mySqlCommand.Parameters.AddWithValue("@fonds", szenario.Fonds);
            mySqlCommand.Parameters.AddWithValue("@bvg_guthaben", szenario.BvgGuthaben);
            mySqlCommand.Parameters.AddWithValue("@bvg_rendite", szenario.BvgRendite);

            mySqlCommand.Parameters.AddWithValue("@wohneigentum", szenario.Wohneigentum);
            mySqlCommand.Parameters.AddWithValue("@andereschulden", szenario.AndereSchulden);
            mySqlCommand.Parameters.AddWithValue("@steuersatz_kapitalbezug", szenario.SteuersatzKapitalbezug);

            mySqlCommand.Parameters.AddWithValue("@wohnkosten", szenario.Wohnkosten);
            mySqlCommand.Parameters.AddWithValue("@haushaltskosten", szenario.Haushaltskosten);
            mySqlCommand.Parameters.AddWithValue("@gesundheitskosten", szenario.Gesundheitskosten);
            mySqlCommand.Parameters.AddWithValue("@verkehrskosten", szenario.Verkehrskosten);
            mySqlCommand.Parameters.AddWithValue("@hobbysFerien", szenario.HobbysFerien);
            mySqlCommand.Parameters.AddWithValue("@versicherungenskosten", szenario.Versicherungskosten);
            mySqlCommand.Parameters.AddWithValue("@verschiedeneKosten", szenario.VerschiedeneKosten);


            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp1", szenario.Einkommen1NachTp1);
            // AddWithValue with a null int? leaves a plain null Value, and the check below
            // replaces it with DBNull.Value so SQL NULL is written. Example: Einkommen1NachTp1Jahr
            // = null stores NULL in sze_einkommen1_nach_tp1_jahr, which LoadSzenario reads back as
            // null, while 2031 is stored and read back as 2031.
            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp1_jahr", szenario.Einkommen1NachTp1Jahr);
            if (szenario.Einkommen1NachTp1Jahr == null)
            {
                mySqlCommand.Parameters["@einkommen1_nach_tp1_jahr"].Value = DBNull.Value;
            }
            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp1_monat", szenario.Einkommen1NachTp1Monat);
            if (szenario.Einkommen1NachTp1Monat == null)
                mySqlCommand.Parameters["@einkommen1_nach_tp1_monat"].Value = DBNull.Value;


            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp2", szenario.Einkommen1NachTp2);
            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp2_jahr", szenario.Einkommen1NachTp2Jahr);
            if (szenario.Einkommen1NachTp2Jahr == null)
            {
                mySqlCommand.Parameters["@einkommen1_nach_tp2_jahr"].Value = DBNull.Value;
                
            }
            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp2_monat", szenario.Einkommen1NachTp2Monat);
            if (szenario.Einkommen1NachTp2Monat == null)
            {
                mySqlCommand.Parameters["@einkommen1_nach_tp2_monat"].Value = DBNull.Value;
                
            }

            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp1", szenario.Einkommen2NachTp1);
            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp1_jahr", szenario.Einkommen2NachTp1Jahr);
            if (szenario.Einkommen2NachTp1Jahr == null)
                mySqlCommand.Parameters["@einkommen2_nach_tp1_jahr"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp1_monat", szenario.Einkommen2NachTp1Monat);
            if (szenario.Einkommen2NachTp1Monat == null)
                mySqlCommand.Parameters["@einkommen2_nach_tp1_monat"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp2", szenario.Einkommen2NachTp2);
            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp2_jahr", szenario.Einkommen2NachTp2Jahr);
            if (szenario.Einkommen2NachTp2Jahr == null)
                mySqlCommand.Parameters["@einkommen2_nach_tp2_jahr"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp2_monat", szenario.Einkommen2NachTp2Monat);
            if (szenario.Einkommen2NachTp2Monat == null)
                mySqlCommand.Parameters["@einkommen2_nach_tp2_monat"].Value = DBNull.Value;

            // The same null-to-DBNull step repeats for each of the twelve optional year and month
            // values. The amounts beside them are plain doubles and are always written.
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs1", szenario.BvgZuwachs1);
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs1_jahr", szenario.BvgZuwachs1Jahr);
            if (szenario.BvgZuwachs1Jahr == null)
                mySqlCommand.Parameters["@bvg_zuwachs1_jahr"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs1_monat", szenario.BvgZuwachs1Monat);
            if (szenario.BvgZuwachs1Monat == null)
                mySqlCommand.Parameters["@bvg_zuwachs1_monat"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs2", szenario.BvgZuwachs2);
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs2_jahr", szenario.BvgZuwachs2Jahr);
            if (szenario.BvgZuwachs2Jahr == null)
                mySqlCommand.Parameters["@bvg_zuwachs2_jahr"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs2_monat", szenario.BvgZuwachs2Monat);
            if (szenario.BvgZuwachs2Monat == null)
                mySqlCommand.Parameters["@bvg_zuwachs2_monat"].Value = DBNull.Value;
            
            // EndeEtappe values and Startjahr are written unchecked; LoadSzenario reads them back
            // as non-null int.
            mySqlCommand.Parameters.AddWithValue("@etappe_ende1", szenario.EndeEtappe1);
            mySqlCommand.Parameters.AddWithValue("@etappe_ende2", szenario.EndeEtappe2);
            mySqlCommand.Parameters.AddWithValue("@etappe_ende3", szenario.EndeEtappe3);
            mySqlCommand.Parameters.AddWithValue("@etappe_ende4", szenario.EndeEtappe4);
            mySqlCommand.Parameters.AddWithValue("@etappe_ende5", szenario.EndeEtappe5);
            mySqlCommand.Parameters.AddWithValue("@startjahr", szenario.Startjahr);
            

            // One row is written per call; running it twice with the same SzenarioId sends a
            // second insert with that id.
            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }

        /// <summary>
        /// Overwrites every column except sze_id for the matching scenario, using the same
        /// parameter names and null handling as InsertSzenario. sze_kon_id is included, so a
        /// changed KundeId reattaches the scenario to another customer in the database only; the
        /// in-memory Szenarien lists stay unchanged. Special bookings are not touched, and an
        /// unknown id still returns true.
        /// </summary>
        public bool UpdateSzenario(Szenario szenario)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"
UPDATE 
    tb_szenarien 
SET 
    sze_kon_id = @konId, 
    sze_szenariotitel = @titel, 
    sze_einkommen1 = @einkommen1, 
    sze_pensionsjahr1 = @pensionsjahr1, 
    sze_pensionsmonat1 = @pensionsmonat1, 
    sze_ahvrente1 = @ahvrente1, 
    sze_anspruchpkjahr1 = @anspruchpkjahr1, 
    sze_anspruchpkmonat1 = @anspruchpkmonat1, 
    sze_pkrente1 = @pkrente1, 
    sze_anspruchahvjahr1 = @anspruchahvjahr1, 
    sze_anspruchahvmonat1 = @anspruchahvmonat1, 
    sze_einkommen2 = @einkommen2, 
    sze_pensionsjahr2 = @pensionsjahr2, 
    sze_pensionsmonat2 = @pensionsmonat2, 
    sze_ahvrente2 = @ahvrente2, 
    sze_anspruchpkjahr2 = @anspruchpkjahr2, 
    sze_anspruchpkmonat2 = @anspruchpkmonat2, 
    sze_pkrente2 = @pkrente2, 
    sze_anspruchahvjahr2 = @anspruchahvjahr2, 
    sze_anspruchahvmonat2 = @anspruchahvmonat2, 
    sze_beschreibung = @beschreibung, 
    sze_zinssatz = @zinssatz,

    sze_liquiditaet_rendite = @renditeLiquiditaet,
    sze_3a3b_rendite =        @rendite3a3b,
    sze_aktionfonds_rendite = @renditeAktienfonds,


            sze_teuerung  = @teuerung,
    sze_hyposchulden = @hyposchulden,
    sze_hypo_zinssatz = @hypozins,
    sze_steuersatz1 = @steuersatz1, 
    sze_steuersatz2 = @steuersatz2, 
    sze_steuersatz3 = @steuersatz3, 
    sze_3a = @vorsorge3a, 
    sze_3b = @vorsorge3b, 
    
    sze_liquiditaet         = @liquiditaet,
    sze_obligationen_aktien = @obligationen_aktien,
    sze_fonds               = @fonds,
    sze_bvg_guthaben        = @bvg_guthaben,
    sze_bvg_rendite         = @bvg_rendite,

    sze_wohneigentum = @wohneigentum,
    sze_andereschulden = @andereschulden,
    sze_steuersatz_kapitalbezug = @steuersatz_kapitalbezug,

    sze_wohnkosten = @wohnkosten,
    sze_haushaltskosten = @haushaltskosten,
    sze_gesundheitskosten = @gesundheitskosten,
    sze_verkehrskosten = @verkehrskosten, 
    sze_hobbysFerien = @hobbysFerien,
    sze_versicherungenskosten = @versicherungenskosten,
    sze_verschiedene_kosten = @verschiedeneKosten,

 sze_einkommen1_nach_tp1 = @einkommen1_nach_tp1,
 sze_einkommen1_nach_tp1_jahr = @einkommen1_nach_tp1_jahr,
 sze_einkommen1_nach_tp1_monat = @einkommen1_nach_tp1_monat,
 sze_einkommen1_nach_tp2 = @einkommen1_nach_tp2,
 sze_einkommen1_nach_tp2_jahr = @einkommen1_nach_tp2_jahr,
 sze_einkommen1_nach_tp2_monat = @einkommen1_nach_tp2_monat,
 sze_einkommen2_nach_tp1 = @einkommen2_nach_tp1,
 sze_einkommen2_nach_tp1_jahr = @einkommen2_nach_tp1_jahr,
 sze_einkommen2_nach_tp1_monat = @einkommen2_nach_tp1_monat,
 sze_einkommen2_nach_tp2 = @einkommen2_nach_tp2,
 sze_einkommen2_nach_tp2_jahr = @einkommen2_nach_tp2_jahr,
 sze_einkommen2_nach_tp2_monat = @einkommen2_nach_tp2_monat,
 sze_bvg_zuwachs1 = @bvg_zuwachs1,
 sze_bvg_zuwachs1_jahr = @bvg_zuwachs1_jahr,
 sze_bvg_zuwachs1_monat = @bvg_zuwachs1_monat,
 sze_bvg_zuwachs2 = @bvg_zuwachs2,
 sze_bvg_zuwachs2_jahr = @bvg_zuwachs2_jahr,
 sze_bvg_zuwachs2_monat = @bvg_zuwachs2_monat,
 sze_etappe_ende1 = @etappe_ende1,
 sze_etappe_ende2 = @etappe_ende2,
 sze_etappe_ende3 = @etappe_ende3,
 sze_etappe_ende4 = @etappe_ende4,
 sze_etappe_ende5 = @etappe_ende5,
 sze_startjahr = @startjahr

WHERE 
    sze_id= @szeId;
";
            mySqlCommand.CommandText = commandstring;

            
            // The customer link is overwritten along with all the other values.
            mySqlCommand.Parameters.AddWithValue("@konId", szenario.KundeId);
            // As in the insert, a null title or description is stored as an empty string.
            mySqlCommand.Parameters.AddWithValue("@titel", (szenario.Titel == null ? "" : szenario.Titel));
            mySqlCommand.Parameters.AddWithValue("@einkommen1", szenario.Einkommen1);
            mySqlCommand.Parameters.AddWithValue("@pensionsjahr1", szenario.Pensionsjahr1);
            mySqlCommand.Parameters.AddWithValue("@pensionsmonat1", szenario.Pensionsmonat1);
            mySqlCommand.Parameters.AddWithValue("@ahvrente1", szenario.AhvRente1);
            mySqlCommand.Parameters.AddWithValue("@anspruchpkjahr1", szenario.AnspruchPkJahr1);
            mySqlCommand.Parameters.AddWithValue("@anspruchpkmonat1", szenario.AnspruchPkMonat1);
            mySqlCommand.Parameters.AddWithValue("@pkrente1", szenario.PkRente1);
            mySqlCommand.Parameters.AddWithValue("@anspruchahvjahr1", szenario.AnspruchAhvJahr1);
            mySqlCommand.Parameters.AddWithValue("@anspruchahvmonat1", szenario.AnspruchAhvMonat1);

            mySqlCommand.Parameters.AddWithValue("@einkommen2", szenario.Einkommen2);
            mySqlCommand.Parameters.AddWithValue("@pensionsjahr2", szenario.Pensionsjahr2);
            mySqlCommand.Parameters.AddWithValue("@pensionsmonat2", szenario.Pensionsmonat2);
            mySqlCommand.Parameters.AddWithValue("@ahvrente2", szenario.AhvRente2);
            mySqlCommand.Parameters.AddWithValue("@anspruchpkjahr2", szenario.AnspruchPkJahr2);
            mySqlCommand.Parameters.AddWithValue("@anspruchpkmonat2", szenario.AnspruchPkMonat2);
            mySqlCommand.Parameters.AddWithValue("@pkrente2", szenario.PkRente2);
            mySqlCommand.Parameters.AddWithValue("@anspruchahvjahr2", szenario.AnspruchAhvJahr2);
            mySqlCommand.Parameters.AddWithValue("@anspruchahvmonat2", szenario.AnspruchAhvMonat2);

            
            // As for the title, a null description is stored as an empty string.
            mySqlCommand.Parameters.AddWithValue("@beschreibung", (szenario.Beschreibung == null ? "" : szenario.Beschreibung));
            mySqlCommand.Parameters.AddWithValue("@zinssatz", szenario.Zinssatz);

            mySqlCommand.Parameters.AddWithValue("@renditeLiquiditaet", szenario.RenditeLiquiditaet);
            mySqlCommand.Parameters.AddWithValue("@rendite3a3b", szenario.Rendite3a3b);
            mySqlCommand.Parameters.AddWithValue("@renditeAktienfonds", szenario.RenditeAktienfonds);

            mySqlCommand.Parameters.AddWithValue("@teuerung", szenario.Teuerung);
            mySqlCommand.Parameters.AddWithValue("@hyposchulden", szenario.Hyposchulden);
            mySqlCommand.Parameters.AddWithValue("@hypozins", szenario.HypothekZinssatz);
            mySqlCommand.Parameters.AddWithValue("@steuersatz1", szenario.Steuersatz1);
            mySqlCommand.Parameters.AddWithValue("@steuersatz2", szenario.Steuersatz2);
            mySqlCommand.Parameters.AddWithValue("@steuersatz3", szenario.Steuersatz3);
            mySqlCommand.Parameters.AddWithValue("@vorsorge3a", szenario.Vorsorge3a);
            mySqlCommand.Parameters.AddWithValue("@vorsorge3b", szenario.Vorsorge3b);
            mySqlCommand.Parameters.AddWithValue("@liquiditaet", szenario.Liquiditaet);

            mySqlCommand.Parameters.AddWithValue("@obligationen_aktien", szenario.ObligationenAktien);
            mySqlCommand.Parameters.AddWithValue("@fonds", szenario.Fonds);
            mySqlCommand.Parameters.AddWithValue("@bvg_guthaben", szenario.BvgGuthaben);
            mySqlCommand.Parameters.AddWithValue("@bvg_rendite", szenario.BvgRendite);

            mySqlCommand.Parameters.AddWithValue("@wohneigentum", szenario.Wohneigentum);
            mySqlCommand.Parameters.AddWithValue("@andereschulden", szenario.AndereSchulden);
            mySqlCommand.Parameters.AddWithValue("@steuersatz_kapitalbezug", szenario.SteuersatzKapitalbezug);

            mySqlCommand.Parameters.AddWithValue("@wohnkosten", szenario.Wohnkosten);
            mySqlCommand.Parameters.AddWithValue("@haushaltskosten", szenario.Haushaltskosten);
            mySqlCommand.Parameters.AddWithValue("@gesundheitskosten", szenario.Gesundheitskosten);
            mySqlCommand.Parameters.AddWithValue("@verkehrskosten", szenario.Verkehrskosten);
            mySqlCommand.Parameters.AddWithValue("@hobbysFerien", szenario.HobbysFerien);
            mySqlCommand.Parameters.AddWithValue("@versicherungenskosten", szenario.Versicherungskosten);
            mySqlCommand.Parameters.AddWithValue("@verschiedeneKosten", szenario.VerschiedeneKosten);

            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp1", szenario.Einkommen1NachTp1);
            // Same conversion as in InsertSzenario: a null value becomes DBNull.Value, so the
            // column is set to NULL rather than the parameter carrying a plain null.
            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp1_jahr", szenario.Einkommen1NachTp1Jahr);
            if (szenario.Einkommen1NachTp1Jahr == null)
                mySqlCommand.Parameters["@einkommen1_nach_tp1_jahr"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp1_monat", szenario.Einkommen1NachTp1Monat);
            if (szenario.Einkommen1NachTp1Monat == null)
                mySqlCommand.Parameters["@einkommen1_nach_tp1_monat"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp2", szenario.Einkommen1NachTp2);
            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp2_jahr", szenario.Einkommen1NachTp2Jahr);
            if (szenario.Einkommen1NachTp2Jahr == null)
            {
                mySqlCommand.Parameters["@einkommen1_nach_tp2_jahr"].Value = DBNull.Value;
                
            }
            mySqlCommand.Parameters.AddWithValue("@einkommen1_nach_tp2_monat", szenario.Einkommen1NachTp2Monat);
            if (szenario.Einkommen1NachTp2Monat == null)
            {
                mySqlCommand.Parameters["@einkommen1_nach_tp2_monat"].Value = DBNull.Value;
                
            }

            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp1", szenario.Einkommen2NachTp1);
            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp1_jahr", szenario.Einkommen2NachTp1Jahr);
            if (szenario.Einkommen2NachTp1Jahr == null)
                mySqlCommand.Parameters["@einkommen2_nach_tp1_jahr"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp1_monat", szenario.Einkommen2NachTp1Monat);
            if (szenario.Einkommen2NachTp1Monat == null)
                mySqlCommand.Parameters["@einkommen2_nach_tp1_monat"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp2", szenario.Einkommen2NachTp2);
            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp2_jahr", szenario.Einkommen2NachTp2Jahr);
            if (szenario.Einkommen2NachTp2Jahr == null)
                mySqlCommand.Parameters["@einkommen2_nach_tp2_jahr"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@einkommen2_nach_tp2_monat", szenario.Einkommen2NachTp2Monat);
            if (szenario.Einkommen2NachTp2Monat == null)
                mySqlCommand.Parameters["@einkommen2_nach_tp2_monat"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs1", szenario.BvgZuwachs1);
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs1_jahr", szenario.BvgZuwachs1Jahr);
            if (szenario.BvgZuwachs1Jahr == null)
                mySqlCommand.Parameters["@bvg_zuwachs1_jahr"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs1_monat", szenario.BvgZuwachs1Monat);
            if (szenario.BvgZuwachs1Monat == null)
                mySqlCommand.Parameters["@bvg_zuwachs1_monat"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs2", szenario.BvgZuwachs2);
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs2_jahr", szenario.BvgZuwachs2Jahr);
            if (szenario.BvgZuwachs2Jahr == null)
                mySqlCommand.Parameters["@bvg_zuwachs2_jahr"].Value = DBNull.Value;
            mySqlCommand.Parameters.AddWithValue("@bvg_zuwachs2_monat", szenario.BvgZuwachs2Monat);
            if (szenario.BvgZuwachs2Monat == null)
                mySqlCommand.Parameters["@bvg_zuwachs2_monat"].Value = DBNull.Value;
            
            
            
            mySqlCommand.Parameters.AddWithValue("@etappe_ende1", szenario.EndeEtappe1);
            mySqlCommand.Parameters.AddWithValue("@etappe_ende2", szenario.EndeEtappe2);
            mySqlCommand.Parameters.AddWithValue("@etappe_ende3", szenario.EndeEtappe3);
            mySqlCommand.Parameters.AddWithValue("@etappe_ende4", szenario.EndeEtappe4);
            mySqlCommand.Parameters.AddWithValue("@etappe_ende5", szenario.EndeEtappe5);
            mySqlCommand.Parameters.AddWithValue("@startjahr", szenario.Startjahr);
            
            // Bound to the WHERE clause; if no row has this id, nothing is updated.
            mySqlCommand.Parameters.AddWithValue("@szeId", szenario.SzenarioId);



            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }

        /// <summary>
        /// Takes only the id and deletes that one tb_szenarien row. This statement does not address
        /// bookings that point at it, and true is returned even when no row matched.
        /// </summary>
        public bool DeleteSzenario(Guid szenarioId)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"delete from tb_szenarien
            WHERE sze_id = @szeId";
            mySqlCommand.CommandText = commandstring;
            mySqlCommand.Parameters.AddWithValue("@szeId", szenarioId);

            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }


        /// <summary>
        /// Inserts one booking row. The booking type is read through
        /// spezielleBuchung.Buchungstyp.BuchungstypId, so Buchungstyp must be set, or a
        /// NullReferenceException occurs before the statement runs. SteuersatzKapitalbezug goes
        /// into spe_zinssatz, mirroring LoadSpezBuchung, and the object's IsSaved flag is not
        /// changed here.
        /// </summary>
        public bool InsertSpezielleBuchung(SpezielleBuchung spezielleBuchung)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"Insert into tb_spezielle_buchungen
 (
spe_id,
spe_sze_id, 
spe_but_id, 
spe_betrag, 
spe_von_jahr, 
spe_bis_jahr, 
spe_beschreibung,
spe_wertvermehrung_eigentum,
spe_aufloesung,
spe_zinssatz,
spe_betrag_pro_jahr
) 
values
(
    @speId,
    @szeId, 
    @butId, 
    @betrag, 
    @vonJahr, 
    @bisJahr, 
    @beschreibung,
    @wertvermehrungEigentum,
    @aufloesung,
    @zinssatz,
    @betragIstProJahr)";
            mySqlCommand.CommandText = commandstring;
            
            mySqlCommand.Parameters.AddWithValue("@speId", spezielleBuchung.SpezielleBuchungsId);
            // SzenarioId comes from the booking's own property, not from a scenario object, so it
            // must already hold the owning scenario's id.
            mySqlCommand.Parameters.AddWithValue("@szeId", spezielleBuchung.SzenarioId);
            mySqlCommand.Parameters.AddWithValue("@butId", spezielleBuchung.Buchungstyp.BuchungstypId);
            mySqlCommand.Parameters.AddWithValue("@betrag", spezielleBuchung.Betrag);
            mySqlCommand.Parameters.AddWithValue("@vonJahr", spezielleBuchung.VonJahr);
            mySqlCommand.Parameters.AddWithValue("@bisJahr", spezielleBuchung.BisJahr);
            // Beschreibung is passed as it is, unlike in the scenario methods, which turn a null
            // text into an empty string.
            mySqlCommand.Parameters.AddWithValue("@beschreibung", spezielleBuchung.Beschreibung);
            mySqlCommand.Parameters.AddWithValue("@wertvermehrungEigentum", spezielleBuchung.WertvermehrungEigentum);
            // Bool values are sent as bit; LoadSpezBuchung reads them back through ToString and
            // Boolean.Parse.
            mySqlCommand.Parameters.AddWithValue("@aufloesung", spezielleBuchung.AufloesungRestbetrag);
            mySqlCommand.Parameters.AddWithValue("@zinssatz", spezielleBuchung.SteuersatzKapitalbezug);
            mySqlCommand.Parameters.AddWithValue("@betragIstProJahr", spezielleBuchung.BetragIstProJahr);
            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }

        /// <summary>
        /// Overwrites every column except spe_id, including the scenario and type links, so a
        /// booking can be moved to another scenario in the database while the SpezielleBuchungen
        /// lists in memory stay unchanged. Buchungstyp must be non-null here as well, since its id
        /// is read.
        /// </summary>
        public bool UpdateSpezielleBuchung(SpezielleBuchung spezielleBuchung)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"
UPDATE 
    tb_spezielle_buchungen 
SET

spe_sze_id=       @szeId, 
spe_but_id=       @butId, 
spe_betrag=       @betrag, 
spe_von_jahr=     @vonJahr, 
spe_bis_jahr=     @bisJahr, 
spe_beschreibung =  @beschreibung,
spe_wertvermehrung_eigentum = @wertvermehrungEigentum,
spe_aufloesung = @aufloesung,
spe_zinssatz=    @zinssatz,
spe_betrag_pro_jahr = @betragIstProJahr
where
  spe_id =           @speId";
            mySqlCommand.CommandText = commandstring;
            mySqlCommand.Parameters.AddWithValue("@szeId", spezielleBuchung.SzenarioId);
            mySqlCommand.Parameters.AddWithValue("@butId", spezielleBuchung.Buchungstyp.BuchungstypId);
            mySqlCommand.Parameters.AddWithValue("@betrag", spezielleBuchung.Betrag);
            mySqlCommand.Parameters.AddWithValue("@vonJahr", spezielleBuchung.VonJahr);
            mySqlCommand.Parameters.AddWithValue("@bisJahr", spezielleBuchung.BisJahr);
            mySqlCommand.Parameters.AddWithValue("@beschreibung", spezielleBuchung.Beschreibung);
            mySqlCommand.Parameters.AddWithValue("@wertvermehrungEigentum", spezielleBuchung.WertvermehrungEigentum);
            mySqlCommand.Parameters.AddWithValue("@aufloesung", spezielleBuchung.AufloesungRestbetrag);
            mySqlCommand.Parameters.AddWithValue("@zinssatz", spezielleBuchung.SteuersatzKapitalbezug);
            mySqlCommand.Parameters.AddWithValue("@betragIstProJahr", spezielleBuchung.BetragIstProJahr);
            mySqlCommand.Parameters.AddWithValue("@speId", spezielleBuchung.SpezielleBuchungsId);

            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }

        /// <summary>
        /// Deletes one booking by id and returns true even when no row had that id.
        /// </summary>
        public bool DeleteSpezielleBuchung(Guid buchungsId)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"delete from tb_spezielle_buchungen
            WHERE spe_id = @speId";
            mySqlCommand.CommandText = commandstring;
            mySqlCommand.Parameters.AddWithValue("@speId", buchungsId);

            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
            return true;
        }

        /// <summary>
        /// Despite its name, the method only records an export: it inserts a tb_exporte row linking
        /// the scenario's customer id and scenario id. Nothing is returned, and any SQL error
        /// surfaces as an exception.
        /// </summary>
        internal void SaveExcelExport(Szenario szenario)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"Insert into tb_exporte (exp_id, exp_kon_id, exp_sze_id) values (
            @expId, 
            @konId,
            @szeId
            )";
            mySqlCommand.CommandText = commandstring;

            // A fresh Guid per call means two calls for the same scenario add two rows with
            // different ids.
            mySqlCommand.Parameters.AddWithValue("@expId", Guid.NewGuid());
            mySqlCommand.Parameters.AddWithValue("@konId", szenario.KundeId);
            mySqlCommand.Parameters.AddWithValue("@szeId", szenario.SzenarioId);
            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
        }
        
        /// <summary>
        /// Reads qr_export_pro_jahr sorted by Jahr and turns each row into one
        /// ExporteProJahrUndKunde holding exp_kon_id, Jahr, Anzahl and the maxDatum and minDatum
        /// values. Jahr and Anzahl must be non-null int values and the two date columns non-null
        /// datetime values, or the unboxing casts throw InvalidCastException.
        /// </summary>
        internal List<ExporteProJahrUndKunde> GetExporteProJahrUndKunde()
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"select * from qr_export_pro_jahr order by jahr";
            mySqlCommand.CommandText = commandstring;

            SqlDataReader myRecords = mySqlCommand.ExecuteReader();
            List<ExporteProJahrUndKunde> exportList = new List<ExporteProJahrUndKunde>();

            if (myRecords.HasRows)
            {
                while (myRecords.Read())
                {
                    ExporteProJahrUndKunde export = new ExporteProJahrUndKunde();
                    export.konId = (Guid)myRecords["exp_kon_id"];
                    export.Jahr = (int)myRecords["Jahr"];
                    export.Anzahl = (int)myRecords["Anzahl"];
                    // maxDatum feeds MaxDate and minDatum feeds MinDate; the names differ between
                    // column and property.
                    export.MaxDate = (DateTime)myRecords["maxDatum"];
                    export.MinDate = (DateTime)myRecords["minDatum"];
                    
                    exportList.Add(export);

                }

            }
            myRecords.Close();
            mySqlCommand.Connection.Close();

            return exportList;
        }

        /// <summary>
        /// Gives a customer copies of a canton's rate rows, then appends the customer's stored rows
        /// to kunde.Vermoegenssteuer. The first statement copies vst_zinssatz_ab_vermoegen and
        /// vst_zinssatz from every row whose vst_kanton equals the argument, using the customer's
        /// id as vst_kon_id. The match is by equality, not by prefix. Example: three rows for that
        /// canton produce three new customer rows, and if the customer had none before, three
        /// objects are appended.
        /// </summary>
        internal void CopyVermoegenssteuer(Kunde kunde, string vermoegenssteuerpraefix)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            // vst_id and vst_kanton are not in the column list, so the copies get whatever the
            // table supplies for them. The reload below casts vst_id to Guid, so that value must
            // be non-null.
            string commandstring = @"INSERT INTO tb_vermoegenssteuersatz ( vst_zinssatz_ab_vermoegen, vst_zinssatz, vst_kon_id )
SELECT tb_vermoegenssteuersatz.vst_zinssatz_ab_vermoegen, tb_vermoegenssteuersatz.vst_zinssatz, @konId
FROM tb_vermoegenssteuersatz
WHERE vst_kanton = @vermoegenssteuerpraefix;";
            mySqlCommand.CommandText = commandstring;

            mySqlCommand.Parameters.AddWithValue("@konId", kunde.KundeId);
            mySqlCommand.Parameters.AddWithValue("@vermoegenssteuerpraefix", vermoegenssteuerpraefix);

            mySqlCommand.ExecuteNonQuery();
            // The insert's connection is closed before the reload opens a second one. The two
            // steps do not share a transaction, so if the reload throws, the copied rows remain in
            // the database.
            mySqlCommand.Connection.Close();


            mySqlCommand = new SqlCommand();
            // Reads back every row now linked to the customer, not only the ones just copied,
            // ordered by vst_zinssatz_ab_vermoegen. All of them are appended to whatever the list
            // already holds.
            commandstring = "select * from tb_vermoegenssteuersatz where vst_kon_id = @konId order by vst_zinssatz_ab_vermoegen";
            mySqlCommand.CommandText = commandstring;
            mySqlCommand.Connection = GetOpenSqlConnection();
            mySqlCommand.Parameters.AddWithValue("@konId", kunde.KundeId);

            SqlDataReader myRecords = mySqlCommand.ExecuteReader();
            
            if (myRecords.HasRows)
            {
                while (myRecords.Read())
                {
                    Guid id = (Guid)myRecords["vst_id"];
                    // Same NULL defaults as LoadVermoegenssteuerListe: an empty string for a
                    // missing canton and Guid.Empty for a missing customer id.
                    string kanton = myRecords["vst_kanton"] is DBNull ? "" : myRecords["vst_kanton"].ToString();
                    double vermoegen = (double)myRecords["vst_zinssatz_ab_vermoegen"];
                    double zinssatz = (double)myRecords["vst_zinssatz"];
                    Guid kundeId = myRecords["vst_kon_id"] is DBNull ? Guid.Empty : (Guid)myRecords["vst_kon_id"];


                    // Each appended object is new here, not shared with the list returned by
                    // LoadVermoegenssteuerListe.
                    kunde.Vermoegenssteuer.Add(new Vermoegenssteuer(id, kanton, vermoegen, zinssatz, kundeId));
                }

            }
            myRecords.Close();
            mySqlCommand.Connection.Close();
        }

        /// <summary>
        /// Deletes one rate row by its Id. The object is not removed from any customer's
        /// Vermoegenssteuer list.
        /// </summary>
        internal void DeleteSteuersatz(Vermoegenssteuer _currentSteuersatz)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"DELETE from tb_vermoegenssteuersatz where vst_id = @vstId";
            mySqlCommand.CommandText = commandstring;

            mySqlCommand.Parameters.AddWithValue("@vstId", _currentSteuersatz.Id);

            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
        }

        /// <summary>
        /// Inserts a rate row with the object's own Id, vst_zinssatz_ab_vermoegen from Vermoegen,
        /// vst_zinssatz from Zinssatz and the customer from KonId. vst_kanton is not set by this
        /// statement. The caller chooses the Id, so reusing one makes the insert depend on the
        /// table's key rules, and the object is not added to any list here.
        /// </summary>
        internal void AddVermoegenssteuersaetz(Vermoegenssteuer _currentSteuersatz)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"INSERT INTO tb_vermoegenssteuersatz ( vst_id, vst_zinssatz_ab_vermoegen, vst_zinssatz, vst_kon_id ) values (
            @vstId, 
            @vstZinssatzAbVermoegen,
            @vstZinssatz,
            @konId
            )";
            mySqlCommand.CommandText = commandstring;

            mySqlCommand.Parameters.AddWithValue("@vstId", _currentSteuersatz.Id);
            mySqlCommand.Parameters.AddWithValue("@vstZinssatzAbVermoegen", _currentSteuersatz.Vermoegen);
            mySqlCommand.Parameters.AddWithValue("@vstZinssatz", _currentSteuersatz.Zinssatz);
            mySqlCommand.Parameters.AddWithValue("@konId", _currentSteuersatz.KonId);

            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
        }

        /// <summary>
        /// Overwrites the amount, rate and customer link of the row with this Id, leaving
        /// vst_kanton as stored. Like the other updates, an unknown Id changes nothing and raises
        /// no error.
        /// </summary>
        internal void UpdateVermoegenssteuer(Vermoegenssteuer _currentSteuersatz)
        {
            SqlCommand mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = GetOpenSqlConnection();
            string commandstring = @"Update tb_vermoegenssteuersatz set 
            vst_zinssatz_ab_vermoegen =  @vstZinssatzAbVermoegen,
            vst_zinssatz = @vstZinssatz,
            vst_kon_id = @konId
            where vst_id = @vstId";
            mySqlCommand.CommandText = commandstring;

            mySqlCommand.Parameters.AddWithValue("@vstZinssatzAbVermoegen", _currentSteuersatz.Vermoegen);
            mySqlCommand.Parameters.AddWithValue("@vstZinssatz", _currentSteuersatz.Zinssatz);
            mySqlCommand.Parameters.AddWithValue("@konId", _currentSteuersatz.KonId);
            mySqlCommand.Parameters.AddWithValue("@vstId", _currentSteuersatz.Id);

            mySqlCommand.ExecuteNonQuery();
            mySqlCommand.Connection.Close();
        }


        /// <summary>
        /// Replaces every occurrence of the literal "localdb.mdb" in the stored string with path;
        /// if the literal is absent, the string is unchanged. It reads _connectionString, so the
        /// object must have been built with the string constructor: after the parameterless one the
        /// field is null, and Replace throws NullReferenceException.
        /// </summary>
        internal void SetDbPath(string path)
        {
            _connectionString = _connectionString.Replace("localdb.mdb", path);
        }

        /// <summary>
        /// Returns a new open SqlConnection on the LocalDB instance with the application database
        /// selected. The caller owns the connection and must close it, as the data methods here do
        /// after their statement. The instance is started first if it is no longer running.
        /// </summary>
        private SqlConnection GetOpenSqlConnection()
        {
            // GetInstanceInfo is queried on every call, and Start runs only when IsRunning is
            // false.
            if (instance.GetInstanceInfo().IsRunning == false)
                instance.Start();

                SqlConnection conn;
                // CreateConnection connects to the instance itself. The use statement below
                // switches the session to the named database, so unqualified table names such as
                // tb_berater resolve there.
                conn = instance.CreateConnection();
                // Opening happens here, so connection errors surface as exceptions from this call,
                // inside whichever data method asked for the connection.
                conn.Open();

        
                // The command is disposed at once, while the connection keeps the database
                // selected by use until it is closed.
                using (var com = new SqlCommand("use Belmero", conn))
                {
                    com.ExecuteNonQuery();
                }
            return conn;
        }
        
        
        
    }
}
