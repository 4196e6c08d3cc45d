/*
 * A booking type: an immutable id and credit flag plus an editable description, which ToString
 * returns so list controls show it.
 */
using System;

namespace Pensionsplanung.BusinessLayer {
  public class Buchungstyp {
    #region Constructors and Destructors
    public Buchungstyp(Guid buchungstypId, string beschreibung, bool isGutschrift) {
      BuchungstypId = buchungstypId;
      Beschreibung = beschreibung;
      IsGutschrift = isGutschrift;
    }
    #endregion

    #region Public Properties
    public Guid BuchungstypId { get; private set; }

    public string Beschreibung { get; set; }

    public bool IsGutschrift { get; private set; }
    #endregion

    #region Public Methods
    public override string ToString() {
      return Beschreibung;
    }
    #endregion
  }
}
