using System;
using System.Linq;

namespace Pensionsplanung.BusinessLayer
{

    ///<summary>
    /// Lizenzschlüssel für das Programm
    /// </summary>
    public class Keys
    {
        private static readonly string[] keys2016 = new[]
        {"LICENSE-KEY-2016-PLACEHOLDER-1","LICENSE-KEY-2016-PLACEHOLDER-2"
    };
        private static readonly string[] keysDemo2016022 = { "LICENSE-KEY-DEMO-2016022-PLACEHOLDER-1", "LICENSE-KEY-DEMO-201605-PLACEHOLDER-1" };
        private static readonly string[] keysDemo201605 = { "LICENSE-KEY-DEMO-201605-PLACEHOLDER-1" };
        private static readonly string[] keys = new[]{"LICENSE-KEY-PLACEHOLDER-1", "LICENSE-KEY-PLACEHOLDER-2"};

        /// <summary>
        /// Prooft, ob der eingegebene Wert ein gültiger Key ist
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool ValidKey(string value)
        {
            // Uses local clock time; the overload exists so tests can pass a fixed date.
            return ValidKey(value, DateTime.Now);
        }

        /// <summary>
        /// Prooft, ob der eingegebene Wert ein gültiger Key ist
        /// </summary>
        /// <param name="value">Geprüfter Wert</param>
        /// <param name="currentTime">Zeit zum Prüfen des Schlüssels (als Parameter wegen UnitTesting)</param>
        /// <returns></returns>
        internal static bool ValidKey(string value, DateTime currentTime)
        {
            //Zuerst die normalen Schlüssel abprüfen
            if (keys.Contains(value))
                return true;
            //Wenn kein normaler Schlüssel vorliegt, dann wird nach einem DemoSchlüssel gesucht
            if (keys2016.Contains(value))
            {
                // From 1 January 2017 the stored "Serial" value is emptied, but this call still
                // returns true for the key.
                if (currentTime >= new DateTime(2017, 1, 1))
                    WriteToRegistry.SetValue("Serial", "");
                return true;
            }
            if (keysDemo201605.Contains(value))
            {
                // Same rule with a cutoff of 1 May 2016; the cutoff day itself already counts as
                // expired.
                if (currentTime >= new DateTime(2016, 5, 1))
                    WriteToRegistry.SetValue("Serial", "");
                return true;
            }
            // Null or unlisted values end here; matching is exact and case-sensitive.
            return false;
        }

        /// <summary>
        /// Prooft, ob der eingegebene Wert einen gültigen Vollversionskey für das Programm darstellt
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool FullVersion(string value)
        {
            //Zuerst die normalen Schlüssel abprüfen
            if (keys.Contains(value))
                return true;
            //Wenn kein normaler Schlüssel vorliegt, dann wird nach einem DemoSchlüssel gesucht
            if (keys2016.Contains(value))
                return true;
            // keysDemo201605 serials pass ValidKey but do not grant the full version.
            return false;
        }

    }
    
}
