/*
 * Holds one Vermoegenssteuer row. Vermoegen and Zinssatz stay editable, while Id, KonId and
 * Beschreibung are fixed at construction. MainModel treats rows with an empty KonId as the
 * standard set, and the IsSaved and IsDeleted flags track persistence state.
 */
using System;

namespace Pensionsplanung.BusinessLayer
{
    public class Vermoegenssteuer
    {
        public Vermoegenssteuer(Guid id, string beschreibung, double vermoegen, double zinssatz, Guid konId)
        {
            this.Id = id;
            this.Beschreibung = beschreibung;
            this.Vermoegen = vermoegen;
            this.Zinssatz = zinssatz;
            this.KonId = konId;
        }

        public Guid Id { get; private set; }

        public Guid KonId { get; private set; }

        public double Vermoegen { get; set; }

        public double Zinssatz { get; set; }

        public string Beschreibung { get; private set; }

        public bool IsSaved { get; set; }

        public bool IsDeleted { get; set; }

    }
}
