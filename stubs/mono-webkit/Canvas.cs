// Stand-in for the browser engine: draws the visible text of the page, with a real button for each "-btn-div" element.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using HtmlAgilityPack;

namespace Mono.WebKit
{
    /// <summary>
    /// A plain flow layout: block elements start new lines, table rows stay on one line with " | " between
    /// cells, long lines wrap. Colours and bold come from the style attribute and from ".class" rules of the
    /// page's style sheet (color, background[-color], font-weight: bold); display: none comes from the style
    /// attribute only.
    /// </summary>
    class Canvas : Panel
    {
        /// <summary>
        /// The page is laid out as text only, with no images, links or form fields drawn, and only
        /// elements whose id ends in -btn-div become clickable.
        /// </summary>
        const int Pad = 6;
        static readonly HashSet<string> Blocks = new HashSet<string>("address article aside blockquote body dd div dl dt fieldset footer form h1 h2 h3 h4 h5 h6 header hr li main nav ol p pre section table tbody tfoot thead tr ul".Split(' '));
        static readonly HashSet<string> Unseen = new HashSet<string>("head script style title template noscript".Split(' '));
        static readonly HashSet<string> BoldTags = new HashSet<string>("b strong th h1 h2 h3 h4 h5 h6".Split(' '));

        readonly WebBrowser browser;
        readonly Font font = SystemFonts.DefaultFont, bold = new Font(SystemFonts.DefaultFont, FontStyle.Bold);
        readonly List<(Rectangle Box, Color Colour)> fills = new List<(Rectangle, Color)>();
        readonly List<(string Text, Font Font, Color Colour, Point At)> words = new List<(string, Font, Color, Point)>();
        Dictionary<string, string> classRules = new Dictionary<string, string>();
        Document document;
        int x, y, lineHeight, width, laidOutWidth = -1;
        bool space;

        public Canvas(WebBrowser browser)
        {
            this.browser = browser;
            AutoScroll = true;
            BackColor = Color.White;
            DoubleBuffered = true;
            // A click outside the buttons puts the focus on the body, as in Internet Explorer.
            MouseClick += (s, e) => document?.Clicked(document.Body);
        }

        internal void Relayout()
        {
            lock (Document.Sync)
                LayOutPage();
        }

