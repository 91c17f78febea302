/*
 * Provides the connector's public settings, node lock and checkout queries, lock and unlock with
 * lock-token bookkeeping, review-comment calls and proxy setup. Status and error queries pass
 * through to m_executor, optionally for one local path, and server work goes through MyHttpClient
 * with the session string. LockNode keeps the token the server returns through appendLockToken and
 * WriteTokenInfo. UnlockNode reads the user's tokens back, finds the node's token and hands it to
 * unlockNode. When CQShouldIgnoreLockTokens is true, both methods skip token storage and lookup.
 * Review methods first map a local file to its CMS path and return a default when that path is
 * empty.
 */
using System;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class CQConnectorInterface : java.lang.Object
{
	/// <summary>
	/// Returns folderHasLockedNodes for the node, so a folder with locked nodes blocks a cut; any
	/// exception is logged and yields false, which lets the cut proceed.
	/// </summary>
	public bool CutIsNotAllowedOnNode(string cmsSession, string nodePath)
	{
		CQNode localNode = null;
		try
		{
			localNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
			return folderHasLockedNodes(cmsSession, localNode);
		}
		catch (Exception ex)
		{
					CQConnectorUtil.WriteStackToLog(ex, nodePath);
			return false;
		}
	}

	public string GetErrorMessage()
	{
		return m_executor.GetTaskMessage();
	}

	public string GetErrorMessage(string nodeLocalPath)
	{
		return m_executor.GetTaskMessage(nodeLocalPath);
	}

	public bool IsMissingFileListEmpty()
	{
		return m_executor.IsMissingFileListEmpty();
	}

	public bool IsMissingFileListEmpty(string nodeLocalPath)
	{
		return m_executor.IsMissingFileListEmpty(nodeLocalPath);
	}

	public string GetMissingFileAlert()
	{
		return m_executor.GetMissingFileList();
	}

	public string GetMissingFileAlert(string nodeLocalPath)
	{
		return m_executor.GetMissingFileList(nodeLocalPath);
	}

	/// <summary>
	/// Loads the user's stored token list with readTokenInfo, then picks the entry for nodePath
	/// from it.
	/// </summary>
	private static string getTokenInfo(string cmsSession, string nodePath, string userId)
	{
		java.util.List tokens = readTokenInfo(cmsSession, userId);
		return getTokenInfoFromList(cmsSession, nodePath, tokens);
	}

	public void SetShowDamFilesOnly(bool value, string folders)
	{
		m_ShowDamFilesOnly = value;
		// Splits on commas without trimming, so "a, b" gives "a" and " b"; a null or empty string
		// stores null rather than an empty array.
		m_DamFolders = string.IsNullOrEmpty(folders) ? null : folders.Split(',');
	}
	
	public void SetSortChildren(bool value)
	{
		m_SortChildren = value;
	}
	
	public void SetAllowedChar(int iAllowedChar, string allowedChars)
	{
		m_iAllowedChar = iAllowedChar;
		m_allowedChars = allowedChars;
	}

	public bool GetNodeInternalErrorStatus()
	{
		// True means the executor reports internal error code 0.
		return m_executor.GetInternalError() == 0;
	}

	public bool GetNodeInternalErrorStatus(string localFilePath)
	{
		return m_executor.GetInternalError(localFilePath) == 0;
	}

	public void SetNodeIsLockedMsg(string msg)
	{
		CQConnectorUtil.SetNodeIsLockedMessage(msg);
	}

	public void SetLogging(bool value)
	{
		CQConnectorUtil.m_enableLogging = value;
	}

	public void SetMaxThreads(int value)
	{
		CQConnectorUtil.WriteStackToLog("SETTING MAX THREADS VALUE TO: " + value);
		// Clamps the thread count to 1..100: 0 becomes 1, 250 becomes 100 and 8 stays 8; the log
		// above shows the requested value, not the clamped one.
		if (value < 1)
		{
			MYTHREADS = 1;
		}
		else
		{
			if (value > 100)
			{
				MYTHREADS = 100;
			}
			else
			{
				MYTHREADS = value;
			}
		}
	}

	public static string[] GetNewNodeSetAsStringList()
	{
		string[] value = null;

		try
		{
			// Copies the shared static path set into an array sized to its current count; if the
			// copy throws, value is still null and null is returned after the message is recorded.
			value = (string[])m_newNodePathSet.toArray(new string[m_newNodePathSet.size()]);

			foreach (string path in value)
			{
				CQConnectorUtil.WriteStringToLog("GetNewNodeSetAsStringList: " + path + " ");
			}

			return value;
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex);
			SetErrorMessage(ex.Message);
			return value;
		}
	}

	public void SetNodeNameHasInvalidCharsMsg(string msg)
	{
		CQConnectorUtil.SetNodeNameHasInvalidCharsMsg(msg);
	}

	public string CQGetMissingNodePath(string cmsSession, string nodePath, string depNodeName)
	{
		string path = null;

		CQNode cqNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));

		// Matches dependents by substring, so the first dependent containing depNodeName whose
		// resolved path is absent on the server wins; null means none is missing.
		foreach (string dependentPath in cqNode.getFmDependents())
		{
			if (dependentPath.Contains(depNodeName))
			{
				// Resolves the dependent against the node's parent folder: "/content/a/b.xml"
				// gives base "/content/a/"; a path without "/" gives an empty base.
				path = relativizeNodePath(nodePath.Substring(0, nodePath.LastIndexOf("/") + 1), dependentPath);
				if (!MyHttpClient.PathExists(cmsSession, path))
				{
					return path;
				}
			}
		}

		return null;
	}

	public bool IsNodeIsCheckedOutByCurrentUser(string cmsSession, string nodePath)
	{
		CQNode localNode = null;

		CQConnectorUtil.WriteStringToLog("{IsNodeIsCheckedOutByCurrentUser} " + cmsSession + " " + nodePath);
		localNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
		CQConnectorUtil.WriteStringToLog("{IsNodeIsCheckedOutByCurrentUser} node" + localNode.getPath() + " is checkout value " + localNode.isCheckedOutByCurrentUser());

		return localNode.isCheckedOutByCurrentUser();
	}

	public bool IsNodeIsCheckedOut(string cmsSession, string nodePath)
	{
		CQNode localNode = null;

		CQConnectorUtil.WriteStringToLog("{IsNodeIsCheckedOut} " + cmsSession + " " + nodePath);
		localNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
		CQConnectorUtil.WriteStringToLog("{IsNodeIsCheckedOut} node" + localNode.getPath() + " is checkout value " + localNode.isCheckedOut());
		
		return localNode.isCheckedOut();
	}

	public void SetMissingFileMessage(string message)
	{
		m_missingFileMessage = message;
	}

	public void SetExplicitLockUnlockMenus(bool value)
	{
		CQConnectorUtil.m_enableExplicitLockUnlockMenus = value;
	}

	public bool LockNode(string cmsSession, string nodePath)
	{
		try
		{
			CQConnectorUtil.WriteStringToLog("LockNode :: Customisation" + cmsSession + " " + nodePath);
			string userId = MyHttpClient.GetUserID(cmsSession);
			// Decides whether the lock token is kept locally; when true, the token is neither
			// appended nor written.
			bool shouldIgnoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, nodePath);

			string lockToken = lockNode(cmsSession, nodePath, userId, shouldIgnoreLockTokens);
			CQConnectorUtil.WriteStringToLog("LockNode :: lockToken " + lockToken);

			// A null token means the lock failed, and the method falls through to false.
			if (lockToken != null)
			{
				if (shouldIgnoreLockTokens == false)
				{
					// The token is appended to the in-memory record before WriteTokenInfo persists
					// the user's tokens.
					appendLockToken(nodePath, lockToken, userId, nodePath);
					WriteTokenInfo(cmsSession, userId);
				}

				return true;
			}
		}
		catch (Exception ex)
		{
					// Errors are logged and stored through SetErrorMessage, and the caller gets
					// false.
					CQConnectorUtil.WriteStackToLog(ex, nodePath);
			SetErrorMessage(ex.Message);
		}

		return false;
	}

	public bool UnlockNode(string cmsSession, string nodePath)
	{
		// Set before the try so m_currentDir + nodePath locates the local copy that gets marked
		// read-only after unlocking.
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		try
		{
			CQConnectorUtil.WriteStringToLog("UnlockNode :: nodePath " + nodePath);
			string userId = MyHttpClient.GetUserID(cmsSession);
			bool shouldIgnoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, nodePath);

			// With tokens ignored the list is empty, and unlockNode later receives a null token.
			java.util.List tokens = shouldIgnoreLockTokens ? new java.util.ArrayList() : getLockTokenInfo(cmsSession, userId);

			CQConnectorUtil.WriteStringToLog("UnlockNode :: tokens " + CQConnectorUtil.ListToString(tokens));

			string lockToken = null;
			if (shouldIgnoreLockTokens == false)
			{
				lockToken = getTokenInfoFromList(cmsSession, nodePath, tokens);
				CQConnectorUtil.WriteStringToLog("UnlockNode :: getTokenInfoFromList " + lockToken);


				// Without a stored token for this node the server is never called and false is
				// returned.
				if (lockToken != null && unlockNode(cmsSession, nodePath, lockToken, shouldIgnoreLockTokens))
				{
					// After the server unlock, a CQNodeToken entry with 0L is added to the shared
					// list and the local copy is made read-only, both before RemoveToken runs for
					// this user.
					CQNodeToken.GetNodeTokenList().add(new CQNodeToken(nodePath, lockToken, userId, 0L));
					CQConnectorUtil.makeLocalFileReadOnly(m_currentDir + nodePath);
					CQConnectorUtil.WriteStringToLog("UnlockNode :: makeLocalFileReadOnly " + m_currentDir + nodePath);
					RemoveToken(cmsSession, userId);
					return true;
				}

				return false;
			}
			else
			{
				if (unlockNode(cmsSession, nodePath, null, shouldIgnoreLockTokens))
				{
					CQConnectorUtil.WriteStringToLog("UnlockNode :: makeLocalFileReadOnly " + m_currentDir + nodePath);
					CQConnectorUtil.makeLocalFileReadOnly(m_currentDir + nodePath);
					return true;
				}
			}
		}
		catch (Exception ex)
		{
					CQConnectorUtil.WriteStackToLog(ex, nodePath);
			SetErrorMessage(ex.Message);
		}

		return false;
	}
	public string CQNodeGetLocalFilePathViewOnly(string cmsSession, string nodePath)
	{
		// The slash replacement covers the whole string, so the view-only directory and a node
		// path such as "/content/a.xml" both end up with backslashes.
		return (CQConnectorUtil.getViewOnlyApplicationDir(cmsSession) + nodePath).Replace('/', '\\');
	}

	public string CQGetReviewComments(string cmsSession, string filePath)
	{
		string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
		// An empty CMS path means the file maps to no CMS node; the server is not called and an
		// empty string is returned.
		if (cmsFilePath.Length != 0)
		{
			return MyHttpClient.GetReviewComments(cmsSession, cmsFilePath);
		}
		return "";
	}
	public bool CQStartReviewComments(string cmsSession, string filePath)
	{
		// Same mapping check as the other review calls; an unmapped file returns false without a
		// server call.
		string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
		if (cmsFilePath.Length != 0)
		{
			return MyHttpClient.StartReviewComments(cmsSession, cmsFilePath);
		}
		return false;
	}

	public bool CQAddReviewComment(string cmsSession, string filePath, string comment)
	{
		string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
		if (cmsFilePath.Length != 0)
		{
			return MyHttpClient.AddReviewComment(cmsSession, cmsFilePath, comment);
		}
		return false;
	}


	public bool CQAddReviewReply(string cmsSession, string filePath, string commentId, string reply)
	{
		string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
		if (cmsFilePath.Length != 0)
		{
			return MyHttpClient.AddReviewReply(cmsSession, cmsFilePath, commentId, reply);
		}
		return false;
	}

	public java.util.List CQGetSearchResults(string cmsSession, string path, string query)
	{
		return MyHttpClient.GetSearchResults(cmsSession, path, query);
	}

	public int CQIsUnderReview(string cmsSession, string filePath)
	{
		// An unmapped file reports 0 instead of asking the server.
		string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
		if (cmsFilePath.Length != 0)
		{
			return MyHttpClient.IsUnderReview(cmsSession, cmsFilePath);
		}
		return 0;
	}


	public bool CQCommentStatusChange(string cmsSession, string filePath, string commentId, string status)
	{
		string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
		if (cmsFilePath.Length != 0)
		{
			return MyHttpClient.CommentStatusChange(cmsSession, cmsFilePath, commentId, status);
		}
		return false;
	}

	public string CQGetServerURL(string cmsSession)
	{
		return MyHttpClient.GetServerURL(cmsSession);
	}

	/// <summary>
	/// Returns -1, 0 or 1 by comparing dot-separated parts from the left; matching parts are
	/// compared as strings and only the first differing pair is parsed as integers.
	/// </summary>
	private static int versionCompare(string str1, string str2)
	{
		string[] vals1 = str1.Split('.');
		string[] vals2 = str2.Split('.');
		int i = 0;


		// Skips identical leading parts: for "6.4.2" and "6.5", i stops at 1, where 4 < 5 gives
		// -1.
		while (i < vals1.Length && i < vals2.Length && (vals1[i].Equals(vals2[i])))
		{
			i++;
		}


		// If one version is a prefix of the other, the longer one is greater: "6.4" against
		// "6.4.1" gives -1; a non-numeric differing part makes int.Parse throw.
		if (i < vals1.Length && i < vals2.Length)
		{
			return Math.Sign(int.Parse(vals1[i]).CompareTo(int.Parse(vals2[i])));
		}
		else
		{
			return Math.Sign(vals1.Length - vals2.Length);
		}
	}

	public string GetCQApplicationDataDir()
	{
		CQConnectorUtil.WriteStringToLog("GetDefaultUserArea" + CQConnectorUtil.GetDefaultUserArea());
		return CQConnectorUtil.GetDefaultUserArea();
	}

	public void SetupProxySettings(string proxyType, string server, string port)
	{
		try
		{
			CQConnectorUtil.AlwaysWriteStringToLog("================================================================STARTING SESSION ================================================================================================");
			CQConnectorUtil.AlwaysWriteStringToLog("SetupProxySettings");
			CQConnectorUtil.AlwaysWriteStringToLog(proxyType);
			CQConnectorUtil.AlwaysWriteStringToLog(server);
			CQConnectorUtil.AlwaysWriteStringToLog(port);

			// A null or empty proxy type or server leaves proxy settings untouched and returns
			// after logging.
			if (proxyType == null || server == null)
			{
				CQConnectorUtil.AlwaysWriteStringToLog("proxyType or server is null");
				return;
			}

			if (proxyType.Length == 0 || server.Length == 0)
			{
				CQConnectorUtil.AlwaysWriteStringToLog("proxyType or server length =0");
				return;
			}

			// Only a null port defaults to "80"; an empty port string is passed through unchanged.
			if (port == null)
			{
				CQConnectorUtil.AlwaysWriteStringToLog("checking port");
				port = "80";
			}

			CQConnectorUtil.AlwaysWriteStringToLog("SetupProxySettings");
			CQConnectorUtil.AlwaysWriteStringToLog("proxyType  " + proxyType);
			CQConnectorUtil.AlwaysWriteStringToLog("server " + server);
			CQConnectorUtil.AlwaysWriteStringToLog("port " + port);

			MyHttpClient.SetProxyInfo(proxyType, server, port);
		}
		catch (Exception ex)
		{
			// Any failure while configuring the proxy is logged and not rethrown, so the caller
			// cannot tell it failed.
			CQConnectorUtil.WriteStackToLog(ex);
		}
	}
}
