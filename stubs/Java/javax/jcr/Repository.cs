// Stand-in for the javax.jcr interfaces and RepositoryException the connector names (JCR 2.0 API)
namespace javax.jcr
{
    public interface Repository { }

    public interface Item
    {
        Node getParent();
    }

    public interface Node : Item
    {
        bool isNodeType(string nodeTypeName);
    }

    public interface Session { }

    public class RepositoryException : java.lang.Exception
    {
        public RepositoryException() { }
        public RepositoryException(string m) : base(m) { }
        public RepositoryException(string m, System.Exception c) : base(m, c) { }
    }
}

