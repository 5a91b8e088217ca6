/*
 * Rewrites an Excel ribbon customization XML file (customUI in the Office 2009/07 namespace) so
 * that it holds one hidden add-in tab and one product tab built for the chosen Office mode.
 * Callers must run init first, because modeOffice and the PowerPivot namespace URI shape every
 * element built later. readData then loads the document into the shared file field and clears
 * canGoOn on unexpected read errors. createIfNeed writes a fresh document when none was loaded.
 * update fixes the prefix declarations on customUI, replaces the hidden tab and the
 * product-labelled elements with freshly built ones, and saves. remove deletes them and saves, and
 * every write goes back to pathFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace JALNOMEXExcelUpdater
{
    class Modificateur
    {
        /// <summary>
        /// Holds the loaded or built document; it stays null after a missing file, which is how
        /// createIfNeed knows it must build one.
        /// </summary>
        private XDocument file;
        private string pathFile;
        /// <summary>
        /// Set by init and read by createGroup and createTheTab; the value 0 or 1 picks which
        /// controls and attributes are emitted.
        /// </summary>
        private int modeOffice;

        private XNamespace mso = "http://schemas.microsoft.com/office/2009/07/customui";
        /// <summary>
        /// This URI is bound to the MSPowerPivot prefix; init replaces it in mode 1, so init must
        /// run before any element is built.
        /// </summary>
        private XNamespace nsMSPP = "Microsoft.AnalysisServices.Modeler.FieldList";
        private XNamespace nsAddin = "BrataNex";
        private string nameProduct = "Sage Edition Pilotée";
        private Random rd = new Random();
        /// <summary>
        /// readData sets this to false on read failures other than a missing file, and the caller
        /// checks it before anything is written.
        /// </summary>
        public bool canGoOn = true;

        public void init(int mode)
        {
            modeOffice = mode;
            if (modeOffice == 1)
            {
                nsMSPP = "PowerPivotExcelClientAddIn.NativeEntry.1";
            }
        }

        /// <summary>
        /// A missing file is only reported: canGoOn stays true and file stays null, so createIfNeed
        /// later builds a new document at the same path. Any other exception sets canGoOn to false.
        /// </summary>
        public void readData(string file)
        {
            pathFile = file;
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are refused and no resolver is set, so loading cannot pull in external
                // entities.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(file, settings))
                {
                    this.file = XDocument.Load(reader);
                }
            }
            catch (FileNotFoundException ex)
            {
                if (ex.Message != null)
                {
                    Console.WriteLine("Impossible de lire le fichier " + file);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    Console.WriteLine("Impossible d'accèder au fichier par le chemin donné");
                }
                canGoOn = false;
            }
        }

        /// <summary>
        /// Scales NextDouble to the range 0–10000 inclusive and rounds with Convert.ToInt32, which
        /// rounds halves to even; for example, 0.12345 gives 1234.5, which becomes 1234.
        /// </summary>
        private int randomId()
        {
            double value = rd.NextDouble() * 10000d;
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Hides a group that references an existing qualified group by setting visible to false.
        /// </summary>
        private XElement createGroupWithIdQAndHide(string id)
        {
            XElement group = createGroup(true, id, true);
            group.SetAttributeValue("visible", "false");
            return group;
        }

        private XElement createGroup(bool isIdQ, string id)
        {
            return createGroup(isIdQ, id, true);
        }

        /// <summary>
        /// isIdQ chooses between referencing an existing qualified group (idQ) and defining a new
        /// one (id). autoScale is written only in mode 0.
        /// </summary>
        private XElement createGroup(bool isIdQ, string id, bool autoScale)
        {
            XElement group = new XElement(mso + "group");
            group.SetAttributeValue(isIdQ ? "idQ" : "id", id);
            if (modeOffice == 0)
            {
                group.SetAttributeValue("autoScale", autoScale ? "true" : "false");
            }
            return group;
        }

        private XElement createControlIdQ(string id)
        {
            XElement control = new XElement(mso + "control");
            control.SetAttributeValue("idQ", id);
            return control;
        }

        /// <summary>
        /// The tab id is random, so each rebuild gives the tab a new id; update and remove
        /// therefore find the old tab by its label, not by its id.
        /// </summary>
        private XElement createTheTab()
        {
            XElement tab = new XElement(mso + "tab");
            tab.SetAttributeValue("label", nameProduct);
            tab.SetAttributeValue("id", randomId());

            XElement groupApplication = null;
            // Mode 0 builds a labelled group that holds the data-model button. Mode 1 reuses the
            // PowerPivot application group by idQ.
            if (modeOffice == 0)
            {
                groupApplication = createGroup(false, randomId().ToString());
                groupApplication.SetAttributeValue("label", "Paramétrer");
                groupApplication.Add(createControlIdQ("MSPowerPivot:btnDataModel"));
            }
            else if (modeOffice == 1)
            {
                groupApplication = createGroup(true, "MSPowerPivot:groupApplication");
            }
            tab.Add(groupApplication);

            if (modeOffice == 0)
            {
                XElement groupInsert = createGroup(false, randomId().ToString());
                groupInsert.SetAttributeValue("label", "Insérer");
                // This overwrites the id that createGroup already set from an earlier randomId
                // call.
                groupInsert.SetAttributeValue("id", randomId());
                XElement pivotTable = new XElement(mso + "control");
                pivotTable.SetAttributeValue("idQ", "MSPowerPivot:splitButtonPivotTable");
                groupInsert.Add(pivotTable);
                tab.Add(groupInsert);

                XElement groupMeasures = new XElement(mso + "group");
                groupMeasures.SetAttributeValue("idQ", "MSPowerPivot:grpMeasures");
                tab.Add(groupMeasures);
            }
            else if (modeOffice == 1)
            {
                XElement groupInsert = createGroup(false, randomId().ToString());
                groupInsert.SetAttributeValue("label", "Insérer");
                groupInsert.SetAttributeValue("id", randomId());
                // insertAfterQ places this group right after the reused application group.
                groupInsert.SetAttributeValue("insertAfterQ", "MSPowerPivot:groupApplication");
                XElement pivotTable = new XElement(mso + "control");
                pivotTable.SetAttributeValue("idQ", "mso:PivotTableInsert");
                groupInsert.Add(pivotTable);
                XElement pivotChart = new XElement(mso + "control");
                pivotChart.SetAttributeValue("idQ", "mso:PivotChartInsert");
                groupInsert.Add(pivotChart);
                XElement powerView = new XElement(mso + "control");
                powerView.SetAttributeValue("idQ", "mso:PowerViewInsert");
                groupInsert.Add(powerView);
                tab.Add(groupInsert);

                XElement groupCalculatedFields = createGroup(true, "MSPowerPivot:groupCalculatedFields");
                tab.Add(groupCalculatedFields);

                XElement groupSort = createGroup(true, "mso:GroupPivotTableSort");
                groupSort.SetAttributeValue("insertAfterQ", "MSPowerPivot:groupCalculatedFields");
                tab.Add(groupSort);

                XElement groupAlignSlicers = createGroup(true, "MSPowerPivot:groupAlignSlicers");
                tab.Add(groupAlignSlicers);
            }

            XElement groupRefresh = new XElement(mso + "group");
            groupRefresh.SetAttributeValue("idQ", "BelveLin:JALNOMEXRefreshTable");
            if (modeOffice == 0)
            {
                groupRefresh.SetAttributeValue("autoScale", "true");
            }
            tab.Add(groupRefresh);

            XElement groupFunction = new XElement(mso + "group");
            groupFunction.SetAttributeValue("idQ", "BelveLin:JALNOMEXFunctionTable");
            // Unlike the neighbouring groups, this group gets autoScale in every mode.
            groupFunction.SetAttributeValue("autoScale", "true");
            tab.Add(groupFunction);

            XElement groupExport = new XElement(mso + "group");
            groupExport.SetAttributeValue("idQ", "BelveLin:JALNOMEXGrExport");
            if (modeOffice == 0)
            {
                groupExport.SetAttributeValue("autoScale", "true");
            }
            tab.Add(groupExport);

            XElement groupShowHide = new XElement(mso + "group");
            if (modeOffice == 0)
            {
                groupShowHide.SetAttributeValue("idQ", "MSPowerPivot:groupShowHide");
            }
            else if (modeOffice == 1)
            {
                groupShowHide.SetAttributeValue("idQ", "mso:GroupPivotTableShowHide");
                // In mode 1 the show/hide group is positioned after the add-in's export group.
                groupShowHide.SetAttributeValue("insertAfterQ", "BelveLin:JALNOMEXGrExport");
            }
            if (modeOffice == 0)
            {
                groupShowHide.SetAttributeValue("autoScale", "true");
            }
            tab.Add(groupShowHide);

            return tab;
        }

        public void createIfNeed()
        {
            createIfNeed(false);
        }

        /// <summary>
        /// force rebuilds even when a document was loaded; update passes true when the loaded file
        /// has no tabs element. The hidden tab is added before the product tab.
        /// </summary>
        public void createIfNeed(bool force)
        {
            if (file == null || force)
            {
                file = new XDocument();
                // Declares the mso prefix and then the two prefixes used by idQ values, so
                // qualified names in the tab resolve to the right URIs.
                XElement customUI = new XElement(mso + "customUI", new XAttribute(XNamespace.Xmlns + "mso", mso.NamespaceName));
                customUI.SetAttributeValue(XNamespace.Xmlns + "BelveLin", nsAddin);
                customUI.SetAttributeValue(XNamespace.Xmlns + "MSPowerPivot", nsMSPP);
                XElement ribbon = new XElement(mso + "ribbon");
                XElement tabs = new XElement(mso + "tabs");
                XElement hiddenTab = new XElement(mso + "tab");
                hiddenTab.SetAttributeValue("idQ", "BelveLin:BelveLinRibbonTab");
                hiddenTab.SetAttributeValue("visible", "false");
                tabs.Add(hiddenTab);
                tabs.Add(createTheTab());
                ribbon.Add(tabs);
                customUI.Add(ribbon);
                file.Add(customUI);
                // The save happens immediately, so a missing file is created on disk even when
                // remove runs next.
                file.Save(pathFile);
            }
        }

        /// <summary>
        /// Matching is by local name only, so the last tabs and customUI elements in document order
        /// are used, whatever their namespace.
        /// </summary>
        public void update()
        {
            XElement tabs = null;
            XElement customUI = null;
            foreach (XElement element in file.Descendants())
            {
                if (element.Name.LocalName.Equals("tabs"))
                {
                    tabs = element;
                }
                if (element.Name.LocalName.Equals("customUI"))
                {
                    customUI = element;
                }
            }

            if (customUI != null)
            {
                bool hasMSPP = false;
                bool hasAddin = false;
                XAttribute wrongMSPP = null;
                XAttribute wrongAddin = null;
                // Each attribute is classified by its value. A declaration of the add-in or
                // PowerPivot URI under the expected prefix counts as present; under any other
                // prefix it is recorded for removal, and only the last such declaration of each
                // URI is kept.
                foreach (XAttribute attribute in customUI.Attributes())
                {
                    if (attribute.Value.Equals(nsAddin.NamespaceName))
                    {
                        if (attribute.Name.LocalName.Equals("BelveLin"))
                        {
                            hasAddin = true;
                        }
                        else
                        {
                            wrongAddin = attribute;
                        }
                    }
                    else if (attribute.Value.Equals(nsMSPP.NamespaceName))
                    {
                        if (attribute.Name.LocalName.Equals("MSPowerPivot"))
                        {
                            hasMSPP = true;
                        }
                        else
                        {
                            wrongMSPP = attribute;
                        }
                    }
                }
                if (wrongAddin != null)
                {
                    wrongAddin.Remove();
                }
                if (wrongMSPP != null)
                {
                    wrongMSPP.Remove();
                }
                // Missing declarations are added after the misnamed ones are removed, so each URI
                // ends up declared under its expected prefix.
                if (!hasAddin)
                {
                    customUI.SetAttributeValue(XNamespace.Xmlns + "BelveLin", nsAddin);
                }
                if (!hasMSPP)
                {
                    customUI.SetAttributeValue(XNamespace.Xmlns + "MSPowerPivot", nsMSPP);
                }
            }

            if (tabs != null)
            {
                // Any element whose idQ contains BelveLinRibbonTab is dropped, so the hidden tab
                // is never duplicated across runs.
                IEnumerable<XElement> ribbonTabs = file.Descendants().Where(searched => searched.Attribute("idQ") != null && searched.Attribute("idQ").Value.Contains("BelveLinRibbonTab"));
                if (ribbonTabs.Count() > 0)
                {
                    ribbonTabs.Remove();
                }
                XElement hiddenTab = new XElement(mso + "tab");
                hiddenTab.SetAttributeValue("idQ", "BelveLin:BelveLinRibbonTab");
                hiddenTab.SetAttributeValue("visible", "false");
                tabs.Add(hiddenTab);

                // The query is lazy, so each Count and First call rescans the document. The loop
                // removes one match per pass until no element carries the product label.
                IEnumerable<XElement> productTabs = file.Descendants().Where(searched => (string)searched.Attribute("label") == nameProduct);
                while (productTabs.Count() > 0)
                {
                    productTabs.First().Remove();
                }
                tabs.Add(createTheTab());
                // Leaves customUI as the document's single top-level node, which drops any other
                // top-level nodes such as comments.
                file.ReplaceNodes(customUI);
                file.Save(pathFile);
                return;
            }
            // Reached only when no tabs element exists; the whole document is replaced by a newly
            // built one.
            createIfNeed(true);
        }

        /// <summary>
        /// Uses the same matching as update: an idQ containing the hidden-tab name, or the product
        /// label. Nothing is added back. The Remove extension snapshots the matches before
        /// detaching them.
        /// </summary>
        public void remove()
        {
            IEnumerable<XElement> ribbonTabs = file.Descendants().Where(searched => searched.Attribute("idQ") != null && searched.Attribute("idQ").Value.Contains("BelveLinRibbonTab"));
            if (ribbonTabs.Count() > 0)
            {
                ribbonTabs.Remove();
            }
            IEnumerable<XElement> productTabs = file.Descendants().Where(searched => (string)searched.Attribute("label") == nameProduct);
            if (productTabs.Count() > 0)
            {
                productTabs.Remove();
            }
            file.Save(pathFile);
        }
    }
}
