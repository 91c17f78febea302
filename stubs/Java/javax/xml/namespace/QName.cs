// Stand-in for javax.xml.namespace.QName (Java class library)
namespace javax.xml.@namespace
{
    public class QName : java.lang.Object
    {
        readonly string ns, local;
        /// <summary>
        /// A null localPart is stored here, whereas Java's constructor throws
        /// IllegalArgumentException.
        /// </summary>
        public QName(string namespaceURI, string localPart) { ns = namespaceURI ?? ""; local = localPart; }
        public virtual string getNamespaceURI() => ns;
        public virtual string getLocalPart() => local;
        public override bool equals(object o) => o is QName q && q.ns == ns && q.local == local;
        public override int hashCode() => ns.GetHashCode() ^ local.GetHashCode();
        public override string toString() => ns.Length == 0 ? local : "{" + ns + "}" + local;
    }
}
