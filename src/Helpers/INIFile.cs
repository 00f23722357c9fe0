/*
 * Reads and rewrites single Key=Value entries of a sectioned text file, scanning the whole file
 * again on every call instead of caching it. Both methods take the same static lock, so calls from
 * any INIFile instance in this process run one at a time; other processes are not held off.
 * Section and key names match without regard to case, and every write rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace INI
{
    /// <summary>
    /// Reads and writes values of an INI file ([Section] lines and Key=Value lines).
    /// </summary>
    public class INIFile
    {
        /// <summary>
        /// Static, so it is shared by every instance, even instances opened on different paths.
        /// </summary>
        private static readonly object fileLock = new object();
        public string path;

        public INIFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Lines are trimmed and read top to bottom, and a [..] line sets the current section. The
        /// first Key=Value line found under a section of this name wins, even if the same section
        /// name appears again later. The value is the text after the first '=', so 'Url = a=b'
        /// gives 'a=b'. A missing file or a missing key gives Default.
        /// </summary>
        public string INIReadValue(string Section, string Key, string Default = "")
        {
            lock (fileLock)
            {
                if (!File.Exists(path))
                    return Default;
                string section = "";
                foreach (string rawLine in File.ReadAllLines(path))
                {
                    string line = rawLine.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        section = line.Substring(1, line.Length - 2).Trim();
                    else if (section.Equals(Section, StringComparison.OrdinalIgnoreCase) && line.Contains("=") && line.Split('=')[0].Trim().Equals(Key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(line.IndexOf('=') + 1).Trim();
                }
                return Default;
            }
        }

        public void INIWriteValue(string Section, string Key, string Value)
        {
            lock (fileLock)
            {
                List<string> lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
                // Only the first header equal to [Section] after trimming is used, and its section
                // ends at the next line that starts with '['.
                int sectionLine = lines.FindIndex(l => l.Trim().Equals("[" + Section + "]", StringComparison.OrdinalIgnoreCase));
                if (sectionLine < 0)
                {
                    // A missing section is appended at the end of the file, holding just this key.
                    lines.Add("[" + Section + "]");
                    lines.Add(Key + "=" + Value);
                }
                else
                {
                    int end = lines.FindIndex(sectionLine + 1, l => l.Trim().StartsWith("["));
                    end = end < 0 ? lines.Count : end;
                    // The count end - sectionLine - 1 covers only the lines between the two
                    // headers. For example, a header at index 3 and the next header at 7 search
                    // indexes 4, 5 and 6. A new key is then inserted at 7, just before that next
                    // header.
                    int keyLine = lines.FindIndex(sectionLine + 1, end - sectionLine - 1, l => l.Contains("=") && l.Split('=')[0].Trim().Equals(Key, StringComparison.OrdinalIgnoreCase));
                    if (keyLine < 0)
                        lines.Insert(end, Key + "=" + Value);
                    else
                        lines[keyLine] = Key + "=" + Value;
                }
                // Creates the folder first, so the first write into a fresh settings folder
                // succeeds.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, lines);
            }
        }
    }
}
