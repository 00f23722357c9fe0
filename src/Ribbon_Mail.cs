/*
 * Runs the Outlook explorer ribbon's startup, timers and buttons, all sharing state on
 * Globals.ThisAddIn. The start timer fires once about three seconds after creation; it initializes
 * the add-in, creates the task panes and loads settings from JSON, then stops and disposes itself.
 * Load sets labels from the settings and starts two timers, but only when every readiness flag on
 * ThisAddIn is set. The tracking timer sends a JSON keep-alive, then polls for items to delete or
 * investigate, report messages, settings and the disabled status. The analysis timer calls
 * AnalysisProcess every 500 ms, and the analyzer button chooses between the summary pane and the
 * analyzer pane.
 */
namespace OutlookAddIn_VSTO
{
    using System;
    using Microsoft.Office.Tools.Ribbon;
    using System.Windows.Forms;
    using Helpers;
    using Models;
    using Literals;
    using Ribbons;
    using System.IO;
    using System.Dynamic;
    using Newtonsoft.Json;
    using INI;
    using System.Net;

    public partial class Ribbon_Mail
    {
        #region Events

        public void Ribbon_Mail_Load(object sender, RibbonUIEventArgs e)
        {
            try
            {
                // If any of the four flags is false, Load changes no labels and starts neither
                // timer.
                if (Globals.ThisAddIn.IsInitializationDone && Globals.ThisAddIn.AreTaskPanesCreated && Globals.ThisAddIn.AreSettingsLoaded && Globals.ThisAddIn.TriggerRibbonMailLoadEvent)
                {
                    OutlookHelperFunctions.CreateDetailLogs("Ribbon_Mail is loading...");

                    // A non-empty agent name from the settings replaces the default group label.
                    // The button title below follows the same rule.
                    this.groupRibbon.Label = !string.IsNullOrEmpty(AddInSettings.Settings.agentDisplayName) ? AddInSettings.Settings.agentDisplayName : Literals.Literals.analyzeButtonGroupName;
                    this.buttonRibbonMail.Label = Literals.Literals.reportButtonLabel;
                    this.buttonRibbonMail.ScreenTip = Literals.Literals.reportButtonScreenTip;
                    this.buttonRibbonMail.SuperTip = Literals.Literals.reportButtonSuperTip;
                    this.buttonRibbonMailAnalyzer.Label = !string.IsNullOrEmpty(AddInSettings.Settings.agentButtonTitle) ? AddInSettings.Settings.agentButtonTitle : Literals.Literals.analyzeButtonLabel;
                    this.buttonRibbonMailAnalyzer.ScreenTip = Literals.Literals.analyzeButtonScreenTip;
                    this.buttonRibbonMailAnalyzer.SuperTip = Literals.Literals.analyzeButtonSuperTip;

                    OutlookHelperFunctions.CreateDetailLogs("Addin tracking setting are being created...");

                    int keepAliveTime;
                    // On a failed parse TryParse leaves the value at 0. So an empty, non-numeric
                    // or "0" setting falls back to 10 minutes, and "15" gives 15 * 60 * 1000 =
                    // 900000 ms.
                    Int32.TryParse(AddInSettings.Settings.trackingKeepaliveTime, out keepAliveTime);
                    keepAliveTime = keepAliveTime != 0 ? keepAliveTime : 10;
                    addinTrackingTimer.Interval = keepAliveTime * 60 * 1000;
                    addinTrackingTimer.Start();

                    OutlookHelperFunctions.CreateDetailLogs("Addin tracking settings are created.");

                    OutlookHelperFunctions.CreateDetailLogs("Analysis timer is starting...");

                    // A Windows Forms timer raises Tick on the UI thread, so analysis runs there
                    // twice a second.
                    analysisTimer.Interval = 500;
                    analysisTimer.Start();

                    OutlookHelperFunctions.CreateDetailLogs("Analysis timer is started.");
                    

                    OutlookHelperFunctions.CreateDetailLogs("Ribbon_Mail is loaded.");
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.Logger.Error("Ribbon_Mail.Ribbon_Mail_Load Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
                // The error is logged and then rethrown, so it still reaches the ribbon host.
                throw;
            }
        }

        private void buttonRibbonMail_Click(object sender, RibbonControlEventArgs e)
        {

        }

        private void groupRibbon_DialogLauncherClick(object sender, RibbonControlEventArgs e)
        {
            // ShowDialog blocks until the form closes, and the form is disposed after that.
            Ribbon_SettingsForm settingsForm = new Ribbon_SettingsForm();
            settingsForm.ShowDialog();
            settingsForm.Dispose();
        }

        private void buttonRibbonMailAnalyzer_Click(object sender, RibbonControlEventArgs e)
        {
            // Before initialization and pane creation finish, a click shows only the
            // "initializing" notice. While the add-in is disabled, a click does nothing.
            if (Globals.ThisAddIn.IsInitializationDone && Globals.ThisAddIn.AreTaskPanesCreated)
            {
                if (!Globals.ThisAddIn.IsAddinDisabled)
                {
                    // The analyzer pane shows when either the runtime flag is on or the setting
                    // does not hide it. It is hidden only when the flag is off and
                    // hideDetailedAnalysisPane is true, and then the summary pane shows instead.
                    if (AddInSettings.ShowDetailedAnalysisPane || !AddInSettings.Settings.hideDetailedAnalysisPane)
                    {
                        Globals.ThisAddIn.SummaryTaskPane.Visible = false;
                        Globals.ThisAddIn.AnalyzerTaskPane.Visible = true;
                    }
                    else
                    {
                        Globals.ThisAddIn.SummaryTaskPane.Visible = true;
                        Globals.ThisAddIn.AnalyzerTaskPane.Visible = false;
                    }
                }
            }
            else
            {
                // Show warning message of initialization of the tool
                MessageBox.Show(Literals.Literals.agentIsInitializing, Globals.ThisAddIn.TaskPanesDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        private void AddinTrackingTimer_OnTimedEvent(object sender, EventArgs e)
        {
            try
            {
                // This tracking service sends some basic information about the addin to understand active users and statistics
                if (Globals.ThisAddIn.CurrentEmailAccount != null && Globals.ThisAddIn.CurrentEmailAccount != "")
                {
                    OutlookHelperFunctions.CreateDetailLogs("Addin tracking signal is being created...");

                    // The reported version comes from settings.ini under the common app-data path,
                    // with "1.0.0" as the default.
                    INIFile settingsFile = new INIFile(Path.Combine(Globals.ThisAddIn.CommonAppDataSettingsPath, "settings.ini"));
                    dynamic addinTrackingInfo = new ExpandoObject();
                    addinTrackingInfo.addin_type = 0;
                    addinTrackingInfo.hostname = Dns.GetHostName().ToLower();
                    addinTrackingInfo.device_type = 1;
                    addinTrackingInfo.account_email = Globals.ThisAddIn.CurrentEmailAccount.ToLower();
                    addinTrackingInfo.username = Globals.ThisAddIn.CurrentEmailAccountUserName;
                    // The time is converted to UTC before formatting, which matches the Z suffix.
                    addinTrackingInfo.keepalive_time = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    addinTrackingInfo.version = settingsFile.INIReadValue("General", "Version", "1.0.0");

                    // Null members are left out of the serialized JSON.
                    OutlookAPIFunctions.SendAddinTrackingInfo((string)JsonConvert.SerializeObject(addinTrackingInfo, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                    
                    OutlookHelperFunctions.CreateDetailLogs("Addin tracking signal is sent");

                    // The checks run in this order after the send. An exception in any of them
                    // skips the rest and is rethrown.
                    OutlookHelperFunctions.CheckAPIForItemsToBeDeleted();
                    OutlookHelperFunctions.CheckAPIForItemsToBeInvestigated();
                    // This function is for the report messages
                    OutlookHelperFunctions.CheckAndShowReportMessages();
                    OutlookHelperFunctions.LoadAddInSettings();
                    // This function checks the disabled status of the addin for future usage
                    Globals.ThisAddIn.IsAddinDisabled = OutlookHelperFunctions.CheckAddinStatus();
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.Logger.Error("Ribbon_Mail.AddinTrackingTimer_OnTimedEvent Function - Exception: " + ex.Message + (ex.InnerException != null ? " - Inner Exception: " + ex.InnerException.Message : ""));
                throw;
            }
        }

        private void analysisTimer_Tick(object sender, EventArgs e)
        {
            // Called on every 500 ms tick, whether or not an earlier tick's work has anything new
            // to do.
            Globals.ThisAddIn.AnalysisProcess();
        }

        private void addinStartTimer_Tick(object sender, EventArgs e)
        {
            // Panes are created after initialization, and settings are loaded after both. Load and
            // the analyzer button check the flags that these steps concern.
            Globals.ThisAddIn.InitializeAddIn();

            Globals.ThisAddIn.CreateTaskPanes();

            OutlookHelperFunctions.LoadAddInSettingsFromJsonFile();

            // The timer starts because the designer sets Enabled to true with a 3000 ms interval.
            // Stopping and disposing it here makes this startup work run only once.
            addinStartTimer.Stop();
            addinStartTimer.Dispose();
        }

        #endregion
    }
}
