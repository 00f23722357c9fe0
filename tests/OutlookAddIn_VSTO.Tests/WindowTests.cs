/*
 * Covers the settings dialog opened from the ribbon group's launcher, the installer that writes
 * the service values into the add-in's config file, and read windows that get their own analyzer
 * panes. The dialog is driven by a WinForms timer on the UI thread, because the dialog stays open
 * until it is closed: the launcher click is queued with BeginInvoke, and the timer finds the form,
 * records what it shows, ticks the detail-logging box and closes it. Shared files are set back at
 * the end, such as settings.ini with detail logging off.
 */
using OutlookAddIn_VSTO.Helpers;
using OutlookAddIn_VSTO.Models;
using OutlookAddIn_VSTO.Ribbons;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn_VSTO.Tests
{
    /// <summary>
    /// The settings dialog with detail logging, the installer and the read window.
    /// </summary>
    [Collection("Outlook")]
    public class WindowTests
    {
        private readonly OutlookFixture outlook;

        public WindowTests(OutlookFixture outlook)
        {
            this.outlook = outlook;
        }

        [Fact]
        public void DialogLauncherOpensTheSettingsWhoseDetailLoggingTurnsDetailLogsOn()
        {
            string logs = Path.Combine(outlook.AddIn.LocalAppDataSettingsPath, "Logs");
            string log = Path.Combine(logs, DateTime.Today.ToString("yyyyMMdd") + ".log");
            // The other_models log uses a different date pattern, dd.MM.yyyy, from the main log's
            // yyyyMMdd.
            string avLog = Path.Combine(logs, "other_models", "other_models_" + DateTime.Now.ToString("dd.MM.yyyy") + ".txt");
            var settingsFile = new INI.INIFile(Path.Combine(outlook.AddIn.LocalAppDataSettingsPath, "settings.ini"));
            // Detail logging starts off, so the two writes below must reach neither file.
            settingsFile.INIWriteValue("General", "DetailLogging", "False");
            OutlookHelperFunctions.CreateDetailLogs("detail log while off");
            AVLog.Log(LogSource.OtherModels, "debug log while off");

            // Filled by the timer tick on the UI thread and polled from the test thread.
            var shownQueryUrl = new List<string>();
            outlook.Ui(() =>
            {
                // Ticks every 100 ms until the form appears; returning while it is null keeps the
                // timer running.
                var timer = new Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    Form form = Application.OpenForms.OfType<Ribbon_SettingsForm>().FirstOrDefault();
                    if (form == null)
                        return;
                    // Stopped first so that a later tick cannot act on the form again while it
                    // closes.
                    timer.Stop();
                    shownQueryUrl.Add(form.Controls.Find("textBoxQueryURL", true).Single().Text);
                    ((CheckBox)form.Controls.Find("checkBoxDetailLogging", true).Single()).Checked = true;
                    // Closing the form is expected to save the checkbox to settings.ini, which the
                    // assertions read back.
                    form.Close();
                };
                timer.Start();
            });
            // Queued rather than run through Ui, so the test thread is not held while the dialog
            // is open.
            outlook.Host.Window.BeginInvoke(new Action(() => outlook.Host.ClickDialogLauncher("groupRibbon")));
            Assert.True(outlook.WaitUntil(() => shownQueryUrl.Count == 1));
            // The dialog shows the current query URL setting.
            Assert.Equal(AddInSettings.DorvoVikQueryURL, shownQueryUrl[0]);
            Assert.Equal("True", settingsFile.INIReadValue("General", "DetailLogging"));

            OutlookHelperFunctions.CreateDetailLogs("detail log while on");
            // The line is written again on each poll, so the check passes as soon as the logger
            // picks up the new setting.
            Assert.True(outlook.WaitUntil(() =>
            {
                AVLog.Log(LogSource.OtherModels, "debug log while on");
                return File.Exists(avLog) && File.ReadAllText(avLog).Contains("debug log while on");
            }));
            string text = File.ReadAllText(log);
            Assert.Contains("detail log while on", text);
            Assert.DoesNotContain("detail log while off", text);
            // Nothing written while detail logging was off may appear in either log.
            Assert.DoesNotContain("debug log while off", File.ReadAllText(avLog));
            // Leaves detail logging off for the other tests.
            settingsFile.INIWriteValue("General", "DetailLogging", "False");
        }

        [Fact]
        public void InstallerWritesBothValuesAndItsCommitWithoutValuesKeepsThem()
        {
            // A separate install folder holds a copy of the add-in's config, so the installer
            // edits the copy and not the loaded assembly's file.
            string dll = Path.Combine(outlook.Root, "installed", "OutlookAddIn_VSTO.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(dll));
            File.Copy(typeof(ThisAddIn).Assembly.Location + ".config", dll + ".config");
            // The context parameters carry the two service values and assemblypath; the config
            // path is the dll path plus .config.
            var installer = new InstallerSetup { Context = new InstallContext() };
            installer.Context.Parameters["DNSCYTEQUERYURL"] = "http://127.0.0.1:5080/";
            installer.Context.Parameters["DNSCYTEAPIKEY"] = "installed-key";
            installer.Context.Parameters["assemblypath"] = dll;
            // Install and Commit share one state dictionary; the values read afterwards must still
            // be the ones Install wrote.
            var state = new Hashtable();
            installer.Install(state);
            installer.Commit(state);

            // Maps each setting element's name attribute to the text of its value element.
            var values = XDocument.Load(dll + ".config").Descendants("setting").ToDictionary(s => (string)s.Attribute("name"), s => (string)s.Element("value"));
            Assert.Equal("http://127.0.0.1:5080/", values["DNSCyteQueryURL"]);
            Assert.Equal("installed-key", values["DNSCyteAPIKey"]);

            // An empty value element is filled as well.
            File.WriteAllText(dll + ".config", File.ReadAllText(dll + ".config").Replace("<value>installed-key</value>", "<value />"));
            // The parameters are still in the context, so a second Install fills the emptied
            // element.
            installer.Install(new Hashtable());
            // The key's setting holds the last value element in the file.
            Assert.Equal("installed-key", (string)XDocument.Load(dll + ".config").Descendants("value").Last());

            // A config file that cannot be written fails the installation, after the error is shown.
            File.Delete(dll + ".config");
            // Run on the UI thread, where the error message box is shown before the exception
            // leaves Install.
            Assert.ThrowsAny<Exception>(() => outlook.Ui(() => installer.Install(new Hashtable())));
            Assert.Contains(outlook.TakeMessageBoxes(), m => m.StartsWith("Failed to update the application configuration file"));
        }

        [Fact]
        public void ReadWindowGetsAnAnalyzerPaneShownWithTheSenderCountAndDroppedOnClose()
        {
            outlook.SelectAndWait("Your parcel is waiting");
            // Two mails with different senders, so each pane's count can be told apart.
            Outlook.MailItem mail = outlook.Mail("Your parcel is waiting");
            Outlook.MailItem known = outlook.Mail("Quarterly report");
            // Two windows at once: each pane counts its own sender.
            Outlook.Inspector[] inspectors = outlook.Ui(() => new[] { outlook.Host.Open(mail), outlook.Host.Open(known) });
            // Reads sender-check from the HTML document inside the analyzer pane that the add-in's
            // wrapper holds for the given inspector.
            string SenderCheck(Outlook.Inspector inspector) => outlook.Text(outlook.Ui(() => ((AnalyzerTaskPane)outlook.AddIn.InspectorWrappers[inspector].InspectorAnalyserTaskPane.Control).WebBrowserAnalyserTaskPane.Document), "sender-check");
            // Waits until the second window has a wrapper and its pane is visible before reading
            // the pane.
            Assert.True(outlook.WaitUntil(() => outlook.AddIn.InspectorWrappers.TryGetValue(inspectors[1], out InspectorWrapper wrapper) && wrapper.InspectorAnalyserTaskPane.Visible));
            // The mailbox holds three mails from this sender; the pane's current text serves as
            // the failure message.
            Assert.True(outlook.WaitUntil(() => SenderCheck(inspectors[1]).Contains("3 e-mails were received from colleague@contoso.example")), SenderCheck(inspectors[1]));
            Assert.Contains("1 e-mails were received from notify@parcel-delivery.example", SenderCheck(inspectors[0]));

            // Closing a window is expected to drop its wrapper from InspectorWrappers.
            outlook.Ui(() => { foreach (Outlook.Inspector inspector in inspectors) outlook.Host.Close(inspector); });
            Assert.True(outlook.WaitUntil(() => !outlook.AddIn.InspectorWrappers.ContainsKey(inspectors[0])));

            // Without the settings, a pane shows the settings error instead of an analysis.
            outlook.Ui(() =>
            {
                // The flag is cleared only for this call and restored in finally, since the shared
                // add-in must keep working for later tests.
                outlook.AddIn.AreSettingsLoaded = false;
                try
                {
                    // A new pane initialised without settings shows its error on the summary page
                    // instead of an analysis.
                    new AnalyzerTaskPane().InitializeAddin(mail);
                }
                finally
                {
                    outlook.AddIn.AreSettingsLoaded = true;
                }
            });
            Assert.Equal(Literals.Literals.gettingSettingsErrorMessage, outlook.Text(outlook.SummaryPage, "add-in-error-result-div"));
        }
    }
}
