// Stand-in for the VSTO runtime's trust list (Microsoft.VisualStudio.Tools.Office.Runtime.Security),
// which no registry serves: only what the installer calls. The trusted entries are kept for real
// in the current user's registry, one subkey an entry under Software\Microsoft\VSTO\Security\Inclusion
// holding its Url and PublicKey.
using System;
using Microsoft.Win32;

namespace Microsoft.VisualStudio.Tools.Office.Runtime.Security
{
    public class AddInSecurityEntry
    {
        public Uri Url { get; }
        public string PublicKey { get; }

        public AddInSecurityEntry(Uri manifestLocation, string publicKey)
        {
            Url = manifestLocation;
            PublicKey = publicKey;
        }
    }

    public static class UserInclusionList
    {
        private const string inclusionKey = @"Software\Microsoft\VSTO\Security\Inclusion";

        /// <summary>
        /// Trusts the entry, replacing any entry with the same address.
        /// </summary>
        public static void Add(AddInSecurityEntry entry)
        {
            Remove(entry.Url);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(inclusionKey + "\\" + Guid.NewGuid()))
            {
                key.SetValue("Url", entry.Url.ToString());
                key.SetValue("PublicKey", entry.PublicKey);
            }
        }

        public static void Remove(Uri url)
        {
            using (RegistryKey list = Registry.CurrentUser.OpenSubKey(inclusionKey, true))
            {
                foreach (string name in list == null ? new string[0] : list.GetSubKeyNames())
                {
                    using (RegistryKey entry = list.OpenSubKey(name))
                    {
                        if (url.ToString().Equals(entry.GetValue("Url")))
                        {
                            list.DeleteSubKeyTree(name);
                        }
                    }
                }
            }
        }
    }
}
