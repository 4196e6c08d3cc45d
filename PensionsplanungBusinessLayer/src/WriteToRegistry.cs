/*
 * Reads and writes string values under a fixed vendor subkey of HKEY_LOCAL_MACHINE\SOFTWARE. The
 * key is opened afresh for each call and closed afterwards. Both calls throw when SOFTWARE or the
 * vendor subkey is missing.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace Pensionsplanung.BusinessLayer
{
    public class WriteToRegistry
    {

        private static RegistryKey GetMyDirectory()
        {
            RegistryKey currentpath = Registry.LocalMachine;
            if (currentpath.GetSubKeyNames().Contains("SOFTWARE", StringComparer.OrdinalIgnoreCase))
            {
                currentpath = currentpath.OpenSubKey("SOFTWARE",false);
            }
            else
            {
                throw new Exception("Missing Registry; Please Install Software");
            }

            // The subkey is opened writable so SetValue can share this path; OpenSubKey throws
            // when the process lacks write access to it.
            if (currentpath.GetSubKeyNames().Contains("RensaRo", StringComparer.OrdinalIgnoreCase))
            {
                currentpath = currentpath.OpenSubKey("RensaRo",true);
            }
            else
            {
                throw new Exception("Missing Registry; Please Install Software");
            }


            return currentpath;
        }



        public static string GetValue(string valueName)
        {
            RegistryKey currentDirectory = GetMyDirectory();
            // A missing value yields the default empty string, so callers compare against an empty
            // string, never null.
            string value = (currentDirectory.GetValue(valueName, "") == null) ? "" : currentDirectory.GetValue(valueName, "").ToString();
            currentDirectory.Close();
            return value;
        }

        public static void SetValue(string valueName, string value)
        {
            RegistryKey currentDirectory = GetMyDirectory();
            currentDirectory.SetValue(valueName, value);
            currentDirectory.Close();
        }
    }
}
