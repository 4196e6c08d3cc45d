/*
 * Static helpers that compute per-year figures for a Szenario: one person's income across up to
 * three dated income stages, tax rates chosen by year or by wealth bracket, and sums of special
 * bookings. No method keeps state between calls. The booking methods share one filter: the type id
 * must match and the year must lie within VonJahr..BisJahr inclusive, which also keeps the span
 * divisor (BisJahr - VonJahr + 1) at least 1.
 */
using System;
using System.Collections.Generic;

namespace Pensionsplanung.BusinessLayer {
  public class Calculator {
    #region Public Methods
    /// <summary>
    /// mann selects the first person's fields, otherwise the second person's; the result is the
    /// income for currentYear after ordering the three stages by start year.
    /// </summary>
    public static double GetEinkommen(Szenario szenario, int currentYear, bool mann) {
      double einkommen = szenario.Einkommen1;
      double einkommenNachPensionTyp1 = szenario.Einkommen1NachTp1;
      double einkommenNachPensionTyp2 = szenario.Einkommen1NachTp2;
      int pensionsjahr = szenario.Pensionsjahr1;
      // A missing stage year becomes Int32.MaxValue so that stage sorts last and is never reached;
      // a missing month becomes 12.
      int einkommenNachPensionTyp1Jahr = (szenario.Einkommen1NachTp1Jahr != null) ? szenario.Einkommen1NachTp1Jahr.Value : Int32.MaxValue;
      int einkommenNachPensionTyp2Jahr = (szenario.Einkommen1NachTp2Jahr != null) ? szenario.Einkommen1NachTp2Jahr.Value : Int32.MaxValue;
      int pensionsmonat = szenario.Pensionsmonat1;
      int einkommenNachPensionTyp1Monat = (szenario.Einkommen1NachTp1Monat != null) ? szenario.Einkommen1NachTp1Monat.Value : 12;
      int einkommenNachPensionTyp2Monat = (szenario.Einkommen1NachTp2Monat != null) ? szenario.Einkommen1NachTp2Monat.Value : 12;
      if (!mann) {
        einkommen = szenario.Einkommen2;
        einkommenNachPensionTyp1 = szenario.Einkommen2NachTp1;
        einkommenNachPensionTyp2 = szenario.Einkommen2NachTp2;
        pensionsjahr = szenario.Pensionsjahr2;
        einkommenNachPensionTyp1Jahr = (szenario.Einkommen2NachTp1Jahr != null) ? szenario.Einkommen2NachTp1Jahr.Value : Int32.MaxValue;
        einkommenNachPensionTyp2Jahr = (szenario.Einkommen2NachTp2Jahr != null) ? szenario.Einkommen2NachTp2Jahr.Value : Int32.MaxValue;
        pensionsmonat = szenario.Pensionsmonat2;
        einkommenNachPensionTyp1Monat = (szenario.Einkommen2NachTp1Monat != null) ? szenario.Einkommen2NachTp1Monat.Value : 12;
        einkommenNachPensionTyp2Monat = (szenario.Einkommen2NachTp2Monat != null) ? szenario.Einkommen2NachTp2Monat.Value : 12;
      }

      // Three compare-and-swap steps (stage 1 with 2, 2 with 3, 1 with 2 again) sort the stages
      // ascending by year, moving year, month and amount together.
      if (pensionsjahr > einkommenNachPensionTyp1Jahr) {
        int tmpJahr;
        int tmpInt;
        double tmpDbl;
        tmpJahr = pensionsjahr;
        tmpDbl = einkommen;
        tmpInt = pensionsmonat;
        pensionsjahr = einkommenNachPensionTyp1Jahr;
        pensionsmonat = einkommenNachPensionTyp1Monat;
        einkommen = einkommenNachPensionTyp1;
        einkommenNachPensionTyp1Jahr = tmpJahr;
        einkommenNachPensionTyp1Monat = tmpInt;
        einkommenNachPensionTyp1 = tmpDbl;
      }

      if (einkommenNachPensionTyp1Jahr > einkommenNachPensionTyp2Jahr) {
        int tmpJahr;
        int tmpInt;
        double tmpDbl;
        tmpJahr = einkommenNachPensionTyp1Jahr;
        tmpDbl = einkommenNachPensionTyp1;
        tmpInt = einkommenNachPensionTyp1Monat;
        einkommenNachPensionTyp1Jahr = einkommenNachPensionTyp2Jahr;
        einkommenNachPensionTyp1Monat = einkommenNachPensionTyp2Monat;
        einkommenNachPensionTyp1 = einkommenNachPensionTyp2;
        einkommenNachPensionTyp2Jahr = tmpJahr;
        einkommenNachPensionTyp2Monat = tmpInt;
        einkommenNachPensionTyp2 = tmpDbl;
      }

      // Repeated because the previous swap can move an earlier stage into the second position.
      if (pensionsjahr > einkommenNachPensionTyp1Jahr) {
        int tmpJahr;
        int tmpInt;
        double tmpDbl;
        tmpJahr = pensionsjahr;
        tmpDbl = einkommen;
        tmpInt = pensionsmonat;
        pensionsjahr = einkommenNachPensionTyp1Jahr;
        pensionsmonat = einkommenNachPensionTyp1Monat;
        einkommen = einkommenNachPensionTyp1;
        einkommenNachPensionTyp1Jahr = tmpJahr;
        einkommenNachPensionTyp1Monat = tmpInt;
        einkommenNachPensionTyp1 = tmpDbl;
      }

      // Before the first switch year the first amount applies; in a switch year the month counts
      // the months still paid at the old amount.
      if (pensionsjahr > currentYear) {
        return einkommen;
      }
      else if (pensionsjahr == currentYear) {
        // Example: first amount 120000, second 60000, month 4 gives 120000*4/12 + 60000*8/12 =
        // 80000.
        return (einkommen * pensionsmonat / 12.0) + (einkommenNachPensionTyp1 * (12 - pensionsmonat) / 12.0);
      }
      else if (einkommenNachPensionTyp1Jahr > currentYear) {
        return einkommenNachPensionTyp1;
      } else if (einkommenNachPensionTyp1Jahr == currentYear) {
        return (einkommenNachPensionTyp1 * einkommenNachPensionTyp1Monat / 12.0) + (einkommenNachPensionTyp2 * (12 - einkommenNachPensionTyp1Monat) / 12.0);
      }
      else if (einkommenNachPensionTyp2Jahr > currentYear) {
        return einkommenNachPensionTyp2;
      }
       else if (einkommenNachPensionTyp2Jahr == currentYear) {
        // No stage follows the last one, so the remaining months of that year contribute nothing.
        return einkommenNachPensionTyp2 * einkommenNachPensionTyp2Monat / 12.0;
      }
      return 0;
    }

