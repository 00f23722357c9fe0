/*
 * Keeps the Outlook task panes in step with the current selection and wraps newly opened mail
 * inspectors. On each selection change, settings and safe senders are loaded once, and the load is
 * retried on the next change if it throws. Then, in a finally block so it runs even after a load
 * failure, the panes are updated. The summary pane is created once and reused, while the analyser
 * pane is rebuilt for each newly selected message. The stored EntryID of the last analysed item
 * stops repeated events for the same message from rebuilding the pane.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

using NLog;
using OutlookAddIn_VSTO.Literals;
using OutlookAddIn_VSTO.Models;
using OutlookAddIn_VSTO.Helpers;
using OutlookAddIn_VSTO.Controls;
using Microsoft.Office.Interop.Outlook;
using ListView = System.Windows.Forms.ListView;

namespace OutlookAddIn_VSTO
{
    public partial class ThisAddIn
    {
        private void ActiveExplorer_SelectionChange()
        {
            try
            {
                // SettingsLoaded is set only after both loads succeed. The catch below clears it,
                // so the next selection change tries again.
                if (!SettingsLoaded)
                {
                    OutlookAPIFunctions.GetAddInSettings();
                    OutlookAPIFunctions.GetSafeSenders();
                    // An empty display-name setting falls back to the built-in literal. The same
                    // name titles both panes.
                    taskPanesDisplayName = AddInSettings.Settings.displayName != "" ? AddInSettings.Settings.displayName : Literals.Literals.taskPaneDisplayName;
                    SettingsLoaded = true;
                    Logger.Info("Add-in settings loaded successfully");
                }
            }
            catch (System.Exception ex)
            {
                SettingsLoaded = false;
                Logger.Error("ThisAddIn.ActiveExplorer_SelectionChange Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
            finally
            {
                try
                {
                    selectedItem = OutlookHelperFunctions.GetCurrentItem();
                    // Comparing EntryIDs means that reselecting the same message does nothing, so
                    // its analyser pane keeps its state.
                    if (selectedItem != null && selectedItemEntryId != selectedItem.EntryID)
                    {
                        Logger.Info("Selected item: " + selectedItem.Subject);
                        //Add summary TaskPane
                        if (SummaryTaskPane != null && SummaryTaskPaneControl != null)
                        {
                            SummaryTaskPaneControl.UpdateSummaryForSelectedMessage("");
                        }
                        else
                        {
                            // The summary pane is created on first use and then kept; later
                            // messages only refresh its control.
                            SummaryTaskPaneControl = new SummaryTaskPane();
                            SummaryTaskPane = CustomTaskPanes.Add(SummaryTaskPaneControl, taskPanesDisplayName);
                            SummaryTaskPane.DockPosition = Microsoft.Office.Core.MsoCTPDockPosition.msoCTPDockPositionTop;
                            SummaryTaskPane.Height = 88;
                        }
                        //Add analyser TaskPane
                        if (AnalyserTaskPane != null)
                        {
                            // The previous analyser pane is removed before a fresh one is added,
                            // so at most one is shown.
                            CustomTaskPanes.Remove(AnalyserTaskPane);
                        }
                        AnalyserTaskPaneControl = new AnalyserTaskPane(taskPanesDisplayName);
                        AnalyserTaskPane = CustomTaskPanes.Add(AnalyserTaskPaneControl, taskPanesDisplayName);
                        AnalyserTaskPane.Width = 300;
                        AnalyserTaskPane.VisibleChanged += TaskPane_VisibleChanged;
                        // The id is stored last, so if building the panes throws, the old id
                        // remains and selecting this message again retries.
                        selectedItemEntryId = selectedItem.EntryID;
                    }
                    else if (selectedItem == null)
                    {
                        // With nothing selected, the analyser pane goes away and the summary shows
                        // a prompt instead. The stored entry id is dropped with it, so reselecting
                        // the same message builds the analyser pane again.
                        if (AnalyserTaskPane != null)
                        {
                            CustomTaskPanes.Remove(AnalyserTaskPane);
                        }
                        selectedItemEntryId = null;
                        if (SummaryTaskPane != null && SummaryTaskPaneControl != null)
                        {
                            SummaryTaskPaneControl.UpdateSummaryForSelectedMessage(Literals.Literals.chooseMailItemToAnalyse);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Pane errors are shown to the user as well as logged, whereas settings-load
                    // errors above are only logged.
                    MessageBox.Show(ex.Message + "\n" + Literals.Literals.innerExceptionText + (ex.InnerException != null ? ex.InnerException.Message : ""), AddInSettings.Settings.displayName != "" ? AddInSettings.Settings.displayName : Literals.Literals.taskPaneDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logger.Error("ThisAddIn.ActiveExplorer_SelectionChange Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
                }
            }
}
        private void Inspectors_NewInspector(Inspector Inspector)
        {
            // Only inspectors opened on a mail item get a wrapper, which is stored under that
            // Inspector.
            if (Inspector.CurrentItem is MailItem)
            {
                InspectorWrappers.Add(Inspector, new InspectorWrapper(Inspector));
            }
        }

        private void TaskPane_VisibleChanged(object sender, EventArgs e)
        {
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            // Note: Outlook no longer raises Shutdown on the add-in by default.
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            // Attaches the add-in's startup and shutdown handlers to its lifecycle events.
            this.Startup += ThisAddIn_Startup;
            this.Shutdown += ThisAddIn_Shutdown;
        }

        #endregion
    }
}
