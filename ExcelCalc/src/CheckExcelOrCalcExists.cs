/*
 * Reports whether Excel or the office suite registering this service manager is installed by
 * looking up its ProgID key under HKEY_CLASSES_ROOT; each read opens the key again and caches
 * nothing.
 */
using Microsoft.Win32;

namespace ExcelCalc
{
    public class CheckExcelOrCalcExists
    {
        public static bool OOAvailable
        {
            get
            {
                using (RegistryKey localKey = Registry.ClassesRoot)
                { // get hive
                    using (RegistryKey clsid = localKey.OpenSubKey("com.sun.star.ServiceManager"))
                    { // open clsid sub-key
                        // OpenSubKey returns null instead of throwing when the key is absent, so a
                        // null here means not registered.
                        return clsid != null; // that worked: it exists
                    }
                }
            }
        }

        public static bool ExcelAvailable
        {
            get
            {
                using (RegistryKey localKey = Registry.ClassesRoot)
                { // get hive
                    using (RegistryKey clsid = localKey.OpenSubKey("Excel.Application"))
                    { // open clsid sub-key
                        return clsid != null; // that worked: it exists
                    }
                }
            }
        }
    }
}
