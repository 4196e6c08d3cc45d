/*
 * Holds the program's settings in one shared ApplicationSettingsBase instance reached through
 * Default. The culture and the database path are user-scoped: they can be set and are kept for
 * later starts once Save is called. Every other setting is application-scoped and read-only at run
 * time; its value comes from the application config or, if that has none, from its
 * DefaultSettingValue. These give the sender and recipient that MailSender uses, the template file
 * and sheet names, and the row and column numbers of the export. Each property reads the base
 * indexer under a key equal to its own name.
 */
using System.Configuration;

namespace Pensionsplanung
{
    /// <summary>
    /// Settings of the program: the user's choices (kept for later starts by Save) and the fixed
    /// settings of the system-info mail and of the export into the template.
    /// </summary>
    internal sealed class Config : ApplicationSettingsBase
    {
        /// <summary>
        /// Created once in the static initializer; Synchronized wraps it so that reads and writes
        /// of its properties from several threads are serialized on this instance.
        /// </summary>
        private static Config defaultInstance = (Config)Synchronized(new Config());

        /// <summary>
        /// All callers share this one instance, so a value set through CurrentCulture or
        /// CurrentDbPath is seen everywhere at once, while only Save carries it into later starts.
        /// </summary>
        public static Config Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// User-scoped, so the setter works and Save writes the value to the user's own settings;
        /// FrmMain.SpracheWechseln sets and saves it before switching the thread cultures.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CurrentCulture
        {
            // The indexer key must match the property name exactly; a key with no matching setting
            // throws at run time rather than failing to compile.
            get { return (string)this["CurrentCulture"]; }
            set { this["CurrentCulture"] = value; }
        }

        /// <summary>
        /// Same rules as CurrentCulture: a new value stays in memory only until Save is called.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CurrentDbPath
        {
            get { return (string)this["CurrentDbPath"]; }
            set { this["CurrentDbPath"] = value; }
        }

        /// <summary>
        /// Application-scoped settings have only a getter and are not written by Save, so changing
        /// the recipient means editing the application config.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("systeminfo@localhost")]
        public string MailEmpfaenger
        {
            get { return (string)this["MailEmpfaenger"]; }
        }

