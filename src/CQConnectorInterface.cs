/*
 * Part of a connector that moves files between local disk and a content repository, with work
 * handed to a shared static executor. Uploads and dependency paths go through a set of node paths
 * that is locked for each check-and-add, so a path is claimed only once before its task is queued
 * through ExecuteTask. Failures are usually recorded rather than thrown: as task messages or
 * missing-file entries on the executor, or in the log. Checkin uploads an existing local file and
 * then makes it read-only, while checkout makes a node lockable if needed, locks it and keeps the
 * token unless lock tokens are ignored. Each catch maps the .NET exception to java.lang.Exception
 * through IKVM and rethrows anything that does not map.
 */
using System.Runtime.CompilerServices;

using java.lang;
using java.util;
using java.util.concurrent;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class CQConnectorInterface : java.lang.Object
{
    /// <summary>
    /// Appends an entry to the executor's missing-file list. If the first attempt throws a mappable
    /// exception, the method logs unconditionally and tries once more; that retry is outside the
    /// try, so a second failure propagates to the caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void AddToMissingFile(string file)
    {
        CQConnectorUtil.WriteStringToLog("  {AddToMissingFile}", file);
        try
        {
            m_executor.AddToMissingFileList(file);
        }
        catch (System.Exception ex)
        {
            java.lang.Exception mappedException = global::IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex,
                global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mappedException == null)
            {
                // Exceptions that do not map to java.lang.Exception are rethrown unchanged; the
                // same pattern is used by every catch below.
                throw;
            }

            CQConnectorUtil.AlwaysWriteStringToLog(" EXCEPTION {AddToMissingFile}", file);
            m_executor.AddToMissingFileList(file);
            return;
        }
    }

    /// <summary>
    /// Makes sure a folder path exists, creating missing ancestors first through recursion on the
    /// part before the last "/". Returns the path, or null when the path is missing and has no "/",
    /// its parent cannot be ensured, or creation fails and the path still does not exist. Example:
    /// for "content/dam/x" with only "content/dam" present, the recursion returns "content/dam" and
    /// CreateFolder is called with parent "content/dam" and name "x".
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string EnsureExist(string cmsSession, bool isDAM, string path)
    {
        string result = null;
        var exists = MyHttpClient.PathExists(cmsSession, path);
        if (exists)
        {
            result = path;
        }
        else if (path.IndexOf("/") != -1)
        {
            // Each level of recursion drops the last segment, so the number of PathExists calls
            // grows with the number of missing ancestors.
            var parentPath = EnsureExist(cmsSession, isDAM, path.Substring(0, path.LastIndexOf("/")));
            if (parentPath != null)
            {
                if (MyHttpClient.CreateFolder(cmsSession, parentPath, path.Substring(path.LastIndexOf("/") + 1),
                    isDAM))
                {
                    result = path;
                }
                else if (MyHttpClient.PathExists(cmsSession, path))
                {
                    result = path;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Queues an upload of one file as child nodeName of node. Returns true only when the child
    /// path was already claimed; a queued upload, an invalid name and an exception all return
    /// false, and the upload's own outcome is reported by the task.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool uploadSingleNode(string session, CQNode node, string localFilePath, string nodeName,
        string[] dependency, string userId, bool isMainNode, string baseFilePath)
    {
        try
        {
            var cqstopWatch = CQConnectorUtil.StartTime();
            CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("  {uploadSingleNode} Adding")
                .append(localFilePath).append(" dependency ")
                .append(java.lang.Object.instancehelper_toString(dependency)).toString());
            // Example: a node at "/content/dam/docs" with nodeName "a.fm" gives
            // "/content/dam/docs/a.fm", the key used in the shared path set.
            var newNodePath = $"{node.getPath()}/{nodeName}";
            CQConnectorUtil.WriteStringToLog("  {uploadSingleNode} newNodesPath " + newNodePath);
            // The lock makes the contains-then-add one step, so two threads uploading the same
            // path cannot both queue it.
            lock (m_nodePathMap)
            {
                if (m_nodePathMap.contains(newNodePath))
                {
                    CQConnectorUtil.WriteStringToLog("  {uploadSingleNode} CACHE HIT" + newNodePath);
                    // The method name for the timing entry comes from the top frame of a fresh
                    // exception's stack trace, which is the current method.
                    CQConnectorUtil.EndTime(cqstopWatch,
                        Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
                    return true;
                }

                CQConnectorUtil.WriteStringToLog("  {uploadSingleNode} Adding" + newNodePath);
                // The path is claimed before its name is validated, so it is in the set even when
                // the name check fails below.
                m_nodePathMap.add(newNodePath);
                dumpNodeMap();
                bool nameIsValid = checkIfNodeNameIsValid(nodeName, true);
                if (!nameIsValid)
                {
                    CQConnectorUtil.WriteStringToLog("  {uploadSingleNode} node name is not valid " + nodeName);
                    // A non-empty baseFilePath selects the overloads that attach the message and
                    // the internal error to that base file.
                    if (baseFilePath != null && baseFilePath.Length != 0)
                    {
                        AddToMissingFile($"{newNodePath} ({CQConnectorUtil.GetNodeNameHasInvalidCharsMsg()})",
                            baseFilePath);
                        nodeInternalError(baseFilePath);
                    }
                    else
                    {
                        CQConnectorUtil.WriteStringToLog("  {uploadSingleNode} node name is not valid " + nodeName);
                        AddToMissingFile($"{newNodePath} ({CQConnectorUtil.GetNodeNameHasInvalidCharsMsg()})");
                        nodeInternalError();
                    }

                    CQConnectorUtil.EndTime(cqstopWatch,
                        Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
                    return false;
                }
            }

            // The task is queued after the lock is released, so the set stays locked only for the
            // claim itself.
            ExecuteTask(new CQUploadTask(session, node, nodeName, localFilePath, dependency, isMainNode, baseFilePath));
        }
        catch (System.Exception ex)
        {
            java.lang.Exception mappedException = global::IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex,
                global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mappedException == null)
            {
                throw;
            }

            // Errors are logged and recorded as task messages, tied to baseFilePath when one is
            // given, instead of being thrown.
            CQConnectorUtil.WriteStackToLog(getStackTrace(mappedException));
            if (baseFilePath != null && baseFilePath.Length != 0)
            {
                SetErrorMessage(Throwable.instancehelper_getMessage(mappedException), baseFilePath);
            }
            else
            {
                SetErrorMessage(Throwable.instancehelper_getMessage(mappedException));
            }
        }

        return false;
    }

    /// <summary>
    /// Checks in a local file by updating the node's content. On success the local file is made
    /// read-only; on any failure, including a file missing from disk, "Checkin failed: " plus
    /// nodePath is added to the missing-file list. The result stays true if an exception occurs
    /// after a successful update.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool ExecuteCheckin(string cmsSession, CQNode node, string localFilePath, string nodePath,
        string versionLabel, string[] dependency, java.util.List lockTokenInfos, bool ignoreLockTokens)
    {
        var checkedIn = false;
        try
        {
            CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder()
                .append("ExecuteCheckin: cmsSession node nodePath versionLabel dependency lockTokenInfos")
                .append(cmsSession).append(node.getPath()).append(versionLabel)
                .append(java.lang.Object.instancehelper_toString(dependency))
                .append(CQConnectorUtil.ListToString(lockTokenInfos)).toString());
            var file = new java.io.File(localFilePath);
            if (file.exists())
            {
                CQConnectorUtil.WriteStringToLog("CHECKIN: Uploading file", localFilePath);
                checkedIn = updateContentOfNode(cmsSession, node, localFilePath, nodePath, versionLabel, dependency,
                    lockTokenInfos, ignoreLockTokens);
            }
            else
            {
                // A missing local file leaves checkedIn false, so the failure entry below is added
                // as well as this message.
                SetErrorMessage("Cannot Checkin File: " + localFilePath + " (File is missing from the disk)");
            }

            if (!checkedIn)
            {
                AddToMissingFile("Checkin failed: " + nodePath);
            }
            else
            {
                CQConnectorUtil.makeLocalFileReadOnly(localFilePath);
                CQConnectorUtil.WriteStringToLog("CHECKIN: Marked local file read only", localFilePath);
            }
        }
        catch (System.Exception ex)
        {
            java.lang.Exception mappedException = global::IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex,
                global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mappedException == null)
            {
                throw;
            }

            CQConnectorUtil.WriteStackToLog(mappedException, nodePath);
            SetErrorMessage(Throwable.instancehelper_getMessage(mappedException));
        }

        return checkedIn;
    }

    /// <summary>
    /// Records a message on the shared executor without a base file.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetErrorMessage(string errMsg)
    {
        m_executor.AddTaskMessage(errMsg);
    }

    /// <summary>
    /// Lock tokens that are honoured go through WebDAV; when they are ignored, the label is added
    /// over HTTP.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void addVersionLabel(string cmsSession, string nodePath, string versionLabel,
        bool ignoreLockTokens)
    {
        if (!ignoreLockTokens)
        {
            addVersionLabelWebdav(cmsSession, nodePath, versionLabel);
        }
        else
        {
            addVersionLabelHttp(cmsSession, nodePath, versionLabel);
        }
    }

    /// <summary>
    /// Tries to lock a node for checkout and returns whether that succeeded. A non-null lock token
    /// means success; a null token counts as success only when the explicit lock/unlock menus are
    /// enabled. Other outcomes add a reason to the missing-file list and return false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool NodeTryCheckout(string cmsSession, CQNode node, string nodePath, bool isNodeDamAsset, string userId,
        string filePath, bool ignoreLockTokens)
    {
        var cqstopWatch = CQConnectorUtil.StartTime();
        try
        {
            CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append(
                    "{NodeTryCheckout} cmsSession node nodePath isNodeDamAsset userId filePath ignoreLockTokens isLockable ")
                .append(cmsSession).append(node.getPath()).append(isNodeDamAsset).append(userId).append(filePath)
                .append(ignoreLockTokens).append(node.isLockable()).toString());
            // A node that is not lockable has locking enabled before lockNode is attempted.
            if (!node.isLockable())
            {
                CQConnectorUtil.WriteStringToLog("{NodeTryCheckout} enableLocking");
                enableLocking(cmsSession, nodePath);
            }

            CQConnectorUtil.WriteStringToLog("{NodeTryCheckout} lockNode");
            var lockToken = lockNode(cmsSession, nodePath, userId, CQConnectorUtil.IsExplicitLockUnlockMenusEnabled(), ignoreLockTokens);
            CQConnectorUtil.AlwaysWriteStringToLog("{NodeTryCheckout} lockToken " + lockToken);
            if (lockToken != null)
            {
                // When lock tokens are ignored, the token is still treated as success but is not
                // stored through appendLockToken.
                if (!ignoreLockTokens)
                {
                    CQConnectorUtil.WriteStringToLog("{NodeTryCheckout} appendLockToken " + lockToken);
                    appendLockToken(nodePath, lockToken, userId, filePath);
                }
            }
            else
            {
                // With the explicit lock/unlock menus enabled, having no token still counts as a
                // successful checkout.
                if (CQConnectorUtil.IsExplicitLockUnlockMenusEnabled())
                {
                    CQConnectorUtil.WriteStringToLog("{NodeTryCheckout} IsExplicitLockUnlockMenusEnabled is true ");
                    CQConnectorUtil.EndTime(cqstopWatch,
                        Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
                    return true;
                }

                CQConnectorUtil.WriteStringToLog("{NodeTryCheckout} can't be locked." + nodePath);
                setListOfMissingFile($"{nodePath} can't be locked.");
            }

            CQConnectorUtil.EndTime(cqstopWatch,
                Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
            // Reached with a non-null token (success) or after recording "can't be locked"
            // (failure).
            return lockToken != null;
        }
        catch (System.Exception ex)
        {
            java.lang.Exception mappedException = global::IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex,
                global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mappedException == null)
            {
                throw;
            }

            CQConnectorUtil.WriteStackToLog(getStackTrace(mappedException));
            // The lock owner is read from the node object that was passed in, not fetched again
            // from the server.
            var lockOwner = node.getLockOwner();
            CQConnectorUtil.WriteStringToLog("{NodeTryCheckout} lockOwner" + lockOwner);
            // The "is locked by" message is used when another user holds the lock. For a lock of
            // this session's own user, or none, the raw exception message is recorded instead.
            if (lockOwner != null && !java.lang.String.instancehelper_equals(lockOwner, MyHttpClient.GetUserID(cmsSession)))
            {
                CQConnectorUtil.WriteStringToLog($"{{NodeTryCheckout}} is locked by {lockOwner}");
                setListOfMissingFile($"{nodePath} is locked by {lockOwner}");
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("{NodeTryCheckout}" + Throwable.instancehelper_getMessage(mappedException));
                setListOfMissingFile(Throwable.instancehelper_getMessage(mappedException));
            }

            // Timing is ended here too, so the failure path still produces a timing entry before
            // returning false.
            CQConnectorUtil.EndTime(cqstopWatch,
                Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
        }

        return false;
    }

    /// <summary>
    /// Counts how many times each node path is visited, then queues one DependencyTask per path in
    /// the node's FM dependents list. The counts are only written here. Mapped exceptions from
    /// reading or queueing dependents are logged and not rethrown.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void getDependencyData(CQNode node, string cmsSession, org.w3c.dom.Document document, bool allDependents,
        ConcurrentHashSet elems)
    {
        var path = node.getPath();
        if (m_nodePathMapCheckCylicDependancyDep.containsKey(path))
        {
            CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}keyy is already present in the map" + path);
            // Example: a path seen twice before is stored as 2 and becomes 3 here; a first visit
            // stores 1 in the else branch.
            m_nodePathMapCheckCylicDependancyDep.put(path,
                Integer.valueOf(((Integer) m_nodePathMapCheckCylicDependancyDep.get(path)).intValue() + 1));
            CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}" +
                                             m_nodePathMapCheckCylicDependancyDep.get(path));
        }
        else
        {
            m_nodePathMapCheckCylicDependancyDep.put(path, Integer.valueOf(1));
        }

        try
        {
            java.util.List fmDependents = node.getFmDependents();
            var iterator = fmDependents.iterator();
            while (iterator.hasNext())
            {
                var depPath = (string) iterator.next();
                // Every dependent gets its own task carrying the parent path, session, node,
                // document, shared element set and the allDependents flag.
                ExecuteTask(new DependencyTask(this, depPath, path, cmsSession, node, document, elems, allDependents));
            }
        }
        catch (System.Exception ex)
        {
            java.lang.Exception mappedException = global::IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex,
                global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mappedException == null)
            {
                throw;
            }

            CQConnectorUtil.WriteStackToLog(mappedException);
        }
    }

    /// <summary>
    /// Claims absDepPath in the shared path set. Returns true when another caller already holds it,
    /// and false when this call adds it, so the caller that gets false is the one that processes
    /// the path.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool fileAlreadyProcessed(string absDepPath)
    {
        var cqstopWatch = CQConnectorUtil.StartTime();
        try
        {
            CQConnectorUtil.WriteStringToLog("fileAlreadyProcessed: ", absDepPath);
            // The set is printed before the lock is taken, so the printed contents may differ from
            // what the locked check sees.
            printStringMap(m_nodePathMap);
            lock (m_nodePathMap)
            {
                if (m_nodePathMap.contains(absDepPath))
                {
                    CQConnectorUtil.WriteStringToLog("  {syncronizeMap} CACHE HIT ", absDepPath);
                    CQConnectorUtil.EndTime(cqstopWatch,
                        Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
                    return true;
                }

                // Adding under the same lock as the check means exactly one caller sees false for
                // a given path.
                m_nodePathMap.add(absDepPath);
                dumpNodeMap();
            }
        }
        catch (System.Exception ex)
        {
            java.lang.Exception mappedException = global::IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex,
                global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            // Mapped exceptions are swallowed here and the method falls through to return false.
            if (mappedException == null)
            {
                throw;
            }
        }

        // Reached only when the path was newly claimed or a mapped exception was swallowed; the
        // cache-hit return ends its timing earlier.
        CQConnectorUtil.EndTime(cqstopWatch,
            Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
        return false;
    }

    /// <summary>
    /// Visit count per node path, written by getDependencyData with boxed Integer values.
    /// </summary>
    private static ConcurrentHashMap m_nodePathMapCheckCylicDependancyDep;

    /// <summary>
    /// Names of node types, mixins and properties, kept as mutable static strings that every
    /// instance shares.
    /// </summary>
    public static string FM_DEPENDENTS;

    private static string CONTENT_METADATA_JSON;

    private static string NT_FILE;

    public static string NT_FOLDER;

    public static string NT_UNSTRUCTURED;

    public static string NT_VERSIONHISTORY;

    public static string SLING_ORDERED_FOLDER;

    public static string SLING_FOLDER;

    public static string MIX_VERSIONABLE;

    public static string MIX_LOCKABLE;

    public static string DAM_ASSET;

    public static string JCR_CONTENT;

    public static string JCR_CREATED;

    public static string JCR_LASTMODIFIED;

    public static string JCR_PRIMARY_TYPE;

    private static string COMMON_EVERYONE_FOLDER;

    private static string USER_AREA_FOLDER;

    private static string COMMON_PREFERENCE_FILE;

    public static string SLING_REOURCE_TYPE;

    public static string JCR_VERSION_STORAGE;

    public static string JCR_VERSION_HISTORY;

    public static string JCR_BASE_VERSION;

    public static string JCR_VERSION_LABELS;

    public static string JCR_VERSION_ROOT;

    public static string JCR_UUID;

    private static javax.jcr.Repository m_rep;

    private static string m_server;

    public static string m_fmprocid;

    public static bool isMainServer;

    /// <summary>
    /// The only instance field here; every other field is static and shared by all instances and
    /// threads.
    /// </summary>
    private java.io.File m_currentDir;

    private static string m_missingFileMessage;

    private static org.w3c.dom.Document m_document;

    private static org.w3c.dom.Element m_element;

    private static bool m_RepositoryIsCQ;

    private static bool m_ShowDamFilesOnly;

    private static bool m_SortChildren;

    private static string[] m_DamFolders;

    private static int m_iAllowedChar;

    private static string m_allowedChars;

    private static int m_prefix;

    internal static HashMap m_SearchFileTypeFmDocumentsMap;

    internal static HashMap m_SearchFileTypeImagesMap;

    internal static HashMap m_SearchFileTypeMultimediaMap;

    internal static HashMap m_SearchFileTypeDocumentsMap;

    internal static HashMap m_SearchFileTypeOthersMap;

    internal static HashMap m_SearchTagBusinessMap;

    internal static HashMap m_SearchTagIndustryMap;

    internal static HashMap m_SearchTagLifeStyleMap;

    internal static HashMap m_SearchTagNatureMap;

    internal static HashMap m_SearchTagVectorsMap;

    internal static HashMap m_SearchTagOtherMap;

    private static ConcurrentHashMap m_SessionUserPrefNodeMap;

    public static int MYTHREADS;

    /// <summary>
    /// Shared executor that runs queued tasks and collects task messages and missing-file entries.
    /// </summary>
    private static CQExecutorService m_executor;

    private static string m_uploadMainNodePath;

    internal static CQExecutorService GetExecutor() => m_executor;

    /// <summary>
    /// Stores the main node path in a static field, so the last value set is seen by every caller.
    /// </summary>
    internal static void SetMainNodePath(string path) => m_uploadMainNodePath = path;

    /// <summary>
    /// Node paths already claimed for upload or processing; code here reads and changes it only
    /// inside a lock on this set.
    /// </summary>
    private static ConcurrentHashSet m_nodePathMap;

    private static ConcurrentHashSet m_newNodePathSet;

    private static Map m_markNodePathMap;

    public static ConcurrentHashMap m_propertyMap;

    /// <summary>
    /// Keyed map kept separately from the dependency visit counts above.
    /// </summary>
    private static ConcurrentHashMap m_nodePathMapCheckCylicDependancy;

    public static ConcurrentHashMap OauthVariables;

    public static InMemoryCache inmemCache;
}
