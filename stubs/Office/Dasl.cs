// Stand-in for Outlook's search engine: parses and evaluates the DASL filters given to Application.AdvancedSearch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    internal class Dasl
    {
        const string DateReceived = "urn:schemas:httpmail:datereceived";
        // Tokens: words as written, '( ) = < > <= >= <>', quoted values kept with their opening quote (' or ").
        readonly List<string> tokens;
        int pos;

        Dasl(List<string> tokens) { this.tokens = tokens; }

        internal static Func<MailItem, bool> Parse(string filter)
        {
            filter = filter.Trim();
            if (filter.StartsWith("@SQL=", StringComparison.OrdinalIgnoreCase)) filter = filter.Substring(5);
            if (filter == "") return m => true;
            var parser = new Dasl(Tokenize(filter));
            var expression = parser.Or();
            if (parser.pos < parser.tokens.Count) throw Error("unexpected " + parser.tokens[parser.pos], filter);
            return expression;
        }

        static Exception Error(string what, string filter = null) => new ArgumentException("Cannot parse condition: " + what + (filter != null ? " in " + filter : ""));

        static List<string> Tokenize(string s)
        {
            var tokens = new List<string>();
            for (int i = 0; i < s.Length;)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) i++;
                else if (c == '\'' || c == '"')
                {
                    var token = new StringBuilder().Append(c);
                    for (i++; ; i++)
                    {
                        if (i >= s.Length) throw Error("unterminated " + c, s);
                        if (s[i] != c) token.Append(s[i]);
                        else if (i + 1 < s.Length && s[i + 1] == c) token.Append(s[++i]);
                        else { i++; break; }
                    }
                    tokens.Add(token.ToString());
                }
                else if (c == '(' || c == ')') { tokens.Add(c.ToString()); i++; }
                else if ("=<>".IndexOf(c) >= 0)
                {
                    int j = i + 1;
                    if (j < s.Length && (s[j] == '=' || (c == '<' && s[j] == '>'))) j++;
                    tokens.Add(s.Substring(i, j - i));
                    i = j;
                }
                else
                {
                    int j = i;
                    while (j < s.Length && !char.IsWhiteSpace(s[j]) && "()'\"=<>".IndexOf(s[j]) < 0) j++;
                    tokens.Add(s.Substring(i, j - i));
                    i = j;
                }
            }
            return tokens;
        }

        string Next() => pos < tokens.Count ? tokens[pos++] : throw Error("unexpected end");

        bool Is(string word)
        {
            if (pos >= tokens.Count || !string.Equals(tokens[pos], word, StringComparison.OrdinalIgnoreCase)) return false;
            pos++;
            return true;
        }

        Func<MailItem, bool> Or()
        {
            var left = And();
            while (Is("OR")) { var a = left; var b = And(); left = m => a(m) || b(m); }
            return left;
        }

        Func<MailItem, bool> And()
        {
            var left = Not();
            while (Is("AND")) { var a = left; var b = Not(); left = m => a(m) && b(m); }
            return left;
        }

        Func<MailItem, bool> Not()
        {
            if (Is("NOT")) { var e = Not(); return m => !e(m); }
            if (!Is("(")) return Comparison();
            var inner = Or();
            if (!Is(")")) throw Error("missing )");
            return inner;
        }

        Func<MailItem, bool> Comparison()
        {
            var prop = Next();
            if (prop.StartsWith("'") || prop == ")") throw Error("expected a property at " + prop);
            prop = prop.TrimStart('"').ToLowerInvariant();
            var op = Next().ToLowerInvariant();
            var value = Next();
            if (!value.StartsWith("'")) throw Error("expected a quoted value at " + value);
            value = value.Substring(1);
            if (prop == DateReceived)
            {
                if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var when))
                    throw Error("bad date '" + value + "'");
                Compare(0, op);
                return m => Compare(Minute(m.ReceivedTime).CompareTo(Minute(when)), op);
            }
            var values = Property(prop);
            var test = Test(op, value);
            return m => values(m).Any(v => test(v ?? ""));
        }

        static DateTime Minute(DateTime t) => new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0);

        /// <summary>
        /// Only these schema names are known, and any other property makes Parse throw an
        /// ArgumentException, whereas Outlook's DASL filters accept any MAPI or schema property.
        /// </summary>
        static Func<MailItem, IEnumerable<string>> Property(string prop)
        {
            switch (prop)
            {
                case "urn:schemas:httpmail:fromemail":
                case "http://schemas.microsoft.com/mapi/proptag/0x5d01001f":
                    return m => new[] { m.SenderEmailAddress };
                case "urn:schemas:httpmail:subject":
                    return m => new[] { m.Subject };
                case "urn:schemas:httpmail:to":
                case "http://schemas.microsoft.com/mapi/proptag/0x0ea6001f":
                    return m => new[] { m.To }.Concat(m.Recipients.Snapshot().Where(r => r.Type == (int)OlMailRecipientType.olTo).SelectMany(r => new[] { r.Address, r.Name }));
                case "http://schemas.microsoft.com/mapi/proptag/0x3704001f":
                    return m => m.Attachments.Snapshot().Select(a => a.FileName);
                case "urn:schemas:httpmail:textdescription":
                    return m => new[] { m.Body };
                case "http://schemas.microsoft.com/mapi/proptag/0x0ea5001e":
                    return m => m.Attachments.Snapshot().Select(a => a.Text);
                default:
                    throw Error("unknown property " + prop);
            }
        }

        static Func<string, bool> Test(string op, string value)
        {
            switch (op)
            {
                case "like":
                    var like = new Regex("^" + string.Join(".*", value.Split('%').Select(Regex.Escape)) + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    return like.IsMatch;
                case "ci_phrasematch":
                    var phrase = Words(value);
                    return v =>
                    {
                        var words = Words(v);
                        for (int i = 0; phrase.Length > 0 && i + phrase.Length <= words.Length; i++)
                            if (phrase.Select((w, k) => w == words[i + k]).All(x => x)) return true;
                        return false;
                    };
                case "=": case "<>": case "<": case ">": case "<=": case ">=":
                    return v => Compare(string.Compare(v, value, StringComparison.OrdinalIgnoreCase), op);
                default:
                    throw Error("unknown operator " + op);
            }
        }

        static string[] Words(string s) => Regex.Split(s.ToLowerInvariant(), @"\W+").Where(w => w != "").ToArray();

        static bool Compare(int c, string op)
        {
            switch (op)
            {
                case "=": return c == 0;
                case "<>": return c != 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                case ">=": return c >= 0;
                default: throw Error("operator " + op + " does not apply here");
            }
        }
    }
}
