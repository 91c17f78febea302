// Stand-in for javax.xml.parsers DocumentBuilderFactory, DocumentBuilder, ParserConfigurationException (JAXP), over System.Xml.XmlDocument
using System.Xml;
using org.w3c.dom;

namespace javax.xml.parsers
{
    public class ParserConfigurationException : java.lang.Exception
    {
        public ParserConfigurationException(string m) : base(m) { }
    }

    public class DocumentBuilderFactory : java.lang.Object
    {
        bool noDoctype;
        protected DocumentBuilderFactory() { }
        public static DocumentBuilderFactory newInstance() => new();
        /// <summary>
        /// Both settings are ignored. Parsing never validates, and XmlDocument always resolves
        /// namespaces, which Java's default factory does not.
        /// </summary>
        public virtual void setValidating(bool validating) { }
        public virtual void setNamespaceAware(bool awareness) { }

        // External entities are never resolved (no XmlResolver), so the two external-entity features only record the request.
        public virtual void setFeature(string name, bool value)
        {
            switch (name)
            {
                case "http://apache.org/xml/features/disallow-doctype-decl": noDoctype = value; break;
                case "http://xml.org/sax/features/external-general-entities":
                case "http://xml.org/sax/features/external-parameter-entities":
                case "http://apache.org/xml/features/nonvalidating/load-external-dtd":
                case "http://javax.xml.XMLConstants/feature/secure-processing": break;
                default: throw new ParserConfigurationException("Feature '" + name + "' is not recognized.");
            }
        }

        public virtual DocumentBuilder newDocumentBuilder() => new(noDoctype);
    }

    public class DocumentBuilder : java.lang.Object
    {
        readonly bool noDoctype;
        internal DocumentBuilder(bool noDoctype) { this.noDoctype = noDoctype; }

        public virtual Document newDocument() => (Document)DomNode.wrap(new XmlDocument());

        public virtual Document parse(java.io.File f) => load(() => XmlReader.Create(java.io.File.openStream(f.getPath(), System.IO.FileMode.Open, System.IO.FileAccess.Read), settings()));

        public virtual Document parse(string uri)
        {
            if (uri == null) throw new java.lang.IllegalArgumentException("URI cannot be null");
            // Any string without a file: scheme is opened as a local path, so an http URI is not
            // fetched as Java's parse would fetch it.
            string path = uri.StartsWith("file:", System.StringComparison.OrdinalIgnoreCase) ? new System.Uri(uri).LocalPath : uri;
            return load(() => XmlReader.Create(java.io.File.openStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read), settings()));
        }

        public virtual Document parse(org.xml.sax.InputSource src)
        {
            if (src.reader == null) return parse(src.systemId);
            var sb = new System.Text.StringBuilder();
            var buf = new char[4096];
            for (int n; (n = src.reader.read(buf, 0, buf.Length)) != -1;) sb.Append(buf, 0, n);
            return load(() => XmlReader.Create(new System.IO.StringReader(sb.ToString()), settings()));
        }

        XmlReaderSettings settings() => new() { DtdProcessing = noDoctype ? DtdProcessing.Prohibit : DtdProcessing.Parse, XmlResolver = null, CloseInput = true };

        static Document load(System.Func<XmlReader> open)
        {
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            try
            {
                using var r = open();
                doc.Load(r);
            }
            catch (XmlException e) { throw new org.xml.sax.SAXException(e.Message, e); }
            catch (System.IO.IOException e) { throw new java.io.IOException(e.Message, e); }
            return (Document)DomNode.wrap(doc);
        }
    }
}
