/*
 * Builds the settings dialog in code, as one top-down column of controls. The two check boxes save
 * as soon as they change: detail logging goes into settings.ini under [General], and the pane
 * choice into AddInSettings.ShowDetailedAnalysisPane. The service URL and key are saved only when
 * OK is clicked or Enter is pressed, so closing the dialog any other way drops those edits. The
 * two delete buttons remove saved files straight away.
 */
using INI;
using OutlookAddIn_VSTO.Models;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace OutlookAddIn_VSTO.Ribbons
{
    /// <summary>
    /// The settings the ribbon group's dialog launcher opens: detail logging, the detailed pane,
    /// the service's address and key, and deleting the saved analyses.
    /// </summary>
    public class Ribbon_SettingsForm : Form
    {
        /// <summary>
        /// This is a field initializer, so it runs before the constructor and needs
        /// Globals.ThisAddIn to be set up already.
        /// </summary>
        private readonly INIFile settingsFile = new INIFile(Path.Combine(Globals.ThisAddIn.LocalAppDataSettingsPath, "settings.ini"));
        private readonly CheckBox checkBoxDetailLogging = new CheckBox { Name = "checkBoxDetailLogging", Text = Literals.Literals.settingsFormDetailLogging, AutoSize = true };
        private readonly CheckBox checkBoxShowAnalyzerTaskPane = new CheckBox { Name = "checkBoxShowAnalyzerTaskPane", Text = Literals.Literals.settingsFormShowAnalyzerTaskpane, AutoSize = true };
        private readonly TextBox textBoxQueryURL = new TextBox { Name = "textBoxQueryURL", Width = 320 };
        private readonly TextBox textBoxAPIKey = new TextBox { Name = "textBoxAPIKey", Width = 320 };

        public Ribbon_SettingsForm()
        {
            Text = Literals.Literals.settingsFormHeader;
            ClientSize = new System.Drawing.Size(360, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;

            // The value is stored as the text True or False. A missing file or key gives 'False',
            // and 'true' in any case checks the box.
            checkBoxDetailLogging.Checked = settingsFile.INIReadValue("General", "DetailLogging", "False").Equals("True", StringComparison.OrdinalIgnoreCase);
            // Handlers are attached only after the first Checked values are set, so opening the
            // dialog writes nothing.
            checkBoxDetailLogging.CheckedChanged += (sender, e) => settingsFile.INIWriteValue("General", "DetailLogging", checkBoxDetailLogging.Checked ? "True" : "False");
            checkBoxShowAnalyzerTaskPane.Checked = AddInSettings.ShowDetailedAnalysisPane;
            checkBoxShowAnalyzerTaskPane.CheckedChanged += (sender, e) => AddInSettings.ShowDetailedAnalysisPane = checkBoxShowAnalyzerTaskPane.Checked;
            textBoxQueryURL.Text = AddInSettings.DorvoVikQueryURL;
            textBoxAPIKey.Text = AddInSettings.DorvoVikAPIKey;

            Button buttonDeleteForCurrent = new Button { Name = "buttonDeleteForCurrent", Text = Literals.Literals.settingsFormDeleteCacheForCurrent, AutoSize = true };
            // The entry id is read when the button is clicked, not when the form is built.
            buttonDeleteForCurrent.Click += (sender, e) => DeleteSavedAnalyses(Globals.ThisAddIn.CurrentEmailEntryId);
            Button buttonDeleteForAll = new Button { Name = "buttonDeleteForAll", Text = Literals.Literals.settingsFormDeleteCacheForAll, AutoSize = true };
            // null means every file in both folders.
            buttonDeleteForAll.Click += (sender, e) => DeleteSavedAnalyses(null);
            Button buttonOK = new Button { Name = "buttonOK", Text = "OK", DialogResult = DialogResult.OK };
            // This Click handler saves; the button's DialogResult then closes the dialog when it
            // was opened with ShowDialog.
            buttonOK.Click += (sender, e) => SaveServiceSettings();

            FlowLayoutPanel layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, Dock = DockStyle.Fill, Padding = new Padding(10) };
            // Controls appear in this order, and WrapContents false keeps them in a single column.
            layout.Controls.AddRange(new Control[]
            {
                Header(Literals.Literals.settingsFormGeneral), checkBoxDetailLogging, checkBoxShowAnalyzerTaskPane, buttonDeleteForCurrent, buttonDeleteForAll,
                Header(Literals.Literals.settingsFormDNSCyteParams), new Label { Text = Literals.Literals.settingsFormDNSCyteQueryURL, AutoSize = true }, textBoxQueryURL,
                new Label { Text = Literals.Literals.settingsFormDNSCyteAPIKey, AutoSize = true }, textBoxAPIKey, buttonOK
            });
            Controls.Add(layout);
            AcceptButton = buttonOK;
        }

        private Label Header(string text)
        {
            // A bold copy of the form's font, with 8 pixels above and 4 below to set the groups
            // apart.
            return new Label { Text = text, AutoSize = true, Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold), Margin = new Padding(0, 8, 0, 4) };
        }

        private void SaveServiceSettings()
        {
            // Trimmed so that surrounding spaces from a paste do not reach the addresses
            // OutlookAPIFunctions builds on this URL.
            AddInSettings.DorvoVikQueryURL = textBoxQueryURL.Text.Trim();
            AddInSettings.DorvoVikAPIKey = textBoxAPIKey.Text.Trim();
            // Persists the user-scoped values of Properties.Settings for later sessions.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Deletes the saved analyses and sender counts of one mail (by its entry id), or all of them.
        /// </summary>
        private void DeleteSavedAnalyses(string entryId)
        {
            // Folders that do not exist are skipped, and only top-level files are matched, by name
            // without extension. For example, entryId 'ABC' deletes 'ABC.json' in both folders but
            // not 'ABC.old.json', whose name without extension is 'ABC.old'.
            foreach (string folder in new[] { Globals.ThisAddIn.AnalyzedEmailsPath, Globals.ThisAddIn.SenderCountsPath }.Where(Directory.Exists))
                foreach (string file in Directory.GetFiles(folder).Where(f => entryId == null || Path.GetFileNameWithoutExtension(f) == entryId))
                    File.Delete(file);
            // The message is shown even when no file matched. An exception from File.Delete ends
            // the method before it is reached.
            MessageBox.Show(Literals.Literals.settingsFormDeleteSuccessfull, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
