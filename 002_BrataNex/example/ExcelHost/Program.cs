// One short example that plays Excel's part for the add-in: it opens a workbook in the Excel
// stand-in, loads the add-in through ThisAddIn, then presses each ribbon control named on its
// command line by calling the callback that the ribbon XML names for it.
using System;
using System.Linq;
using System.Xml.Linq;
using BrataNex;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    /// <summary>
    /// Builds the same workbook as the add-in's tests. Sheet Feuil1 has a pivot table at A3, fed by
    /// Cube Ventes, with Année and Région on rows and the data field Valeurs on columns. A second
    /// connection, Cube Stocks, sits beside it, and AxesSlicers!A2 holds oui; A3 is the active
    /// cell. Control and Ribbon are the least the callbacks take, and Control carries the pressed
    /// id. ThisAddIn is created before any callback, since its constructor registers it in Globals.
    /// An id absent from the XML makes First throw, and call finds only public methods by name.
    /// Finally it prints both axes, every connection (marked when refreshed) and AxesSlicers!A2.
    /// </summary>
    class Control : IRibbonControl
    {
        public string Id { get; set; }
    }

    class Ribbon : IRibbonUI
    {
    }

    class Program
    {
        static void Main(string[] args)
        {
            Application app = new Application();
            Workbook workbook = new Workbook();
            Worksheet sheet = workbook.addSheet("Feuil1");
            PivotTable table = new PivotTable(workbook.Connections.add("Cube Ventes"));
            workbook.Connections.add("Cube Stocks");
            table.addField("Année", XlPivotFieldOrientation.xlRowField);
            table.addField("Région", XlPivotFieldOrientation.xlRowField);
            table.DataPivotField = table.addField("Valeurs", XlPivotFieldOrientation.xlColumnField);
            sheet.addPivotTable(table, "A3");
            workbook.addSheet("AxesSlicers").Range["A2"].Value2 = "oui";
            app.ActiveWorkbook = workbook;
            app.ActiveCell = sheet.Range["A3"];

            IRibbonExtensibility ribbon = new ThisAddIn(app).CreateRibbonExtensibilityObject();
            XDocument ui = XDocument.Parse(ribbon.GetCustomUI("Microsoft.Excel.Workbook"));
            call(ribbon, (string)ui.Root.Attribute("onLoad"), new Ribbon());
            foreach (string id in args)
            {
                XElement control = ui.Descendants().First(searched => (string)searched.Attribute("id") == id);
                call(ribbon, (string)control.Attribute("onAction"), new Control { Id = id });
            }

            Console.WriteLine("Lignes : " + captions((PivotFields)table.RowFields(Type.Missing)));
            Console.WriteLine("Colonnes : " + captions((PivotFields)table.ColumnFields(Type.Missing)));
            Console.WriteLine("Connexions : " + string.Join(", ", Enumerable.Range(1, workbook.Connections.Count)
                .Select(i => workbook.Connections.Item(i)).Select(c => c.Name + (c.Refreshed ? " (actualisée)" : ""))));
            Console.WriteLine("AxesSlicers!A2 : " + ((Worksheet)app.Sheets["AxesSlicers"]).Range["A2"].Value2);
        }

        static string captions(PivotFields fields)
        {
            return string.Join(", ", Enumerable.Range(1, fields.Count).Select(i => ((PivotField)fields.Item(i)).Caption));
        }

        static void call(object ribbon, string callback, object argument)
        {
            ribbon.GetType().GetMethod(callback).Invoke(ribbon, new[] { argument });
        }
    }
}
