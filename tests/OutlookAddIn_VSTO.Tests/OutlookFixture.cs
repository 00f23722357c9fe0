using OutlookAddIn_VSTO.Models;
using OutlookHost;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn_VSTO.Tests
{
    /// <summary>
    /// The stand-in Outlook with the add-in loaded, on a UI thread of its own, against the web
    /// service's replacement on a copy of its sample data. Message boxes are closed by a timer and
    /// their texts kept.
    /// </summary>
    public sealed class OutlookFixture : IDisposable
    {
        public const string ApiKey = "test-key";
        public readonly string Root = Path.Combine(Path.GetTempPath(), "eta-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string DataDir;
        public readonly ApiServer.Server Server;
        public Host Host { get; private set; }
        private readonly List<string> messageBoxes = new List<string>();
        private readonly List<string> allMessageBoxes = new List<string>();
        private readonly HashSet<Form> seenMessageBoxes = new HashSet<Form>();
        private readonly Thread uiThread;

        public OutlookFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
            string repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(OutlookFixture).Assembly.Location), "..", "..", "..", "..", ".."));
            DataDir = Path.Combine(Root, "data");
            Directory.CreateDirectory(DataDir);
            foreach (string file in Directory.GetFiles(Path.Combine(repo, "stubs", "ApiServer", "sample-data")))
                File.Copy(file, Path.Combine(DataDir, Path.GetFileName(file)));
            Server = new ApiServer.Server(DataDir, ApiKey);
            Server.Start(0);
            AddInSettings.DorvoVikQueryURL = Server.BaseUrl;
            AddInSettings.DorvoVikAPIKey = ApiKey;

            var ready = new ManualResetEventSlim();
            uiThread = new Thread(() =>
            {
                Application.ThreadException += (sender, e) => Console.Error.WriteLine("UI thread exception: " + e.Exception);
                Host = Host.Start(typeof(ThisAddIn).Assembly.Location, Path.Combine(repo, "stubs", "OutlookHost", "mailbox"));
                var closer = new System.Windows.Forms.Timer { Interval = 100 };
                closer.Tick += (sender, e) => CloseMessageBoxes();
                closer.Start();
                ready.Set();
                Application.Run();
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            ready.Wait();
            Assert.True(WaitUntil(() => AddIn.AreSettingsLoaded && AddIn.AnalyzerTaskPaneControl != null && AddIn.AnalyzerTaskPaneControl.IsAnalyzerTaskPaneReady
                && AddIn.SummaryTaskPaneControl.webBrowserDocument != null, 30000), "the add-in did not start: " + Ui(() => AddIn == null ? "not loaded"
                : $"initialized {AddIn.IsInitializationDone}, panes {AddIn.AreTaskPanesCreated}, settings {AddIn.AreSettingsLoaded}"));
        }

        public ThisAddIn AddIn => Globals.ThisAddIn;

        public T Ui<T>(Func<T> function) => (T)Host.Window.Invoke(function);

        public void Ui(Action action) => Host.Window.Invoke(action);

        public bool WaitUntil(Func<bool> condition, int timeoutMs = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (Ui(condition))
                    return true;
                Thread.Sleep(100);
            }
            return Ui(condition);
        }

        /// <summary>
        /// Takes the texts of the message boxes shown since the last call.
        /// </summary>
        public List<string> TakeMessageBoxes()
        {
            lock (messageBoxes)
            {
                var texts = messageBoxes.ToList();
                messageBoxes.Clear();
                return texts;
            }
        }

        /// <summary>
        /// The texts of every message box shown since the start.
        /// </summary>
        public List<string> AllMessageBoxes()
        {
            lock (messageBoxes)
                return allMessageBoxes.ToList();
        }

        /// <summary>
        /// Clicks the button that the browser engine drew for an element of the page, once the
        /// window takes clicks (a message box disables it), until the element is the page's active one.
        /// </summary>
        public void ClickPageButton(Control pane, string elementId)
        {
            Assert.True(WaitUntil(() =>
            {
                Button button = Descendants(pane).OfType<Button>().FirstOrDefault(b => b.Name == elementId);
                if (button != null && button.Enabled && button.Visible)
                    button.PerformClick();
                return Descendants(pane).OfType<WebBrowser>().Single().Document?.ActiveElement?.Id == elementId;
            }), "no click on " + elementId);
        }

        private static IEnumerable<Control> Descendants(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>
        /// A JSON array the service stored in its data folder (empty when it has stored nothing).
        /// </summary>
        public Newtonsoft.Json.Linq.JArray Stored(string file)
        {
            string path = Path.Combine(DataDir, file);
            return File.Exists(path) ? Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(path)) : new Newtonsoft.Json.Linq.JArray();
        }

        private void CloseMessageBoxes()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                if (text == null)
                    continue;
                lock (messageBoxes)
                {
                    if (seenMessageBoxes.Add(form))
                    {
                        messageBoxes.Add((string)text.GetValue(form));
                        allMessageBoxes.Add((string)text.GetValue(form));
                    }
                }
                // A message box under another modal one closes once that one has.
                if (form.InvokeRequired)
                    form.BeginInvoke(new Action(form.Close));
                else if (form.Enabled)
                    form.Close();
            }
        }

        /// <summary>
        /// The text of an element of a pane's page.
        /// </summary>
        public string Text(HtmlDocument document, string id) => Ui(() => document.GetElementById(id)?.InnerText ?? "");

        public string Attribute(HtmlDocument document, string id, string name) => Ui(() => document.GetElementById(id)?.GetAttribute(name) ?? "");

        public HtmlDocument AnalyzerPage => Ui(() => AddIn.AnalyzerTaskPaneControl.WebBrowserAnalyserTaskPane.Document);

        public HtmlDocument SummaryPage => Ui(() => AddIn.SummaryTaskPaneControl.webBrowserDocument);

        public Outlook.MailItem Mail(string subject) => Ui(() => Host.FindMail(subject));

        /// <summary>
        /// Selects the mail and waits until the analyzer pane shows its sender count.
        /// </summary>
        public void SelectAndWait(string subject)
        {
            Outlook.MailItem mail = Mail(subject);
            Ui(() => Host.Select(mail));
            Assert.True(WaitUntil(() => AddIn.RecordedEmailEntryId == mail.EntryID && Text(AnalyzerPage, "sender-check").Contains(mail.SenderEmailAddress)), "no analysis of " + subject);
        }

        public void Dispose()
        {
            try
            {
                Ui(() => { Host.Dispose(); Application.ExitThread(); });
            }
            catch (Exception)
            {
            }
            Server.Stop();
        }
    }

    [CollectionDefinition("Outlook")]
    public class OutlookCollection : ICollectionFixture<OutlookFixture>
    {
    }
}
