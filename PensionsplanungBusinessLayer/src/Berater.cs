/*
 * Holds a Berater's Name, Vorname, phone, email and Kunden list. Each new instance gets a fresh
 * Guid. ToString joins Name and Vorname with a space.
 */
using System;
using System.Collections.Generic;

namespace Pensionsplanung.BusinessLayer
{
    public class Berater
    {
        public Guid BeraterId { get; set; } = Guid.NewGuid();
        public string Name { get; set; } = "";
        public string Vorname { get; set; } = "";
        public string Tel { get; set; } = "";
        public string Email { get; set; } = "";
        public List<Kunde> Kunden { get; set; } = new List<Kunde>();

        public override string ToString()
        {
            return Name + " " + Vorname;
        }
    }
}
