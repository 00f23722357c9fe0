using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NLog;
using NLog.Config;
using NLog.Targets;
using OutlookAddIn_VSTO.Controls;
using OutlookAddIn_VSTO.Helpers;
using OutlookAddIn_VSTO.Literals;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;

using Microsoft.Office.Tools.Outlook;
using System.Security.Permissions;

namespace OutlookAddIn_VSTO
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : OutlookAddInBase
    {
        #region Add-in state
        private Outlook.Application application;
        private Outlook.Inspectors inspectors;
        private Outlook.Explorer activeExplorer;

        public Logger Logger { get; } = LogManager.GetLogger("OutlookAddIn_VSTO");
        public string CommonAppDataSettingsPath { get; set; }
        public string LocalAppDataSettingsPath { get; set; }
        public string AnalyzedEmailsPath { get; set; }
        public string SenderCountsPath { get; set; }

        public bool IsInitializationDone { get; set; } = false;
        public bool AreTaskPanesCreated { get; set; } = false;
        public bool AreSettingsLoaded { get; set; } = false;
        public bool TriggerRibbonMailLoadEvent { get; set; } = true;
        public bool IsAddinDisabled { get; set; } = false;

        public string CurrentEmailEntryId { get; set; } = "";
        public string RecordedEmailEntryId { get; set; } = "";
        public string CurrentEmailAccount { get; set; } = "";
        public string RecordedEmailAccount { get; set; }
        public string CurrentEmailAccountUserName { get; set; } = "";
        public Outlook.MailItem CurrentItemAsLegacy { get; set; }
        public Redemption.RDOMail CurrentItemAsRDO { get; set; }
        private bool isNewEmailReadyToAnalyze = false;
        private Task analysisProcessTask = null;
        public int CurrentLanguageID { get; set; } = CultureInfo.CurrentUICulture.LCID;
        public string AdvancedSearchScope { get; set; } = "";

        public string TaskPanesDisplayName { get; set; } = Literals.Literals.taskPaneDisplayName;
        public Microsoft.Office.Tools.CustomTaskPane AnalyzerTaskPane { get; set; }
        public Microsoft.Office.Tools.CustomTaskPane SummaryTaskPane { get; set; }
        public AnalyzerTaskPane AnalyzerTaskPaneControl { get; set; }
        public SummaryTaskPane SummaryTaskPaneControl { get; set; }
        public System.Collections.Generic.Dictionary<Outlook.Inspector, InspectorWrapper> InspectorWrappers { get; } = new System.Collections.Generic.Dictionary<Outlook.Inspector, InspectorWrapper>();

        /// <summary>
        /// Called once by the ribbon's start timer: joins the Outlook events, reads the UI language
        /// and loads the settings and safe senders from the service.
        /// </summary>
        public void InitializeAddIn()
        {
            try
            {
                activeExplorer.SelectionChange += ActiveExplorer_SelectionChange;
                inspectors.NewInspector += Inspectors_NewInspector;
                // The tracking timer's searches are answered here; each pane joins its own.
                application.AdvancedSearchComplete += OutlookHelperFunctions.Application_AdvancedSearchComplete;

                CurrentLanguageID = application.LanguageSettings.get_LanguageID(Office.MsoAppLanguageID.msoLanguageIDUI);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(CurrentLanguageID);

                OutlookHelperFunctions.LoadAddInSettings();
                OutlookAPIFunctions.GetSafeSenders();
                Logger.Info("ThisAddIn.InitializeAddIn -> AddIn initialized.");
            }
            catch (Exception ex)
            {
                Logger.Error("ThisAddIn.InitializeAddIn Function - Exception: "
                    + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
            IsInitializationDone = true;
        }
        #endregion

        #region Outlook Startup
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            application = this.Application;
            inspectors = application.Inspectors;
            activeExplorer = application.ActiveExplorer();

            CommonAppDataSettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EmailSecurity", "E-mail Threat Analyzer");
            LocalAppDataSettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EmailSecurity", "E-mail Threat Analyzer");
            AnalyzedEmailsPath = Path.Combine(Globals.ThisAddIn.LocalAppDataSettingsPath, "Analyzed Emails");
            SenderCountsPath = Path.Combine(Globals.ThisAddIn.LocalAppDataSettingsPath, "Sender Counts");

            LoggingConfiguration logConfig = new LoggingConfiguration();
            FileTarget logfile = new FileTarget("logfile") { FileName = Path.Combine(Globals.ThisAddIn.LocalAppDataSettingsPath,
                "Logs",
                DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture.DateTimeFormat) + ".log") };
            logConfig.AddRule(LogLevel.Debug, LogLevel.Fatal, logfile);
            LogManager.Configuration = logConfig;
            Logger.Info("ThisAddIn.InitializeAddIn -> AddIn started.");
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
        }

        #endregion

        #region Explorers
        private void ActiveExplorer_SelectionChange()
        {
            if (IsInitializationDone && AreTaskPanesCreated)
            {
                try
                {
                    OutlookHelperFunctions.GetSelectedItemAccountAndEntryID();

                    if (TriggerRibbonMailLoadEvent)
                    {
                        Globals.Ribbons.Ribbon_Mail.Ribbon_Mail_Load(null, null);

                        // Delete old log files.
                        OutlookHelperFunctions.DeleteLogsCreatedBeforeDefinedWeekNumbers(
                            Path.Combine(LocalAppDataSettingsPath, "Logs"), 1);
                        // Delete old analyzed mail items.
                        OutlookHelperFunctions.DeleteSavedAnalyzedItemsCreatedBeforeDefinedWeekNumbers(AnalyzedEmailsPath, 2);
                        // Delete old sender counts.
                        OutlookHelperFunctions.DeleteSavedSenderCountsCreatedBeforeDefinedWeekNumbers(SenderCountsPath, 2);
                        // The module between AnalyzedEmailsPath and SenderCountsPath checks the count and
                        // maintains the sync between the two.
                        OutlookHelperFunctions.DeleteSavedAnalyzedItemsAndSenderCounts(AnalyzedEmailsPath, SenderCountsPath);

                        TriggerRibbonMailLoadEvent = false;
                    }

                    var taskStatus = "Completed: " + (analysisProcessTask != null ? analysisProcessTask.IsCompleted.ToString() : "not started") + " ";

                    OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> ----------------------------");
                    OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Task status 1 => " + taskStatus);
                    OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> ----------------------------");

                    if (RecordedEmailEntryId != CurrentEmailEntryId && CurrentEmailEntryId != "")
                    {
                        isNewEmailReadyToAnalyze = true;
                        RecordedEmailEntryId = CurrentEmailEntryId;

                        OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> ------ New item is selected ------");
                        OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item id => " + CurrentEmailEntryId + ".");
                        OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Recorded item id => " + RecordedEmailEntryId + ".");
                        AnalysisProcess();
                    }
                    else if (CurrentItemAsLegacy == null && CurrentItemAsRDO == null)
                    {
                        OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item is null or not selected any item. So AnalyzerTaskPane will be cleared and SummaryTaskPane message will be updated.");

                        RecordedEmailEntryId = ""; // Forget the last analysed item, so that selecting it again analyses it.
                        // Empty the AnalyzerTaskPane and show information for user.
                        if (AnalyzerTaskPane != null && AnalyzerTaskPaneControl != null && AnalyzerTaskPaneControl.IsAnalyzerTaskPaneReady)
                        {
                            AnalyzerTaskPaneControl.ClearAnalyzerTaskPane();
                            AnalyzerTaskPaneControl.ShowInfoToUserOnTaskPane(Literals.Literals.chooseMailItemToAnalyze, Literals.Literals.infoAsHeader, canCloseHeaderInfo: false, UpgradeToViewSettings: true);
                        }
                        // Update the message on SummaryTaskPane.
                        if (SummaryTaskPane != null && SummaryTaskPaneControl != null)
                        {
                            SummaryTaskPaneControl.UpdateSummaryForSelectedMessage(Literals.Literals.chooseMailItemToAnalyze);
                        }
                        OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> AnalyzerTaskPane cleared and SummaryTaskPane message updated.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("ThisAddIn.ActiveExplorer_SelectionChange Function - Exception: "
                   + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
                }
            }
        }
        #endregion

        #region Custom Task Panes
        public void CreateTaskPanes()
        {
            try
            {
                OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.CreateTaskPanes -> New summary task pane is creating...");

                // Attempt to fix placeholder task pane settings on localized machines and different DPI.
                SummaryTaskPaneControl = new SummaryTaskPane();

                SummaryTaskPaneControl.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                SummaryTaskPane = this.CustomTaskPanes.Add(SummaryTaskPaneControl, TaskPanesDisplayName);
                SummaryTaskPane.DockPosition = Office.MsoCTPDockPosition.msoCTPDockPositionTop;

                var graphics = SummaryTaskPaneControl.CreateGraphics();
                var DPI = graphics.DpiX;
                graphics.Dispose();
                switch (DPI)
                {
                    case 120f:
                        SummaryTaskPane.Height = 95;
                        break;
                    case 144f:
                        SummaryTaskPane.Height = 115;
                        break;
                    default:
                        SummaryTaskPane.Height = 80;
                        break;
                }

                OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.CreateTaskPanes -> DPI settings are made.");

                SummaryTaskPane.Visible = false; // Summary pane doesn't get closed by the user.
                OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.CreateTaskPanes -> Summary task pane is created.");

                OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.CreateTaskPanes -> New AnalyzerTaskPane is creating.");

                AnalyzerTaskPaneControl = new AnalyzerTaskPane(TaskPanesDisplayName);

                AnalyzerTaskPaneControl.AutoScaleMode = AutoScaleMode.Dpi;
                AnalyzerTaskPane = this.CustomTaskPanes.Add(AnalyzerTaskPaneControl, TaskPanesDisplayName);
                AnalyzerTaskPane.Width = 300;
                AnalyzerTaskPane.Visible = false;

                OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.CreateTaskPanes -> New AnalyzerTaskPane is created.");

                AreTaskPanesCreated = true;
            }
            catch (Exception ex)
            {
                AreTaskPanesCreated = false;
                Globals.ThisAddIn.Logger.Error("ThisAddIn.CreateTaskPanes Function - Exception: "
                    + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }

        // This is the combination(and refactored version) of SelectionChange event and Inspector.Deactivate event of the sub-mail item.
        public void AnalysisProcess()
        {
            if (isNewEmailReadyToAnalyze)
            {
                if (analysisProcessTask == null || analysisProcessTask.IsCompleted)
                {
                    isNewEmailReadyToAnalyze = false;

                    // The analysis runs on the UI thread, which owns the panes and the Outlook
                    // objects; the task keeps one analysis at a time. It takes the mail selected
                    // when it begins, so a selection made while it waited to begin is done with.
                    analysisProcessTask = Task.Factory.StartNew(() => SummaryTaskPaneControl.Invoke(new Action(() =>
                    {
                        isNewEmailReadyToAnalyze = false;
                        if (CurrentEmailAccount != "")
                        {
                            OutlookHelperFunctions.GetCurrentItemAsRDO();
                            Logger.Info("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item => " + CurrentItemAsRDO.Subject + ".");
                        }
                        else
                        {
                            OutlookHelperFunctions.GetCurrentItemAsLegacy();
                            Logger.Info("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item => " + CurrentItemAsLegacy.Subject + ".");
                        }

                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(CurrentLanguageID);
                        OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> UI culture is changed.");
                        OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item account is => " + CurrentEmailAccount);

                        if ((!IsSelectedItemChanged() && CurrentEmailAccount != "") || (CurrentEmailAccount == "" && Models.AddInSettings.Settings.checkArchivedEmails))
                        {
                            // Update search scopes per user when necessary.
                            if (!IsSelectedItemChanged() && CurrentEmailAccount != "" && (RecordedEmailAccount != CurrentEmailAccount ||
                                AdvancedSearchScope.Split(',').Any(s => !s.Contains(CurrentEmailAccount))))
                            {
                                OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Getting search scopes for user => " + CurrentEmailAccount);
                                OutlookHelperFunctions.CreateSearchScopes(CurrentEmailAccount);
                                OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Getting search scopes is completed.");

                                RecordedEmailAccount = CurrentEmailAccount;
                            }
                            // Update global safe senders whenever new item is selected.
                            if (CurrentEmailAccount == "" && RecordedEmailAccount != CurrentEmailAccount)
                            {
                                RecordedEmailAccount = CurrentEmailAccount;
                                OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Getting safe senders globally...");
                                OutlookAPIFunctions.GetSafeSenders("");
                                OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Safe senders are loaded");
                            }

                            OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Newly selected item is ready to analyze!");
                            if (!IsAddinDisabled)
                            {
                                // Update the message on SummaryTaskPane.
                                if (SummaryTaskPane != null && SummaryTaskPaneControl != null)
                                {
                                    SummaryTaskPaneControl.UpdateSummaryForSelectedMessage("");
                                    OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Summary task pane message is cleared.");
                                }

                                // Empty the task pane for next use.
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
                                AnalyzerTaskPane.Visible = false;
                                SummaryTaskPane.Visible = false;
                            }
                            OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item's analysis is done!");
                        }
                        else
                        {
                            OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> Selected item is not analyzed. So AnalyzerTaskPane will be cleared and SummaryTaskPane message will be updated.");

                            var message = (Models.AddInSettings.Settings.summaryEmailNotAnalyzed != "" ? Models.AddInSettings.Settings.summaryEmailNotAnalyzed : Literals.Literals.summaryEmailNotAnalyzed);

                            // Empty the AnalyzerTaskPane and show information for user.
                            if (AnalyzerTaskPane != null && AnalyzerTaskPaneControl != null && AnalyzerTaskPaneControl.IsAnalyzerTaskPaneReady)
                            {
                                AnalyzerTaskPaneControl.ClearAnalyzerTaskPane();
                                AnalyzerTaskPaneControl.ShowInfoToUserOnTaskPane(message, Literals.Literals.infoAsHeader, canCloseHeaderInfo: false, UpgradeToViewSettings: true);
                            }
                            // Update the message on SummaryTaskPane.
                            if (SummaryTaskPane != null && SummaryTaskPaneControl != null)
                            {
                                SummaryTaskPaneControl.UpdateSummaryForSelectedMessage(message);
                            }

                            OutlookHelperFunctions.CreateDetailLogs("ThisAddIn.ActiveExplorer_SelectionChange -> E-mail is not analyzed because selected item's account could not be retreived.");
                        }
                    })));
                    analysisProcessTask.ContinueWith(task =>
                    {
                        Exception ex = task.Exception.InnerException;
                        Logger.Error("ThisAddIn.AnalysisProcess Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }
            }
        }

        // Returns 'true' when item changed before completion of the analysis.
        public bool IsSelectedItemChanged()
        {
            if (RecordedEmailEntryId != CurrentEmailEntryId)
                return true;
            else
                return false;
        }
        #endregion

        #region VSTO generated code

        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;
        internal Outlook.Application Application;

        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Outlook.Application>(typeof(Outlook.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            if (this.DataHost == null)
                return;
            if (this.DataHost.IsCacheInitialized)
                this.DataHost.FillCachedData(this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            ((Microsoft.Office.Tools.AddInBase)this).BeginInit();
            this.CustomTaskPanes.BeginInit();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            ((Microsoft.Office.Tools.AddInBase)this).EndInit();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = ((Microsoft.Office.Tools.Factory)Globals.Factory).CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            ((IDisposable)this.CustomTaskPanes).Dispose();
            base.OnShutdown();
        }

        #endregion

        #region Outlook Inspector
        private void Inspectors_NewInspector(Outlook.Inspector Inspector)
        {
            try
            {
                // If mail has been sent, record it.This is necessary for InspectorWrapper class to identify the mail item.
                Outlook.MailItem mailItem = Inspector.CurrentItem as Outlook.MailItem;
                if (mailItem != null)
                {
                    if (mailItem.Sent)
                    {
                        this.InspectorWrappers.Add(Inspector, new InspectorWrapper(Inspector));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ThisAddIn.Inspectors_NewInspector Function - Exception: "
                    + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
            }
        }
        #endregion
    }

    [DebuggerNonUserCode]
    [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
    internal sealed partial class Globals
    {
        private static ThisRibbonCollection _ThisRibbonCollection;

        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Outlook.Factory Factory { get; set; }

        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                if (_ThisRibbonCollection == null)
                    _ThisRibbonCollection = new ThisRibbonCollection(Factory.GetRibbonFactory());
                return _ThisRibbonCollection;
            }
        }
    }
}
