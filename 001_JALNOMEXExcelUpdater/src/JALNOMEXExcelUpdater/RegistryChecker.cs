/*
 * Reports which of the requested Office versions have an Excel InstallRoot key under
 * HKEY_LOCAL_MACHINE, checking both the 32-bit and the 64-bit registry views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace JALNOMEXExcelUpdater
{
    class RegistryChecker
    {
        /// <summary>
        /// #VERSION# is replaced by each requested version; for example, 15.0 gives
        /// SOFTWARE\Microsoft\Office\15.0\Excel\InstallRoot.
        /// </summary>
        private static string ExcelInstallRootKey = @"SOFTWARE\Microsoft\Office\#VERSION#\Excel\InstallRoot";
        public static List<string> checkOfficeVersion(string[] versions)
        {
            List<string> versionsElected = new List<string>();

            // Null or empty input returns an empty list.
            if (versions != null && versions.Count() > 0)
            {
                foreach (string version in versions)
                {
                    RegistryView[] views = new RegistryView[] { RegistryView.Registry32, RegistryView.Registry64 };
                    foreach (RegistryView viewcurrent in views)
                    {
                        string keyPath = ExcelInstallRootKey.Replace("#VERSION#", version);
                        using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, viewcurrent))
                        using (RegistryKey subKey = baseKey.OpenSubKey(keyPath))
                        {
                            // A version found in both views is added once, and the result keeps
                            // the input order, so Program sees 14.0 before 15.0.
                            if (subKey != null && !versionsElected.Contains(version))
                            {
                                versionsElected.Add(version);
                            }
                        }
                    }
                }
            }
            return versionsElected;
        }
    }
}
