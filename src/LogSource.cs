/*
 * Tags log entries with the add-in area that wrote them.
 */
using System.Windows.Forms;

namespace OutlookAddIn_VSTO
{
    public enum LogSource
    {
        EmailProperties,
        AnalyzerTaskpane,
        OtherModels,
        OutlookAPIFunctions
    };
}
