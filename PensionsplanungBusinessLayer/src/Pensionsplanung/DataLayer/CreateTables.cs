/*
 * Starts the LocalDB instance named Belmero, runs the whole Schema script as one command, and then
 * inserts the fixed rows of Buchungstypen and Steuersaetze with one parameterized command per row.
 * The script uses IF NOT EXISTS and CREATE OR REPLACE throughout, and the inserts use INSERT
 * IGNORE on fixed ids, which is what lets the method run again on an existing database. The order
 * is required: the tables must exist before the seed rows go in.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlLocalDb;

namespace Pensionsplanung.DataLayer
{
    /// <summary>
    /// Legt die Instanz "Belmero", die Datenbank, die Tabellen und die Sicht an und füllt die
    /// Stammdaten nach, wo sie fehlen. Ein zweiter Aufruf lässt alle Daten stehen.
    /// </summary>
    public class CreateTables
    {
        /// <summary>
        /// Tables are created parent before child, and tb_sys_buchungstyp comes before
        /// tb_spezielle_buchungen, because each REFERENCES clause needs its target table. Deleting
        /// a Berater cascades to its Kontakte, to their Szenarien, to those Szenarien's special
        /// bookings and to the Kontakte's own tax rates. spe_but_id has no cascade, so deleting a
        /// booking type that is still in use is refused. tb_exporte has no foreign keys, so its
        /// rows stay after a Kontakt is deleted.
        /// </summary>
        private const string Schema = @"
CREATE DATABASE IF NOT EXISTS Belmero CHARACTER SET utf8mb4;
USE Belmero;
CREATE TABLE IF NOT EXISTS tb_berater (
    ber_id CHAR(36) NOT NULL PRIMARY KEY,
    ber_name VARCHAR(255), ber_vorname VARCHAR(255), ber_tel VARCHAR(255), ber_mail VARCHAR(255));
CREATE TABLE IF NOT EXISTS tb_kontakt (
    kon_id CHAR(36) NOT NULL PRIMARY KEY,
    kon_ber_id CHAR(36) NOT NULL REFERENCES tb_berater (ber_id) ON DELETE CASCADE,
    kon_name VARCHAR(255), kon_vorname VARCHAR(255), kon_adresse VARCHAR(255), kon_hausnummer VARCHAR(50),
    kon_plz VARCHAR(50), kon_ort VARCHAR(255), kon_tel VARCHAR(255), kon_tel2 VARCHAR(255), kon_mail VARCHAR(255),
    kon_bemerkungen TEXT, kon_jahrgang1 INT, kon_jahrgang2 INT, kon_pk_vorbezug_ja_nein INT,
    kon_ist_veheiratet BOOLEAN NOT NULL);
CREATE TABLE IF NOT EXISTS tb_szenarien (
    sze_id CHAR(36) NOT NULL PRIMARY KEY,
    sze_kon_id CHAR(36) NOT NULL REFERENCES tb_kontakt (kon_id) ON DELETE CASCADE,
    sze_szenariotitel VARCHAR(255), sze_beschreibung TEXT,
    sze_pensionsjahr1 SMALLINT NOT NULL, sze_pensionsmonat1 SMALLINT NOT NULL,
    sze_anspruchahvjahr1 SMALLINT NOT NULL, sze_anspruchahvmonat1 SMALLINT NOT NULL,
    sze_anspruchpkjahr1 SMALLINT NOT NULL, sze_anspruchpkmonat1 SMALLINT NOT NULL,
    sze_pensionsjahr2 SMALLINT NOT NULL, sze_pensionsmonat2 SMALLINT NOT NULL,
    sze_anspruchahvjahr2 SMALLINT NOT NULL, sze_anspruchahvmonat2 SMALLINT NOT NULL,
    sze_anspruchpkjahr2 SMALLINT NOT NULL, sze_anspruchpkmonat2 SMALLINT NOT NULL,
    sze_einkommen1 DOUBLE NOT NULL, sze_ahvrente1 DOUBLE NOT NULL, sze_pkrente1 DOUBLE NOT NULL,
    sze_einkommen2 DOUBLE NOT NULL, sze_ahvrente2 DOUBLE NOT NULL, sze_pkrente2 DOUBLE NOT NULL,
    sze_zinssatz DOUBLE NOT NULL, sze_liquiditaet_rendite DOUBLE NOT NULL, sze_3a3b_rendite DOUBLE NOT NULL,
    sze_aktionfonds_rendite DOUBLE NOT NULL, sze_teuerung DOUBLE NOT NULL, sze_hyposchulden DOUBLE NOT NULL,
    sze_hypo_zinssatz DOUBLE NOT NULL, sze_steuersatz1 DOUBLE NOT NULL, sze_steuersatz2 DOUBLE NOT NULL,
    sze_steuersatz3 DOUBLE NOT NULL, sze_3a DOUBLE NOT NULL, sze_3b DOUBLE NOT NULL, sze_liquiditaet DOUBLE NOT NULL,
    sze_obligationen_aktien DOUBLE NOT NULL, sze_fonds DOUBLE NOT NULL, sze_bvg_guthaben DOUBLE NOT NULL,
    sze_bvg_rendite DOUBLE NOT NULL, sze_wohneigentum DOUBLE NOT NULL, sze_andereschulden DOUBLE NOT NULL,
    sze_steuersatz_kapitalbezug DOUBLE NOT NULL, sze_wohnkosten DOUBLE NOT NULL, sze_haushaltskosten DOUBLE NOT NULL,
    sze_gesundheitskosten DOUBLE NOT NULL, sze_verkehrskosten DOUBLE NOT NULL, sze_hobbysFerien DOUBLE NOT NULL,
    sze_versicherungenskosten DOUBLE NOT NULL, sze_verschiedene_kosten DOUBLE NOT NULL,
    sze_einkommen1_nach_tp1 DOUBLE NOT NULL, sze_einkommen1_nach_tp1_jahr INT, sze_einkommen1_nach_tp1_monat INT,
    sze_einkommen1_nach_tp2 DOUBLE NOT NULL, sze_einkommen1_nach_tp2_jahr INT, sze_einkommen1_nach_tp2_monat INT,
    sze_einkommen2_nach_tp1 DOUBLE NOT NULL, sze_einkommen2_nach_tp1_jahr INT, sze_einkommen2_nach_tp1_monat INT,
    sze_einkommen2_nach_tp2 DOUBLE NOT NULL, sze_einkommen2_nach_tp2_jahr INT, sze_einkommen2_nach_tp2_monat INT,
    sze_bvg_zuwachs1 DOUBLE NOT NULL, sze_bvg_zuwachs1_jahr INT, sze_bvg_zuwachs1_monat INT,
    sze_bvg_zuwachs2 DOUBLE NOT NULL, sze_bvg_zuwachs2_jahr INT, sze_bvg_zuwachs2_monat INT,
    sze_etappe_ende1 INT NOT NULL, sze_etappe_ende2 INT NOT NULL, sze_etappe_ende3 INT NOT NULL,
    sze_etappe_ende4 INT NOT NULL, sze_etappe_ende5 INT NOT NULL, sze_startjahr INT NOT NULL);
CREATE TABLE IF NOT EXISTS tb_sys_buchungstyp (
    but_id CHAR(36) NOT NULL PRIMARY KEY,
    but_beschreibung VARCHAR(255) NOT NULL, but_gutschrift BOOLEAN NOT NULL);
CREATE TABLE IF NOT EXISTS tb_spezielle_buchungen (
    spe_id CHAR(36) NOT NULL PRIMARY KEY,
    spe_sze_id CHAR(36) NOT NULL REFERENCES tb_szenarien (sze_id) ON DELETE CASCADE,
    spe_but_id CHAR(36) NOT NULL REFERENCES tb_sys_buchungstyp (but_id),
    spe_betrag DOUBLE NOT NULL, spe_von_jahr INT NOT NULL, spe_bis_jahr INT NOT NULL, spe_beschreibung TEXT,
    spe_wertvermehrung_eigentum DOUBLE NOT NULL, spe_aufloesung BOOLEAN NOT NULL, spe_zinssatz DOUBLE NOT NULL,
    spe_betrag_pro_jahr BOOLEAN NOT NULL);
CREATE TABLE IF NOT EXISTS tb_vermoegenssteuersatz (
    vst_id CHAR(36) NOT NULL DEFAULT (UUID()) PRIMARY KEY,
    vst_kanton VARCHAR(50),
    vst_zinssatz_ab_vermoegen DOUBLE NOT NULL, vst_zinssatz DOUBLE NOT NULL,
    vst_kon_id CHAR(36) REFERENCES tb_kontakt (kon_id) ON DELETE CASCADE);
CREATE TABLE IF NOT EXISTS tb_exporte (
    exp_id CHAR(36) NOT NULL PRIMARY KEY,
    exp_kon_id CHAR(36) NOT NULL, exp_sze_id CHAR(36) NOT NULL,
    exp_datum DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);
-- COUNT(*) ist BIGINT, die Zählung wird aber als int gelesen: die Funktion gibt INT zurück
CREATE FUNCTION IF NOT EXISTS fn_int(n BIGINT) RETURNS INT DETERMINISTIC RETURN n;
CREATE OR REPLACE VIEW qr_export_pro_jahr AS
    SELECT exp_kon_id, YEAR(exp_datum) AS Jahr, fn_int(COUNT(*)) AS Anzahl,
        MAX(exp_datum) AS maxDatum, MIN(exp_datum) AS minDatum
    FROM tb_exporte GROUP BY exp_kon_id, YEAR(exp_datum);";

        // Buchungstypen: Id, Beschreibung, Gutschrift
        private static readonly object[,] Buchungstypen =
        {
            { "F7C44A7A-D8BB-4AE9-9AEB-DDB97F7167EF", "Diverse Einkommen 1", true },
            { "58C6B68A-D2DE-4D1B-A052-05A08D42AA31", "Diverse Einkommen 2", true },
            { "E766B45C-5B2B-42A7-80FB-5283895B6FEF", "Diverse Ausgaben 1", false },
            { "1000DF46-C5AB-4AA9-90DD-C7F4AFF75CE6", "Diverse Ausgaben 2", false },
            { "56E347B5-EA05-430E-A27D-86F488D88ADC", "Investitionen Wohneigentum", false },
            { "A633D57D-07C3-464E-AAE0-D2CF2CCA2076", "PK Bezug", true },
            { "3CA055A5-10E4-4ED8-9F50-E56A8B833E20", "Bezug 3a", true },
            { "58584bd6-52ee-4a8f-9291-5f7dfef5c699", "Bezug 3b", true },
            { "B7DD5D61-4CEE-46A5-AC96-D13DAAC3DA7C", "Verkauf Obligationen / Aktien", true },
            { "061FE5CD-900C-42F9-A345-1EF2F45E5162", "Verkauf Fonds", true },
            { "12fc694c-f6ca-4d84-be19-68f0d95b3f1b", "Rückzahlung Hypo-Schuld", false },
            { "D9FAE111-D768-4E34-9609-48FE028621DD", "Einzahlung 3a", false },
            { "F5B217E1-7A59-4FA1-888F-2798B474F2A2", "Einzahlung 3b", false },
            { "81916820-6059-4d81-9427-05c383784311", "Ausserordentliche Amotisation", false },
        };

        // Standard-Vermögenssteuersätze ohne Kunde (Beispielwerte in Prozent): Id, Kanton, ab Vermögen, Satz
        private static readonly object[,] Steuersaetze =
        {
            { "953f7fca-5863-4fff-9e64-f55750e40f68", "ZH", 0.0, 0.0 },
            { "0af312d0-8c8e-4b88-8a9d-fb7273b4bed6", "ZH", 80000.0, 0.05 },
            { "a2454344-ea99-4b3e-95c4-297e0aeadf81", "ZH", 400000.0, 0.15 },
            { "2a2aef8f-5a7a-401b-a5f3-9b0e2b11406b", "BE", 0.0, 0.0 },
            { "43b1207c-95b7-498b-a1cb-a568e069c515", "BE", 100000.0, 0.06 },
            { "7b1d8cb1-6238-4ab2-93f4-a12744ea4231", "BE", 500000.0, 0.12 },
        };

        /// <summary>
        /// Opens its own connection, so it can run before anything else uses the database;
        /// exceptions from starting the instance or from the SQL are not caught and reach the
        /// caller.
        /// </summary>
        public static void CreateInstanceAndTables()
        {
            // The instance is looked up by name and must be started before a connection to it can
            // be opened.
            ISqlLocalDbInstance instance = new SqlLocalDbProvider().GetInstance("Belmero");
            instance.Start();
            SqlConnection conn = instance.CreateConnection();
            conn.Open();
            // The whole script goes in one command and ends by (re)creating qr_export_pro_jahr,
            // which counts exports per customer and calendar year: three tb_exporte rows for one
            // customer, two dated in one year and one in the next, give two rows with Anzahl 2 and
            // 1, each with its earliest and latest date.
            using (var com = new SqlCommand(Schema, conn))
            {
                com.ExecuteNonQuery();
            }
            // Feste Ids: INSERT IGNORE fügt nur ein, was noch fehlt
            for (int i = 0; i < Buchungstypen.GetLength(0); i++)
            {
                // One command per row, disposed after its insert; the values are bound as
                // parameters, so the descriptions need no quoting in SQL.
                using (var com = new SqlCommand(@"INSERT IGNORE INTO tb_sys_buchungstyp (but_id, but_beschreibung, but_gutschrift)
                    VALUES (@id, @beschreibung, @gutschrift)", conn))
                {
                    // The id text is parsed into a Guid before binding; Guid parsing ignores
                    // letter case, so the upper and lower case ids in the array are both accepted.
                    com.Parameters.AddWithValue("@id", new Guid((string)Buchungstypen[i, 0]));
                    com.Parameters.AddWithValue("@beschreibung", Buchungstypen[i, 1]);
                    // The third column is a bool for but_gutschrift: PK Bezug, for example, is
                    // true and Einzahlung 3a is false.
                    com.Parameters.AddWithValue("@gutschrift", Buchungstypen[i, 2]);
                    com.ExecuteNonQuery();
                }
            }
            // Runs after the booking types; these default rates carry no vst_kon_id, so they
            // belong to no customer and are not removed by the cascade when a Kontakt is deleted.
            for (int i = 0; i < Steuersaetze.GetLength(0); i++)
            {
                using (var com = new SqlCommand(@"INSERT IGNORE INTO tb_vermoegenssteuersatz (vst_id, vst_kanton, vst_zinssatz_ab_vermoegen, vst_zinssatz)
                    VALUES (@id, @kanton, @ab, @satz)", conn))
                {
                    // vst_id also has a UUID() default, but the fixed id is passed so that INSERT
                    // IGNORE finds the existing row on a second run instead of adding a fresh
                    // copy.
                    com.Parameters.AddWithValue("@id", new Guid((string)Steuersaetze[i, 0]));
                    com.Parameters.AddWithValue("@kanton", Steuersaetze[i, 1]);
                    // Each canton has its thresholds in ascending order from 0: for ZH the rows 0,
                    // 80000 and 400000 go into vst_zinssatz_ab_vermoegen with the rates 0, 0.05
                    // and 0.15.
                    com.Parameters.AddWithValue("@ab", Steuersaetze[i, 2]);
                    com.Parameters.AddWithValue("@satz", Steuersaetze[i, 3]);
                    com.ExecuteNonQuery();
                }
            }
            conn.Close();
        }
    }
}
