// Stand-in for the browser engine: the DOM behind IDocument/IElement, kept in an HtmlAgilityPack tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;
using Mono.WebBrowser.DOM;
using static Mono.WebKit.WebBrowser;

#pragma warning disable 67 // events of the interface that this engine never raises

namespace Mono.WebKit
{
    /// <summary>
    /// Apart from the Click event, which only Document raises, every member of this class throws
    /// whatever NotSupported() returns. A node of a real browser DOM would report its children,
    /// siblings, attributes and type and take event handlers. Element overrides only AppendChild
    /// and Parent.
    /// </summary>
    public abstract class Node : INode
    {
        public virtual INode AppendChild(INode child) => throw NotSupported();
        public virtual INode Parent => throw NotSupported();
        public void AttachEventHandler(string eventName, Delegate handler) => throw NotSupported();
        public void AttachEventHandler(string eventName, EventHandler handler) => throw NotSupported();
        public void DetachEventHandler(string eventName, Delegate handler) => throw NotSupported();
        public void DetachEventHandler(string eventName, EventHandler handler) => throw NotSupported();
        public void FireEvent(string eventName) => throw NotSupported();
        public INode InsertBefore(INode newChild, INode refChild) => throw NotSupported();
        public INode RemoveChild(INode child) => throw NotSupported();
        public INode ReplaceChild(INode newChild, INode oldChild) => throw NotSupported();
        public IntPtr AccessibleObject => throw NotSupported();
        public IAttributeCollection Attributes => throw NotSupported();
        public INodeList ChildNodes => throw NotSupported();
        public INode FirstChild => throw NotSupported();
        public INode LastChild => throw NotSupported();
        public string LocalName => throw NotSupported();
        public INode Next => throw NotSupported();
        public INode Previous => throw NotSupported();
        public IDocument Owner => throw NotSupported();
        public NodeType Type => throw NotSupported();
        public string Value { get => throw NotSupported(); set => throw NotSupported(); }
        public event NodeEventHandler DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseOver, MouseUp, OnBlur, OnFocus;
        public event NodeEventHandler Click;
        protected void RaiseClick() => Click?.Invoke(this, new NodeEventArgs(this));
    }

    /// <summary>A list of elements as GetElementsByTagName returns it (a snapshot).</summary>
    public class Elements : List<IElement>, IElementCollection
    {
        public Elements(IEnumerable<IElement> items) : base(items) { }
        INode INodeList.this[int index] { get => this[index]; set => throw NotSupported(); }
    }

    public class Document : Node, IDocument
    {
        readonly WebBrowser browser;
        readonly Dictionary<HtmlNode, Element> wrappers = new Dictionary<HtmlNode, Element>();
        IElement active;
        internal readonly HtmlDocument Html = new HtmlDocument();

        internal Document(WebBrowser browser, string url, string html)
        {
            this.browser = browser;
            Url = url;
            Html.LoadHtml(html);
        }

        // Internet Explorer serialises every call into its page on the UI thread; this lock does the
        // same for the panes, which change the page from background threads.
        internal static readonly object Sync = new object();

        internal Element Wrap(HtmlNode n) =>
            n == null || n.NodeType != HtmlNodeType.Element ? null : wrappers.TryGetValue(n, out var e) ? e : wrappers[n] = new Element(this, n);
        internal IEnumerable<HtmlNode> AllNodes => Html.DocumentNode.Descendants().Where(n => n.NodeType == HtmlNodeType.Element);
        internal void Changed() => browser.Changed(this);

        /// <summary>What a click on a drawn button does: the element gets the focus, then the document's Click.</summary>
        internal void Clicked(IElement element)
        {
            active = element;
            RaiseClick();
        }

        public string Url { get; }
        public IElement Active => active ?? Body;
        public IElement Body { get { lock (Sync) return Wrap(AllNodes.FirstOrDefault(n => n.Name == "body")); } }
        public IElement DocumentElement { get { lock (Sync) return Wrap(AllNodes.FirstOrDefault(n => n.Name == "html")); } }
        /// <summary>
        /// Reading the title gives the decoded text of the first title element, or an empty string
        /// if there is none. Setting it throws here, whereas a browser DOM replaces the document's
        /// title.
        /// </summary>
        public string Title { get { lock (Sync) return WebUtility.HtmlDecode(AllNodes.FirstOrDefault(n => n.Name == "title")?.InnerText ?? ""); } set => throw NotSupported(); }
        public IElement GetElementById(string id) { lock (Sync) return Wrap(AllNodes.FirstOrDefault(n => n.GetAttributeValue("id", null) == id)); }
        public IElement CreateElement(string tagName) { lock (Sync) return Wrap(Html.CreateElement(tagName.ToLowerInvariant())); }
        /// <summary>
        /// The argument is lower-cased and compared with each element's name, so "*" matches
        /// nothing here, whereas the DOM's getElementsByTagName returns every element for "*".
        /// </summary>
        public IElementCollection GetElementsByTagName(string id) { lock (Sync) return new Elements(AllNodes.Where(n => n.Name == id.ToLowerInvariant()).Select(Wrap)); }

