/*
 * Holds one customer's contact details, birth years, marital flag and remarks, and owns that
 * customer's lists of Szenario and Vermoegenssteuer entries. String fields start as empty strings
 * rather than null, and both lists start empty, so callers can append without checking for null.
 */
using System;
using System.Collections.Generic;

namespace Pensionsplanung.BusinessLayer
{
    public class Kunde
    {
        public Guid BeraterId { get; set; }
        /// <summary>
        /// Every construction draws a new random Guid; assigning the property afterwards replaces
        /// it.
        /// </summary>
        public Guid KundeId { get; set; } = System.Guid.NewGuid( );
        public string Name { get; set; } = "";
        public string Vorname { get; set; } = "";
        public string Adresse { get; set; } = "";
        public string Hausnummer { get; set; } = "";
        public string Plz { get; set; } = "";
        public string Ort { get; set; } = "";
        public string Tel { get; set; } = "";
        public string Tel2 { get; set; } = "";
        public string Email { get; set; } = "";
        public int Jahrgang1 { get; set; }
        public int Jahrgang2 { get; set; }
        public bool IstVeheiratet { get; set; }
        public int PkVorbezugJaNein { get; set; }

        public string Bemerkungen { get; set; } = "";

        public List<Szenario> Szenarien { get; set; } = new List<Szenario>( );
        public List<Vermoegenssteuer> Vermoegenssteuer { get; set; } = new List<Vermoegenssteuer>();

        public Kunde( Guid beraterId )
        {
            BeraterId = beraterId;
        }

        public override string ToString()
        {
            // With the empty-string defaults this yields a single space until Name or Vorname is
            // set.
            return Name + " " + Vorname;
        }
    }
}