    /// <summary>
    /// Uses the rate of the highest threshold strictly below vermoegen, taken as a percent; with
    /// equal thresholds the later entry wins.
    /// </summary>
    public static double GetSteuersatzVermoegen(Kunde kunde, double vermoegen) {
      double maxLeft = Double.MinValue;
      double steuersatz = 0;
      foreach (var vs in kunde.Vermoegenssteuer) {
        // Example: thresholds 0 (0.5) and 100000 (1.0); 150000 gives 0.01, exactly 100000 gives
        // 0.005, and no match gives 0.
        if (vs.Vermoegen < vermoegen && maxLeft <= vs.Vermoegen) {
          maxLeft = vs.Vermoegen;
          steuersatz = vs.Zinssatz;
        }
      }
      return steuersatz / 100.0;
    }


    /// <summary>
    /// Example: pension years 2030 and 2033 give Steuersatz1 up to 2030, Steuersatz2 for 2031 to
    /// 2033 and Steuersatz3 from 2034.
    /// </summary>
    public static double GetSteuersatz(int aktuellesJahr, Szenario szenario) {
      if (aktuellesJahr <= Math.Min(szenario.Pensionsjahr1, szenario.Pensionsjahr2)) {
        return szenario.Steuersatz1 / 100.0;
      }
      else if (aktuellesJahr > Math.Max(szenario.Pensionsjahr1, szenario.Pensionsjahr2)) {
        return szenario.Steuersatz3 / 100.0;
      }
      return szenario.Steuersatz2 / 100.0;
    }

    /// <summary>
    /// Sums matching bookings active in the year; yearly amounts count in full, totals are spread
    /// evenly over the inclusive year range.
    /// </summary>
    public static double GetSpezielleBuchungen(int aktuellesJahr, Guid buchungstyp,Szenario szenario)
    {
      double betrag=0;
      foreach (SpezielleBuchung sb in szenario.SpezielleBuchungen)
      {
        if (sb.Buchungstyp.BuchungstypId.Equals(buchungstyp) && sb.VonJahr <= aktuellesJahr && sb.BisJahr >= aktuellesJahr)
        {
          if (sb.BetragIstProJahr)
          {
            betrag += sb.Betrag;
          }
          else
          {
            // Example: 30000 from 2025 to 2027 adds 10000 in each of those years.
            betrag += sb.Betrag / (sb.BisJahr - sb.VonJahr + 1);
          }
          if (sb.AufloesungRestbetrag)
          {
            // The first matching booking with AufloesungRestbetrag ends the loop and returns
            // Double.MaxValue instead of a sum.
            return Double.MaxValue;
          }
        }
      }
      return betrag;
    }

