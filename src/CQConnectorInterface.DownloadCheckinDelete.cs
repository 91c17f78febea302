/*
 * These methods download, download a given version, cancel the checkout of, check in and delete
 * repository nodes for a server session, and map node paths to local paths under the session's
 * working directory. Most public operations follow the same pattern. They start a timer, set
 * m_currentDir to the session's working directory and build a CQNode for the path, returning early
 * if it does not exist. They then start the executor, queue tasks and stop it again. Exceptions
 * are caught, logged and recorded with SetErrorMessage, so callers see a null or false result or
 * must read the error state. Local paths are the working directory path plus the node path, with
 * forward slashes turned into backslashes.
 */
using System;
using System.Runtime.CompilerServices;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class CQConnectorInterface
{
	/// <summary>
	/// Downloads the node through downloadContent and returns its result. Returns null when the
	/// node does not exist or when downloadContent throws, because toReturn is then never assigned.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual string CRXNodeDownload(string cmsSession, string nodePath)
	{
		CQStopWatch timer = CQConnectorUtil.StartTime();
		CQConnectorUtil.WriteStringToLog("{CRXNodeDownload} cmsSession " + cmsSession + " nodePath" + nodePath);
		this.ClearOperationState();
		// m_currentDir is instance state that each operation overwrites, so later path building in
		// the same call reads this value.
		this.m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{NodeDownload} appdir" + this.m_currentDir);
		string toReturn = null;
		try
		{
			string userid = MyHttpClient.GetUserID(cmsSession);
			CQConnectorUtil.WriteStringToLog("{NodeDownload} userid" + userid);
			CQNode cqRootNode = new CQNode(cmsSession, null, nodePath, userid);
			CQConnectorUtil.WriteStringToLog("{NodeDownload} cqRootNode" + cqRootNode.getPath());
			if (!cqRootNode.exists())
			{
				// EndTime is called on each return path so the timing log entry is closed. The
				// method name comes from the top frame of a fresh java.lang.Exception's stack
				// trace.
				CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
				return null;
			}

			CQConnectorUtil.WriteStringToLog("{NodeDownload} Download file", nodePath);
			this.initExecutor();
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownload} downloadContent ");
			// The executor must be started before the download and stopped after it, also when the
			// download throws, because the work runs as tasks on it.
			try
			{
				toReturn = this.downloadContent(cmsSession, cqRootNode, nodePath, true, false);
			}
			finally
			{
				this.exitExecutor();
			}
			CQConnectorUtil.WriteStringToLog("{NodeDownload} Download file returnnode", toReturn);
			CQConnectorUtil.WriteStringToLog("{NodeDownload} Download file", nodePath, true);
		}
		catch (Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e, nodePath);
			SetErrorMessage(e.Message);
		}
		CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
		return toReturn;
	}
	/// <summary>
	/// Downloads one version of a node into the working directory and returns the local file path.
	/// Returns null when the node, the version or the downloaded file is missing.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual string CRXNodeDownloadVersion(string cmsSession, string nodePath, string version)
	{
		CQStopWatch timer = CQConnectorUtil.StartTime();
		CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadVersion} nodePath " + nodePath + " version " + version);
		this.ClearOperationState();
		this.m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadVersion} appdir" + this.m_currentDir);
		string toReturn = null;
		try
		{
			string userid = MyHttpClient.GetUserID(cmsSession);
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadVersion} userid" + userid);
			CQNode cqRootNode = new CQNode(cmsSession, null, nodePath, userid);
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadVersion} cqRootNode" + cqRootNode.getPath());
			if (!cqRootNode.exists())
			{
				CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
				return null;
			}
			// For example, working directory C:\w, nodePath /content/a.docx and version 1.1 give
			// C:\w/content/a.docx_1.1, and the next line turns this into C:\w\content\a.docx_1.1.
			toReturn = this.m_currentDir.getPath() + nodePath + "_" + version;
			toReturn = toReturn.Replace('/', '\\');
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadVersion} Download file returnnode", toReturn);
			string renditionPath = null;
			string versionNodePath = null;

			// The exact, case-sensitive label "latest" downloads the node itself. Any other label
			// is resolved by the server to a version node, and that node's "original" child is
			// downloaded.
			if (version.Equals("latest"))
			{
				versionNodePath = nodePath;
			}
			else
			{
				renditionPath = MyHttpClient.GetVersionNodePath(cmsSession, nodePath, version);
				// An unknown label yields a null or empty path, so the method returns before the
				// executor is started.
				if (renditionPath == null || renditionPath.Length == 0)
				{
					CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
					return null;
				}
				versionNodePath = renditionPath + "/original";
				CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadVersion} renditionPath " + renditionPath + "versionNodePath " + versionNodePath);
			}

			CQConnectorUtil.WriteStringToLog("{NodeDownloadVersion} Download file version", toReturn);
			this.initExecutor();
			ExecuteTask(new CQDownloadTask(cmsSession, versionNodePath, toReturn, false));

			java.io.File file = new java.io.File(toReturn);
			this.exitExecutor();
			// exitExecutor has already waited for the download task, so a missing file here means
			// the download produced nothing, and null is returned.
			if (!file.exists())
			{
				toReturn = null;
			}
			CQConnectorUtil.WriteStringToLog("{NodeDownloadVersion} Download file version", toReturn, true);
		}
		catch (Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e, nodePath + "_" + version);
			SetErrorMessage(e.Message);
		}
		CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
		return toReturn;
	}
	/// <summary>
	/// Cancels the checkout through a CancelCheckoutInit task, reverting files according to the two
	/// flags. Lock tokens are fetched for the user unless CQShouldIgnoreLockTokens says otherwise,
	/// and are removed once the task is done.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual bool CRXNodeCancelCheckout(string cmsSession, string nodePath, bool revertAllFile, bool revertUnchangedFiles)
	{
		CQStopWatch timer = CQConnectorUtil.StartTime();
		CQConnectorUtil.WriteStringToLog("{CRXNodeCancelCheckout} nodePath " + nodePath + "revertAllFile " + revertAllFile + " revertUnchangedFiles" + revertUnchangedFiles);
		this.ClearOperationState();
		// This local is only returned on the missing-node path, so that case yields false.
		bool cancelled = false;
		this.m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{CRXNodeCancelCheckout} appdir" + this.m_currentDir);
		try
		{
			string userID = MyHttpClient.GetUserID(cmsSession);

			CQConnectorUtil.WriteStringToLog("{CRXNodeCancelCheckout} userid" + userID);

			bool ignoreLockTokens = this.CQShouldIgnoreLockTokens(cmsSession, nodePath);
			CQNode cqRootNode = new CQNode(cmsSession, null, nodePath, userID);
			if (!cqRootNode.exists())
			{
				CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
				return cancelled;
			}

			CQNodeToken.ClearNodeTokenList();
			CQConnectorUtil.WriteStringToLog("{NodeCancelCheckout} Cancel Checkout File");
			this.initExecutor();

			java.util.List lockTokenInfo;
			if (ignoreLockTokens)
			{
				// When tokens are ignored, an empty list is passed so the task still gets a
				// non-null list.
				lockTokenInfo = new java.util.ArrayList();
			}
			else
			{
				lockTokenInfo = getLockTokenInfo(cmsSession, userID);
			}

			ExecuteTask(new CancelCheckoutInit(this, cmsSession, nodePath, revertAllFile, revertUnchangedFiles, userID, lockTokenInfo, ignoreLockTokens));

			this.exitExecutor();
			CQConnectorUtil.WriteStringToLog("{NodeCancelCheckout} Cancel Checkout File", true);

			// Tokens are removed only when they were fetched above.
			if (!ignoreLockTokens)
			{
				this.RemoveToken(cmsSession, userID);
			}
		}
		catch (Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e, nodePath);
			SetErrorMessage(e.Message);
			m_executor.SetTaskStatus(false);
		}
		CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
		// The result is the executor task status, so it reflects the cancel tasks rather than
		// the cancelled local. An exception, even one thrown before the tasks run, makes it false.
		return m_executor.GetTaskStatus();
	}
	/// <summary>
	/// Builds the path by string concatenation alone, with no server call and without touching
	/// m_currentDir. For example, C:\w plus /content/a.docx gives C:\w\content\a.docx.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual string CQNodeGetCheckedOutFilePath(string cmsSession, string nodePath)
	{
		CQStopWatch timer = CQConnectorUtil.StartTime();
		CQConnectorUtil.WriteStringToLog("{CQNodeGetCheckedOutFilePath} nodePath" + nodePath);
		string filePath = CQConnectorUtil.getWorkingApplicationDir(cmsSession).getPath() + nodePath;
		CQConnectorUtil.WriteStringToLog("{CQNodeGetCheckedOutFilePath} filePath " + filePath);
		CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
		return filePath.Replace('/', '\\');
	}
	/// <summary>
	/// Returns the local path for the node, built from the node's own getPath rather than the
	/// nodePath argument. Returns null when the node is missing or on an exception. Unlike the
	/// other operations it neither clears operation state nor records an error message.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual string CMSNodeCheckinGetNode(string cmsSession, string nodePath)
	{
		CQStopWatch timer = CQConnectorUtil.StartTime();
		CQConnectorUtil.WriteStringToLog("{CMSNodeCheckinGetNode} nodePath " + nodePath);
		this.m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{CMSNodeCheckinGetNode} working dir " + this.m_currentDir);
		string toReturn = null;

		try
		{
			CQConnectorUtil.WriteStringToLog("{NodeGetPath} Get Node", nodePath);
			CQNode cqRootNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
			CQConnectorUtil.WriteStringToLog("{NodeGetPath} Get Node", nodePath, true);
			CQConnectorUtil.WriteStringToLog("{CMSNodeCheckinGetNode} rootnode " + cqRootNode.getPath());
			if (!cqRootNode.exists())
			{
				CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
				return null;
			}
			toReturn = this.m_currentDir.getPath() + cqRootNode.getPath();
			toReturn = toReturn.Replace('/', '\\');
			CQConnectorUtil.WriteStringToLog("{CMSNodeCheckinGetNode} returnnode " + toReturn);
			CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());

			return toReturn;
		}
		catch (Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e, nodePath);
			CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());

			return toReturn;
		}
	}
	/// <summary>
	/// Checks in the files listed in an XML file, queueing one CheckinOrUploadTask per unprocessed
	/// file. After the executor finishes, it updates properties, removes lock tokens and adds
	/// version labels. Nothing is returned, so failures show only through the error state and the
	/// missing-file list.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual void CRXNodeCheckin(string cmsSession, string xmlFileName, string versionLabel, string originalnodepath)
	{
		CQStopWatch timer = CQConnectorUtil.StartTime();
		CQConnectorUtil.WriteStringToLog("{CRXNodeCheckin} cmsSession " + cmsSession + " xmlFileName " + xmlFileName + " versionLabel" + versionLabel);
		this.ClearOperationState();
		this.m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{CRXNodeCheckin} working dir " + this.m_currentDir);
		bool executorStarted = false;

		try
		{
			java.util.ArrayList files = CQXmlParser.parseXML(xmlFileName);

			CQConnectorUtil.WriteStringToLog("{CRXNodeCheckin} files " + CQConnectorUtil.ArrayListToStringNode(files));
			CQConnectorUtil.WriteStringToLog("{NodeCheckin} Checkin file(s)");

			this.initExecutor();
			// The flag tells the catch block whether the executor has to be stopped.
			executorStarted = true;
			bool isDAM = false;

			string path = null;

			//Make sure the nodes array is not empty, otherwise skip
			string userid = MyHttpClient.GetUserID(cmsSession);
			java.io.File curDir = this.m_currentDir;
			string curDirPath = curDir.getPath();
			CQConnectorUtil.WriteStringToLog("{CRXNodeCheckin} curDirPath " + curDirPath);
			if (files.size() > 0)
			{
				// The path comes from the first file relative to the working directory. An empty
				// result or one starting with ".." means the file lies outside that directory and
				// cannot be mapped to a node. For example, C:\w\content\a.docx under C:\w gives
				// \content\a.docx, which becomes /content/a.docx below.
				path = CQConnectorUtil.getRelativePath(((CQFileNode)files.get(0)).getFile(), curDirPath, "\\");
				CQConnectorUtil.WriteStringToLog("{CRXNodeCheckin} filenodepath " + path);
				if (path == null || path.Length == 0 || path.StartsWith("..", StringComparison.Ordinal))
				{
					CQConnectorUtil.WriteStringToLog("{CRXNodeCheckin} AddToMissingFile " + path);
					AddToMissingFile("Checkin failed (Cannot resolve node): " + path);
				}
				else
				{
					path = path.Replace('\\', '/');
					CQNode cqCheckinPathNodeResult = new CQNode(cmsSession, null, path, userid);
					// The DAM flag is taken from the first file only and is passed to every task
					// in the loop.
					isDAM = cqCheckinPathNodeResult.isDamAsset();
				}
			}
			// path is null here when the list is empty. When it could not be resolved, it keeps
			// its unconverted value. In both cases it reaches CQShouldIgnoreLockTokens and
			// updateProperties as is.
			bool ignoreLockTokens = this.CQShouldIgnoreLockTokens(cmsSession, path);
			java.util.List lockToken = ignoreLockTokens ? new java.util.ArrayList() : getLockTokenInfo(cmsSession, userid);


			CQConnectorUtil.WriteStringToLog("{CRXNodeCheckin} getLockTokenInfo " + CQConnectorUtil.ListToString(lockToken));

			CQFileNode file;

			java.util.Iterator fileIterator = files.iterator();

			for (; fileIterator.hasNext(); )
			{

				file = (CQFileNode)fileIterator.next();

				// Skipped files get no task and never trigger the early stop below.
				if (this.fileAlreadyProcessed(file.getFile()))
				{
					CQConnectorUtil.WriteStringToLog("CHECKIN: Already processed: " + file.getFile());
				}
				else
				{
					CQConnectorUtil.WriteStringToLog("CHECKIN: Now processing: " + file.getFile());

					ExecuteTask(new CheckinOrUploadTask(cmsSession, file, versionLabel, userid, curDirPath, isDAM, lockToken, ignoreLockTokens));


					// Without dependency checkin, the loop stops right after queueing the file
					// whose server path matches originalnodepath, ignoring case, so files listed
					// after it are not checked in. With dependency checkin, every unprocessed file
					// is queued.
					if (!CQConnectorUtil.GetCheckInWithDep())
					{
						string nodePathFromFile = this.CQNodeGetServerPathFromLocalPath(cmsSession, file.getFile());
						if (originalnodepath.Equals(nodePathFromFile, StringComparison.OrdinalIgnoreCase))
						{
							break;
						}
					}
				}

			}

			// Stopping the executor first makes the property, token and label steps run only after
			// all checkin tasks have finished.
			this.exitExecutor();

			CQConnectorUtil.WriteStringToLog("CHECKIN: Update Properties");

			this.updateProperties(cmsSession, path, m_propertyMap);

			if (!ignoreLockTokens)
			{
				CQConnectorUtil.WriteStringToLog("CHECKIN: Removing tokens");
				this.RemoveToken(cmsSession, userid);
			}
			CQConnectorUtil.WriteStringToLog("CHECKIN: Add Version Labels");
			// Version labels are added here only when CQIsCustomPackageInstalled returns false.
			if (!CQIsCustomPackageInstalled(cmsSession))
			{
				this.addVersionLabelOnAllNodes(cmsSession, versionLabel, ignoreLockTokens);
			}
		}
		catch (Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e);
			SetErrorMessage(e.Message);
			// Waits for the queued tasks and shuts the executor down when the failure came after
			// it was started.
			if (executorStarted) this.exitExecutor();
		}
		finally
		{
			CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
		}
	}
	/// <summary>
	/// Deletes a node in two executor phases. First removeFilesFromCQ runs with the shared success
	/// flag. Then, only if that phase succeeded, one CQDeleteNodeTask is queued per entry in
	/// m_nodePathMap. Returns true for a missing node, false on any exception, and otherwise the
	/// flag's final value.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual bool CRXNodeDelete(string cmsSession, string cmsNodePath, bool includeDependents)
	{
		CQStopWatch timer = CQConnectorUtil.StartTime();

		this.ClearRenterantData();


		CQConnectorUtil.WriteStringToLog("{CRXNodeDelete} cmsSession " + cmsSession + " cmsNodePath " + cmsNodePath + " includeDependents" + includeDependents);
		this.ClearOperationState();
		// An AtomicBoolean is used because the flag is handed to tasks that run on the executor
		// and may clear it from other threads.
		java.util.concurrent.atomic.AtomicBoolean succeeded = new java.util.concurrent.atomic.AtomicBoolean(true);
		bool executorStarted = false;
		this.m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{CRXNodeDelete} working dir " + this.m_currentDir);
		try
		{

			string userid = MyHttpClient.GetUserID(cmsSession);
			CQNode cqRootNode = new CQNode(cmsSession, null, cmsNodePath, userid);
			CQConnectorUtil.WriteStringToLog("{CRXNodeDelete} cqRootNode " + cqRootNode.getPath());
			if (!cqRootNode.exists())
			{
				CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
				// The flag starts as true, so deleting a node that does not exist reports success.
				return succeeded.get();
			}

			CQConnectorUtil.WriteStringToLog("{NodeDelete} Delete file(s)", cmsNodePath);
			this.initExecutor();
			executorStarted = true;

			// Without dependents, a folder that holds locked nodes fails before anything is
			// removed. With includeDependents set, this check is skipped.
			if (!includeDependents && folderHasLockedNodes(cmsSession, cqRootNode))
			{
				succeeded.set(false);
				SetErrorMessage("Check permissions, and lock status.");
			}
			else
			{
				removeFilesFromCQ(cmsSession, cqRootNode, includeDependents, succeeded);

				if (!succeeded.get())
				{
					SetErrorMessage("Check file permissions, and lock status.");
				}

			}

			// The first phase must be finished before the flag is read, otherwise tasks still
			// running could clear it after the check.
			this.exitExecutor();


			if (succeeded.get())
			{
				this.initExecutor();

				java.util.Iterator nodePaths = m_nodePathMap.iterator();
				while (nodePaths.hasNext())
				{
					string nodePath = (string)nodePaths.next();
					ExecuteTask(new CQDeleteNodeTask(this, nodePath, cmsSession, cmsNodePath, succeeded));
				}

				// Second-phase tasks receive the same flag, so a failed node delete turns the
				// final result false.
				this.exitExecutor();
			}
			else
			{
				CQConnectorUtil.AlwaysWriteStringToLog("{NodeDelete} Delete failed, refreshingsession");
			}
		}
		catch (Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e, cmsNodePath);
			SetErrorMessage(e.Message);
			if (executorStarted) this.exitExecutor();
			CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
			return false;
		}
		CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());

		return succeeded.get();
	}
	/// <summary>
	/// Finds a version history node by running a full-text query for versionHistory under
	/// JCR_VERSION_STORAGE. The output is handed to matchVersionHistoryNode. Returns null for empty
	/// output or on an exception.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private CQNode getVersionHistoryNode(string cmsSession, string versionHistory)
	{
		CQStopWatch timer = CQConnectorUtil.StartTime();

		try
		{
			java.lang.StringBuilder queryString = new java.lang.StringBuilder();
			queryString.append("p.hitwriter=full&");
			queryString.append("orderby=path&");
			queryString.append("path=").append(JCR_VERSION_STORAGE).append("&");
			queryString.append("fulltext=").append(versionHistory).append("&");
			// A limit of -1 with offset 0 asks for every matching hit from the first one, ordered
			// by path.
			queryString.append("p.limit=-1&");
			queryString.append("p.offset=0");
			string output = executeQuery(cmsSession, queryString);
			if (!string.IsNullOrEmpty(output))
			{
				// The timer stops before matchVersionHistoryNode runs, so its time is not part of
				// the logged duration.
				CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());
				return matchVersionHistoryNode(cmsSession, output);
			}
		}
		catch (Exception e)
		{
			CQConnectorUtil.WriteStackToLog(e);
			SetErrorMessage(e.Message);
			CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());

			return null;
		}
		CQConnectorUtil.EndTime(timer, new java.lang.Exception().getStackTrace()[0].getMethodName());

		return null;
	}
}
