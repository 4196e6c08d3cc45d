using System;
using ExcelCalc;
using Microsoft.Win32;
using Xunit;

namespace Pensionsplanung.Tests
{
    // Keys under HKEY_CLASSES_ROOT in the run's own registry (MONO_REGISTRY_PATH); "Registry" keeps
    // the tests that touch them from running at the same time.
    [Collection("Registry")]
    public class CheckExcelOrCalcExistsTests
    {
        [Fact]
        public void ExcelAvailable_FollowsExcelApplicationKey() =>
            WithAndWithout("Excel.Application", () => CheckExcelOrCalcExists.ExcelAvailable);

        [Fact]
        public void OOAvailable_FollowsServiceManagerKey() =>
            WithAndWithout("com.sun.star.ServiceManager", () => CheckExcelOrCalcExists.OOAvailable);

        // Leaves the key as it was found.
        private static void WithAndWithout(string key, Func<bool> available)
        {
            bool had;
            using (var k = Registry.ClassesRoot.OpenSubKey(key)) had = k != null;
            try
            {
                Registry.ClassesRoot.CreateSubKey(key).Close();
                Assert.True(available());
                Registry.ClassesRoot.DeleteSubKeyTree(key);
                Assert.False(available());
            }
            finally
            {
                if (had) Registry.ClassesRoot.CreateSubKey(key).Close();
                else Registry.ClassesRoot.DeleteSubKeyTree(key, false);
            }
        }
    }
}