        void LayOutPage()
        {
            document = browser.CurrentDocument;
            laidOutWidth = ClientSize.Width;
            SuspendLayout();
            foreach (var old in Controls.OfType<Button>().ToList())
                old.Dispose();
            fills.Clear();
            words.Clear();
            x = y = Pad;
            lineHeight = 0;
            space = false;
            width = Math.Max(ClientSize.Width - 2 * Pad - SystemInformation.VerticalScrollBarWidth, 60);
            if (document != null)
            {
                ReadStyleSheet();
                var root = document.AllNodes.FirstOrDefault(n => n.Name == "body") ?? document.Html.DocumentNode;
                Walk(root, ForeColor, false, false);
                Break(false);
            }
            AutoScrollMinSize = new Size(0, y + Pad);
            ResumeLayout();
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (document != null && ClientSize.Width != laidOutWidth)
                Relayout();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var scroll = AutoScrollPosition;
            foreach (var (box, colour) in Enumerable.Reverse(fills))
                using (var brush = new SolidBrush(colour))
                    e.Graphics.FillRectangle(brush, box.X + scroll.X, box.Y + scroll.Y, box.Width, box.Height);
            foreach (var w in words)
                TextRenderer.DrawText(e.Graphics, w.Text, w.Font, new Point(w.At.X + scroll.X, w.At.Y + scroll.Y), w.Colour, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
        }

        void ReadStyleSheet()
        {
            classRules = new Dictionary<string, string>();
            foreach (var style in document.AllNodes.Where(n => n.Name == "style"))
                foreach (Match rule in Regex.Matches(Regex.Replace(style.InnerText, @"/\*.*?\*/", "", RegexOptions.Singleline), @"([^{}]+)\{([^}]*)\}"))
                    foreach (var selector in rule.Groups[1].Value.Split(',').Select(s => s.Trim()).Where(s => Regex.IsMatch(s, @"^\.[\w-]+$")))
                        classRules[selector.Substring(1)] = (classRules.TryGetValue(selector.Substring(1), out var d) ? d + ";" : "") + rule.Groups[2].Value;
        }

        static bool Hidden(HtmlNode n) => Regex.IsMatch(n.GetAttributeValue("style", ""), @"display\s*:\s*none", RegexOptions.IgnoreCase);

        /// <summary>The declarations that apply to the element: its classes' rules, then its style attribute.</summary>
        string Declarations(HtmlNode n) =>
            string.Join(";", n.GetAttributeValue("class", "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(c => classRules.TryGetValue(c, out var d) ? d : "")) + ";" + n.GetAttributeValue("style", "");

        static Color? ColourOf(string declarations, string property)
        {
            var m = Regex.Matches(declarations, @"(?<![\w-])" + property + @"\s*:\s*([^;\s]+)", RegexOptions.IgnoreCase);
            // An unreadable last value gives null, so the inherited colour is used, where a
            // browser would keep the element's previous valid declaration.
            try { return m.Count == 0 ? (Color?)null : ColorTranslator.FromHtml(m[m.Count - 1].Groups[1].Value); }
            catch (Exception) { return null; }
        }

        void Walk(HtmlNode parent, Color colour, bool isBold, bool inRow)
        {
            foreach (var n in parent.ChildNodes)
            {
                if (n.NodeType == HtmlNodeType.Text)
                    Words(WebUtility.HtmlDecode(n.InnerText), colour, isBold);
                if (n.NodeType != HtmlNodeType.Element || Unseen.Contains(n.Name) || Hidden(n))
                    continue;
                if (n.GetAttributeValue("id", "").EndsWith("-btn-div"))
                {
                    AddButton(n);
                    continue;
                }
                string declarations = Declarations(n);
                bool block = Blocks.Contains(n.Name) && !inRow;
                // Backgrounds are painted only on block elements outside table rows; a browser
                // also paints them on inline elements and cells.
                var background = block ? ColourOf(declarations, "background(?:-color)?") : null;
                if ((n.Name == "td" || n.Name == "th") && x > Pad)
                    Words(" | ", Color.Gray, false);
                if (block)
                    Break(false);
                if (n.Name == "br")
                {
                    Break(true);
                    continue;
                }
                if (n.Name == "hr")
                {
                    fills.Add((new Rectangle(Pad, y + 4, width, 1), Color.Silver));
                    y += 9;
                    continue;
                }
                int top = y;
                if (background != null)
                    y += 3;
                Walk(n, ColourOf(declarations, "color") ?? colour,
                    isBold || BoldTags.Contains(n.Name) || Regex.IsMatch(declarations, @"font-weight\s*:\s*(bold|[6-9]00)"),
                    inRow || n.Name == "tr");
                if (block)
                    Break(false);
                if (background != null)
                {
                    y += 3;
                    fills.Add((new Rectangle(0, top, width + 2 * Pad, y - top), background.Value));
                }
            }
        }

        void Words(string text, Color colour, bool isBold)
        {
            if (text.Length == 0)
                return;
            space |= char.IsWhiteSpace(text[0]);
            var f = isBold ? bold : font;
            // Whitespace always collapses, even inside pre, where a browser keeps it as written.
            foreach (var word in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                int w = TextRenderer.MeasureText(word, f, Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix).Width;
                Place(w, f.Height);
                words.Add((word, f, colour, new Point(x, y)));
                x += w;
                space = true;
            }
            space = char.IsWhiteSpace(text[text.Length - 1]);
        }

        void AddButton(HtmlNode n)
        {
            var element = document.Wrap(n);
            var button = new Button { Text = Regex.Replace(WebUtility.HtmlDecode(n.InnerText), @"\s+", " ").Trim(), AutoSize = true, UseMnemonic = false, Name = n.GetAttributeValue("id", ""), BackColor = SystemColors.Control };
            var size = button.GetPreferredSize(Size.Empty);
            Place(size.Width, size.Height + 2);
            button.Bounds = new Rectangle(x + AutoScrollPosition.X, y + AutoScrollPosition.Y, size.Width, size.Height);
            var owner = document;
            button.Click += (s, e) => owner.Clicked(element);
            Controls.Add(button);
            x += size.Width;
            space = true;
        }

        /// <summary>Moves to the next line when an item of this width does not fit on the current one.</summary>
        void Place(int itemWidth, int itemHeight)
        {
            if (space && x > Pad)
                x += TextRenderer.MeasureText(" ", font, Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix).Width + 1;
            if (x > Pad && x + itemWidth > Pad + width)
                Break(false);
            lineHeight = Math.Max(lineHeight, itemHeight);
        }

        void Break(bool evenIfEmpty)
        {
            if (x > Pad || evenIfEmpty)
                y += lineHeight > 0 ? lineHeight : font.Height;
            x = Pad;
            lineHeight = 0;
            space = false;
        }
    }
}
