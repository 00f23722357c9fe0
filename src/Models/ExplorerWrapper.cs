/*
 * Tracks the mail item selected in one Outlook explorer and refreshes the add-in's analyzer and
 * summary panes when the selection changes. ActiveExplorer_SelectionChange makes this wrapper the
 * active one and compares the current entry id with the recorded one. For a new item it calls
 * AnalysisProcess, and when nothing is selected it clears the panes. AnalysisProcess starts one
 * analysis task at a time on the summary pane's thread. That task loads the item as an RDO or
 * legacy mail, reloads search scopes or global safe senders when the account changes, and then
 * resets the panes.
 */
using Outlook= Microsoft.Office.Interop.Outlook;
using OutlookAddIn_VSTO.Helpers;
using OutlookAddIn_VSTO.Literals;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using static OutlookAddIn_VSTO.Literals.Literals;

namespace OutlookAddIn_VSTO.Models
{
  public partial class ExplorerWrapper
  {
    #region Variables
    /// <summary>
    /// Read after GetCurrentItemAsLegacy for items whose account is empty; when both item
    /// properties are null, the selection handler treats it as no selection.
    /// </summary>
    public Outlook.MailItem CurrentItemAsLegacy { get; set; } = null;

    /// <summary>
    /// Read after GetCurrentItemAsRDO when CurrentEmailAccount is non-empty.
    /// </summary>
    public Redemption.RDOMail CurrentItemAsRDO { get; set; } = null;

    Outlook.Explorer explorer;
    
    public bool AreTaskPanesCreated { get; set; } = false;

    public bool AreRunOnceFunctionsTriggerred { get; set; } = false;

    /// <summary>
    /// Comma-separated list; if any entry lacks the current account text, the search scopes are
    /// rebuilt.
    /// </summary>
    public string AdvancedSearchScope { get; set; }

    /// <summary>
    /// Entry id of the last item handed to analysis; a different CurrentEmailEntryId marks a new
    /// selection.
    /// </summary>
    public string RecordedEmailEntryId { get; set; }

    /// <summary>
    /// Account whose search scopes or safe senders were last loaded, so they are reloaded only when
    /// the account changes.
    /// </summary>
    public string RecordedEmailAccount { get; set; }

    public string CurrentEmailEntryId { get; set; }

    /// <summary>
    /// An empty string sends the mail down the legacy item path; the tests compare with "", so null
    /// is not treated as empty.
    /// </summary>
    public string CurrentEmailAccount { get; set; }

    public string CurrentEmailAccountUserName { get; set; }

    public string CurrentItemType { get; set; }

    public AnalyzerTaskPane AnalyzerTaskPaneControl = null;
    public SummaryTaskPane SummaryTaskPaneControl = null;

    /// <summary>
    /// Set when a new entry id is recorded and cleared when a task starts; if a task is still
    /// running, AnalysisProcess returns and the flag stays set.
    /// </summary>
    bool isNewEmailReadyToAnalyze = false;

    /// <summary>
    /// Invoke is synchronous, so the task completes only when the UI work returns or throws, and
    /// IsCompleted gates the next start.
    /// </summary>
    Task analysisProcessTask = null;

    /// <summary>
    /// The first two selection events only raise this counter, from 0 to 1 and then to 2; from the
    /// third call on the handler does its work and the counter stays at 2.
    /// </summary>
    int selectionChangeCounter = 0;
    #endregion

