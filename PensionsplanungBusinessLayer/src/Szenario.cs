/*
 * Holds the inputs of one planning scenario for up to two persons, marked by the suffixes 1 and 2,
 * along with shared rates, assets, debts, monthly costs and stage boundaries. The Kunde passed to
 * the constructor is kept privately and returned unchanged by GetKunde. The read-only members are
 * computed on each call: the JahrMonat strings format month and year, and GetLaufendeKosten turns
 * the seven monthly cost fields into a yearly total that GerundetAuf1000 tests.
 */
using System;
using System.Collections.Generic;

namespace Pensionsplanung.BusinessLayer
{

    public class Szenario
    {
        /// <summary>
        /// Assigned only in the constructor and never replaced, so GetKunde returns whatever was
        /// passed there, null included.
        /// </summary>
        private Kunde _kunde;
        public Szenario(Kunde kunde)
        {
            _kunde = kunde;
        }

        /// <summary>
        /// Not initialised, so it stays at the default Guid until assigned, unlike Kunde.KundeId.
        /// </summary>
        public Guid SzenarioId { get; set; }

        /// <summary>
        /// Set separately from _kunde; nothing here copies _kunde.KundeId into it or keeps the two
        /// in step.
        /// </summary>
        public Guid KundeId { get; set; }

        /// <summary>
        /// Titel and Beschreibung default to null, unlike the empty-string defaults in Kunde.
        /// </summary>
        public string Titel { get; set; }

        public double Einkommen1 { get; set; }
        public int Pensionsjahr1 { get; set; }
        public int Pensionsmonat1 { get; set; }

        /// <summary>
        /// Month comes first with no padding. Month 3 and year 2030 give "3/2030", and unset fields
        /// give "0/0". The other JahrMonat properties use the same pattern.
        /// </summary>
        public string PensionJahrMonat1
        {
            get { return String.Format( "{0}/{1}", Pensionsmonat1, Pensionsjahr1 ); }
        }

        public double AhvRente1 { get; set; }
        public int AnspruchAhvJahr1 { get; set; }
        public int AnspruchAhvMonat1 { get; set; }

        public string AnspruchAhvJahrMonat1
        {
            get { return String.Format ( "{0}/{1}", AnspruchAhvMonat1, AnspruchAhvJahr1 ); }
        }

        public double PkRente1 { get; set; }
        public int AnspruchPkJahr1 { get; set; }
        public int AnspruchPkMonat1 { get; set; }

        public string AnspruchPkJahrMonat1
        {
            get { return String.Format( "{0}/{1}", AnspruchPkMonat1, AnspruchPkJahr1 ); }
        }


        public double Einkommen2 { get; set; }
        public int Pensionsjahr2 { get; set; }
        public int Pensionsmonat2 { get; set; }

        public string PensionJahrMonat2
        {
            get { return String.Format( "{0}/{1}", Pensionsmonat2, Pensionsjahr2 ); }
        }

        

        public double AhvRente2 { get; set; }
        public int AnspruchAhvJahr2 { get; set; }
        public int AnspruchAhvMonat2 { get; set; }

        public string AnspruchAhvJahrMonat2
        {
            get { return String.Format( "{0}/{1}", AnspruchAhvMonat2, AnspruchAhvJahr2 ); }
        }

        public double PkRente2 { get; set; }
        public int AnspruchPkJahr2 { get; set; }
        public int AnspruchPkMonat2 { get; set; }

        public string AnspruchPkJahrMonat2
        {
            get { return String.Format( "{0}/{1}", AnspruchPkMonat2, AnspruchPkJahr2 ); }
        }

        public double Zinssatz { get; set; }
        public double RenditeLiquiditaet { get; set; }
        public double Rendite3a3b { get; set; }
        public double RenditeAktienfonds { get; set; }
        public string Beschreibung { get; set; }

        public double Teuerung { get; set; }

        public Kunde GetKunde()
        {
            return _kunde;
        }

        public double Hyposchulden { get; set; }

        public double HypothekZinssatz { get; set; }

