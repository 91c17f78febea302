/*
 * Downloads a repository node and the files it depends on into the local working folder, and keeps
 * a per-user list of lock tokens in step with the tokens held in memory. downloadNodeAndDependents
 * walks dependents breadth-first and hands each node to downloadNodeAndDependentsImpl, while
 * downloadContent decides whether to reuse a local copy or run a CQDownloadTask on the shared
 * executor. Stored token entries are strings of the form path::token::modTime; WriteTokenInfo
 * merges the current tokens into them, RemoveToken drops matching ones, and both write the list
 * back through setLockTockenInfo. State shared across calls includes the seen-node marks, the
 * missing-file list and error message kept by m_executor, and per-session caches.
 */
using System;
using System.Runtime.CompilerServices;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class CQConnectorInterface : java.lang.Object {

	[MethodImpl(MethodImplOptions.NoInlining)]
	private  String downloadNodeAndDependents(String cmsSession, CQNode node, String objectNodePath, bool curDirIsViewOnly) {
		CQStopWatch cqStopWatch = CQConnectorUtil.StartTime();
		String rootLocalPath = "";
		CQNode dependentNode;
		try {
			dependentNode = null;
			String userID = MyHttpClient.GetUserID(cmsSession);
			int processedCount = 0;
			bool rootTaken = false;
			java.util.LinkedList linkedList = new java.util.LinkedList();
			// The root is queued only if it exists and is not already marked seen; otherwise null
			// is returned with nothing downloaded. A node is marked seen when it is queued, so a
			// cycle among dependents cannot queue it again.
			if (node != null && !IsnodeIsSeen(node.getPath()) && node.exists()) {
				linkedList.add(node);
				processedCount = 0;
				nodeIsSeen(node.getPath());
				CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}Adding root to queue " + node.getPath());
			}
			else {
				return null;
			}
			// The linked list is used as a FIFO queue, which makes the walk breadth-first. The
			// first node removed is the root, and only its local path is returned.
			while (!linkedList.isEmpty()) {
			
				CQNode currentNode = (CQNode)linkedList.remove();
				String localPath = downloadNodeAndDependentsImpl(cmsSession, currentNode, currentNode.getPath(), curDirIsViewOnly);
				if (!rootTaken) {
					rootTaken = true;
					rootLocalPath = localPath;
				}

				java.util.List fmDependents = currentNode.getFmDependents();
				// This logging has its own try block, so a null dependents list only skips the
				// logging, and the null check below still guards the processing.
				try {
					CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}All DEPS-- ");
					for (int i = 0; i < fmDependents.size(); i++) {
						CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}list of dependants " + (String)fmDependents.get(i));
					}
				}
				catch (Exception ex) {
				}

				if (fmDependents != null && fmDependents.size() > 0) {
					CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}processing current node dependants " + currentNode.getPath());
					java.util.Iterator iterator = fmDependents.iterator();
					while (iterator.hasNext()) {
						// parentFolder keeps its trailing slash, so "/c/a/b.fm" gives "/c/a/" and
						// a relative dependent "x.fm" becomes "/c/a/x.fm". When the root node
						// reports isusedApiForDependats, dependents at every level are taken as
						// full paths instead.
						String parentFolder = currentNode.getPath().Substring(0, currentNode.getPath().LastIndexOf("/") + 1);
						String depPath = "";
						String dependent = (String)iterator.next();
						if (node != null && node.isusedApiForDependats()) {
							depPath = dependent;
						} else {
							depPath = parentFolder + dependent;
						}

						CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}current dep path " + depPath);
						dependentNode = null;
						try {
							// getResolveLevelOneDep selects which CQNode constructor is used for
							// the dependent.
							if (getResolveLevelOneDep()) {
								dependentNode = new CQNode(cmsSession, null, depPath, userID, java.lang.Boolean.FALSE);
							}
							else {
								dependentNode = new CQNode(cmsSession, null, depPath, userID);
							}
						}
						catch (Exception tex) {
							// A failed construction leaves dependentNode null, so the path is
							// recorded as missing below.
							CQConnectorUtil.WriteStackToLog(tex, depPath);
						}

						// Dependents already seen are skipped without logging. Missing ones go to
						// the missing-file list but are not marked seen, so the same path can be
						// recorded again from another parent.
						if (dependentNode != null && !IsnodeIsSeen(dependentNode.getPath())) {
							if (!dependentNode.exists()) {
								CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}missing child node" + depPath);
								AddToMissingFile(depPath);
							}
							else {
								nodeIsSeen(dependentNode.getPath());
								// processedCount is 0 only while the root is processed. With
								// getResolveLevelOneDep set, only the root's direct dependents are
								// queued, and deeper dependents are marked seen but never
								// downloaded. Without it, the whole dependency tree is queued.
								if (processedCount < 1 && getResolveLevelOneDep()) {
									linkedList.add(dependentNode);
								}
								else if (!getResolveLevelOneDep()) {
									linkedList.add(dependentNode);
								}
							}
						}
						else if (dependentNode == null) {
							CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}missing child node" + depPath);
							AddToMissingFile(depPath);
						}
					}
				}

				processedCount++;
			}

			// The method name used for timing is read from the stack trace of a new exception.
			CQConnectorUtil.EndTime(cqStopWatch, new java.lang.Exception().getStackTrace()[0].getMethodName());
			return rootLocalPath;
		}
		catch (Exception ex) {
			CQConnectorUtil.WriteStackToLog(ex, node.getPath());
			SetErrorMessage(ex.Message);
			CQConnectorUtil.EndTime(cqStopWatch, new java.lang.Exception().getStackTrace()[0].getMethodName());
		}
		// Reached only after a failure, once the error message has been set and the stopwatch
		// ended.
		return null;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private  void ClearCyclicDependancyMap() {
		m_nodePathMapCheckCylicDependancy.clear();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ClearMissingFile() {
		m_executor.ClearMissingFileList();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ResetErrorMessage() {
		m_executor.ClearTaskMessage();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void setInternalError(int value) {
		m_executor.SetInternalError(value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void clearCountMap() {
		m_executor.ClearCountMap();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual  void ClearRenterantData() {
		CQConnectorUtil.WriteStringToLog("CLEARED REENTRANT DATA");
		inmemCache.clearCache();
		m_nodePathMap.clear();
		m_markNodePathMap.clear();
		ClearMissingFile();
		ResetErrorMessage();
	}


	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual bool CQShouldIgnoreLockTokens(String cmsSession, String path) {
		java.util.HashMap sessionIgnoreLockTokensMap = CQConnectorUtil.m_sessionIgnoreLockTokensMap;

		// Only true results are cached per session, so a session that reported false is checked
		// again through MyHttpClient on every call.
		if (sessionIgnoreLockTokensMap.containsKey(cmsSession)) {
			return ((java.lang.Boolean)sessionIgnoreLockTokensMap.get(cmsSession)).booleanValue();
		}


		bool versionApiInstalled = MyHttpClient.IsVersionAPIPackageInstalled(cmsSession, path);
		if (versionApiInstalled) {
			sessionIgnoreLockTokensMap.put(cmsSession, java.lang.Boolean.valueOf(versionApiInstalled));
		}

		return versionApiInstalled;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void WriteTokenInfo(String cmsSession, String userId) {
		try {
			ConcurrentHashSet nodeTokenList = CQNodeToken.GetNodeTokenList();
			// With no tokens in memory the stored list is left untouched.
			if (nodeTokenList.isEmpty()) {
				return;
			}

			java.util.List lockTokenInfo = getLockTokenInfo(cmsSession, userId);
			if (lockTokenInfo == null) {
				lockTokenInfo = new java.util.ArrayList();
			}

			java.util.Iterator iterator = nodeTokenList.iterator();
			while (iterator.hasNext()) {
				CQNodeToken cqnodeToken = (CQNodeToken)iterator.next();
				bool found = false;
				java.io.File file = new java.io.File(cqnodeToken.getFilePath());
				// The time comes from the local file when it exists, else from the time kept in
				// the token.
				long modTime = !file.exists() ? cqnodeToken.getFileModTime() : file.lastModified();
				int i = 0;
				while (i < lockTokenInfo.size()) {
					// Empty entries are skipped. An entry "/a.fm::t1::5" whose path equals the
					// token's node path is rewritten with the current token and time. Every
					// matching entry is replaced, and a new entry is appended only when none
					// matched.
					if (((String)lockTokenInfo.get(i)).Length > 0 && !((String)lockTokenInfo.get(i)).Equals("")) {
						String entry = (String)lockTokenInfo.get(i);
						String entryPath = entry.Substring(0, entry.IndexOf("::"));
						if (entryPath.Equals(cqnodeToken.getNodePath())) {
							lockTokenInfo.set(i, cqnodeToken.getNodePath() + "::" + cqnodeToken.getLockToken() + "::" + modTime);
							found = true;
						}
					}

					i++;
				}

				if (!found) {
					lockTokenInfo.add(cqnodeToken.getNodePath() + "::" + cqnodeToken.getLockToken() + "::" + modTime);
				}
			}

			setLockTockenInfo(cmsSession, userId, lockTokenInfo);
		}
		catch (Exception ex) {
			CQConnectorUtil.WriteStackToLog(getStackTrace(ex));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private String downloadContent(String cmsSession, CQNode cmsObjectNode, String nodePath, bool isReadOnly, bool curDirIsViewOnly) {
		CQStopWatch cqStopWatch = CQConnectorUtil.StartTime();
		// With m_currentDir "C:\w" and node path "/a/b.fm", this gives "C:\w\a\b.fm".
		String newFilePath = (m_currentDir + nodePath).Replace('/', '\\');
		CQConnectorUtil.WriteStringToLog(" downloadContent newFilePath" + newFilePath);
		// Node paths that resolve outside the working folder, for example through "..", return
		// null and nothing is downloaded.
		if (!IsPathInsideFolder(("" + m_currentDir).Replace('/', '\\'), newFilePath)) {
			CQConnectorUtil.WriteStringToLog(" downloadContent path outside working folder " + nodePath);
			CQConnectorUtil.EndTime(cqStopWatch, new java.lang.Exception().getStackTrace()[0].getMethodName());
			return null;
		}
		java.io.File fileInfo = new java.io.File(newFilePath);

		if (!cmsObjectNode.exists()) {
			CQConnectorUtil.EndTime(cqStopWatch, new java.lang.Exception().getStackTrace()[0].getMethodName());
			return null;
		}

		bool readOnly = false;
		// The copy is read-only always when the folder is view-only, and for read-only requests
		// unless the current user holds the checkout.
		if (curDirIsViewOnly || (isReadOnly && !cmsObjectNode.isCheckedOutByCurrentUser())) {
			CQConnectorUtil.WriteStringToLog(" downloadContent curDirIsViewOnly isReadOnly == true");
			readOnly = true;
		}

		// An existing local file is reused without a download in two cases: the current user holds
		// the checkout, or the server's last-modified time is not later than the file's. In both
		// cases only the writable flag is adjusted.
		if (fileInfo.exists()) {
			if (cmsObjectNode.isCheckedOutByCurrentUser()) {
				fileInfo.setWritable(!readOnly);
				CQConnectorUtil.WriteStringToLog(" downloadContent file.setWritable " + ((!readOnly) ? "true" : "false"));
				return newFilePath;
			}

			java.util.Date lastModified = cmsObjectNode.getLastModified();
			if (lastModified.getTime() <= fileInfo.lastModified()) {
				CQConnectorUtil.WriteStringToLog(" downloadContent file.setWritable " + lastModified.getTime() + fileInfo.lastModified() + " " + ((!readOnly) ? "true" : "false"));
				fileInfo.setWritable(!readOnly);
				CQConnectorUtil.EndTime(cqStopWatch, new java.lang.Exception().getStackTrace()[0].getMethodName());
				return newFilePath;
			}
		}

		CQConnectorUtil.WriteStringToLog("  {downloadContent} Get content", nodePath);
		// Otherwise the content is fetched by a download task on the shared executor, and the
		// planned local path is returned.
		ExecuteTask(new CQConnectorInterface.CQDownloadTask(cmsSession, nodePath, newFilePath, readOnly));
		CQConnectorUtil.WriteStringToLog("  {downloadContent} Get content", nodePath, true);
		CQConnectorUtil.EndTime(cqStopWatch, new java.lang.Exception().getStackTrace()[0].getMethodName());
		return newFilePath;
	}

	private static bool IsPathInsideFolder(String baseDir, String filePath) {
		try {
			// The root is made a full path with exactly one trailing backslash, so "C:\w" does not
			// match "C:\work\x". An empty base means the current directory. The comparison ignores
			// case, and any exception from GetFullPath counts as outside.
			String root = System.IO.Path.GetFullPath(String.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd('\\', '/') + "\\";
			String full = System.IO.Path.GetFullPath(filePath);
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
		catch (Exception) {
			return false;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void ExecuteTask(CQTask task) {
		// Prerun is called on each task before it is handed to m_executor.
		task.Prerun();
		m_executor.execute(task);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static java.util.List getLockTokenInfo(String cmsSession, String userId) {
		try {
			CQNode cqnode = userPrefNode(cmsSession, userId);
			CQConnectorUtil.WriteStringToLog("Get User Lock TOKEN preference", userId);
			// The user's own preference node is used when it exists and holds entries. Otherwise
			// the list is read from the group path "<everyone folder>/<preference
			// file>/<userId>.1.json". Any exception gives null.
			if (cqnode != null && cqnode.exists() && !cqnode.getFmPreference().isEmpty()) {
				return cqnode.getFmPreference();
			}

			CQConnectorUtil.WriteStringToLog("Get Everyone Lock TOKEN preference");
			return MyHttpClient.GetGroupPreferenceNodeInfo(cmsSession, string.Concat(new String[] { COMMON_EVERYONE_FOLDER, "/", COMMON_PREFERENCE_FILE, "/", userId, ".1.json" }), userId);
		}
		catch (Exception ex) {
			CQConnectorUtil.WriteStackToLog(ex);
		}

		return null;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void RemoveToken(String cmsSession, String userId) {
		try {
			ConcurrentHashSet nodeTokenList = CQNodeToken.GetNodeTokenList();
			if (!nodeTokenList.isEmpty()) {
				java.util.List lockTokenInfo = getLockTokenInfo(cmsSession, userId);
				if (lockTokenInfo != null) {
					java.util.Iterator iterator = nodeTokenList.iterator();
					while (iterator.hasNext()) {
						CQNodeToken cqnodeToken = (CQNodeToken)iterator.next();
						int i = 0;
						// For each token in memory, only the first entry with the same path and
						// the same token is removed. The token is taken as the text between the
						// first and last "::", so "/a.fm::t1::5" yields "t1". An entry with the
						// same path but a different token stays. The list is written back even
						// when nothing was removed.
						while (i < lockTokenInfo.size()) {
							String entryPath = ((String)lockTokenInfo.get(i)).Substring(0, ((String)lockTokenInfo.get(i)).IndexOf("::"));
							String lockToken = cqnodeToken.getLockToken();
							if (entryPath.Equals(cqnodeToken.getNodePath())) {
								String entry = (String)lockTokenInfo.get(i);
								int separator = entry.IndexOf("::");
								String entryToken = entry.Substring(separator + 2);
								int lastSeparator = entryToken.LastIndexOf("::");
								if (lastSeparator != -1) {
									entryToken = entryToken.Substring(0, lastSeparator);
								}

								if (entryToken.Equals(lockToken)) {
									lockTokenInfo.remove(i);
									break;
								}
							}

							i++;
						}
					}

					setLockTockenInfo(cmsSession, userId, lockTokenInfo);
				}
			}
		}
		catch (Exception ex) {
			CQConnectorUtil.WriteStackToLog(getStackTrace(ex));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual String CQNodeGetServerPathFromLocalPath(String cmsSession, String localpath) {
		try {
			CQConnectorUtil.WriteStringToLog("CQNodeGetServerPathFromLocalPath: " + cmsSession + " " + localpath);
			String absolutePath = CQConnectorUtil.getWorkingApplicationDir(cmsSession).getAbsolutePath();
			CQConnectorUtil.WriteStringToLog("CQNodeGetServerPathFromLocalPath: " + absolutePath);
			// The working-folder prefix is removed only when the local path is longer and starts
			// with it, whichever separator either uses; C:\w\a\b.fm under C:\w becomes /a/b.fm.
			if (localpath.Length > absolutePath.Length) {
				localpath = (localpath.Replace('\\', '/').StartsWith(absolutePath.Replace('\\', '/')) ? localpath.Substring(absolutePath.Length) : localpath);
			}

			CQConnectorUtil.WriteStringToLog("CQNodeGetServerPathFromLocalPath: Got local path " + localpath);
			// If the prefix did not match, the whole local path is returned, with backslashes
			// turned into slashes.
			localpath = localpath.Replace('\\', '/');
			CQConnectorUtil.WriteStringToLog("CQNodeGetServerPathFromLocalPath: Returning local path " + localpath);
			return localpath;
		}
		catch (Exception ex) {
			CQConnectorUtil.WriteStackToLog(ex, localpath);
			SetErrorMessage(ex.Message);
		}
		return null;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void addVersionLabelOnAllNodes(String cmsSession, String versionLabel, bool ignoreLockTokens) {
		// initExecutor and exitExecutor bracket the submission of one AddVersionLabelTask for each
		// path in m_newNodePathSet.
		initExecutor();
		java.util.Iterator iterator = m_newNodePathSet.iterator();
		while (iterator.hasNext()) {
			String nodePath = (String)iterator.next();
			ExecuteTask(new AddVersionLabelTask(this, nodePath, cmsSession, versionLabel, ignoreLockTokens));
		}

		exitExecutor();
	}
}
