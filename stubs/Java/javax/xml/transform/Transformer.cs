// Stand-in for javax.xml.transform (TransformerFactory, Transformer, OutputKeys, Source, Result, TransformerException) and javax.xml.transform.dom.DOMSource, javax.xml.transform.stream.StreamResult (JAXP): the identity transform of a DOM to a file, over System.Xml.XmlWriter
using System.Collections.Generic;
using System.Xml;

namespace javax.xml.transform
{
    public interface Source { }
    public interface Result { }

    public class OutputKeys : java.lang.Object
    {
        public const string ENCODING = "encoding", INDENT = "indent", OMIT_XML_DECLARATION = "omit-xml-declaration", STANDALONE = "standalone", METHOD = "method";
    }

    public class TransformerException : java.lang.Exception
    {
        public TransformerException(string m, System.Exception c) : base(m, c) { }
    }

    public class TransformerFactory : java.lang.Object
    {
        protected TransformerFactory() { }
        public static TransformerFactory newInstance() => new();
        public virtual Transformer newTransformer() => new();
    }

    public class Transformer : java.lang.Object
    {
        readonly Dictionary<string, string> props = new();
        internal Transformer() { }
        /// <summary>
        /// Any name is stored, whereas Java rejects an unsupported name that is not qualified by a
        /// namespace.
        /// </summary>
        public virtual void setOutputProperty(string name, string value) => props[name] = value;
        public virtual string getOutputProperty(string name) => props.TryGetValue(name, out var v) ? v : null;

        /// <summary>
        /// Only a DOMSource and a file-backed StreamResult are handled, and the method key is never
        /// read, so output is always XML. Java also takes other sources and results, and the html
        /// and text methods.
        /// </summary>
        public virtual void transform(Source source, Result result)
        {
            var node = org.w3c.dom.DomNode.unwrap(((dom.DOMSource)source).getNode());
            string enc = getOutputProperty(OutputKeys.ENCODING) ?? "UTF-8";
            string amount = getOutputProperty("{http://xml.apache.org/xslt}indent-amount") ?? getOutputProperty("{http://xml.apache.org/xalan}indent-amount") ?? "0";
            try
            {
                var encoding = org.apache.commons.io.Charsets.get(enc);
                if (encoding is System.Text.UTF8Encoding) encoding = new System.Text.UTF8Encoding(false);
                using var fs = java.io.File.openStream(((stream.StreamResult)result).file.getPath(), System.IO.FileMode.Create, System.IO.FileAccess.Write);
                using var tw = new System.IO.StreamWriter(fs, encoding);
                if (getOutputProperty(OutputKeys.OMIT_XML_DECLARATION) != "yes")
                    tw.Write("<?xml version=\"1.0\" encoding=\"" + enc + "\" standalone=\"" + (getOutputProperty(OutputKeys.STANDALONE) ?? "no") + "\"?>");
                var settings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment, CheckCharacters = false,
                    Indent = getOutputProperty(OutputKeys.INDENT) == "yes", IndentChars = new string(' ', int.Parse(amount)), NewLineChars = "\n"
                };
                using (var w = XmlWriter.Create(tw, settings))
                {
                    if (node is XmlDocument d) { foreach (XmlNode c in d.ChildNodes) if (c is not XmlDeclaration) c.WriteTo(w); }
                    else node.WriteTo(w);
                }
                if (settings.Indent) tw.Write('\n');
            }
            catch (System.Exception e) when (e is System.IO.IOException or XmlException or System.ArgumentException or java.io.IOException or java.lang.IllegalArgumentException)
            {
                throw new TransformerException(e.Message, e);
            }
        }
    }
}

namespace javax.xml.transform.dom
{
    public class DOMSource : java.lang.Object, Source
    {
        readonly org.w3c.dom.Node node;
        public DOMSource(org.w3c.dom.Node n) { node = n; }
        public virtual org.w3c.dom.Node getNode() => node;
    }
}

namespace javax.xml.transform.stream
{
    public class StreamResult : java.lang.Object, Result
    {
        internal readonly java.io.File file;
        public StreamResult(java.io.File f) { file = f; }
    }
}
