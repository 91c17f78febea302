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

// Namespaces the connector imports without using anything from them.
namespace javax.jcr.version { internal static class Marker { } }
namespace javax.jcr.@lock { internal static class Marker { } }
namespace javax.jcr.nodetype { internal static class Marker { } }
namespace org.apache.jackrabbit.commons { internal static class Marker { } }
namespace org.apache.jackrabbit.commons.cnd { internal static class Marker { } }
namespace org.apache.jackrabbit.value { internal static class Marker { } }
namespace org.json { internal static class Marker { } }
