/*
 * Routes log messages from four fixed sources to per-source writers that buffer them in memory and
 * flush them to daily text files. AVLog.Log looks up the source's LogWriter, whose Log appends a
 * timestamped entry to a buffer under a lock. Each writer owns a background thread that wakes
 * every two seconds. On each wake it refreshes the debug flag, drains the buffer and appends it to
 * Logs/<source>/<source>_dd.MM.yyyy.txt under the add-in's local settings path. Old files are
 * pruned when a writer is built and again when the day changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using INI;

namespace OutlookAddIn_VSTO
{
    // The folder or files can have be deleted or locked while the executing code needs it.
    public static class AVLog
    {
        /// <summary>
        /// Maps each source to the name used for its folder, file prefix and entry prefix.
        /// </summary>
        private static readonly Dictionary<LogSource, string> sourceToName;
        /// <summary>
        /// Filled once in the static constructor and only read afterwards; a LogSource with no
        /// entry makes Log throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<LogSource, LogWriter> sourceToWriter;

        static AVLog()
        {
            sourceToName = new Dictionary<LogSource, string>();
            sourceToName.Add(LogSource.EmailProperties, "email_properties");
            sourceToName.Add(LogSource.AnalyzerTaskpane, "analyzer_taskpane");
            sourceToName.Add(LogSource.OtherModels, "other_models");
            sourceToName.Add(LogSource.OutlookAPIFunctions, "outlook_api_functions");

            sourceToWriter = new Dictionary<LogSource, LogWriter>();
            // Each LogWriter starts its own thread in its constructor, so these pauses offset the
            // four two-second flush cycles by about 50 ms from one another.
            Thread.Sleep(50);
            sourceToWriter.Add(LogSource.EmailProperties, new LogWriter(sourceToName[LogSource.EmailProperties]));
            Thread.Sleep(50);
            sourceToWriter.Add(LogSource.AnalyzerTaskpane, new LogWriter(sourceToName[LogSource.AnalyzerTaskpane]));
            Thread.Sleep(50);
            sourceToWriter.Add(LogSource.OtherModels, new LogWriter(sourceToName[LogSource.OtherModels]));
            Thread.Sleep(50);
            sourceToWriter.Add(LogSource.OutlookAPIFunctions, new LogWriter(sourceToName[LogSource.OutlookAPIFunctions]));
        }

        public static void Log(LogSource source, string message, bool onlyIfDebug)
        {
            var writer = sourceToWriter[source];
            writer.Log(message, onlyIfDebug);
        }
        /// <summary>
        /// Passes onlyIfDebug as true, so messages sent through this overload are kept only while
        /// the writer's debug flag is set.
        /// </summary>
        public static void Log(LogSource source, string message)
        {
            var writer = sourceToWriter[source];
            writer.Log(message, true);
        }
    }

    public class LogWriter
    {
        private StringBuilder contentBuilder;
        /// <summary>
        /// Shared by all writers; every background cycle rereads the DetailLogging key from it.
        /// </summary>
        private static readonly INIFile settingsFile = new INIFile(Path.Combine(Globals.ThisAddIn.LocalAppDataSettingsPath, "settings.ini"));
        /// <summary>
        /// Guards contentBuilder, which Log fills from caller threads while Save drains it on the
        /// writing thread.
        /// </summary>
        private object threadLocker;
        private string sourceName;
        private Thread writingThread;
        /// <summary>
        /// Starts false and is set only by the writing thread, so debug-only messages logged before
        /// its first cycle are dropped; volatile lets Log read it without the lock.
        /// </summary>
        private volatile bool debugMode;

        /// <summary>
        /// Name of the file last written; null until the first non-empty Save, then compared with
        /// today's name to detect a day change.
        /// </summary>
        string fileName;
        string outputPath;

        public LogWriter(string sourceName)
        {
            this.debugMode = false;
            this.outputPath = Path.Combine(Globals.ThisAddIn.LocalAppDataSettingsPath, "Logs");

            this.threadLocker = new object();
            this.sourceName = sourceName;
            this.contentBuilder = new StringBuilder();

            // Create the log directory of this source
            string newPath = Path.Combine(outputPath, this.sourceName);
            if (!Directory.Exists(newPath))
            {
                try
                {
                    Directory.CreateDirectory(newPath);
                }
                catch
                {
                }
            }

            DeleteOldFiles(newPath);

            this.writingThread = new Thread(new ThreadStart(this.WriteCyclically));
            // A background thread does not keep the process alive, so text still buffered when the
            // host exits is never written.
            this.writingThread.IsBackground = true;
            this.writingThread.Name = "avlogger_" + sourceName;
            this.writingThread.Start();
        }

        private void WriteCyclically()
        {
            while (true)
            {
                try
                {
                    // Refreshed every cycle, so setting DetailLogging or attaching a debugger
                    // takes effect within about two seconds.
                    this.debugMode = GetDebugMode();
                    this.Save();
                }
                catch
                {
                }

                Thread.Sleep(2000);
            }
        }

        private void Save()
        {
            string contentToSave = null;
            // The buffer is taken and cleared under the lock and written outside it, so callers of
            // Log never wait on disk I/O.
            lock (threadLocker)
            {
                contentToSave = contentBuilder.ToString();
                contentBuilder.Clear();
            }

            if (string.IsNullOrWhiteSpace(contentToSave))
                return;

            string currentFileExactName = GetFileName();

            // Keep the current log file and those of the previous 6 days
            List<string> filesToKeepNames = new List<string> { currentFileExactName };
            // For i = 0..5 this adds the names for one to six days ago, giving seven kept names
            // with today's.
            for (int i = 0; i < 6; i++)
            {
                int day_minus = -1 * (i + 1);
                filesToKeepNames.Add(sourceName + "_" + DateTime.Now.AddDays(day_minus).ToString("dd.MM.yyyy") + ".txt");
            }

            // Pruning runs only on the first non-empty Save after the date changes; the first Save
            // after start only records the name.
            if(!string.IsNullOrEmpty(this.fileName) && this.fileName != currentFileExactName)
            {
                DirectoryInfo outputDirInfo = new DirectoryInfo(Path.Combine(outputPath, this.sourceName));
                FileInfo[] allFiles = outputDirInfo.GetFiles();
                foreach (FileInfo file in allFiles)
                {
                    // Matching is by exact name, so any file in the folder not named for the last
                    // seven days is deleted.
                    if (!filesToKeepNames.Contains(file.Name))
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch
                        {
                        }
                    }
                }

                this.fileName = currentFileExactName;
            }
            else
            {
                this.fileName = currentFileExactName;
            }

            string parentFolder = Path.Combine(outputPath, this.sourceName);
            string filePath = Path.Combine(parentFolder, this.fileName);

            try
            {
                // A failed write loses this batch, since the buffer was already cleared.
                File.AppendAllText(filePath, contentToSave);
            }
            catch
            {
            }

            filesToKeepNames.Clear();
            filesToKeepNames = null;
        }

        private void DeleteOldFiles(string parentLogFolder)
        {
            try
            {
                // One try covers the whole loop, so the first failing delete stops the remaining
                // files from being checked.
                string[] files = Directory.GetFiles(parentLogFolder);
                DateTime thresholdDate = DateTime.Now.AddDays(-2);

                foreach (string file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    if(fileInfo.CreationTime < thresholdDate)
                    {
                        fileInfo.Delete();
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private string GetFileName()
        {
            // For email_properties this gives email_properties_dd.MM.yyyy.txt with today's local
            // date.
            return sourceName + "_" +  DateTime.Now.ToString("dd.MM.yyyy") + ".txt";
        }

        public void Log(string message, bool onlyIfDebug)
        {
            if (onlyIfDebug)
            {
                if (!this.debugMode)
                    return;
            }

            // Each entry begins with a newline, e.g. "\n[14:05:09 123]\temail_properties: text",
            // so a new file starts with an empty line.
            string messageToLog = "\n[" + DateTime.Now.ToString("HH:mm:ss fff") + "]\t";
            if (sourceName != null)
                messageToLog += sourceName + ": ";

            messageToLog += message;

            lock (threadLocker)
            { 
                this.contentBuilder.Append(messageToLog);
            }
        }

        private bool GetDebugMode()
        {
            bool debugMode = false;

            try
            {
                // Convert.ToBoolean accepts only true or false in any letter case; other text
                // throws, is caught and yields false.
                debugMode = System.Diagnostics.Debugger.IsAttached || Convert.ToBoolean(settingsFile.INIReadValue("General", "DetailLogging", "False"));
            }
            catch { }

            return debugMode;
        }
    }
}
