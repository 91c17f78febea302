/*
 * Holds a node path together with its lock token, user id, and either a file modification time or
 * a file path. Instances can be kept in one static concurrent set, which GetNodeTokenList hands
 * out and ClearNodeTokenList empties.
 */
namespace com.adobe.eacp.connectors.cqconnector;
public class CQNodeToken : object
{
	private string nodePath;
	private string lockToken;
	private string userId;
	private long fileModTime;
	private readonly string filePath;

	/// <summary>
	/// This set is static, so every caller shares it, and clearing it removes the entries for all
	/// of them.
	/// </summary>
	private static ConcurrentHashSet<CQNodeToken> m_lockTokenList = new ConcurrentHashSet<CQNodeToken>();

	public static void ClearNodeTokenList()
	{
		m_lockTokenList.clear();
	}

	/// <summary>
	/// Returns the shared set itself rather than a copy, so changes made through the result affect
	/// all users.
	/// </summary>
	public static ConcurrentHashSet<CQNodeToken> GetNodeTokenList()
	{
		return m_lockTokenList;
	}

	internal CQNodeToken(string nodePath, string lockToken, string userId, long fileModTime)
	{
		this.nodePath = nodePath;
		this.lockToken = lockToken;
		this.userId = userId;
		setFileModTime(fileModTime);
		this.filePath = null;
	}

	/// <summary>
	/// A token built with a modification time keeps filePath null, while a token built with a path
	/// starts its modification time at 0.
	/// </summary>
	internal CQNodeToken(string nodePath, string lockToken, string userId, string filePath)
	{
		this.nodePath = nodePath;
		this.lockToken = lockToken;
		this.userId = userId;
		this.filePath = filePath;
		setFileModTime(0);
	}

	public virtual string getLockToken()
	{
		return lockToken;
	}

	public virtual string getNodePath()
	{
		return nodePath;
	}

	public virtual string getFilePath()
	{
		return filePath;
	}

	public virtual long getFileModTime()
	{
		return fileModTime;
	}

	public virtual void setFileModTime(long fileModTime)
	{
		this.fileModTime = fileModTime;
	}

	public virtual string getUserId()
	{
		return userId;
	}
}