    /// <summary>
    /// Groups the year's share of matching bookings by their SteuersatzKapitalbezug, one dictionary
    /// entry per distinct rate.
    /// </summary>
    public static Dictionary<double, double> GetSpezielleBuchungenDict(int aktuellesJahr, Guid buchungstyp, Szenario szenario) {
      Dictionary<double, double> buchungenProSatz = new Dictionary<double, double>();
      double betrag = 0;
      foreach (SpezielleBuchung sb in szenario.SpezielleBuchungen) {
        if (sb.Buchungstyp.BuchungstypId.Equals(buchungstyp) && sb.VonJahr <= aktuellesJahr && sb.BisJahr >= aktuellesJahr) {
          // Here every amount is spread over the year range; BetragIstProJahr is not consulted.
          betrag = sb.Betrag / (sb.BisJahr - sb.VonJahr + 1);
          if (sb.AufloesungRestbetrag) {
            betrag = Double.MaxValue;
          }
          if (!buchungenProSatz.ContainsKey(sb.SteuersatzKapitalbezug))
          {
            buchungenProSatz.Add(sb.SteuersatzKapitalbezug, 0);
          }
          // Once a rate holds Double.MaxValue it stays there; later amounts for that rate are
          // skipped.
          if (buchungenProSatz[sb.SteuersatzKapitalbezug] != Double.MaxValue) {
            buchungenProSatz[sb.SteuersatzKapitalbezug] += betrag;
          }
        }
      }
      return buchungenProSatz;
    }

    /// <summary>
    /// Sums WertvermehrungEigentum rather than Betrag, spread evenly over each matching booking's
    /// inclusive year range.
    /// </summary>
    public static double GetHaussanierungBuchungen(int aktuellesJahr, Guid buchungstyp, Szenario szenario) {
      double betrag = 0;
      foreach (SpezielleBuchung sb in szenario.SpezielleBuchungen) {
        if (sb.Buchungstyp.BuchungstypId.Equals(buchungstyp) && sb.VonJahr <= aktuellesJahr && sb.BisJahr >= aktuellesJahr) {          
        
            betrag += sb.WertvermehrungEigentum / (sb.BisJahr - sb.VonJahr + 1);
          }
        }
      return betrag;
    }

    /// <summary>
    /// This and the next three methods return true as soon as any booking with their fixed type id
    /// is active in the given year.
    /// </summary>
    public static bool HasHaussanierungBezug(int aktuellesJahr, Szenario szenario) {
      foreach (SpezielleBuchung sb in szenario.SpezielleBuchungen) {
        Guid guid = new Guid("56E347B5-EA05-430E-A27D-86F488D88ADC");
        if (sb.Buchungstyp.BuchungstypId.Equals(guid) && sb.VonJahr <= aktuellesJahr && sb.BisJahr >= aktuellesJahr) {
          return true;
        }
      }
      return false;
    }

    public static bool Has3aBezug(int aktuellesJahr, Szenario szenario) {
      foreach (SpezielleBuchung sb in szenario.SpezielleBuchungen) {
        Guid guid = new Guid("3CA055A5-10E4-4ED8-9F50-E56A8B833E20");
        if (sb.Buchungstyp.BuchungstypId.Equals(guid) && sb.VonJahr <= aktuellesJahr && sb.BisJahr >= aktuellesJahr) {
          return true;
        }
      }
      return false;
    }

    public static bool Has3bBezug(int aktuellesJahr, Szenario szenario) {
      foreach (SpezielleBuchung sb in szenario.SpezielleBuchungen) {
        Guid guid = new Guid("58584bd6-52ee-4a8f-9291-5f7dfef5c699");
        if (sb.Buchungstyp.BuchungstypId.Equals(guid) && sb.VonJahr <= aktuellesJahr && sb.BisJahr >= aktuellesJahr) {
          return true;
        }
      }
      return false;
    }

    public static bool HasPkBezug(int aktuellesJahr, Szenario szenario) {
      foreach (SpezielleBuchung sb in szenario.SpezielleBuchungen) {
        Guid guid = new Guid("A633D57D-07C3-464E-AAE0-D2CF2CCA2076");
        if (sb.Buchungstyp.BuchungstypId.Equals(guid) && sb.VonJahr <= aktuellesJahr && sb.BisJahr >= aktuellesJahr) {
          return true;
        }
      }
      return false;
    }
    #endregion
  }
}
