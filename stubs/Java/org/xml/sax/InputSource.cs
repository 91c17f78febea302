// Stand-in for org.xml.sax.InputSource and SAXException (SAX), holding a java.io.Reader or a system id
namespace org.xml.sax
{
    public class InputSource : java.lang.Object
    {
        internal java.io.Reader reader;
        internal string systemId;
        public InputSource() { }
        public InputSource(java.io.Reader characterStream) { reader = characterStream; }
        public InputSource(string systemId) { this.systemId = systemId; }
        public virtual java.io.Reader getCharacterStream() => reader;
        public virtual string getSystemId() => systemId;
    }

    public class SAXException : java.lang.Exception
    {
        public SAXException(string m) : base(m) { }
        public SAXException(string m, System.Exception c) : base(m, c) { }
    }
}