        /// <summary>
        /// MailSender uses this as the From address and MailEmpfaenger as the To address of the
        /// system-info mail.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("pensionsplanung@localhost")]
        public string MailAbsender
        {
            get { return (string)this["MailAbsender"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Pensionsplanung.xlsx")]
        public string ExportFilename
        {
            get { return (string)this["ExportFilename"]; }
        }

        /// <summary>
        /// Four sheet names follow: real and nominal, each once as a plain sheet and once as an
        /// Etappenplan.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Real")]
        public string ExportSheetNameReal
        {
            get { return (string)this["ExportSheetNameReal"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Nominell")]
        public string ExportSheetNameNominell
        {
            get { return (string)this["ExportSheetNameNominell"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Etappenplan real")]
        public string ExportSheetNameRealEtappe
        {
            get { return (string)this["ExportSheetNameRealEtappe"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Etappenplan nominell")]
        public string ExportSheetNameNominellEtappe
        {
            get { return (string)this["ExportSheetNameNominellEtappe"]; }
        }

        /// <summary>
        /// The property type is int, so the settings system converts the string default, here "4",
        /// to the number 4 when no config value is given.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("4")]
        public int ExportZeileJahr
        {
            get { return (int)this["ExportZeileJahr"]; }
        }

        /// <summary>
        /// With the defaults the year row and the first year column are both 4.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("4")]
        public int ExportErsteJahrSpalte
        {
            get { return (int)this["ExportErsteJahrSpalte"]; }
        }

        /// <summary>
        /// Per-person rows come in blocks of three: with the defaults, income, AHV pension and PK
        /// pension are rows 6 to 8 for Mann and rows 9 to 11 for Frau, the same order shifted by 3.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("6")]
        public int ExportZeileErwerbseinkommenNettoMann
        {
            get { return (int)this["ExportZeileErwerbseinkommenNettoMann"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("7")]
        public int ExportZeileAHVRenteMann
        {
            get { return (int)this["ExportZeileAHVRenteMann"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("8")]
        public int ExportZeilePKRenteMann
        {
            get { return (int)this["ExportZeilePKRenteMann"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("9")]
        public int ExportZeileErwerbseinkommenNettoFrau
        {
            get { return (int)this["ExportZeileErwerbseinkommenNettoFrau"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("10")]
        public int ExportZeileAHVRenteFrau
        {
            get { return (int)this["ExportZeileAHVRenteFrau"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("11")]
        public int ExportZeilePKRenteFrau
        {
            get { return (int)this["ExportZeilePKRenteFrau"]; }
        }

        /// <summary>
        /// Rows 12 and 13 take the two Diverses Weiteres Einkommen lines, followed by the total in
        /// row 14.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("12")]
        public int ExportZeileDiversesWeiteresEinkommen1
        {
            get { return (int)this["ExportZeileDiversesWeiteresEinkommen1"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("13")]
        public int ExportZeileDiversesWeiteresEinkommen2
        {
            get { return (int)this["ExportZeileDiversesWeiteresEinkommen2"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("14")]
        public int ExportZeileTotalEinkommen
        {
            get { return (int)this["ExportZeileTotalEinkommen"]; }
        }

        /// <summary>
        /// The name keeps the spelling AHVLimie and so does the key string, so renaming the
        /// property without the key would break the lookup.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("15")]
        public int ExportZeileAHVLimie
        {
            get { return (int)this["ExportZeileAHVLimie"]; }
        }

        /// <summary>
        /// The default rows skip 16 here, then 25 to 27 before Liquiditaet and 29 before Konto3a;
        /// none of these settings points at those rows.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("17")]
        public int ExportZeileLaufendeKosten
        {
            get { return (int)this["ExportZeileLaufendeKosten"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("18")]
        public int ExportZeileHypoZinsen
        {
            get { return (int)this["ExportZeileHypoZinsen"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("19")]
        public int ExportZeileSteuernEinkommen
        {
            get { return (int)this["ExportZeileSteuernEinkommen"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("20")]
        public int ExportZeileSteuernVermoegen
        {
            get { return (int)this["ExportZeileSteuernVermoegen"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("21")]
        public int ExportZeileSteuernKapitalbezug
        {
            get { return (int)this["ExportZeileSteuernKapitalbezug"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("22")]
        public int ExportZeileDiversesWeitereAusgaben1
        {
            get { return (int)this["ExportZeileDiversesWeitereAusgaben1"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("23")]
        public int ExportZeileDiversesWeitereAusgaben2
        {
            get { return (int)this["ExportZeileDiversesWeitereAusgaben2"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("24")]
        public int ExportZeileDiversesWeitereAusgabenProjekte
        {
            get { return (int)this["ExportZeileDiversesWeitereAusgabenProjekte"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("28")]
        public int ExportZeileLiquiditaet
        {
            get { return (int)this["ExportZeileLiquiditaet"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("30")]
        public int ExportZeileKonto3a
        {
            get { return (int)this["ExportZeileKonto3a"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("31")]
        public int ExportZeileKonto3b
        {
            get { return (int)this["ExportZeileKonto3b"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("32")]
        public int ExportZeileObliUndAktion
        {
            get { return (int)this["ExportZeileObliUndAktion"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("33")]
        public int ExportZeileFonds
        {
            get { return (int)this["ExportZeileFonds"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("34")]
        public int ExportZeileBvg
        {
            get { return (int)this["ExportZeileBvg"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("35")]
        public int ExportZeileEigentumswohnung
        {
            get { return (int)this["ExportZeileEigentumswohnung"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("36")]
        public int ExportZeileHypothekarschulden
        {
            get { return (int)this["ExportZeileHypothekarschulden"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("37")]
        public int ExportZeileAndereSchulden
        {
            get { return (int)this["ExportZeileAndereSchulden"]; }
        }

        /// <summary>
        /// Unlike its neighbours this name has no Export prefix, and its indexer key is the same
        /// unprefixed name, so a config entry for it must use that name too.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("38")]
        public int ZeileTotalVermoegen
        {
            get { return (int)this["ZeileTotalVermoegen"]; }
        }

        /// <summary>
        /// From here on each value comes with a row and column pair naming one cell; with the
        /// defaults Jahrgang Mann, Jahrgang Frau, Verheiratet, Teuerung and Rendite sit in rows 41
        /// to 45, all in column 2.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("41")]
        public int ExportZeileJahrgangMann
        {
            get { return (int)this["ExportZeileJahrgangMann"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2")]
        public int ExportSpalteJahrgangMann
        {
            get { return (int)this["ExportSpalteJahrgangMann"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("42")]
        public int ExportZeileJahrgangFrau
        {
            get { return (int)this["ExportZeileJahrgangFrau"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2")]
        public int ExportSpalteJahrgangFrau
        {
            get { return (int)this["ExportSpalteJahrgangFrau"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("43")]
        public int ExportZeileVerheiratet
        {
            get { return (int)this["ExportZeileVerheiratet"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2")]
        public int ExportSpalteVerheiratet
        {
            get { return (int)this["ExportSpalteVerheiratet"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("44")]
        public int ExportZeileTeuerung
        {
            get { return (int)this["ExportZeileTeuerung"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2")]
        public int ExportSpalteTeuerung
        {
            get { return (int)this["ExportSpalteTeuerung"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("45")]
        public int ExportZeileRendite
        {
            get { return (int)this["ExportZeileRendite"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2")]
        public int ExportSpalteRendite
        {
            get { return (int)this["ExportSpalteRendite"]; }
        }
    }
}
