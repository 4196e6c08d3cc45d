/*
 * Represents one special booking of a scenario: an amount with VonJahr and BisJahr, its
 * Buchungstyp and a tax rate. It also carries IsSaved and IsDeleted flags, which
 * MainModel.UpdateSzenario reads to decide whether the booking's row is inserted, deleted or left
 * alone. The link to the scenario is only the SzenarioId, not an object reference.
 */
using System;

namespace Pensionsplanung.BusinessLayer
{
    public class SpezielleBuchung
    {
        /// <summary>
        /// Copies the scenario's SteuersatzKapitalbezug as the default; the Guid-only constructor
        /// leaves it at 0.
        /// </summary>
        public SpezielleBuchung(Guid spezielleBuchungsId, Szenario szenario, Buchungstyp buchungstyp)
        {
            SpezielleBuchungsId = spezielleBuchungsId;
            SzenarioId = szenario.SzenarioId;
            Buchungstyp = buchungstyp;
            SteuersatzKapitalbezug = szenario.SteuersatzKapitalbezug;
            Beschreibung = "";
        }

        public SpezielleBuchung(Guid spezielleBuchungsId, Guid szenarioId, Buchungstyp buchungstyp)
        {
            SpezielleBuchungsId = spezielleBuchungsId;
            SzenarioId = szenarioId;
            Buchungstyp = buchungstyp;
            Beschreibung = "";
        }

        /// <summary>
        /// Settable only in the constructors, so a different identity always means a new object, as
        /// in GetCopy.
        /// </summary>
        public Guid SpezielleBuchungsId { get; private set; }

        public Guid SzenarioId { get; set; }

        public string Beschreibung { get; set; }

        public int VonJahr { get; set; }

        public int BisJahr { get; set; }

        public double Betrag { get; set; }

        public Buchungstyp Buchungstyp { get; set; }

        public double WertvermehrungEigentum { get; set; }

        public bool AufloesungRestbetrag { get; set; }

        public double SteuersatzKapitalbezug { get; set; }

        public bool BetragIstProJahr { get; set; }

        public bool IsSaved { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Clone keeps the same id, giving an independent object for the same stored row. GetCopy
        /// below draws a new id for a booking meant to become a new row. Both share the same
        /// Buchungstyp instance and carry IsSaved and IsDeleted over unchanged.
        /// </summary>
        internal SpezielleBuchung Clone()
        {
            return new SpezielleBuchung(SpezielleBuchungsId, SzenarioId, Buchungstyp)
            {
                Beschreibung = Beschreibung,
                VonJahr = VonJahr,
                BisJahr = BisJahr,
                Betrag = Betrag,
                SteuersatzKapitalbezug = SteuersatzKapitalbezug,
                WertvermehrungEigentum = WertvermehrungEigentum,
                AufloesungRestbetrag = AufloesungRestbetrag,
                BetragIstProJahr = BetragIstProJahr,
                IsSaved = IsSaved,
                IsDeleted = IsDeleted
            };
        }



        internal SpezielleBuchung GetCopy()
        {
            return new SpezielleBuchung(Guid.NewGuid(), SzenarioId, Buchungstyp)
            {
                Beschreibung = Beschreibung,
                VonJahr = VonJahr,
                BisJahr = BisJahr,
                Betrag = Betrag,
                SteuersatzKapitalbezug = SteuersatzKapitalbezug,
                WertvermehrungEigentum = WertvermehrungEigentum,
                AufloesungRestbetrag = AufloesungRestbetrag,
                BetragIstProJahr = BetragIstProJahr,
                IsSaved = IsSaved,
                IsDeleted = IsDeleted
            };
        }
    }
}
