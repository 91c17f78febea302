namespace com.adobe.eacp.connectors.cqconnector;

/// <summary>
/// Checks in one file of a check-in manifest. The local file maps to its node path under the working
/// folder; an existing node is checked in with the file's dependents, a file with no node yet is
/// uploaded as a new node, after its parent folders are ensured.
/// </summary>
public class CheckinOrUploadTask : CQTask
{
	private readonly string session;
	private readonly CQFileNode fileNode;
	private readonly string versionLabel;
	private readonly string userId;
	private readonly string workingDirPath;
	private readonly bool isDAM;
	private readonly java.util.List lockTokenInfos;
	private readonly bool ignoreLockTokens;

	public CheckinOrUploadTask(string session, CQFileNode fileNode, string versionLabel, string userId, string workingDirPath, bool isDAM, java.util.List lockTokenInfos, bool ignoreLockTokens) : base("CheckinOrUploadTask")
	{
		this.session = session;
		this.fileNode = fileNode;
		this.versionLabel = versionLabel;
		this.userId = userId;
		this.workingDirPath = workingDirPath;
		this.isDAM = isDAM;
		this.lockTokenInfos = lockTokenInfos;
		this.ignoreLockTokens = ignoreLockTokens;
	}

	public override void RunInternal()
	{
		string localFilePath = fileNode.getFile();
		// As in CRXNodeCheckin: C:\w\content\a.docx under C:\w gives \content\a.docx, the node /content/a.docx.
		string nodePath = CQConnectorUtil.getRelativePath(localFilePath, workingDirPath, "\\");
		if (nodePath == null || nodePath.Length == 0 || nodePath.StartsWith("..", System.StringComparison.Ordinal))
		{
			CQConnectorInterface.AddToMissingFile("Checkin failed (Cannot resolve node): " + nodePath);
			return;
		}
		nodePath = nodePath.Replace('\\', '/');
		string[] dependents = (string[])fileNode.getDependents().toArray(new string[fileNode.getDependents().size()]);
		CQNode node = new CQNode(session, null, nodePath, userId);
		if (node.exists())
		{
			CQConnectorInterface.ExecuteCheckin(session, node, localFilePath, nodePath, versionLabel, dependents, lockTokenInfos, ignoreLockTokens);
			return;
		}
		CQConnectorUtil.WriteStringToLog("CHECKIN: No node yet, uploading", nodePath);
		string parentPath = CQConnectorInterface.EnsureExist(session, isDAM, nodePath.Substring(0, nodePath.LastIndexOf('/')));
		if (parentPath == null)
		{
			CQConnectorInterface.AddToMissingFile("Checkin failed: " + nodePath);
			return;
		}
		CQNode parentNode = new CQNode(session, null, parentPath, userId);
		CQConnectorInterface.uploadSingleNode(session, parentNode, localFilePath, nodePath.Substring(nodePath.LastIndexOf('/') + 1), dependents, userId, false, null);
	}
}
