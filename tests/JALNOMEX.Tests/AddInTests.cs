/*
 * Tests RibbonJALNOMEX by calling its ribbon callbacks directly against the Office stubs, with
 * xdotool playing the user on an X display for the windows the callbacks open. Each test first
 * calls open, which gives the shared Application a fresh active workbook and cell, so results are
 * read through app.ActiveWorkbook or the returned table. answer starts a bash loop that acts on a
 * window once it appears. answered then requires that loop to finish successfully within ten
 * seconds, while transposeWithoutErrorBox requires that no such window appear.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using BrataNex;
using BrataNex.Gui;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;
using System.Windows.Forms;
using Xunit;

namespace JALNOMEX.Tests
{
    public class AddInTests
    {
        class Control : IRibbonControl
        {
            public string Id { get; set; }
        }

        // Excel runs one Application, and the add-in registers itself once in Globals.
        static readonly Application app = new Application();
        /// <summary>
        /// The cast lets tests call the callbacks as plain methods rather than by reflection.
        /// </summary>
        static readonly RibbonJALNOMEX ribbon = (RibbonJALNOMEX)new ThisAddIn(app).CreateRibbonExtensibilityObject();

        /// <summary>Opens a workbook whose pivot table, at A3, is fed by the first of two connections.</summary>
        static PivotTable open(string[] rows, string[] columns, bool withAxesSlicers = true)
        {
            Workbook workbook = new Workbook();
            Worksheet sheet = workbook.addSheet("Feuil1");
            PivotTable table = new PivotTable(workbook.Connections.add("Cube Ventes"));
            workbook.Connections.add("Cube Stocks");
            foreach (string name in rows.Concat(columns))
            {
                // A name found in both arrays goes to rows; fields are appended to their axis in
                // the order given, so rows Année, Région put Année at position 1.
                PivotField field = table.addField(name, rows.Contains(name) ? XlPivotFieldOrientation.xlRowField : XlPivotFieldOrientation.xlColumnField);
                // The field named Valeurs becomes the data field, whichever axis it is on.
                if (name == "Valeurs")
                {
                    table.DataPivotField = field;
                }
            }
            sheet.addPivotTable(table, "A3");
            // Without this sheet, app.Sheets["AxesSlicers"] throws a COMException in the stub.
            if (withAxesSlicers)
            {
                workbook.addSheet("AxesSlicers").Range["A2"].Value2 = "oui";
            }
            app.ActiveWorkbook = workbook;
            app.ActiveCell = sheet.Range["A3"];
            return table;
        }

        static string[] captions(object fields)
        {
            PivotFields pivotFields = (PivotFields)fields;
            return Enumerable.Range(1, pivotFields.Count).Select(i => ((PivotField)pivotFields.Item(i)).Caption).ToArray();
        }

        /// <summary>Waits, as a user would, for the window with that name, points at x, y in it, then does what follows.
        /// The search starts again when a window closes under it.</summary>
        static Process answer(string window, int x, int y, string then)
        {
            // xdotool search --sync waits for a visible window whose name matches the regular
            // expression, and mousemove acts relative to its first match (%1); if that chain
            // fails, the loop retries after 0.2 s, and then runs only after success.
            return Process.Start("bash", "-c \"until xdotool search --sync --onlyvisible --name '" + window + "' sleep 0.5 mousemove --window %1 " + x + " " + y + "; do sleep 0.2; done && " + then + "\"");
        }

        static void answered(Process user)
        {
            bool exited = user.WaitForExit(10000);
            if (!exited)
            {
                user.Kill();
            }
            // The && keeps ExitCode unread after a timeout, when the killed process may not have
            // exited yet and reading it could throw.
            Assert.True(exited && user.ExitCode == 0, "aucune fenêtre n'a été répondue");
        }

        [Fact]
        public void theRibbonNamesExistingCallbacksAndTheGroupsTheUpdaterShows()
        {
            XDocument ui = XDocument.Parse(ribbon.GetCustomUI("Microsoft.Excel.Workbook"));
            // Distinct keeps first occurrences, so the expected array follows the order in which
            // each callback first appears in the XML.
            string[] callbacks = ui.Descendants().Attributes().Where(a => new[] { "onLoad", "onAction", "getImage" }.Contains(a.Name.LocalName)).Select(a => a.Value).Distinct().ToArray();
            Assert.Equal(new[] { "Ribbon_Load", "refreshAll", "GetImage", "refresh", "invertColumnRow", "exportEmptyCube" }, callbacks);
            Assert.All(callbacks, callback => Assert.NotNull(typeof(RibbonJALNOMEX).GetMethod(callback)));
            XNamespace addin = "BrataNex";
            // Each idQ prefix is resolved through the root's xmlns declarations, so the check
            // holds whatever prefix the XML binds to BrataNex.
            Assert.Equal(new[] { addin + "BelveLinRibbonTab", addin + "JALNOMEXRefreshTable", addin + "JALNOMEXFunctionTable", addin + "JALNOMEXGrExport" },
                ui.Descendants().Select(element => ((string)element.Attribute("idQ"))?.Split(':')).Where(idQ => idQ != null)
                    .Select(idQ => ui.Root.GetNamespaceOfPrefix(idQ[0]) + idQ[1]));
        }

        [Fact]
        public void transposeSwapsRowsAndColumnsAndPutsTheDataFieldLast()
        {
            // Rows Année, Région with column Valeurs must become row Valeurs with columns Année,
            // Région; in the second case, Valeurs, last among the columns, stays last on the rows.
            PivotTable table = open(new[] { "Année", "Région" }, new[] { "Valeurs" });
            transposeWithoutErrorBox();
            Assert.Equal(new[] { "Valeurs" }, captions(table.RowFields(Type.Missing)));
            Assert.Equal(new[] { "Année", "Région" }, captions(table.ColumnFields(Type.Missing)));

            table = open(new[] { "Année" }, new[] { "Mois", "Valeurs" });
            transposeWithoutErrorBox();
            Assert.Equal(new[] { "Mois", "Valeurs" }, captions(table.RowFields(Type.Missing)));
            Assert.Equal(new[] { "Année" }, captions(table.ColumnFields(Type.Missing)));
        }

        static void transposeWithoutErrorBox()
        {
            Process user = answer("^OK$", 10, 10, "xdotool click 1");
            ribbon.invertColumnRow(new Control());
            // A window named OK within one second counts as an error box; otherwise the helper is
            // killed so it cannot click a box from a later test.
            bool boxShown = user.WaitForExit(1000);
            if (!boxShown)
            {
                user.Kill();
            }
            Assert.False(boxShown, "Erreur d'exécution de la transposition");
        }

        [Fact]
        public void transposeOutsideAPivotTableSaysSoAndMovesNothing()
        {
            PivotTable table = open(new[] { "Année" }, new[] { "Valeurs" });
            // Z99 holds no pivot table, so Range.PivotTable throws there; an OK box must appear
            // and the fields must stay put.
            app.ActiveCell = ((Worksheet)app.Sheets["Feuil1"]).Range["Z99"];
            Process user = answer("^OK$", 10, 10, "xdotool click 1");
            ribbon.invertColumnRow(new Control());
            answered(user);
            Assert.Equal(new[] { "Année" }, captions(table.RowFields(Type.Missing)));
        }

        [Fact]
        public void refreshRunsExcelsCommandsAndKeepsAxesSlicers()
        {
            open(new[] { "Année" }, new[] { "Valeurs" });
            ribbon.refresh(new Control());
            // Only connection 1, the one feeding the pivot table at A3, is refreshed.
            Assert.Equal(new[] { true, false }, new[] { 1, 2 }.Select(i => app.ActiveWorkbook.Connections.Item(i).Refreshed));
            Assert.Equal("oui", ((Worksheet)app.Sheets["AxesSlicers"]).Range["A2"].Value2);

            open(new[] { "Année" }, new[] { "Valeurs" }, false);
            ribbon.refreshAll(new Control());
            Assert.Equal(new[] { true, true }, new[] { 1, 2 }.Select(i => app.ActiveWorkbook.Connections.Item(i).Refreshed));
        }

        [Fact]
        public void exportSavesAnXlsWithoutConnections()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xls");
            open(new[] { "Année" }, new[] { "Valeurs" });
            // Both helpers start before the callback so they are already waiting when its windows
            // appear.
            Process user = answer("Export sans cube", 100, 10, "xdotool type --delay 20 '" + file + "' && sleep 0.5 && xdotool key Return");
            Process confirmation = answer("^OK$", 10, 10, "xdotool click 1");
            ribbon.exportEmptyCube(new Control());
            answered(user);
            answered(confirmation);
            // Feuil1 has no plain cells, the deleted connections write no line, and FileFormat
            // prints as its enum name.
            Assert.Equal(new[] { "format xlExcel8", "AxesSlicers!A2=oui" }, File.ReadAllLines(file));
            Assert.Equal(0, app.ActiveWorkbook.Connections.Count);
            Assert.True(app.DisplayAlerts);

            open(new[] { "Année" }, new[] { "Valeurs" });
            // Escape cancels the dialog, so no connection is deleted.
            user = answer("Export sans cube", 100, 10, "xdotool key Escape");
            ribbon.exportEmptyCube(new Control());
            answered(user);
            Assert.Equal(2, app.ActiveWorkbook.Connections.Count);

            // A folder that does not exist makes SaveAs fail; Excel's alerts still come back on.
            open(new[] { "Année" }, new[] { "Valeurs" });
            user = answer("Export sans cube", 100, 10, "xdotool type --delay 20 '" + Path.Combine(file + ".absent", "export.xls") + "' && sleep 0.5 && xdotool key Return");
            // WriteAllLines throws DirectoryNotFoundException, a subtype of IOException that
            // ThrowsAny accepts, and it leaves the callback uncaught.
            Assert.ThrowsAny<IOException>(() => ribbon.exportEmptyCube(new Control()));
            answered(user);
            Assert.True(app.DisplayAlerts);
        }

        [Fact]
        public void refreshButtonsHaveImages()
        {
            foreach (string id in new[] { "splitButtonRefresh", "splitButtonMenuRefreshAll", "splitButtonMenuRefresh" })
            {
                Assert.NotNull(ribbon.GetImage(new Control { Id = id }));
            }
            Assert.Null(ribbon.GetImage(new Control { Id = "buttonExportEmptyCube" }));
        }

        [Fact]
        public void theWaitWindowsBarAdvancesUntilTheUserClosesIt()
        {
            // A background thread keeps a hung window from holding the test process open, while
            // this thread polls every 100 ms for the visible Wait form.
            Thread loop = new Thread(() => new Doit().loop()) { IsBackground = true };
            loop.Start();
            Form wait = null;
            while (wait == null)
            {
                Thread.Sleep(100);
                wait = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == "Wait" && form.Visible);
            }
            // The bar is taken to be the form's first control, and it must move within 500 ms.
            ProgressBar bar = (ProgressBar)wait.Controls[0];
            int before = bar.Value;
            Thread.Sleep(500);
            Assert.True(bar.Value > before);
            // Close is marshalled by BeginInvoke to the thread that owns the form; loop then has
            // five seconds to return.
            wait.BeginInvoke(new System.Action(wait.Close));
            Assert.True(loop.Join(5000), "la fenêtre d'attente ne se ferme pas");
        }
    }
}
