/*
 * Main uninstalls every matching product key through WMI, then deletes the current user's
 * LicensingNext registry subtree. Any exception from either step skips the rest, waits for a
 * keypress and exits with code 1.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Management;

namespace OfficeLicenseRemover
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                SPPlatform.UninstallAllProductKey();

                // This runs only after every key uninstall has succeeded, because any exception
                // jumps to the catch.
                ClearRegistry();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine();
                Console.WriteLine("Press any keys to exit.");
                Console.ReadKey();
                Environment.Exit(1);
            }
        }

        private static void ClearRegistry()
        {
            var licensing = Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Office\16.0\Common\Licensing",
                true);
            // The null check covers a missing Licensing key, and false stops an exception when
            // LicensingNext is absent.
            licensing?.DeleteSubKeyTree("LicensingNext", false);
        }
    }

    internal class SPPlatform
    {
        private static ManagementObjectCollection Query(string select, string where)
        {
            var searcher = new ManagementObjectSearcher("root\\CIMV2",
                $"SELECT {select} FROM SoftwareLicensingProduct WHERE ({where})");
            return searcher.Get();
        }

        public static void UninstallAllProductKey()
        {
            // PartialProductKey <> NULL limits the loop to products that have a key installed.
            foreach (var product in Query("*", "ApplicationId='0ff1ce15-a989-479d-af46-f275c6370663' AND PartialProductKey <> NULL").Cast<ManagementObject>())
            {
                product.InvokeMethod("UninstallProductKey", Array.Empty<object>());
            }
        }
    }
}
