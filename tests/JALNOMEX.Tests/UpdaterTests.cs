/*
 * Tests the built JALNOMEXExcelUpdater.exe by running it under mono and reading the Excel.officeUI
 * file it writes. XDG_DATA_HOME points the user's data folder at dir, so the default file lands in
 * the test's own folder. MONO_IOMAP=all lets mono resolve paths case-insensitively and with
 * backslashes. tabs lists each ribbon tab by its qualified id or, lacking one, its label, and the
 * assertions compare them in document order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace JALNOMEX.Tests
{
    public class UpdaterTests
    {
        static readonly XNamespace mso = "http://schemas.microsoft.com/office/2009/07/customui";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>Runs the built updater as its user does, with the data folder of the user set to dir.</summary>
        string run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JALNOMEXExcelUpdater.exe");
            // Each argument is wrapped in double quotes so a path with spaces stays one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["XDG_DATA_HOME"] = dir;
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit so a full pipe cannot block the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        string[] tabs(string file)
        {
            return XDocument.Load(file).Descendants(mso + "tab").Select(t => (string)t.Attribute("idQ") ?? (string)t.Attribute("label")).ToArray();
        }

        [Fact]
        public void writesTheDefaultFileWhenNoArgumentIsGiven()
        {
            // With no argument, the updater writes under dir/Microsoft/Office, so that folder is
            // created first.
            Directory.CreateDirectory(Path.Combine(dir, "Microsoft", "Office"));
            Assert.Contains("Aucun fichier n'a été spécifié", run());
            Assert.Equal(new[] { "BelveLin:BelveLinRibbonTab", "Sage Edition Pilotée" }, tabs(Path.Combine(dir, "Microsoft", "Office", "Excel.officeUI")));
        }

        [Fact]
        public void replacesBothTabsKeepsOtherCustomizationsAndRebindsPrefixes()
        {
            string file = Path.Combine(dir, "Excel.officeUI");
            File.WriteAllText(file, "<mso:customUI xmlns:mso='http://schemas.microsoft.com/office/2009/07/customui' xmlns:BL='BrataNex' xmlns:PP='Microsoft.AnalysisServices.Modeler.FieldList'>"
                + "<mso:ribbon><mso:tabs><mso:tab id='perso' label='Perso'/><mso:tab idQ='BL:BelveLinRibbonTab' visible='false'/>"
                + "<mso:tab label='Sage Edition Pilotée' id='1'/></mso:tabs></mso:ribbon></mso:customUI>");
            // Running twice checks that the existing BelveLin and Sage tabs are replaced rather
            // than added again.
            run("/file", file, "/forceoffice2010");
            run("/file", file, "/forceoffice2010");

            // The user's own tab keeps its first place, ahead of the two replaced ones.
            Assert.Equal(new[] { "Perso", "BelveLin:BelveLinRibbonTab", "Sage Edition Pilotée" }, tabs(file));
            XElement customUI = XDocument.Load(file).Root;
            Assert.Equal("BrataNex", (string)customUI.Attribute(XNamespace.Xmlns + "BelveLin"));
            Assert.Equal("Microsoft.AnalysisServices.Modeler.FieldList", (string)customUI.Attribute(XNamespace.Xmlns + "MSPowerPivot"));
            // The old prefixes BL and PP are dropped in favour of BelveLin and MSPowerPivot.
            Assert.Null(customUI.Attribute(XNamespace.Xmlns + "BL"));
            Assert.Null(customUI.Attribute(XNamespace.Xmlns + "PP"));
        }

        [Fact]
        public void picksTheLayoutFromTheInstalledOffice()
        {
            string file = Path.Combine(dir, "Excel.officeUI");
            string root = @"SOFTWARE\Microsoft\Office\";
            try
            {
                // A 15.0 Excel InstallRoot key under HKLM selects the layout with the
                // PowerPivotExcelClientAddIn binding and insertAfterQ.
                Registry.LocalMachine.CreateSubKey(root + @"15.0\Excel\InstallRoot").Close();
                run("/file", file);
                Assert.Equal("PowerPivotExcelClientAddIn.NativeEntry.1", (string)XDocument.Load(file).Root.Attribute(XNamespace.Xmlns + "MSPowerPivot"));
                Assert.Contains("insertAfterQ", File.ReadAllText(file));

                // /forceoffice2010 takes precedence over the registry key.
                run("/file", file, "/forceoffice2010");
                Assert.Equal("Microsoft.AnalysisServices.Modeler.FieldList", (string)XDocument.Load(file).Root.Attribute(XNamespace.Xmlns + "MSPowerPivot"));
                Assert.DoesNotContain("insertAfterQ", File.ReadAllText(file));

                // With both 14.0 and 15.0 present, the insertAfterQ layout is still chosen.
                Registry.LocalMachine.CreateSubKey(root + @"14.0\Excel\InstallRoot").Close();
                run("/file", file);
                Assert.Contains("insertAfterQ", File.ReadAllText(file));
            }
            finally
            {
                // The false argument makes the deletion do nothing when the key is absent.
                Registry.LocalMachine.DeleteSubKeyTree(root + "15.0", false);
                Registry.LocalMachine.DeleteSubKeyTree(root + "14.0", false);
            }
        }

        [Fact]
        public void removeTakesBothTabsOut()
        {
            string file = Path.Combine(dir, "Excel.officeUI");
            run("/file", file);
            run("/remove", "/file", file);
            Assert.Empty(tabs(file));
        }

        [Fact]
        public void leavesAnUnreadableFileUntouched()
        {
            string file = Path.Combine(dir, "Excel.officeUI");
            // An unclosed tag: the updater must report it and leave the file byte for byte.
            File.WriteAllText(file, "<customUI");
            Assert.Contains("Impossible d'accèder au fichier", run("/file", file));
            Assert.Equal("<customUI", File.ReadAllText(file));
        }
    }
}