    #region Functions
    public void ActiveExplorer_SelectionChange()
    { 
      // Set on every event, ignored ones included, so the add-in points at the wrapper that saw
      // the latest selection change.
      Globals.ThisAddIn.ActiveExplorerWrapper = this;
      if (selectionChangeCounter > 1)
      {
        // Events after the first two are dropped without any work until the add-in reports its
        // initialization done.
        if (Globals.ThisAddIn.IsInitializationDone)
        {
          try
          {
            // The entry id compared below is the one read after this call.
            OutlookHelperFunctions.GetSelectedItemAccountAndEntryID(); 

            string taskStatusMessage = "Completed: " + (analysisProcessTask != null ? analysisProcessTask.IsCompleted.ToString() : "not started") + " ";
            OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> ----------------------------");
            OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Task status 1 => " + taskStatusMessage);
            OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> ----------------------------");
             
            // When the id is unchanged, only the no-selection case below does anything.
            if (RecordedEmailEntryId != CurrentEmailEntryId)
            {
              isNewEmailReadyToAnalyze = true;
              RecordedEmailEntryId = CurrentEmailEntryId;
                          
              OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> ------ New item is selected ------");
              OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item id => " + CurrentEmailEntryId + ".");
              OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Recorded item id => "+ RecordedEmailEntryId + ".");

              // The id is recorded before analysis, so a repeated event for the same item does not
              // start it again.
              AnalysisProcess(); 
            }
            else
            {
              if (CurrentItemAsLegacy == null && CurrentItemAsRDO == null)
              {
                OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item is null or not selected any item. So AnalyzerTaskPane will be cleared and SummaryTaskPane message will be updated.");
                CurrentEmailEntryId = "";
                 
                // The analyzer pane must report ready before it is cleared, as on the analysis
                // path.
                if (AnalyzerTaskPane != null && AnalyzerTaskPaneControl != null && AnalyzerTaskPaneControl.IsAnalyzerTaskPaneReady)
                {
                  AnalyzerTaskPaneControl.ClearAnalyzerTaskPane();
                  AnalyzerTaskPaneControl.ShowInfoToUserOnTaskPane(Literals.Literals.chooseMailItemToAnalyze, Literals.Literals.infoAsHeader, false, true);
                }
                if (SummaryTaskPane != null && SummaryTaskPaneControl != null)
                {
                  SummaryTaskPaneControl.UpdateSummaryForSelectedMessage(Literals.Literals.chooseMailItemToAnalyze);
                }

                OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> AnalyzerTaskPane cleared and SummaryTaskPane message updated.");
              } 
            }
          }
          catch (Exception ex)
          {
            // The outer message and any inner message are logged and the exception is not
            // rethrown, so one failed event does not stop later ones.
            Globals.ThisAddIn.Logger.Error("ThisAddIn.ActiveExplorer_SelectionChange Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
          }
        }
      }
      else
      {
        selectionChangeCounter++;
      }
    }

    public void AnalysisProcess()
    { 
      if (isNewEmailReadyToAnalyze)
      {
        // A null or completed task allows a new start, and a faulted task counts as completed.
        if (analysisProcessTask == null || analysisProcessTask.IsCompleted)
        {
          isNewEmailReadyToAnalyze = false;
          // The analysis runs on the UI thread, which owns the panes, the Outlook objects and the
          // current account; the task keeps one analysis at a time. It takes the mail selected
          // when it begins, so a selection made while it waited to begin is done with.
          analysisProcessTask = Task.Factory.StartNew(() => SummaryTaskPaneControl.Invoke(new Action(() =>
          {
            isNewEmailReadyToAnalyze = false;
            // A known account loads the item as an RDO mail, otherwise as a legacy item; the
            // subject log reads whichever property was loaded.
            if (CurrentEmailAccount != "")
            {
              OutlookHelperFunctions.GetCurrentItemAsRDO();
              Globals.ThisAddIn.Logger.Info("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item => " + CurrentItemAsRDO.Subject + ".");
            }
            else
            {
              OutlookHelperFunctions.GetCurrentItemAsLegacy();
              Globals.ThisAddIn.Logger.Info("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item => " + CurrentItemAsLegacy.Subject + ".");
            }

            // The UI culture is set to the add-in language before any pane text is produced.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(Globals.ThisAddIn.CurrentLanguageID);
            OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> UI culture is changed.");

            OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item account is => " + CurrentEmailAccount);

            // Analysis goes ahead for a mail with an account, or for one without an account only
            // when archived mails are to be checked.
            if (CurrentEmailAccount != "" || (CurrentEmailAccount == "" && AddInSettings.Settings.checkArchivedEmails))
            {
              if (CurrentEmailAccount != "")
              {
                 // Example: scope "A-Inbox,A-Sent" with account "A", also recorded as "A", keeps
                 // the scopes. Scope "A-Inbox,B-Inbox" has an entry without "A", so the scopes are
                 // rebuilt.
                 if (RecordedEmailAccount != CurrentEmailAccount || AdvancedSearchScope.Split(',').Any(s => !s.Contains(CurrentEmailAccount)))
                {
                  OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Getting search scopes for user => " + CurrentEmailAccount);
                  OutlookHelperFunctions.CreateSearchScopes(CurrentEmailAccount);
                  OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Getting search scopes is completed.");
                  RecordedEmailAccount = CurrentEmailAccount;                     
                }
              }
              else
              {
                // Global safe senders are loaded only on the switch from an account to a mail
                // without one, not again for each such mail.
                if (CurrentEmailAccount == "" && RecordedEmailAccount != CurrentEmailAccount)
                {
                  RecordedEmailAccount = CurrentEmailAccount;
                  OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Getting safe senders globally...");

                  OutlookAPIFunctions.GetSafeSenders("");
                  
                  OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Safe senders are loaded");
                }
              }

              OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Newly selected item is ready to analyze!");

              // With the add-in enabled, the summary text is emptied and the analyzer pane is
              // cleared and reinitialized for the new item.
              if (!AddInSettings.Settings.isAddinDisabled)
              {
                if (SummaryTaskPane != null && SummaryTaskPaneControl != null)
                {
                  SummaryTaskPaneControl.UpdateSummaryForSelectedMessage("");
                  OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Summary task pane message is cleared.");
                }

                if (AnalyzerTaskPane != null && AnalyzerTaskPaneControl != null && AnalyzerTaskPaneControl.IsAnalyzerTaskPaneReady)
                {
                  AnalyzerTaskPaneControl.ClearAnalyzerTaskPane();
                  OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> AnalyzerTaskPane cleared.");
                  AnalyzerTaskPaneControl.InitializeAddin();
                  OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> AnalyzerTaskPane initialized.");
                }
              }
              else
              { 
                // When the add-in is disabled, both panes are hidden instead of refreshed.
                AnalyzerTaskPane.Visible = false;
                SummaryTaskPane.Visible = false;
              }

              OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item's analysis is done!");
            }
            else
            {
              OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item is not analyzed. So AnalyzerTaskPane will be cleared and SummaryTaskPane message will be updated.");
              // A non-empty message from the settings takes precedence over the built-in default.
              string summaryNotAnalyzedMessage = AddInSettings.Settings.summaryEmailNotAnalyzed != "" ? AddInSettings.Settings.summaryEmailNotAnalyzed : summaryEmailNotAnalyzed;

              if (AnalyzerTaskPane != null && AnalyzerTaskPaneControl != null && AnalyzerTaskPaneControl.IsAnalyzerTaskPaneReady)
              {
                AnalyzerTaskPaneControl.ClearAnalyzerTaskPane();
                AnalyzerTaskPaneControl.ShowInfoToUserOnTaskPane(summaryNotAnalyzedMessage, Literals.Literals.infoAsHeader, false, true);
              }

              if (SummaryTaskPane != null && SummaryTaskPaneControl != null)
              {
                SummaryTaskPaneControl.UpdateSummaryForSelectedMessage(summaryNotAnalyzedMessage);
              }

              OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> E-mail is not analyzed because selected item's account could not be retreived.");
            }
             
          })));
         }
      } 
    }

    #endregion
  }
}
