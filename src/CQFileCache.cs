namespace com.adobe.eacp.connectors.cqconnector;

/// <summary>
/// One marked node: its local file path and how it is to be fetched; visited once handled.
/// </summary>
public class CQFileCache : object
{
	private readonly string session;
	private readonly string filePath;
	private readonly bool readOnly;
	private readonly bool deps;
	private volatile bool visited;

	public CQFileCache(string session, string filePath, bool readOnly, bool withDeps)
	{
		this.session = session;
		this.filePath = filePath;
		this.readOnly = readOnly;
		this.deps = withDeps;
	}

	public virtual string getFilePath() => filePath;

	public virtual bool isReadOnly() => readOnly;

	public virtual bool withDeps() => deps;

	public virtual bool isVisited() => visited;

	public virtual void setVisited(bool value) => visited = value;
}
