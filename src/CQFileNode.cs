namespace com.adobe.eacp.connectors.cqconnector;

/// <summary>
/// One file of an upload or check-in manifest with its dependents, relative to the file.
/// </summary>
public class CQFileNode : object
{
	private readonly string file;
	private readonly java.util.List dependents;

	public CQFileNode(string file, java.util.List dependents)
	{
		this.file = file;
		this.dependents = dependents;
	}

	public virtual string getFile() => file;

	public virtual java.util.List getDependents() => dependents;
}
