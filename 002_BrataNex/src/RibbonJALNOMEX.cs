/*
 * Supplies the COM callbacks for an Excel ribbon whose XML is read from an embedded resource, plus
 * button handlers that act on the host application taken from Globals.ThisAddIn. One handler
 * deletes every data connection of the active workbook and saves it as an Excel 97-2003 file.
 * Another swaps the non-data fields between the row and column axes of the pivot table under the
 * active cell. The two refresh handlers run a built-in command-bar button, first saving the
 * "oui"/"non" flag in cell A2 of the AxesSlicers sheet, then setting it to "non", then putting it
 * back through the two private helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace BrataNex
{
     /// <summary>
     /// Office reaches the ribbon object and its callbacks through COM, so the class has to be
     /// visible to COM.
     /// </summary>
     [ComVisible(true)]
    public class RibbonJALNOMEX : IRibbonExtensibility
    {
        /// <summary>
        /// Each ID is passed as the Id argument of CommandBars.FindControl, which finds the
        /// built-in button whose Execute the refresh handlers call.
        /// </summary>
        private const int idRefreshData = 459;
        private const int idRefreshDataAll = 1952;
        /// <summary>
        /// Set by Ribbon_Load when Office loads the ribbon.
        /// </summary>
        private Microsoft.Office.Core.IRibbonUI ribbon;

        public RibbonJALNOMEX()
        {
        }       
      
        #region Implémentation de IRibbonExtensibility

        /// <summary>
        /// The ribbonID argument is ignored, so every ribbon gets the same XML, or null if no
        /// embedded resource has that name.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            return GetResourceText("BrataNex.RibbonJALNOMEX.xml");
        }

        #endregion

        #region Rappels du Ruban

        public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;
        }

        /// <summary>
        /// Nothing is deleted or saved when the dialog is cancelled; only the dialog is disposed.
        /// </summary>
        public void exportEmptyCube(Microsoft.Office.Core.IRibbonControl control)  // Action boutton
        {

            bool oldSaveFormat = true;
            string fileName = @"c:\test.xls";

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "Fichier Excel 97-2003|*.xls";
            saveFileDialog1.Title = "Export sans cube";
            saveFileDialog1.ShowDialog();

           

            // FileName stays empty when the user cancels the dialog.
            if (saveFileDialog1.FileName != "")
            {
                fileName = saveFileDialog1.FileName;
           
            Microsoft.Office.Interop.Excel.Application app =
                                                    Globals.ThisAddIn.Application;

            int nbConnections = app.ActiveWorkbook.Connections.Count;
            // Connections is 1-based, and deleting an item shifts the ones after it, so the loop
            // counts down; with 3 connections it deletes items 3, 2, then 1.
            for (int i = nbConnections; i > 0; i--)
            {
                app.ActiveWorkbook.Connections.Item(i).Delete();
            }

            bool displayAlertsOld=app.DisplayAlerts;
            // Alerts are turned off so the format-loss and overwrite prompts do not block SaveAs;
            // the old value is put back afterwards, even if SaveAs throws.
            app.DisplayAlerts=false;
            try {
                // Because oldSaveFormat is true, the file is written as xlExcel8, the format the
                // dialog filter offers.
                app.ActiveWorkbook.SaveAs(fileName, oldSaveFormat ? XlFileFormat.xlExcel8 : Type.Missing, Type.Missing, 
                    Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            } finally {
                app.DisplayAlerts = displayAlertsOld;
            }

            // Reached only when SaveAs returns; an exception from SaveAs propagates after alerts
            // are restored, so no message is shown.
            MessageBox.Show("L'export de votre fichier sans cube s'est terminé correctement");
        }
            saveFileDialog1.Dispose();
        }
        

        /// <summary>
        /// Swaps the pivot table's row and column fields by matching them against CubeFields by
        /// name. For example, with rows Country and Values and columns Year, Year becomes a row
        /// field, Country a column field, and the data field moves to the column axis.
        /// </summary>
        public void invertColumnRow(Microsoft.Office.Core.IRibbonControl control)  // Action on button
        {

            Microsoft.Office.Interop.Excel.Application app =
                        Globals.ThisAddIn.Application;
            PivotTable pivotTable = null;
            try {
                // Reading PivotTable throws a COMException when the active cell is outside any
                // pivot table, so the method stops after the message.
                pivotTable = app.ActiveCell.PivotTable;
            } catch (System.Runtime.InteropServices.COMException cE) {
                MessageBox.Show("Vous devez selectionner un tableau croisé dynamique pour utiliser la transposition d'indicateur");
                System.Console.Out.WriteLine(cE.Message);
                return;
            }
            PivotFields axisPivotFields = (PivotFields)pivotTable.RowFields(Missing.Value);
            // Stays -1 when neither axis holds a non-data field, and then no cube field is moved;
            // only whether it is at least 0 is tested later.
            int arrayDestination = -1;
            int nbItemList = axisPivotFields.Count;
            List<String> columnDestination = new List<String>();
            List<String> rowDestination = new List<String>();
            List<String> slicerDestination = new List<String>();

            // Recuperation de la position de l'axe de distribution
            PivotField dataField = null;
            bool mustMoveDataField = false;
            for (int i = 1; i <= nbItemList; i++) {
                PivotField pivotField = (PivotField)axisPivotFields.Item(i);
                // The data pseudo-field is recognised by its caption, in French or English; it is
                // not moved by name but through DataPivotField below.
                if (!pivotField.Caption.Equals("Valeurs") && !pivotField.Caption.Equals("Values")) {
                    arrayDestination = 0;
                    // Names from the row axis go to the column list, so the swap happens when the
                    // lists are applied.
                    columnDestination.Add(pivotField.CubeField.Name);
                } else {
                    if (pivotField.Caption.Equals("Valeurs") || pivotField.Caption.Equals("Values")) {
                        dataField = pivotField;
                        mustMoveDataField = true;
                    }
                }
            }


            axisPivotFields = (PivotFields)pivotTable.ColumnFields(Missing.Value);
            nbItemList = axisPivotFields.Count;

            for (int i = 1; i <= nbItemList; i++)

            {
                PivotField pivotField = (PivotField)axisPivotFields.Item(i);
                if (!pivotField.Caption.Equals("Valeurs") && !pivotField.Caption.Equals("Values")) {
                    arrayDestination = 1;
                    // Names from the column axis go to the row list.
                    rowDestination.Add(pivotField.CubeField.Name);
                } else {
                    if (pivotField.Caption.Equals("Valeurs") || pivotField.Caption.Equals("Values")) {
                        dataField = pivotField;
                        mustMoveDataField = true;
                    }
                }

            }


            try {

                if (mustMoveDataField) {
                    // Flips the data field to the other axis; a failure here is only logged, and
                    // the field moves still run.
                    pivotTable.DataPivotField.Orientation = pivotTable.DataPivotField.Orientation == XlPivotFieldOrientation.xlRowField ?
                        XlPivotFieldOrientation.xlColumnField : XlPivotFieldOrientation.xlRowField;
                }
            } catch (Exception e) {
                System.Console.Out.WriteLine(e.Message);
            }


            try {
                if (arrayDestination >= 0) {
                    foreach (String fieldName in rowDestination) {
                        // CubeFields is 1-based and is scanned in full for each name, so every
                        // cube field with a matching name is reoriented.
                        for (int i = 1; i <= pivotTable.CubeFields.Count; i++) {
                            if (pivotTable.CubeFields[i].Name.Equals(fieldName)) {
                                pivotTable.CubeFields[i].Orientation = XlPivotFieldOrientation.xlRowField;
                            }
                        }
                    }
                    foreach (String fieldName in columnDestination) {
                        for (int i = 1; i <= pivotTable.CubeFields.Count; i++) {
                            if (pivotTable.CubeFields[i].Name.Equals(fieldName)) {
                                pivotTable.CubeFields[i].Orientation = XlPivotFieldOrientation.xlColumnField;
                            }
                        }
                    }
                    // If the data field's caption was on an axis, the counts are read after all
                    // the moves, so the new Position is the last slot, e.g. 2 when the column axis
                    // now holds two fields.
                    if (mustMoveDataField) {
                        // Puts the data field last on its new axis, using the field count of that
                        // axis. The DataPivotField orientation was already flipped above.
                        dataField.Position = pivotTable.DataPivotField.Orientation == XlPivotFieldOrientation.xlRowField ?
                            ((PivotFields)pivotTable.RowFields(Missing.Value)).Count : ((PivotFields)pivotTable.ColumnFields(Missing.Value)).Count;
                    }
                }
            } catch (Exception e) {
                // Moves done before the failure stay in place; the user sees a single generic
                // message.
                MessageBox.Show("Erreur d'exécution de la transposition");
                System.Console.Out.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Writes "oui" when etat is true and "non" otherwise into A2 of the AxesSlicers sheet;
        /// when the workbook has no such sheet, the indexer throws and the error is only logged.
        /// </summary>
        void modeAxeSlicers(Microsoft.Office.Interop.Excel.Application app, bool etat)
        {

            try {
                
                    Worksheet ws = (Worksheet)app.Sheets["AxesSlicers"];
                    if (ws.Name.ToLower().Equals("axesslicers")) {
                        ws.Range["A2"].Value2 = etat ? "oui" : "non";
                    }
                
            } catch (System.Exception e) {
           
                if (e.Message != null) {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns true only when A2 reads "oui" in any letter case. A missing sheet or an empty A2
        /// throws inside the try, so the result stays false.
        /// </summary>
        bool getAxeSlicersState(Microsoft.Office.Interop.Excel.Application app)
        {
            bool result = false;
            try
            {
                
                    Worksheet ws = (Worksheet)app.Sheets["AxesSlicers"];
                    if (ws.Name.ToLower().Equals("axesslicers"))
                    {
                        result=ws.Range["A2"].Value2.ToString().ToLower().Equals("oui") ;
                    }
            }
            catch (System.Exception e)
            {

                if (e.Message != null)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return result;
        }


        /// <summary>
        /// Works like refresh, but executes the control found with idRefreshDataAll.
        /// </summary>
        public void refreshAll(Microsoft.Office.Core.IRibbonControl control)  // Action on button
        {

   
            Microsoft.Office.Interop.Excel.Application app =
                        Globals.ThisAddIn.Application;

            // The flag is saved, cleared during the built-in refresh, and then put back, even if
            // Execute throws.
            bool etat = getAxeSlicersState(app);
            try {
                modeAxeSlicers(app, false);
                // FindControl returns null when no such control exists, so Execute throws; this is
                // logged, and the finally block still restores the flag.
                app.CommandBars.FindControl(MsoControlType.msoControlButton, idRefreshDataAll, Type.Missing, Type.Missing).Execute();

                
            } catch (System.Exception e) {
                System.Console.Out.WriteLine(e.Message);
            } finally {
                modeAxeSlicers(app, etat);
            }
        }

        /// <summary>
        /// The saved flag is put back in finally, even when finding or executing the control fails.
        /// </summary>
        public void refresh(Microsoft.Office.Core.IRibbonControl control)  // Action on button
        {


            Microsoft.Office.Interop.Excel.Application app =
                        Globals.ThisAddIn.Application;

            bool etat = getAxeSlicersState(app);
            try {
                modeAxeSlicers(app, false);
                app.CommandBars.FindControl(MsoControlType.msoControlButton, idRefreshData, Type.Missing, Type.Missing).Execute();

            } catch (System.Exception e) {
                System.Console.Out.WriteLine(e.Message);
            } finally {
                modeAxeSlicers(app, etat);
            }


        }

        /// <summary>
        /// A new Bitmap copy is built for each call; both refresh-all IDs share one image, and any
        /// other control ID gets null.
        /// </summary>
        public System.Drawing.Bitmap GetImage(Microsoft.Office.Core.IRibbonControl control) {
            switch (control.Id) {
                case "splitButtonRefresh":
                    return new System.Drawing.Bitmap(global::BrataNex.Properties.Resources.refresh_all);
                case "splitButtonMenuRefreshAll":
                    return new System.Drawing.Bitmap(global::BrataNex.Properties.Resources.refresh_all);
                case "splitButtonMenuRefresh":
                   return new System.Drawing.Bitmap(global::BrataNex.Properties.Resources.refresh);
                default:
                    break;
            }
            return null;
        }
        #endregion

        #region Assistants

        /// <summary>
        /// Manifest resource names carry the default namespace, as in
        /// "BrataNex.RibbonJALNOMEX.xml"; the comparison ignores case, and the first match is read
        /// whole.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
                Assembly asm = Assembly.GetExecutingAssembly();
                string[] resourceNames = asm.GetManifestResourceNames();
                for (int i = 0; i < resourceNames.Length; ++i)
                {
                    if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                        {
                            if (resourceReader != null)
                            {
                                return resourceReader.ReadToEnd();
                            }
                        }
                    }
                }
            // Reached when no embedded resource matches the requested name.
            return null;
        }

        #endregion
    }
}
