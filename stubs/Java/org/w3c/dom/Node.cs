// Stand-in for org.w3c.dom Node, Document, Element, NodeList, NamedNodeMap, DOMException (W3C DOM), as wrappers over System.Xml.XmlNode
using System.Runtime.CompilerServices;
using System.Xml;

namespace org.w3c.dom
{
    public interface Node
    {
        Node appendChild(Node newChild);
        Node insertBefore(Node newChild, Node refChild);
        NamedNodeMap getAttributes();
        Node getFirstChild();
        Node getNextSibling();
        Node getParentNode();
        short getNodeType();
        string getNodeName();
        string getNodeValue();
        string getTextContent();
        void normalize();

        public static class __Fields
        {
            public const short ELEMENT_NODE = 1, ATTRIBUTE_NODE = 2, TEXT_NODE = 3, CDATA_SECTION_NODE = 4, COMMENT_NODE = 8, DOCUMENT_NODE = 9;
        }
    }

    public interface Document : Node
    {
        Element createElement(string tagName);
        Element getDocumentElement();
        NodeList getElementsByTagName(string tagname);
        void setStrictErrorChecking(bool strictErrorChecking);
    }

    public interface Element : Node
    {
        string getAttribute(string name);
        void setAttribute(string name, string value);
        NodeList getElementsByTagName(string name);
    }

    public interface NodeList
    {
        int getLength();
        Node item(int index);
    }

    public interface NamedNodeMap
    {
        Node getNamedItem(string name);
        int getLength();
    }

    public class DOMException : java.lang.RuntimeException
    {
        public const short INDEX_SIZE_ERR = 1, HIERARCHY_REQUEST_ERR = 3, WRONG_DOCUMENT_ERR = 4, INVALID_CHARACTER_ERR = 5, NOT_FOUND_ERR = 8;
        public short code;
        public DOMException(short code, string message) : base(message) { this.code = code; }
    }

    // One wrapper per XmlNode, so wrappers compare like the nodes they stand for.
    internal class DomNode : java.lang.Object, Node
    {
        static readonly ConditionalWeakTable<XmlNode, DomNode> wrappers = new();
        internal readonly XmlNode x;
        protected DomNode(XmlNode x) { this.x = x; }

        internal static DomNode wrap(XmlNode x)
        {
            while (x is XmlDeclaration) x = x.NextSibling;
            if (x == null) return null;
            return wrappers.GetValue(x, n => n is XmlDocument d ? new DomDocument(d) : n is XmlElement e ? new DomElement(e) : new DomNode(n));
        }

        internal static XmlNode unwrap(Node n) => n == null ? null : n is DomNode d ? d.x : throw new DOMException(DOMException.WRONG_DOCUMENT_ERR, "WRONG_DOCUMENT_ERR: A node is used in a different document than the one that created it.");

        internal static T dom<T>(System.Func<T> f)
        {
            try { return f(); }
            catch (XmlException e) { throw new DOMException(DOMException.INVALID_CHARACTER_ERR, "INVALID_CHARACTER_ERR: An invalid or illegal XML character is specified. " + e.Message); }
            catch (System.ArgumentException e) { throw new DOMException(DOMException.WRONG_DOCUMENT_ERR, "WRONG_DOCUMENT_ERR: " + e.Message); }
            catch (System.InvalidOperationException e) { throw new DOMException(DOMException.HIERARCHY_REQUEST_ERR, "HIERARCHY_REQUEST_ERR: " + e.Message); }
        }

        internal static void dom(System.Action a) => dom(() => { a(); return 0; });
        public Node appendChild(Node c) => dom(() => wrap(x.AppendChild(unwrap(c))));
        public Node insertBefore(Node c, Node r) => dom(() => wrap(x.InsertBefore(unwrap(c), unwrap(r))));
        public NamedNodeMap getAttributes() => x.Attributes == null ? null : new DomAttributes(x.Attributes);
        public Node getFirstChild() => wrap(x.FirstChild);
        public Node getNextSibling() => wrap(x.NextSibling);
        public Node getParentNode() => wrap(x.ParentNode);
        public short getNodeType() => x.NodeType switch
        {
            XmlNodeType.Whitespace or XmlNodeType.SignificantWhitespace => 3,
            var t => (short)t
        };
        public string getNodeName() => x.NodeType switch
        {
            XmlNodeType.Text or XmlNodeType.Whitespace or XmlNodeType.SignificantWhitespace => "#text",
            XmlNodeType.Document => "#document",
            _ => x.Name
        };
        public string getNodeValue() => x.Value;
        public string getTextContent() => x is XmlDocument ? null : x.InnerText;
        public void normalize() => x.Normalize();
        public override string toString() => "[" + getNodeName() + ": " + getNodeValue() + "]";
    }

    internal sealed class DomElement : DomNode, Element
    {
        readonly XmlElement e;
        internal DomElement(XmlElement e) : base(e) { this.e = e; }
        public string getAttribute(string name) => e.GetAttribute(name);
        public void setAttribute(string name, string value) => dom(() => e.SetAttribute(name, value));
        public NodeList getElementsByTagName(string name) => new DomList(e.GetElementsByTagName(name));
    }

    internal sealed class DomDocument : DomNode, Document
    {
        readonly XmlDocument d;
        internal DomDocument(XmlDocument d) : base(d) { this.d = d; }
        public Element createElement(string tagName) => dom(() => (Element)wrap(d.CreateElement(tagName)));
        public Element getDocumentElement() => (Element)wrap(d.DocumentElement);
        public NodeList getElementsByTagName(string name) => new DomList(d.GetElementsByTagName(name));
        public void setStrictErrorChecking(bool strict) { }
    }

    internal sealed class DomList : java.lang.Object, NodeList
    {
        readonly XmlNodeList list;
        internal DomList(XmlNodeList l) { list = l; }
        public int getLength() => list.Count;
        public Node item(int i) => i >= 0 && i < list.Count ? DomNode.wrap(list[i]) : null;
    }

    internal sealed class DomAttributes : java.lang.Object, NamedNodeMap
    {
        readonly XmlAttributeCollection a;
        internal DomAttributes(XmlAttributeCollection a) { this.a = a; }
        public Node getNamedItem(string name) => DomNode.wrap(a[name]);
        public int getLength() => a.Count;
    }
}