        public double Steuersatz1 { get; set; }
        public double Steuersatz2 { get; set; }
        public double Steuersatz3 { get; set; }

        public double Vorsorge3a { get; set; }
        public double Vorsorge3b { get; set; }
        public double Liquiditaet { get; set; }

        public double ObligationenAktien { get; set; }
        public double Fonds { get; set; }
        public double BvgGuthaben { get; set; }
        public double BvgRendite { get; set; }
        public double Wohneigentum { get; set; }
        public double AndereSchulden { get; set; }

        public double SteuersatzKapitalbezug { get; set; }

        public double Wohnkosten { get; set; }
        public double Haushaltskosten { get; set; }
        public double Gesundheitskosten { get; set; }
        public double Verkehrskosten { get; set; }
        public double HobbysFerien { get; set; }
        public double Versicherungskosten { get; set; }
        public double VerschiedeneKosten { get; set; }

        /// <summary>
        /// True when the yearly cost total is below 1000. For example, monthly costs summing to 80
        /// give 960, so the result is true, while 84 gives 1008, so the result is false.
        /// </summary>
        public bool GerundetAuf1000()
        {
            return GetLaufendeKosten() < 1000.0;
        }

        /// <summary>
        /// Adds the seven monthly cost fields and multiplies by 12. For example, Wohnkosten 2000
        /// and Haushaltskosten 800 with all others 0 give 2800 × 12 = 33600.
        /// </summary>
        internal double GetLaufendeKosten()
        {
            return
                (Wohnkosten +
                Haushaltskosten +
                Gesundheitskosten +
                Verkehrskosten +
                HobbysFerien +
                Versicherungskosten +
                VerschiedeneKosten)
                * 12;

        }

        public double Einkommen1NachTp1 { get; set; }

        /// <summary>
        /// The year and month of each change point are nullable so that a missing date is null. The
        /// amounts themselves are plain doubles that default to 0.
        /// </summary>
        public Nullable<int> Einkommen1NachTp1Jahr { get; set; }

        public Nullable<int> Einkommen1NachTp1Monat { get; set; }

        public double Einkommen1NachTp2 { get; set; }

        public Nullable<int> Einkommen1NachTp2Jahr { get; set; }

        public Nullable<int> Einkommen1NachTp2Monat { get; set; }

        public double Einkommen2NachTp1 { get; set; }

        public Nullable<int> Einkommen2NachTp1Jahr { get; set; }

        public Nullable<int> Einkommen2NachTp1Monat { get; set; }

        public double Einkommen2NachTp2 { get; set; }

        public Nullable<int> Einkommen2NachTp2Jahr { get; set; }

        public Nullable<int> Einkommen2NachTp2Monat { get; set; }

        public double BvgZuwachs1 { get; set; }

        public Nullable<int> BvgZuwachs1Jahr { get; set; }

        public Nullable<int> BvgZuwachs1Monat { get; set; }

        public double BvgZuwachs2 { get; set; }

        public Nullable<int> BvgZuwachs2Jahr { get; set; }

        public Nullable<int> BvgZuwachs2Monat { get; set; }

        public int EndeEtappe1 { get; set; }

        public int EndeEtappe2 { get; set; }

        public int EndeEtappe3 { get; set; }
        public int EndeEtappe4 { get; set; }
        public int EndeEtappe5 { get; set; }

        public int Startjahr { get; set; }

        /// <summary>
        /// Left uninitialised, so the list is null until assigned. Check it before enumerating.
        /// </summary>
        public List<SpezielleBuchung> SpezielleBuchungen { get; set; }


    }

    /// <summary>
    /// Declares eleven members without explicit values, so they map to 0 through 10 in declaration
    /// order. Reordering or inserting members changes any stored numeric values.
    /// </summary>
    public enum KnownFolder
    {
        Contacts,
        Desktop,
        Documents,
        Downloads,
        Favorites,
        Links,
        Music,
        Pictures,
        SavedGames,
        SavedSearches,
        Videos
    }
}
