/*
 * Registers two Office add-ins in the current user's VSTO trust inclusion list when the installer
 * runs, and removes them on uninstall. Install and Uninstall call the base installer first, then
 * loop over indices 0 and 1. Each index picks a registry path for the add-in's manifest location
 * and, on install, an RSA public key. getPathAddin and getKey must use the same index for a
 * matching location and key.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.IO;
using Microsoft.VisualStudio.Tools.Office.Runtime.Security;
using Microsoft.Win32;

namespace JALNOMEXSecurityManager
{
    /// <summary>
    /// RunInstaller(true) lets installer tooling find and run this class during setup.
    /// </summary>
    [RunInstaller(true)]
	public class InstallerSecurity:Installer
	{
		#region Member
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		#region Public Methods

		/// <summary>
		/// Returns the manifest path of the add-in for the given index, or an empty string if
		/// reading the registry fails.
		/// </summary>
		private string getPathAddin(int type)
		{
            string Path = "";
            try
            {
                 
                string RegComplement = "";
                RegistryKey rk = Registry.CurrentUser;
               
                    switch (type)
                    {
                        case 0:
                            RegComplement = @"SOFTWARE\Microsoft\Office\Excel\Addins\BrataNex";
                            break;
                        case 1:
                            RegComplement = @"Software\Microsoft\Office\Excel\Addins\Microsoft.AnalysisServices.Modeler.FieldList";
                            break;
                    }
                    // If the subkey is missing, OpenSubKey returns null, so the next line throws
                    // and the catch block leaves Path empty.
                    using (rk = rk.OpenSubKey(RegComplement))
                    {
                        Path = rk.GetValue("Manifest").ToString().Split('|')[0];
                    }

                }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    Console.WriteLine(ex.Message);
                }
                Console.WriteLine(ex.StackTrace);
                Console.WriteLine("Impossible de récuperer le chemin du vsto");
            }
            return Path;
		}

		/// <summary>
		/// Returns the RSA public key XML that goes with the add-in at the same index; any index
		/// other than 0 or 1 gives an empty string.
		/// </summary>
		private string getKey(int type)
		{
			string Key = "";
            switch (type)
            {
                case 0:
                    Key = "<RSAKeyValue><Modulus>xIoTv1zwufs4VcGmvNcU22hzX5sjMcLFk8LhO5Jbg2vlH81JByvUlXZkZNUiD+V7yca4jEmVp4Z2AXsyGA9HR0zab1arLk740gdwG/hhoRcFlo10bCSdqYc0DJpYXvvWMgQdX4ruG49xburTPHZTNR7rZp4R84ALq6+pxoUe3Ak=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    break;
                case 1:
                    Key = "<RSAKeyValue><Modulus>zYGWOK5covLB397Qq5WN1jydH4vDXYYuXfCxcvWrrIhqtdqxInsLyMilS5FeIhPp+fUjnbX0bnau7+6kPMfEwFlcP6uzczMmpmKBYXmhYvRuiJXQbt3Hn9KkURF2YbpwimWhlhaJp12B0ERm5dtWnkDK/Nx2JC5EMADl1n17lRHVWB2j6E8LyYjcotZTmWzKY8qZapqSXkxNEegv01tbXl9So3MtpbuERQ2MGRV2ywjamqZwFehN7Gn9XbJrj+0pUTc4i8ZGSRWUUJiw9Gik194JcWd0nneMHYVrl+rnX0XM4OZxDdFjAJN7MZiOC7QTvbPQ7vHfIe6pYGHuN0M9ww==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    break;
            }
            return Key;
		}

		public void installSecurity()
		{
            // Index i pairs getKey(i) with getPathAddin(i) so each manifest location is trusted
            // with its own key.
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    string Key = getKey(i);
                    string Path = getPathAddin(i);
                    // An empty path makes the Uri constructor throw, and the outer catch handles
                    // it.
                    Uri uri = new Uri(Path);
                    try
                    {
                        AddInSecurityEntry fullTrustEntry = new AddInSecurityEntry(uri, Key);
                        UserInclusionList.Add(fullTrustEntry);
                    }
                    catch (ArgumentNullException ex)
                    {
                        Console.WriteLine("Exception: " + ex.Message);
                    }

                }
                catch (Exception e)
                {
                    // After printing the error, this waits for a line of console input before
                    // moving on to the next add-in.
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                    Console.ReadLine();
                }



            }
		}

		public void unInstallSecurity()
        {
            for (int i = 0; i < 2; i++)
            {
                string Path = getPathAddin(i);
                // A missing registry entry gives an empty path, so that add-in is skipped instead
                // of building an invalid Uri.
                if (string.IsNullOrEmpty(Path))
                {
                    continue;
                }
                Uri uri = new Uri(Path);
                try
                {
                    // Removes the inclusion entry by location only, so no key is needed.
                    UserInclusionList.Remove(uri);
                }
                catch (ArgumentNullException ex)
                {
                    Console.WriteLine("Exception: " + ex.Message);
                }
            }
		}
		#endregion
		#region Public Methods

		public override void Install(IDictionary stateSaver)
		{
			// The base installer runs before the trust entries are added.
			base.Install(stateSaver);
			installSecurity();
		}

		public override void Uninstall(IDictionary savedState)
		{
			// The base uninstall runs before the trust entries are removed.
			base.Uninstall(savedState);
			unInstallSecurity();
		}

		#endregion
		public InstallerSecurity()
		{
			InitializeComponent();

		}
	}
}
