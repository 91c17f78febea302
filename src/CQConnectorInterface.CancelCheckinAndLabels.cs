/*
 * Cancels checkouts, checks in local content, sets version labels and sets local file writability
 * for repository nodes. A cancel looks up the lock token, may keep a locally newer file, unlocks,
 * records the token in the shared CQNodeToken list, then deletes the local copy and downloads it
 * again. A check-in gets the token, writes FM_DEPENDENTS, unlocks, uploads through
 * checkinSingleNode and adds the path to m_newNodePathSet. The WebDAV labeling walks up to the
 * version history node and finds the child matching the base version, while the HTTP variant
 * labels the node path directly. Local paths are built from m_currentDir, and
 * m_nodePathMapCheckCylicDependancy counts how often each path is seen.
 */
using System;
using java.io;
using org.apache.commons.io;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class CQConnectorInterface
{
    /// <summary>
    /// Appends the node path to the session's working application directory and turns every forward
    /// slash into a backslash, so a node path "/a/b.fm" ends as "\a\b.fm" after that directory.
    /// </summary>
    public virtual String CQNodeGetLocalFilePath(String cmsSession, String nodePath)
    {
        return (CQConnectorUtil.getWorkingApplicationDir(cmsSession) + nodePath).Replace('/', '\\');
    }

    /// <summary>
    /// Reverts a checkout. When the node is checked out by the current user and the unlock
    /// succeeds, the local copy under m_currentDir is deleted, the node is marked not checked out
    /// and its content is downloaded again. With revertUnchangedFiles set, a local file modified
    /// after the repository version is kept and nothing is unlocked. Exceptions are logged and
    /// swallowed, so callers get no failure signal.
    /// </summary>
    private void executeCancelCheckout(String cmsSession, CQNode cmsNode,
        String cmsNodePath, bool revertUnchangedFiles, String userId, java.util.List tokens, bool ignoreLockTokens)
    {
        try
        {
            bool localFileChanged = false;
            bool unLockSuccessful = false;
            // This path is m_currentDir plus the node path as given, keeping forward slashes,
            // unlike the backslash paths built elsewhere in this class.
            String caFilePath = this.m_currentDir.ToString() + cmsNodePath;
            String lockToken = null;
            if (!ignoreLockTokens)
            {
                // Without a lock token there is nothing to unlock with. If the explicit lock/unlock
                // menus are enabled, the local copy is still replaced by a fresh download. Otherwise
                // the method returns and leaves the file and the lock untouched.
                lockToken = getTokenInfoFromList(cmsSession, cmsNodePath, tokens);
                CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Get token = " + lockToken, cmsNodePath);
                if (lockToken == null)
                {
                    CQConnectorUtil.AlwaysWriteStringToLog("  {executeCancelCheckout} !!! No Lock Token Supplied !!! ", cmsNodePath);
                    if (CQConnectorUtil.IsExplicitLockUnlockMenusEnabled())
                    {
                        CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Delete local file", cmsNodePath);
                        CQConnectorUtil.deleteLocalFile(this.m_currentDir.ToString() + cmsNodePath);
                        CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Update local file", cmsNodePath);
                        cmsNode.setCheckedOutByCurrentUser(false);
                        downloadContent(cmsSession, cmsNode, cmsNodePath, true, false);
                    }
                    return;
                }
            }
            // If the local file is newer than the repository version, localFileChanged becomes true and
            // the whole unlock and refresh block below is skipped. A missing file counts as
            // timestamp 0, so it never blocks the revert.
            if (revertUnchangedFiles)
            {
                File file = new File(caFilePath);
                // The version time is compared directly with File.lastModified, which counts
                // milliseconds since the epoch, so both must be in that unit. A file just one
                // millisecond newer than the version counts as changed.
                long versionUpdatedAt = getCreationTimeInfo(cmsSession, cmsNodePath, tokens);
                long fileTimestamp = !file.exists() ? 0 : file.lastModified();
                if (versionUpdatedAt < fileTimestamp)
                {
                    localFileChanged = true;
                }
            }
            if (!localFileChanged)
            {
                CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Is checked out by current user?", cmsNodePath);
                // Only a node checked out by the current user is unlocked. Otherwise
                // unLockSuccessful stays false and the local file is left in place.
                if (cmsNode.isCheckedOutByCurrentUser())
                {
                    CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Trying to unlock", cmsNodePath);
                    // The unlock uses cmsNode.getPath(), while the token record and the local file
                    // path below use cmsNodePath.
                    if (unlockNode(cmsSession, cmsNode.getPath(), lockToken, ignoreLockTokens))
                    {
                        if (!ignoreLockTokens)
                        {
                            // The released token goes into the shared CQNodeToken list with 0 as
                            // the last argument. updateContentOfNode passes the local file path in
                            // that position instead.
                            CQNodeToken.GetNodeTokenList().add(new CQNodeToken(cmsNodePath, lockToken, userId, 0));
                        }
                        unLockSuccessful = true;
                    }
                }
                if (unLockSuccessful)
                {
                    CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Delete local file", cmsNodePath);
                    // The delete runs before the flag is cleared and the download runs, so
                    // downloadContent writes a fresh copy. Its last two arguments match the
                    // no-token branch above.
                    CQConnectorUtil.deleteLocalFile(this.m_currentDir.ToString() + cmsNodePath);
                    CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Update local file", cmsNodePath);
                    cmsNode.setCheckedOutByCurrentUser(false);
                    downloadContent(cmsSession, cmsNode, cmsNodePath, true, false);
                }
            }
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, cmsNodePath);
        }
    }





    /// <summary>
    /// Returns true only when UpdateMixinProperties reports success for the node. A false result or
    /// any exception gives false, and the exception is logged against the node path.
    /// </summary>
    private static bool enableLocking(String session, String nodePath)
    {
        try
        {
            CQConnectorUtil.WriteStringToLog("enableLocking :: Update mixing");
            if (MyHttpClient.UpdateMixinProperties(session, nodePath))
            {
                return true;
            }
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, nodePath);
        }
        return false;
    }

    /// <summary>
    /// When the explicit lock/unlock menus are enabled, no lock is taken here and null is
    /// returned in place of a token. Otherwise the call goes to the overload without that flag.
    /// </summary>
    private static String lockNode(String cmsSession, String nodePath, String userId, bool explicitLockUnlockMenusEnabled, bool ignoreLockTokens)
    {
        if (explicitLockUnlockMenusEnabled)
            return null;
        else
            return lockNode(cmsSession, nodePath, userId, ignoreLockTokens);
    }

    /// <summary>
    /// Adds a token record to the shared CQNodeToken list without checking whether one already
    /// exists for the path.
    /// </summary>
    private void appendLockToken(String nodePath, String lockToken, String userId, String filePath)
    {
        CQNodeToken.GetNodeTokenList().add(new CQNodeToken(nodePath, lockToken, userId, filePath));
    }

    /// <summary>
    /// Passes the string on to the missing-file list held by the shared m_executor.
    /// </summary>
    private static void setListOfMissingFile(String initString)
    {
        m_executor.AddToMissingFileList(initString);
    }


    /// <summary>
    /// Sets or clears the read-only flag on the file/directory represented
    /// by the argument.
    /// </summary>
    private String RemoveReadOnlyLock(String cmsSession, CQNode cmsObjectNode, String nodePath, bool isReadOnly, bool curDirIsViewOnly)
    {
        // readOnly merges the view-only folder flag with the caller's flag.
        bool readOnly = curDirIsViewOnly || isReadOnly;
        String newFilePath = (this.m_currentDir.ToString() + nodePath).Replace('/', '\\');
        CQConnectorUtil.WriteStringToLog("{RemoveReadOnlyLock} newFilePath" + newFilePath);
        File file = new File(newFilePath);
        if (!cmsObjectNode.exists())
        {
            CQConnectorUtil.WriteStringToLog("{RemoveReadOnlyLock} no object return");
            return null;
        }

        bool makeReadOnly = false;
        // The file is made read-only when the folder is view-only, when the caller asks
        // for read-only, or when the node is checked out by someone else. For example, a node
        // checked out by another user with both flags false still ends up read-only.
        if (readOnly || isReadOnly || (cmsObjectNode.isCheckedOut() && !cmsObjectNode.isCheckedOutByCurrentUser()))
        {
            CQConnectorUtil.WriteStringToLog(" RemoveReadOnlyLock readOnly = true");
            makeReadOnly = true;
        }

        if (file.exists())
        {
            CQConnectorUtil.WriteStringToLog(" RemoveReadOnlyLock file.exists");
            // Write permission is granted exactly when makeReadOnly is false, so a node checked
            // out by the current user in an editable folder becomes writable.
            file.setWritable(!makeReadOnly);
            CQConnectorUtil.WriteStringToLog(" RemoveReadOnlyLock file.setWritable to " + !makeReadOnly);
            CQConnectorUtil.WriteStringToLog(" RemoveReadOnlyLock" + newFilePath);
            return newFilePath;
        }
        else
        {
            CQConnectorUtil.WriteStringToLog(" RemoveReadOnlyLock file does not exist" + newFilePath);
            return newFilePath;
        }
    }

    /// <summary>
    /// Logs each element of the set, but only while debug logging is on. A null or empty set logs
    /// nothing. Errors are logged and passed to SetErrorMessage.
    /// </summary>
    public static void printStringMap(ConcurrentHashSet currentMap)
    {
        if (CQConnectorUtil.DEBUGLOGGING)
        {
            String[] res = null;
            try
            {
                if (currentMap != null && currentMap.size() > 0)
                {
                    res = (String[])currentMap.toArray(new String[currentMap.size()]);

                    foreach (String node in res)
                    {
                        CQConnectorUtil.WriteStringToLog("printStringMap: " + node + " ");
                    }
                }
            }
            catch (Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e);
                SetErrorMessage(e.Message);
            }
        }
    }

    /// <summary>
    /// Reports whether nodeIsSeen has recorded the path in m_nodePathMapCheckCylicDependancy. Any
    /// exception is swallowed and treated as not seen.
    /// </summary>
    private bool IsnodeIsSeen(String path)
    {
        try
        {
            if (m_nodePathMapCheckCylicDependancy.containsKey(path))
            {
                return true;
            }
        }
        catch (Exception e)
        {
        }
        return false;
    }
    /// <summary>
    /// Counts visits per path. The first call stores 1, and each later call parses the stored
    /// value's string form and stores it plus one, so a path seen twice holds 2. Exceptions are
    /// swallowed, so a count can stay unchanged without notice.
    /// </summary>
    private void nodeIsSeen(String path)
    {
        try
        {
            if (m_nodePathMapCheckCylicDependancy.containsKey(path))
            {
                // The stored value is turned into a string and parsed again, which works only
                // while it holds an integer.
                m_nodePathMapCheckCylicDependancy.put(path, java.lang.Integer.valueOf(java.lang.Integer.valueOf(m_nodePathMapCheckCylicDependancy.get(path).ToString()).intValue() + 1));
            }
            else
            {
                m_nodePathMapCheckCylicDependancy.put(path, java.lang.Integer.valueOf(1));
            }
        }
        catch (Exception e)
        {
        }
    }

    /// <summary>
    /// When fileAlreadyProcessed reports the node path, the backslash path under m_currentDir is
    /// returned with no download. Otherwise the result is whatever downloadContent returns, or null
    /// after an exception, which is logged and set as the error message. Every exit ends the
    /// stopwatch started at entry.
    /// </summary>
    private string downloadNodeAndDependentsImpl(String cmsSession, CQNode node, String objectNodePath, bool curDirIsViewOnly)
    {
        CQStopWatch ds = CQConnectorUtil.StartTime();

        if (fileAlreadyProcessed(node.getPath()))
        {
            // The name passed to EndTime comes from the top frame of a new exception's stack
            // trace, which is this method.
            CQConnectorUtil.EndTime(ds, new java.lang.Exception().getStackTrace()[0].getMethodName());
            return (this.m_currentDir.ToString() + objectNodePath).Replace('/', '\\');
        }
        try
        {
            CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependentsImpl}downloading file" + objectNodePath);
            CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependentsImpl}downloading file" + objectNodePath);
            string contentStreamFileName = downloadContent(cmsSession, node, objectNodePath, true, curDirIsViewOnly);
            CQConnectorUtil.EndTime(ds, new java.lang.Exception().getStackTrace()[0].getMethodName());
            return contentStreamFileName;
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, node.getPath());
            SetErrorMessage(e.Message);
            CQConnectorUtil.EndTime(ds, new java.lang.Exception().getStackTrace()[0].getMethodName());
            return null;
        }
    }

    /// <summary>
    /// Passes on the configuration setting read by GetResolveOneLevelDepOnOrOf.
    /// </summary>
    public virtual bool getResolveLevelOneDep()
    {
        return CQConnectorUtil.GetResolveOneLevelDepOnOrOf();
    }

    /// <summary>
    /// Checks in local file content to the node. It gets the lock token, writes FM_DEPENDENTS
    /// unless the extension is in TraverserExtension, unlocks, uploads through checkinSingleNode
    /// and, on success, adds the path to m_newNodePathSet. Any failing step or exception returns
    /// false, and steps already done, such as the property write or the unlock, are not undone.
    /// </summary>
    private static bool updateContentOfNode(String cmsSession, CQNode cmsObjectNode,
        String localFilePath,
        String nodePath,
        String versionLabel,
        String[] dependency,
        java.util.List lockTokenInfos,
        bool ignoreLockTokens)
    {
        try
        {
            // The user id is read before any lock step so the token record added after the unlock
            // carries it.
            String userId = cmsObjectNode.getUserID();
            String lockToken = null;
            if (!ignoreLockTokens)
            {
                CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Get Token Info", nodePath);
                lockToken = getTokenInfoFromList(cmsSession, nodePath, lockTokenInfos);
                CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Get Token Info", nodePath, true);
                // A missing token is fatal only while the explicit lock/unlock menus are off. With
                // them enabled, the update continues with a null token.
                if (lockToken == null && !CQConnectorUtil.IsExplicitLockUnlockMenusEnabled())
                {
                    CQConnectorUtil.AlwaysWriteStringToLog("!!! Could not acquire token !!!", nodePath);
                    return false;
                }
            }

            CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Set FM_DEPENDENTS Property", nodePath);
            // The extension is lowercased before the lookup, so "Book.BOOK" is checked as "book".
            String ext = (FilenameUtils.getExtension(nodePath)).ToLower();
            if (!CQConnectorUtil.TraverserExtension.contains(ext))
                setFMDependentProperty(cmsSession, cmsObjectNode, nodePath, dependency, cmsObjectNode.isDamAsset());
            
            CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Set FM_DEPENDENTS Property", nodePath, true);

            // The node is unlocked before the upload. A failed unlock is tolerated only when the
            // explicit lock/unlock menus are enabled.
            if (unlockNode(cmsSession, nodePath, lockToken, ignoreLockTokens))
            {
                if (!ignoreLockTokens)
                {
                    // After a successful unlock, the token is recorded with the local file path
                    // that is about to be uploaded.
                    CQNodeToken.GetNodeTokenList().add(new CQNodeToken(nodePath, lockToken, userId, localFilePath));
                }
            }
            else
            {
                if (!CQConnectorUtil.IsExplicitLockUnlockMenusEnabled())
                {
                    return false;
                }
            }

            // The versionLabel argument is what checkinSingleNode passes to the upload as its
            // comment.
            if (checkinSingleNode(cmsSession, cmsObjectNode, nodePath, localFilePath, versionLabel))
            {
                // A path enters m_newNodePathSet only after the upload has succeeded.
                m_newNodePathSet.add(nodePath);
            }
            else
            {
                //Check in failed. There can be arbitrary reason
                return false;
            }
            return true;
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(e));
            SetErrorMessage(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Labels the node's base version over WebDAV. Starting from any version node path, it walks up
    /// parent paths until it reaches a node of type NT_VERSIONHISTORY, then finds the child whose
    /// UUID equals the node's base version and sets the label there. A missing node, no version
    /// path, an empty history or no matching child all end with no label and no error message.
    /// </summary>
    public virtual void addVersionLabelWebdav(String cmsSession, String nodePath, String versionLabel)
    {
        CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Setting verion to: " + versionLabel, nodePath);
        try
        {

            string userId = MyHttpClient.GetUserID(cmsSession);
            CQNode cmsObjectNode = new CQNode(cmsSession, null, nodePath, userId);
            if (cmsObjectNode.exists())
            {
                String versionNodePath = MyHttpClient.GetAnyVersionNodePath(cmsSession, nodePath);
                if (versionNodePath != null)
                {
                    CQNode versionHistoryNode = new CQNode(cmsSession, null, versionNodePath, userId);
                    // Each step cuts the path at its last "/", so "/a/b/c" becomes "/a/b". The
                    // loop also stops at a node that does not exist, which is why the next check
                    // tests existence again.
                    while (versionHistoryNode.exists() && !versionHistoryNode.getNodeType().Equals(NT_VERSIONHISTORY))
                    {
                        versionHistoryNode = new CQNode(cmsSession, null, versionHistoryNode.getPath().Substring(0, versionHistoryNode.getPath().LastIndexOf("/")), userId);
                    }

                    if (versionHistoryNode.exists() && !versionHistoryNode.getChildren().isEmpty())
                    {
                        CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath);

                        String baseVersionPath = getBaseVersionNode(cmsSession, versionHistoryNode, cmsObjectNode.getBaseVersion());
                        if (baseVersionPath != null)
                        {
                            MyHttpClient.SetNodeVersionLabelWebdav(cmsSession, baseVersionPath, versionLabel);
                        }

                        CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath, true);
                    }
                }
            }
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
            SetErrorMessage(e.Message);
        }

    }

    /// <summary>
    /// Sets the label directly on the node path over HTTP, but only when CQIsCustomPackageInstalled
    /// returns false. With the package installed, the method only logs.
    /// </summary>
    public virtual void addVersionLabelHttp(String cmsSession, String nodePath, String versionLabel)
    {
        CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Setting verion to: " + versionLabel, nodePath);
        try
        {

            string userId = MyHttpClient.GetUserID(cmsSession);
            CQNode cmsObjectNode = new CQNode(cmsSession, null, nodePath, userId);
            if (cmsObjectNode.exists())
            {
                CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath);

                if (!CQIsCustomPackageInstalled(cmsSession))
                {
                    MyHttpClient.SetNodeVersionLabelHttp(cmsSession, nodePath, versionLabel);
                }

                CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath, true);
            }
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
            SetErrorMessage(e.Message);
        }
    }

    /// <summary>
    /// Scans the version history children, skipping JCR_VERSION_LABELS, and returns the path of the
    /// first existing child whose UUID equals baseVersion. Returns null when nothing matches or an
    /// exception is logged.
    /// </summary>
    private String getBaseVersionNode(String cmsSession, CQNode versionHistoryNode, String baseVersion)
    {
        try
        {
            String userId = MyHttpClient.GetUserID(cmsSession);
            java.util.Iterator childNodesIterator = versionHistoryNode.getChildren().iterator();
            while (childNodesIterator.hasNext())
            {
                // Children come back as name strings, so each one is joined to the history node
                // path to form a full node path.
                String versionChildNode = (System.String)childNodesIterator.next();
                if (versionChildNode.Equals(JCR_VERSION_LABELS))
                    continue;

                CQNode versionStorageNode = new CQNode(cmsSession, null, versionHistoryNode.getPath() + "/" + versionChildNode, userId);
                if (versionStorageNode.exists() && versionStorageNode.getUUID().Equals(baseVersion))
                {
                    return versionStorageNode.getPath();

                }
            }
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }
        return null;
    }

    /// <summary>
    /// Uploads the local file to the node through PutNodeContent, with the comment and "checkin" as
    /// the operation. A reported failure is always logged and returns false. An exception also
    /// returns false, and success returns true.
    /// </summary>
    private static bool checkinSingleNode(String cmsSession, CQNode cmsObjectNode, String nodePath, String localFilePath, String comment)
    {
        try
        {
            CQConnectorUtil.WriteStringToLog("  {checkinSingleNode} Upload Content", nodePath);
            if (!MyHttpClient.PutNodeContent(cmsSession, nodePath, localFilePath, comment, "checkin"))
            {
                CQConnectorUtil.AlwaysWriteStringToLog("  {checkinSingleNode} Upload Content failed", nodePath, true);
                return false;
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("  {checkinSingleNode} Upload Content", nodePath, true);
            }
            return true;
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, nodePath);
            return false;
        }
    }

}
