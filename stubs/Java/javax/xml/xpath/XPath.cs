// Stand-in for javax.xml.xpath (XPathFactory, XPath, XPathExpression, XPathConstants, XPathExpressionException) (JAXP), over System.Xml.XPath
using javax.xml.@namespace;

namespace javax.xml.xpath
{
    public class XPathConstants : java.lang.Object
    {
        public static readonly QName NODESET = new("http://www.w3.org/1999/XSL/Transform", "NODESET");
    }

    public class XPathExpressionException : java.lang.Exception
    {
        public XPathExpressionException(string m, System.Exception c) : base(m, c) { }
    }

    public interface XPath { XPathExpression compile(string expression); }
    public interface XPathExpression { object evaluate(object item, QName returnType); }

    public class XPathFactory : java.lang.Object
    {
        protected XPathFactory() { }
        public static XPathFactory newInstance() => new();
        public virtual XPath newXPath() => new Impl(null);

        sealed class Impl : java.lang.Object, XPath, XPathExpression
        {
            readonly System.Xml.XPath.XPathExpression expr;
            internal Impl(System.Xml.XPath.XPathExpression e) { expr = e; }

            public XPathExpression compile(string expression)
            {
                try { return new Impl(System.Xml.XPath.XPathExpression.Compile(expression ?? throw new java.lang.NullPointerException())); }
                catch (System.Xml.XPath.XPathException e) { throw new XPathExpressionException(e.Message, e); }
            }

            public object evaluate(object item, QName returnType)
            {
                // Only NODESET is accepted, whereas Java also evaluates to STRING, NUMBER, BOOLEAN
                // and NODE.
                if (!XPathConstants.NODESET.equals(returnType)) throw new java.lang.IllegalArgumentException("Unsupported return type " + returnType);
                var node = org.w3c.dom.DomNode.unwrap((org.w3c.dom.Node)item);
                try { return new org.w3c.dom.DomList(node.SelectNodes(expr.Expression)); }
                catch (System.Xml.XPath.XPathException e) { throw new XPathExpressionException(e.Message, e); }
            }
        }
    }
}
