using Microsoft.Office.Tools;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn_VSTO
{
    /// <summary>
    /// Gives a read window its own analyzer pane, which analyses the window's mail once the page
    /// has loaded and is shown when the sender count is known; closing the window drops both.
    /// </summary>
    public class InspectorWrapper
    {
        private readonly Outlook.Inspector inspector;

        public CustomTaskPane InspectorAnalyserTaskPane { get; private set; }

        public InspectorWrapper(Outlook.Inspector Inspector)
        {
            inspector = Inspector;
            ((Outlook.InspectorEvents_10_Event)inspector).Close += Inspector_Close;

            AnalyzerTaskPane analyzerTaskPane = new AnalyzerTaskPane(Globals.ThisAddIn.TaskPanesDisplayName);
            analyzerTaskPane.WebBrowserAnalyserTaskPane.DocumentCompleted += (sender, e) => analyzerTaskPane.InitializeAddin(inspector.CurrentItem as Outlook.MailItem);
            InspectorAnalyserTaskPane = Globals.ThisAddIn.CustomTaskPanes.Add(analyzerTaskPane, Globals.ThisAddIn.TaskPanesDisplayName, inspector);
            InspectorAnalyserTaskPane.Width = 300;
            InspectorAnalyserTaskPane.Visible = false;
        }

        private void Inspector_Close()
        {
            Globals.ThisAddIn.CustomTaskPanes.Remove(InspectorAnalyserTaskPane);
            Globals.ThisAddIn.InspectorWrappers.Remove(inspector);
        }
    }
}
