/*
 * Answers single-node questions against the repository (DAM asset check, parent lookup, path
 * existence) and runs batch operations over paths queued in m_markNodePathMap.
 * CQMarkNodeForOperation queues a path with a CQFileCache that holds its local file path and its
 * readOnly and withDeps flags. The checkout, cancel-checkout and download methods then walk that
 * map. Each batch method calls ClearOperationState(false), sets m_currentDir, calls initExecutor,
 * works through the entries, calls exitExecutor and returns m_executor.GetTaskStatus(). Checkout
 * and download mark entries visited, so later calls skip them. Caught exceptions that map to
 * java.lang.Exception are logged and become a false or null result, and any other exception is
 * rethrown.
 */
using System;
using javax.jcr;
namespace com.adobe.eacp.connectors.cqconnector;


public partial class CQConnectorInterface : java.lang.Object
{
    /// <summary>
    /// Builds a CQNode for the path under the session's user ID and returns its isDamAsset flag.
    /// Any mapped Java exception during the lookup is logged with the path and yields false, so
    /// false means either not an asset or a failed lookup.
    /// </summary>
    public virtual bool CQNodeSupportsDamAsset(string cmsSession, string nodePath)
    {
        CQStopWatch started = CQConnectorUtil.StartTime();
        try
        {
            CQNode node = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
            // The timing is closed before isDamAsset runs, so that call is not in the measured
            // time. The top stack frame of a fresh exception supplies the method name used as the
            // timing label.
            CQConnectorUtil.EndTime(started, new java.lang.Exception().getStackTrace()[0].getMethodName());
            return node.isDamAsset();
        }
        catch (System.Exception ex)
        {
            // IKVM maps the CLR exception to its Java form. A null result means it is not a
            // java.lang.Exception, and the bare throw rethrows it with its original stack.
            java.lang.Exception e = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (e == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(e, nodePath);
            CQConnectorUtil.EndTime(started, new java.lang.Exception().getStackTrace()[0].getMethodName());
            return false;
        }
    }

    /// <summary>
    /// Returns the containing folder path for a node. A DAM asset or any non-folder resolves to the
    /// path before its last slash, while a folder resolves to itself.
    /// </summary>
    public virtual string CQGetParentNode(string cmsSession, string nodePath)
    {
        CQStopWatch started = CQConnectorUtil.StartTime();
        try
        {
            string userID = MyHttpClient.GetUserID(cmsSession);
            string result = null;
            CQNode node = new CQNode(cmsSession, null, nodePath, userID);
            string nodeType = node.getNodeType();
            // Only these three node types count as folders, so any other type, including unknown
            // ones, takes the parent branch.
            bool isFolder = java.lang.String.instancehelper_equals(nodeType, SLING_ORDERED_FOLDER) || java.lang.String.instancehelper_equals(nodeType, NT_FOLDER) || java.lang.String.instancehelper_equals(nodeType, "rep:AuthorizableFolder");
            CQConnectorUtil.WriteStringToLog("{GetParentNode} Get Parent", nodePath);
            // A DAM asset takes the parent branch even if its node type is one of the folder
            // types.
            if (node.isDamAsset() || !isFolder)
            {
                // Cuts the path at its last slash, so "/content/dam/pics/a.jpg" becomes
                // "/content/dam/pics". For a path with no slash, lastIndexOf returns -1, substring
                // throws, and the catch returns null.
                CQNode parentNode = new CQNode(cmsSession, null, java.lang.String.instancehelper_substring(nodePath, 0, java.lang.String.instancehelper_lastIndexOf(nodePath, "/")), userID);
                // If the computed parent does not exist, result stays null and the method returns
                // null without logging an error.
                if (parentNode.exists())
                {
                    result = parentNode.getPath();
                }
            }
            else
            {
                result = node.getPath();
            }
            CQConnectorUtil.WriteStringToLog("{GetParentNode} Get Parent", nodePath, true);
            CQConnectorUtil.EndTime(started, new java.lang.Exception().getStackTrace()[0].getMethodName());
            return result;
        }
        catch (System.Exception ex)
        {
            java.lang.Exception e = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (e == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(e, nodePath);
            CQConnectorUtil.EndTime(started, new java.lang.Exception().getStackTrace()[0].getMethodName());
        }
        // Reached only after a mapped exception has been logged.
        return null;
    }

    /// <summary>
    /// Does the same check as CQNodeSupportsDamAsset but without timing. The log calls bracket only
    /// the node construction, and failures are logged and return false.
    /// </summary>
    public virtual bool CRXIsNodeDamAsset(string cmsSession, string nodePath)
    {
        try
        {
            CQConnectorUtil.WriteStringToLog("{NodeIsDAMAsset} Get Parent", nodePath);
            CQNode node = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
            CQConnectorUtil.WriteStringToLog("{NodeIsDAMAsset} Get Parent", nodePath, true);
            return node.isDamAsset();
        }
        catch (System.Exception ex)
        {
            java.lang.Exception e = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (e == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(e, nodePath);
        }
        return false;
    }

    public virtual bool CQNodeRestoreVersion(Session cmsSession, string nodePath, string version)
    {
        return false;
    }

    /// <summary>
    /// MyHttpClient.PathExists decides existence for the session. A mapped exception is logged and
    /// reported as false, the same result as a missing path.
    /// </summary>
    public virtual bool PathExist(string cmsSession, string cmsObjectPath)
    {
        try
        {
            CQConnectorUtil.WriteStringToLog("{PathExist} Get Parent", cmsObjectPath);
            bool result = MyHttpClient.PathExists(cmsSession, cmsObjectPath);
            CQConnectorUtil.WriteStringToLog("{PathExist} Get Parent", cmsObjectPath, true);
            return result;
        }
        catch (System.Exception ex)
        {
            java.lang.Exception e = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (e == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(e, cmsObjectPath);
        }
        return false;
    }

    public virtual bool CRXCopyNode(string cmsSession, string srcPath, string destPath, bool toMove)
    {
        try
        {
            if (toMove)
            {
                CQConnectorUtil.WriteStringToLog("{MoveNode}", srcPath);
                CQConnectorUtil.WriteStringToLog("{MoveNode}", srcPath, true);
                CQConnectorUtil.WriteStringToLog("{MoveNode} Session save");
                CQConnectorUtil.WriteStringToLog("{MoveNode} Session save", true);
            }
            else
            {
                try
                {
                    CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath);
                    CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath, true);
                }
                catch (System.Exception ex)
                {
                    java.lang.Exception e = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
                    if (e == null)
                    {
                        throw;
                    }
                    CQConnectorUtil.WriteStackToLog(e, srcPath);
                    CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath);
                    CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath, true);
                }
                CQConnectorUtil.WriteStringToLog("{CopyNode} Session save");
                CQConnectorUtil.WriteStringToLog("{CopyNode} Session save", true);
            }
            return true;
        }
        catch (System.Exception ex)
        {
            java.lang.Exception e = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (e == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(e);
            SetErrorMessage(e.getMessage());
        }
        return false;
    }

    /// <summary>
    /// Queues a repository path for the next batch run, keyed by the path exactly as passed, so
    /// differently spelled paths become separate entries.
    /// </summary>
    public virtual void CQMarkNodeForOperation(string cmsSession, string nodePath, bool readOnly, bool withDeps)
    {
        CQConnectorUtil.WriteStringToLog("{CQMarkNodeForOperation} nodePath " + nodePath + " readOnly " + java.lang.Boolean.toString(readOnly) + " withDeps" + java.lang.Boolean.toString(withDeps));
        // An entry already visited by a batch run is left untouched. An unvisited one is replaced
        // below, so the flags from the latest call win.
        if (m_markNodePathMap.containsKey(nodePath) && ((CQFileCache)m_markNodePathMap.get(nodePath)).isVisited())
        {
            return;
        }
        // The local file path is the working application dir plus the repository path. For
        // example, "C:\work" and "/content/a.jpg" give "C:\work/content/a.jpg", which the replace
        // below turns into "C:\work\content\a.jpg".
        string newFilePath = CQConnectorUtil.getWorkingApplicationDir(cmsSession) + nodePath;
        CQConnectorUtil.WriteStringToLog("{CQMarkNodeForOperation} newFilePath " + newFilePath);
        newFilePath = newFilePath.Replace('/', '\\');
        CQConnectorUtil.WriteStringToLog("{CQMarkNodeForOperation} newFilePath " + newFilePath);
        // The map keeps the repository path as key and the local path in the CQFileCache, and the
        // batch methods read both back.
        CQFileCache fileCache = new CQFileCache(cmsSession, newFilePath, readOnly, withDeps);
        m_markNodePathMap.put(nodePath, fileCache);
        CQConnectorUtil.WriteStringToLog("{CQMarkNodeForOperation} CQFileCache ");
        CQConnectorUtil.WriteStringToLog("Marked! Size is " + m_markNodePathMap.size(), nodePath);
    }

	/// <summary>
	/// Submits one task per unvisited marked entry. Writable entries get a CheckoutInitTask, and
	/// read-only entries get a CQDownloadTask and are also added to m_newNodePathSet.
	/// </summary>
	public virtual bool CQCheckoutAndDownloadAllNodes(string cmsSession, bool checkoutWithDependents)
	{
		CQStopWatch started = CQConnectorUtil.StartTime();
		CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} cmsSession checkoutWithDependents" + cmsSession + java.lang.Boolean.toString(checkoutWithDependents));
		ClearOperationState(false);
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} getWorkingApplicationDir " + m_currentDir);
		try
		{
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} GetUserID " + userID);
			bool lockTokensChecked = false;
			bool ignoreLockTokens = false;
			// Compares the working dir with the view-only dir, and the result is passed to every
			// CheckoutInitTask.
			bool curDirIsViewOnly = m_currentDir.equals(CQConnectorUtil.getViewOnlyApplicationDir(cmsSession));
			CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} curDirIsViewOnly " + java.lang.Boolean.toString(curDirIsViewOnly));
			initExecutor();
			CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Loop start...");
			java.util.Iterator iterator = m_markNodePathMap.entrySet().iterator();
			while (iterator.hasNext())
			{
				java.util.Map.Entry entry = (java.util.Map.Entry)iterator.next();
				CQFileCache fileCache = (CQFileCache)entry.getValue();
				CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} cqFileCahe " + fileCache.getFilePath());
				if (fileCache.isVisited())
				{
					CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Already visited", fileCache.getFilePath());
					continue;
				}
				CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Now visiting", fileCache.getFilePath());
				bool readOnly = fileCache.isReadOnly();
				CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} cqFileCahe " + fileCache.getFilePath() + " check read only " + java.lang.Boolean.toString(readOnly));
				// Because the entry is marked visited before its task is submitted, later runs
				// skip it even if the task fails.
				fileCache.setVisited(true);
				// The lock-token decision is made once, from the first unvisited entry's key. It
				// applies to every task in this run and to WriteTokenInfo afterwards.
				if (!lockTokensChecked)
				{
					ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, (string)entry.getKey());
					lockTokensChecked = true;
				}
				if (!readOnly)
				{
					CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} cqFileCahe " + fileCache.getFilePath() + " read only is false");
					CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} CheckoutInitTask");
					ExecuteTask(new CheckoutInitTask(this, cmsSession, (string)entry.getKey(), userID, curDirIsViewOnly, checkoutWithDependents, ignoreLockTokens));
					continue;
				}
				CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} cqFileCahe " + fileCache.getFilePath() + " read only is true");
				CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} CQDownloadTask");
				// Only read-only entries are recorded in m_newNodePathSet here. Writable entries
				// go to CheckoutInitTask together with this instance.
				m_newNodePathSet.add(entry.getKey());
				CQConnectorUtil.WriteStringToLog("UNMARKED ENTRIES: new size is: " + m_newNodePathSet.size(), (string)entry.getKey());
				ExecuteTask(new CQDownloadTask(cmsSession, (string)entry.getKey(), fileCache.getFilePath(), readOnly));
			}
			CQConnectorUtil.WriteStringToLog("Exiting Checkout Executor");
			exitExecutor();
			CQConnectorUtil.WriteStringToLog("Exited Checkout Executor");
			// If the map is empty or every entry was already visited, ignoreLockTokens keeps its
			// default false and WriteTokenInfo still runs.
			if (!ignoreLockTokens)
			{
				// Runs only after exitExecutor has returned.
				WriteTokenInfo(cmsSession, userID);
			}
			CQConnectorUtil.WriteStringToLog("After ignore lock tokens in checkout");
		}
		catch (System.Exception ex)
		{
			java.lang.Exception e = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (e == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(e);
			SetErrorMessage(e.getMessage());
		}
		CQConnectorUtil.WriteStringToLog("Checkout trying to return status");
		CQConnectorUtil.WriteStringToLog("{CQCheckoutAndDownloadAllNodes} m_executor status " + java.lang.Boolean.toString(m_executor.GetTaskStatus()));
		CQConnectorUtil.EndTime(started, new java.lang.Exception().getStackTrace()[0].getMethodName());
		// The result comes from the executor's status rather than from this method's own flow, so
		// it reflects what the submitted tasks and the executor recorded.
		return m_executor.GetTaskStatus();
	}

    /// <summary>
    /// Submits a CancelCheckoutInit for every marked entry. Unlike checkout and download, it
    /// neither checks nor sets the visited flag.
    /// </summary>
    public virtual bool CQCancelCheckoutAllNodes(string cmsSession, bool revertAllFile, bool revertUnchangedFile)
    {
		CQStopWatch started = CQConnectorUtil.StartTime();
		CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} " + cmsSession);
		ClearOperationState(false);
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} getWorkingApplicationDir " + m_currentDir);
		try
		{
			string userID = MyHttpClient.GetUserID(cmsSession);
            bool lockTokensChecked = false;
            bool ignoreLockTokens = false;
            initExecutor();
            java.util.List tokens = new java.util.ArrayList();
            CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} tokens " + CQConnectorUtil.ListToString(tokens));
            CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} Cancel Checkout File");
            java.util.Iterator iterator = m_markNodePathMap.entrySet().iterator();
            
            while (iterator.hasNext())
            {
				java.util.Map.Entry entry = (java.util.Map.Entry)iterator.next();
				
				if (!lockTokensChecked)
				{
					ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, (string)entry.getKey());
					// Lock tokens are fetched once for the session's user unless they are ignored,
					// and the same list is passed to every task.
					tokens = ignoreLockTokens ? new java.util.ArrayList() : getLockTokenInfo(cmsSession, userID);
					lockTokensChecked = true;
				}
				
				// A full revert needs both the entry's withDeps flag from marking and
				// revertAllFile. For example, withDeps false with revertAllFile true gives false.
				bool revertAll = ((CQFileCache)entry.getValue()).withDeps() && revertAllFile;

				ExecuteTask(new CancelCheckoutInit(this, cmsSession, (string)entry.getKey(), revertAll, revertUnchangedFile, userID, tokens, ignoreLockTokens));
			}
			CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} Cancel Checkout File");
			exitExecutor();
			// With an empty map, ignoreLockTokens stays false, so RemoveToken still runs.
			if (!ignoreLockTokens)
			{
				RemoveToken(cmsSession, userID);
			}
		}
		catch (System.Exception ex)
		{
			java.lang.Exception e = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (e == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(e);
			SetErrorMessage(e.getMessage());
			// A failure anywhere in the batch forces the returned status to false.
			m_executor.SetTaskStatus(false);
		}
		CQConnectorUtil.EndTime(started, new java.lang.Exception().getStackTrace()[0].getMethodName());
        return m_executor.GetTaskStatus();
	}
        
    /// <summary>
    /// Downloads every unvisited marked entry synchronously in this thread through
    /// downloadNodeAndDependents rather than through executor tasks. It holds the map's lock for
    /// the whole loop.
    /// </summary>
    public virtual bool CQDownloadAllNodes(string cmsSession)
    {
        CQStopWatch started = CQConnectorUtil.StartTime();
        CQConnectorUtil.WriteStringToLog("{CQDownloadAllNodes} cmsSession " + cmsSession);
        ClearOperationState(false);
        m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
        CQConnectorUtil.WriteStringToLog("{CQDownloadAllNodes} getWorkingApplicationDir " + m_currentDir);
        try
        {
            string userID = MyHttpClient.GetUserID(cmsSession);
            CQConnectorUtil.WriteStringToLog("{CQDownloadAllNodes} userId " + userID);
            initExecutor();
            CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Loop start...");
            lock (m_markNodePathMap)
            {
                java.util.Iterator iterator = m_markNodePathMap.entrySet().iterator();
                while (iterator.hasNext())
                {
                    java.util.Map.Entry entry = (java.util.Map.Entry)iterator.next();
                    CQFileCache fileCache = (CQFileCache)entry.getValue();
                    CQConnectorUtil.WriteStringToLog("{CQDownloadAllNodes} cqFileCahe " + fileCache.getFilePath());
                    if (fileCache.isVisited())
                    {
                        CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Already visited", fileCache.getFilePath());
                        continue;
                    }
                    CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Now visiting", fileCache.getFilePath());
                    bool readOnly = fileCache.isReadOnly();
                    fileCache.setVisited(true);
                    // Every processed entry, read-only or not, is added to m_newNodePathSet.
                    m_newNodePathSet.add(entry.getKey());
                    CQConnectorUtil.WriteStringToLog("UNMARKED ENTRIES: new size is: " + m_newNodePathSet.size(), (string)entry.getKey());
                    // Backslashes in the key become forward slashes before the repository node is
                    // built from it.
                    CQNode node = new CQNode(cmsSession, null, ((string)entry.getKey()).Replace('\\', '/'), userID);
                    CQConnectorUtil.WriteStringToLog("{CQDownloadAllNodes} downloadNodeAndDependents entry.getKey()" + (string)entry.getKey() + " node " + node.getPath());
                    // A non-null result sets the status to true on the executor returned by the
                    // static GetExecutor(). A null result leaves the status unchanged.
                    if (downloadNodeAndDependents(cmsSession, node, ((string)entry.getKey()).Replace('\\', '/'), readOnly) != null) CQConnectorInterface.GetExecutor().SetTaskStatus(true);
                    // ClearCyclicDependancyMap runs once per entry, after that entry's download
                    // and before the next entry starts.
                    ClearCyclicDependancyMap();
                }
            }
            try
            {
                // A failure in exitExecutor is only logged and does not set the status to false.
                exitExecutor();
            }
            catch (System.Exception ex)
            {
                java.lang.Exception e = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
                if (e == null)
                {
                    throw;
                }
                CQConnectorUtil.WriteStackToLog(e);
            }
        }
        catch (System.Exception ex)
        {
            java.lang.Exception e = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (e == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(e);
            SetErrorMessage(e.getMessage());
            // Failures before or during the loop force the returned status to false.
            m_executor.SetTaskStatus(false);
        }
        CQConnectorUtil.WriteStringToLog("{CQDownloadAllNodes} m_executor.GetTaskStatus() " + java.lang.Boolean.toString(m_executor.GetTaskStatus()));
        CQConnectorUtil.EndTime(started, new java.lang.Exception().getStackTrace()[0].getMethodName());
        return m_executor.GetTaskStatus();
    }
}
