using Excel = Microsoft.Office.Interop.Excel;

namespace BrataNex
{
    /// <summary>
    /// The add-in's start: Excel creates it with its Application, which every ribbon callback reads
    /// as Globals.ThisAddIn.Application.
    /// </summary>
    public class ThisAddIn
    {
        internal Excel.Application Application;

        public ThisAddIn(Excel.Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
        }

        public Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new RibbonJALNOMEX();
        }
    }
}
