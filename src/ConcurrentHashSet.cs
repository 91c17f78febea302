namespace com.adobe.eacp.connectors.cqconnector;

/// <summary>
/// Thread-safe set: a MapBackedSet over a ConcurrentHashMap.
/// </summary>
public class ConcurrentHashSet : MapBackedSet
{
	public ConcurrentHashSet() : base(new java.util.concurrent.ConcurrentHashMap())
	{
	}
}

public class ConcurrentHashSet<T> : ConcurrentHashSet
{
}
