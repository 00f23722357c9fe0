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
    public abstract class Node : INode
    {
        public virtual INode AppendChild(INode child) => throw NS();
        public virtual INode Parent => throw NS();
        public void AttachEventHandler(string eventName, Delegate handler) => throw NS();
        public void AttachEventHandler(string eventName, EventHandler handler) => throw NS();
        public void DetachEventHandler(string eventName, Delegate handler) => throw NS();
        public void DetachEventHandler(string eventName, EventHandler handler) => throw NS();
        public void FireEvent(string eventName) => throw NS();
        public INode InsertBefore(INode newChild, INode refChild) => throw NS();
        public INode RemoveChild(INode child) => throw NS();
        public INode ReplaceChild(INode newChild, INode oldChild) => throw NS();
        public IntPtr AccessibleObject => throw NS();
        public IAttributeCollection Attributes => throw NS();
        public INodeList ChildNodes => throw NS();
        public INode FirstChild => throw NS();
        public INode LastChild => throw NS();
        public string LocalName => throw NS();
        public INode Next => throw NS();
        public INode Previous => throw NS();
        public IDocument Owner => throw NS();
        public NodeType Type => throw NS();
        public string Value { get => throw NS(); set => throw NS(); }
        public event NodeEventHandler DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseOver, MouseUp, OnBlur, OnFocus;
        public event NodeEventHandler Click;
        protected void RaiseClick() => Click?.Invoke(this, new NodeEventArgs(this));
    }

    /// <summary>A list of elements as GetElementsByTagName returns it (a snapshot).</summary>
    public class Elements : List<IElement>, IElementCollection
    {
        public Elements(IEnumerable<IElement> items) : base(items) { }
        INode INodeList.this[int index] { get => this[index]; set => throw NS(); }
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
        public string Title { get { lock (Sync) return WebUtility.HtmlDecode(AllNodes.FirstOrDefault(n => n.Name == "title")?.InnerText ?? ""); } set => throw NS(); }
        public IElement GetElementById(string id) { lock (Sync) return Wrap(AllNodes.FirstOrDefault(n => n.GetAttributeValue("id", null) == id)); }
        public IElement CreateElement(string tagName) { lock (Sync) return Wrap(Html.CreateElement(tagName.ToLowerInvariant())); }
        public IElementCollection GetElementsByTagName(string id) { lock (Sync) return new Elements(AllNodes.Where(n => n.Name == id.ToLowerInvariant()).Select(Wrap)); }

        public IAttribute CreateAttribute(string name) => throw NS();
        public IElement GetElement(int x, int y) => throw NS();
        public string InvokeScript(string script) => throw NS();
        public void Write(string text) => throw NS();
        public string ActiveLinkColor { get => throw NS(); set => throw NS(); }
        public IElementCollection Anchors => throw NS();
        public IElementCollection Applets => throw NS();
        public string BackColor { get => throw NS(); set => throw NS(); }
        public string Background { get => throw NS(); set => throw NS(); }
        public string Charset { get => throw NS(); set => throw NS(); }
        public string Cookie { get => throw NS(); set => throw NS(); }
        public IDocumentType DocType => throw NS();
        public string Domain => throw NS();
        public string ForeColor { get => throw NS(); set => throw NS(); }
        public IElementCollection Forms => throw NS();
        public IElementCollection Images => throw NS();
        public IDOMImplementation Implementation => throw NS();
        public string LinkColor { get => throw NS(); set => throw NS(); }
        public IElementCollection Links => throw NS();
        public IStylesheetList Stylesheets => throw NS();
        public string VisitedLinkColor { get => throw NS(); set => throw NS(); }
        public IWindow Window => throw NS();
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

        public void Blur() => throw NS();
        public void Focus() => throw NS();
        public void ScrollIntoView(bool alignWithTop) => throw NS();
        public int ClientHeight => throw NS();
        public int ClientWidth => throw NS();
        public System.IO.Stream ContentStream => throw NS();
        public bool Disabled { get => throw NS(); set => throw NS(); }
        public int OffsetHeight => throw NS();
        public int OffsetLeft => throw NS();
        public IElement OffsetParent => throw NS();
        public int OffsetTop => throw NS();
        public int OffsetWidth => throw NS();
        public string OuterHTML { get => throw NS(); set => throw NS(); }
        public string OuterText { get => throw NS(); set => throw NS(); }
        public int ScrollHeight => throw NS();
        public int ScrollLeft { get => throw NS(); set => throw NS(); }
        public int ScrollTop { get => throw NS(); set => throw NS(); }
        public int ScrollWidth => throw NS();
        public int TabIndex { get => throw NS(); set => throw NS(); }
    }
}
