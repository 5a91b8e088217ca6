/*
 * Runs InstallerSecurity against the current user's registry. An add-in key with a Manifest value
 * is written first, after which Install must trust exactly one public key for the manifest's
 * address and Uninstall must remove it. Console input and output are swapped so the installer's
 * prompt returns and its messages can be checked. The finally block puts the output back and
 * deletes what the test created.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using JALNOMEXSecurityManager;
using Microsoft.Win32;
using Xunit;

namespace JALNOMEX.Tests
{
    public class InstallerTests
    {
        const string addIn = @"SOFTWARE\Microsoft\Office\Excel\Addins\BrataNex";
        const string inclusion = @"Software\Microsoft\VSTO\Security\Inclusion";
        const string manifest = "file:///opt/jalnomex/BrataNex.vsto";

        /// <summary>The public keys trusted for the manifest's address.</summary>
        static string[] trustedKeys()
        {
            using (RegistryKey list = Registry.CurrentUser.OpenSubKey(inclusion))
            {
                // A missing Inclusion key yields no keys.
                return list == null ? new string[0] : list.GetSubKeyNames().Select(name => list.OpenSubKey(name))
                    .Where(entry => (string)entry.GetValue("Url") == manifest).Select(entry => (string)entry.GetValue("PublicKey")).ToArray();
            }
        }

        [Fact]
        public void installTrustsTheRegisteredAddInAndUninstallRemovesIt()
        {
            // The value carries a |vstolocal suffix, yet the trusted entry must hold the bare
            // address.
            Registry.CurrentUser.CreateSubKey(addIn).SetValue("Manifest", manifest + "|vstolocal");
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                // The user presses Enter once the add-in that is not registered has been reported.
                Console.SetIn(new StringReader(Environment.NewLine));
                Console.SetOut(output);
                InstallerSecurity installer = new InstallerSecurity();
                installer.Install(new Hashtable());
                Assert.Contains("Impossible de récuperer le chemin du vsto", output.ToString());
                Assert.StartsWith("<RSAKeyValue><Modulus>xIoT", Assert.Single(trustedKeys()));

                installer.Uninstall(new Hashtable());
                Assert.Empty(trustedKeys());
            }
            finally
            {
                Console.SetOut(console);
                Registry.CurrentUser.DeleteSubKeyTree(addIn, false);
                using (RegistryKey list = Registry.CurrentUser.OpenSubKey(inclusion))
                {
                    // The VSTO tree is deleted only when no inclusion entry is left, so entries
                    // that were already there survive.
                    if (list != null && list.SubKeyCount == 0)
                    {
                        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\VSTO");
                    }
                }
            }
        }
    }
}
