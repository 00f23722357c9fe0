/*
 * Checks the start-up work the add-in has finished by the time the shared fixture hands it over:
 * initialization, task panes, and a dated log file with its start entry. After the first mail
 * selection, it also checks the ribbon group label and the tracking timer, both set from the
 * service's settings.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace OutlookAddIn_VSTO.Tests
{
    [Collection("Outlook")]
    public class StartTests
    {
        private readonly OutlookFixture outlook;

        public StartTests(OutlookFixture outlook)
        {
            this.outlook = outlook;
        }

        [Fact]
        public void StartTimerCreatesPanesWritesTheLogAndLabelsTheRibbonFromTheServiceSettings()
        {
            Assert.True(outlook.AddIn.IsInitializationDone);
            Assert.True(outlook.AddIn.AreTaskPanesCreated);
            // The log file is named after today's date in yyyyMMdd form, under the fixture root's
            // local folder.
            string log = Path.Combine(outlook.Root, "local", "EmailSecurity", "E-mail Threat Analyzer", "Logs", DateTime.Today.ToString("yyyyMMdd") + ".log");
            Assert.True(outlook.WaitUntil(() => File.Exists(log)));
            Assert.Contains("AddIn started", File.ReadAllText(log));

            // The first selection loads the ribbon with the settings the server gave.
            outlook.SelectAndWait("Quarterly report");
            Assert.Equal("Threat Analyzer", outlook.Ui(() => Globals.Ribbons.Ribbon_Mail.groupRibbon.Label));
            Assert.True(outlook.Ui(() => Globals.Ribbons.Ribbon_Mail.addinTrackingTimer.Enabled));
        }
    }
}