        public IAttribute CreateAttribute(string name) => throw NotSupported();
        /// <summary>
        /// No element is ever found at a point here: the call throws, where a browser DOM returns
        /// the element drawn at those coordinates.
        /// </summary>
        public IElement GetElement(int x, int y) => throw NotSupported();
        public string InvokeScript(string script) => throw NotSupported();
        public void Write(string text) => throw NotSupported();
        public string ActiveLinkColor { get => throw NotSupported(); set => throw NotSupported(); }
        public IElementCollection Anchors => throw NotSupported();
        public IElementCollection Applets => throw NotSupported();
        public string BackColor { get => throw NotSupported(); set => throw NotSupported(); }
        public string Background { get => throw NotSupported(); set => throw NotSupported(); }
        public string Charset { get => throw NotSupported(); set => throw NotSupported(); }
        public string Cookie { get => throw NotSupported(); set => throw NotSupported(); }
        public IDocumentType DocType => throw NotSupported();
        public string Domain => throw NotSupported();
        public string ForeColor { get => throw NotSupported(); set => throw NotSupported(); }
        public IElementCollection Forms => throw NotSupported();
        public IElementCollection Images => throw NotSupported();
        public IDOMImplementation Implementation => throw NotSupported();
        public string LinkColor { get => throw NotSupported(); set => throw NotSupported(); }
        public IElementCollection Links => throw NotSupported();
        public IStylesheetList Stylesheets => throw NotSupported();
        public string VisitedLinkColor { get => throw NotSupported(); set => throw NotSupported(); }
        public IWindow Window => throw NotSupported();
        public event EventHandler LoadStopped;
    }

    public class Element : Node, IElement
    {
        readonly Document document;
        internal readonly HtmlNode N;

        internal Element(Document document, HtmlNode node)
        {
            this.document = document;
            N = node;
        }

        // Internet Explorer's SetAttribute takes the property name "className" for the class attribute.
        static string AttributeName(string name) => name == "ClassName" || name == "className" ? "class" : name.ToLowerInvariant();

        public string GetAttribute(string name) { lock (Document.Sync) return WebUtility.HtmlDecode(N.GetAttributeValue(AttributeName(name), "")); }
        public bool HasAttribute(string name) { lock (Document.Sync) return N.Attributes[AttributeName(name)] != null; }
        public void SetAttribute(string name, string value)
        {
            lock (Document.Sync)
                N.SetAttributeValue(AttributeName(name), value ?? "");
            document.Changed();
        }
        public string Style { get => GetAttribute("style"); set => SetAttribute("style", value); }
        public string TagName => N.Name.ToUpperInvariant();

        public string InnerText
        {
            get { lock (Document.Sync) return WebUtility.HtmlDecode(N.InnerText); }
            set
            {
                lock (Document.Sync)
                {
                    N.RemoveAllChildren();
                    N.AppendChild(document.Html.CreateTextNode(WebUtility.HtmlEncode(value ?? "")));
                }
                document.Changed();
            }
        }

        public string InnerHTML
        {
            get { lock (Document.Sync) return N.InnerHtml; }
            set
            {
                lock (Document.Sync)
                    N.InnerHtml = value ?? "";
                document.Changed();
            }
        }

        public IElement AppendChild(IElement child)
        {
            lock (Document.Sync)
            {
                var node = ((Element)child).N;
                node.Remove();
                N.AppendChild(node);
            }
            document.Changed();
            return child;
        }
        public override INode AppendChild(INode child) => AppendChild((IElement)child);
        public override INode Parent { get { lock (Document.Sync) return document.Wrap(N.ParentNode); } }
        public IElementCollection Children { get { lock (Document.Sync) return new Elements(N.ChildNodes.Select(document.Wrap).Where(e => e != null)); } }
        public IElementCollection All { get { lock (Document.Sync) return new Elements(N.Descendants().Select(document.Wrap).Where(e => e != null)); } }
        public IElementCollection GetElementsByTagName(string id) { lock (Document.Sync) return new Elements(N.Descendants(id.ToLowerInvariant()).Select(document.Wrap)); }

        public void Blur() => throw NotSupported();
        public void Focus() => throw NotSupported();
        public void ScrollIntoView(bool alignWithTop) => throw NotSupported();
        public int ClientHeight => throw NotSupported();
        public int ClientWidth => throw NotSupported();
        public System.IO.Stream ContentStream => throw NotSupported();
        public bool Disabled { get => throw NotSupported(); set => throw NotSupported(); }
        public int OffsetHeight => throw NotSupported();
        public int OffsetLeft => throw NotSupported();
        public IElement OffsetParent => throw NotSupported();
        public int OffsetTop => throw NotSupported();
        public int OffsetWidth => throw NotSupported();
        public string OuterHTML { get => throw NotSupported(); set => throw NotSupported(); }
        public string OuterText { get => throw NotSupported(); set => throw NotSupported(); }
        public int ScrollHeight => throw NotSupported();
        public int ScrollLeft { get => throw NotSupported(); set => throw NotSupported(); }
        public int ScrollTop { get => throw NotSupported(); set => throw NotSupported(); }
        public int ScrollWidth => throw NotSupported();
        public int TabIndex { get => throw NotSupported(); set => throw NotSupported(); }
    }
}
