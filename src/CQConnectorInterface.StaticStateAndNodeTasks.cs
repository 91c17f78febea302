/*
 * Sets up the connector's shared static state: string constants for repository node types,
 * property names and paths; the search maps; the concurrent path sets and maps; and the task
 * executor. It also defines CQTask subclasses that capture their arguments in the constructor and
 * do their work in RunInternal, mostly by calling back into CQConnectorInterface. The delete tasks
 * report failure through a shared AtomicBoolean. DependencyTask adds DOM "node" elements to a
 * shared ConcurrentHashSet and can recurse through getDependencyData. The upload and dependency
 * tasks log a mapped Java exception and do not rethrow it.
 */
using IKVM.Runtime;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class CQConnectorInterface : java.lang.Object
{
    /// <summary>
    /// Runs once, before any static member is used, so every instance and every task works with the
    /// same collections and executor.
    /// </summary>
    static CQConnectorInterface()
    {
        FM_DEPENDENTS = "fmDependents";
        CONTENT_METADATA_JSON = "/jcr:content/metadata.infinity.json";
        NT_FILE = "nt:file";
        NT_FOLDER = "nt:folder";
        NT_UNSTRUCTURED = "nt:unstructured";
        NT_VERSIONHISTORY = "nt:versionHistory";
        SLING_ORDERED_FOLDER = "sling:OrderedFolder";
        SLING_FOLDER = "sling:Folder";
        MIX_VERSIONABLE = "mix:versionable";
        MIX_LOCKABLE = "mix:lockable";
        DAM_ASSET = "dam:Asset";
        JCR_CONTENT = "jcr:content";
        JCR_CREATED = "jcr:created";
        JCR_LASTMODIFIED = "jcr:lastModified";
        JCR_PRIMARY_TYPE = "jcr:primaryType";
        COMMON_EVERYONE_FOLDER = "/home/groups/e/everyone";
        USER_AREA_FOLDER = "/home/users/";
        COMMON_PREFERENCE_FILE = "preferences";
        SLING_REOURCE_TYPE = "sling:resourceType";
        JCR_VERSION_STORAGE = "/jcr:system/jcr:versionStorage";
        JCR_VERSION_HISTORY = "jcr:versionHistory";
        JCR_BASE_VERSION = "jcr:baseVersion";
        JCR_VERSION_LABELS = "jcr:versionLabels";
        JCR_VERSION_ROOT = "jcr:rootVersion";
        JCR_UUID = "jcr:uuid";
        // Defaults to false until other code sets it.
        isMainServer = false;
        m_prefix = 1;
        m_SearchFileTypeFmDocumentsMap = new java.util.HashMap();
        m_SearchFileTypeImagesMap = new java.util.HashMap();
        m_SearchFileTypeMultimediaMap = new java.util.HashMap();
        m_SearchFileTypeDocumentsMap = new java.util.HashMap();
        m_SearchFileTypeOthersMap = new java.util.HashMap();
        m_SearchTagBusinessMap = new java.util.HashMap();
        m_SearchTagIndustryMap = new java.util.HashMap();
        m_SearchTagLifeStyleMap = new java.util.HashMap();
        m_SearchTagNatureMap = new java.util.HashMap();
        m_SearchTagVectorsMap = new java.util.HashMap();
        m_SearchTagOtherMap = new java.util.HashMap();
        // Unlike the search maps above, this is a ConcurrentHashMap, so it can be read and written
        // from several threads without extra locking.
        m_SessionUserPrefNodeMap = new java.util.concurrent.ConcurrentHashMap();
        MYTHREADS = 40;
        // A single executor created here is shared by every instance of the connector.
        m_executor = new CQExecutorService();
        // Stays null until an upload sets the main node path.
        m_uploadMainNodePath = null;
        m_nodePathMap = new ConcurrentHashSet();
        m_newNodePathSet = new ConcurrentHashSet();
        m_markNodePathMap = new java.util.concurrent.ConcurrentHashMap();
        m_propertyMap = new java.util.concurrent.ConcurrentHashMap();
        // These two maps track how often a node path has been reached during dependency
        // processing; DependencyTask stores an Integer count per path in the "Dep" map.
        m_nodePathMapCheckCylicDependancy = new java.util.concurrent.ConcurrentHashMap();
        m_nodePathMapCheckCylicDependancyDep = new java.util.concurrent.ConcurrentHashMap();
        OauthVariables = new java.util.concurrent.ConcurrentHashMap();
    }

    /// <summary>
    /// Defers one addVersionLabel call so that it can run on the executor.
    /// </summary>
    internal class AddVersionLabelTask : CQTask
    {
        private string nodePath;
        internal string session;
        internal string versionLabel;
        internal bool labelOption;
        internal CQConnectorInterface owner;

        internal AddVersionLabelTask(CQConnectorInterface owner, string nodePath, string session, string versionLabel, bool labelOption) : base("AddVersionLabelTask")
        {
            this.owner = owner;
            this.session = session;
            this.versionLabel = versionLabel;
            this.labelOption = labelOption;
            this.nodePath = nodePath;
        }

        public override void RunInternal()
        {
            // The constructor takes nodePath before session, but addVersionLabel takes session
            // first, so the arguments are reordered here.
            owner.addVersionLabel(session, nodePath, versionLabel, labelOption);
        }
    }

    /// <summary>
    /// Deletes one dependent path by running the same removal routine that deleted its parent node.
    /// </summary>
    internal class CQDeleteDependentTask : CQTask
    {
        private string dependent;
        internal string session;
        internal CQNode node;
        internal bool includeDependents;
        /// <summary>
        /// This flag is shared with the caller and with other delete tasks, so any of them can
        /// clear it.
        /// </summary>
        internal java.util.concurrent.atomic.AtomicBoolean result;
        internal CQConnectorInterface owner;

        internal CQDeleteDependentTask(CQConnectorInterface owner, string dependent, string session, CQNode node, bool includeDependents, java.util.concurrent.atomic.AtomicBoolean result) : base("CQDeleteDependentTask")
        {
            this.owner = owner;
            this.session = session;
            this.node = node;
            this.includeDependents = includeDependents;
            this.result = result;
            this.dependent = dependent;
        }

        public override void RunInternal()
        {
            CQConnectorUtil.WriteStringToLog("DELETE NODE: Trying to get absolute path", dependent);
            // The dependent node is opened with the parent node's user ID, so it is accessed as
            // the same user.
            CQNode dependentNode = new CQNode(session, null, dependent, node.getUserID());
            // Passes on the same includeDependents setting and result flag, so a dependent's own
            // dependents follow the same rule and report into the same flag.
            owner.removeFilesFromCQ(session, dependentNode, includeDependents, result);
        }
    }

    /// <summary>
    /// Sends one HTTP delete for a single node path.
    /// </summary>
    internal class CQDeleteNodeTask : CQTask
    {
        private string nodePath;
        internal string session;
        internal string mainNodePath;
        internal java.util.concurrent.atomic.AtomicBoolean result;
        internal CQConnectorInterface owner;

        internal CQDeleteNodeTask(CQConnectorInterface owner, string nodePath, string session, string mainNodePath, java.util.concurrent.atomic.AtomicBoolean result) : base("CQDeleteNodeTask")
        {
            this.owner = owner;
            this.session = session;
            this.mainNodePath = mainNodePath;
            this.result = result;
            this.nodePath = nodePath;
        }

        public override void RunInternal()
        {
            // When a delete fails, the path is recorded as missing. Only a failure on the main
            // node clears result. For example, with mainNodePath "/a/book.fm", a failed delete of
            // "/a/img.png" only adds that path to the missing list, and result stays true.
            if (!MyHttpClient.Delete(session, nodePath)) {
                if (java.lang.String.instancehelper_equals(nodePath, mainNodePath)) {
                    result.@set(false);
                }

                CQConnectorInterface.AddToMissingFile(nodePath);
            }
        }
    }

    /// <summary>
    /// Holds no owner reference, because the upload is done by the static executeUploadTask.
    /// </summary>
    internal class CQUploadTask : CQTask
    {
        private string session;
        private CQNode parentNode;
        private string nodeName;
        private string localFilePath;
        private string[] dependency;
        private bool isMainNode;
        private string baseFilePath;

        internal CQUploadTask(string session, CQNode parentNode, string nodeName, string localFilePath, string[] dependency, bool isMainNode, string baseFilePath) : base("CQUploadTask")
        {
            CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("  {CQUploadTask} parentNode  nodeName localFilePath dependency baseFilePath ").append(parentNode).append(nodeName).append(localFilePath).append(java.lang.Object.instancehelper_toString(dependency)).append(baseFilePath).toString());
            this.session = session;
            this.parentNode = parentNode;
            this.nodeName = nodeName;
            this.localFilePath = localFilePath;
            this.dependency = dependency;
            this.isMainNode = isMainNode;
            this.baseFilePath = baseFilePath;
        }

        public override void RunInternal()
        {
            try {
                CQConnectorUtil.WriteStringToLog(@"  {RunInternal} CQUploadTask");
                // The node path is the parent path joined to the name with "/". For example,
                // "/content/dam" and "a.fm" give "/content/dam/a.fm".
                CQConnectorInterface.executeUploadTask(session, parentNode, new java.lang.StringBuilder().append(parentNode.getPath()).append("/").append(nodeName).toString(), nodeName, localFilePath, dependency, isMainNode, baseFilePath);
            } catch (System.Exception ex) {
                // MapException turns the .NET exception into a Java exception. If it cannot be
                // mapped, it is rethrown. Otherwise its stack is only logged, so the caller is not
                // told that the upload failed.
                java.lang.Exception mapped = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (mapped == null)
                    throw;
                CQConnectorUtil.WriteStackToLog(CQConnectorInterface.getStackTrace(mapped));
            }
        }
    }

    /// <summary>
    /// Builds one "node" element that describes a single dependent of parentPath, and may then
    /// follow that dependent's own dependencies.
    /// </summary>
    internal class DependencyTask : CQTask
    {
        private string dependent;
        internal string parentPath;
        internal string session;
        internal CQNode parentNode;
        internal org.w3c.dom.Document document;
        /// <summary>
        /// A set shared by every DependencyTask that fills the same document, so elements from
        /// parallel tasks are collected together.
        /// </summary>
        internal ConcurrentHashSet elements;
        internal bool recursive;
        internal CQConnectorInterface owner;

        internal DependencyTask(CQConnectorInterface owner, string dependent, string parentPath, string session, CQNode parentNode, org.w3c.dom.Document document, ConcurrentHashSet elements, bool recursive) : base("DependencyTask")
        {
            this.owner = owner;
            this.parentPath = parentPath;
            this.session = session;
            this.parentNode = parentNode;
            this.document = document;
            this.elements = elements;
            this.recursive = recursive;
            this.dependent = dependent;
        }

        public override void RunInternal()
        {
            try {
                // Keeps parentPath up to and including its last "/", so "/c/book/ch1.fm" becomes
                // "/c/book/", and resolves the dependent against that folder. If parentPath has no
                // "/", lastIndexOf gives -1 and the prefix is empty.
                string childPath = CQConnectorInterface.relativizeNodePath(java.lang.String.instancehelper_substring(parentPath, 0, java.lang.String.instancehelper_lastIndexOf(parentPath, "/") + 1), dependent);
                CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Child Path", childPath);
                // Paths that were already processed get no element, so a dependent shared by
                // several parents is listed once.
                if (!owner.fileAlreadyProcessed(childPath)) {
                    CQNode childNode = new CQNode(session, null, childPath, parentNode.getUserID());
                    org.w3c.dom.Element element = document.createElement("node");
                    // The name is the last segment of the resolved path. The raw dependent string
                    // is used only when the path has no "/".
                    if (childPath.Contains("/"))
                        element.setAttribute("name", java.lang.String.instancehelper_substring(childPath, java.lang.String.instancehelper_lastIndexOf(childPath, '/') + 1));
                    else
                        element.setAttribute("name", dependent);
                    // For a node that does not exist, serverpath holds the shared missing-file
                    // message instead of a path.
                    if (childNode.exists())
                        element.setAttribute("serverpath", childPath);
                    else
                        element.setAttribute("serverpath", CQConnectorInterface.m_missingFileMessage);
                    // Both branches set createdon in the same way; only the version attribute
                    // differs, "Latest" or empty.
                    if (childNode.isVersionable())
                    {
                        element.setAttribute("version", "Latest");
                        CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath);
                        element.setAttribute("createdon", childNode.getCreated());
                        CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath, true);
                    }
                    else
                    {
                        element.setAttribute("version", "");
                        CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath);
                        element.setAttribute("createdon", childNode.getCreated());
                        CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath, true);
                    }
                    if (childNode.isCheckedOut())
                        element.setAttribute("ischeckedout", "True");
                    else
                        element.setAttribute("ischeckedout", "False");
                    // The file type is whatever follows the last "." in the dependent, so
                    // "img/logo.png" gives "png". With no ".", lastIndexOf gives -1 and the whole
                    // string is used.
                    int extensionIndex = java.lang.String.instancehelper_lastIndexOf(dependent, ".");
                    string fileType = java.lang.String.instancehelper_substring(dependent, extensionIndex + 1, java.lang.String.instancehelper_length(dependent));
                    if (childNode.exists())
                        element.setAttribute("filetype", fileType);
                    else
                        element.setAttribute("filetype", "");
                    if (childNode.isCheckedOutByCurrentUser())
                        element.setAttribute("isCheckedOutByCurrentUser", "True");
                    else
                        element.setAttribute("isCheckedOutByCurrentUser", "False");
                    // Always set to "True", because the dependent is resolved to its current node
                    // rather than to a specific version.
                    element.setAttribute("isLatestVersion", "True");
                    CQConnectorUtil.WriteStringToLog("  {getDependencyData} Add Elems", childPath);
                    elements.add(element);
                    CQConnectorUtil.WriteStringToLog("  {getDependencyData} Add Elems", childPath, true);
                    // If the path already has a count, the count goes up by one (for example 1
                    // becomes 2) and there is no recursion, which stops a path that is already
                    // tracked from being followed again. This task never adds a new path to the
                    // map.
                    if (CQConnectorInterface.m_nodePathMapCheckCylicDependancyDep.containsKey(childPath))
                    {
                        CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{downloadNodeAndDependents}keyy is already present in the map").append(childPath).toString());
                        CQConnectorInterface.m_nodePathMapCheckCylicDependancyDep.put(childPath, java.lang.Integer.valueOf(((java.lang.Integer) CQConnectorInterface.m_nodePathMapCheckCylicDependancyDep.get(childPath)).intValue() + 1));
                        CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{downloadNodeAndDependents}").append(CQConnectorInterface.m_nodePathMapCheckCylicDependancyDep.get(childPath)).toString());
                    }
                    else
                    {
                        if (recursive)
                        {
                            // Recursion passes the same document and element set, so the whole
                            // dependency tree ends up in one collection.
                            owner.getDependencyData(childNode, session, document, recursive, elements);
                        }
                    }
                }
            } catch (System.Exception ex) {
                // Failures are logged together with the dependent name and stored as the error
                // message. They are not rethrown, so the other dependency tasks keep running.
                java.lang.Exception mapped = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (mapped == null)
                    throw;
                CQConnectorUtil.WriteStackToLog(mapped, dependent);
                CQConnectorInterface.SetErrorMessage(mapped.getMessage());
            }
        }
    }

    internal partial class FileUploadWrapperTask : CQTask
    {
        private CQFileNode fileNode;
        internal string parentNodePath;
        internal string mainFilePath;
        internal string baseFilePath;
        /// <summary>
        /// Set of paths already handled, shared across the upload tasks of one operation.
        /// </summary>
        internal ConcurrentHashSet processedSet;
        internal string session;
        internal CQNode parentNode;
        internal string userId;
        internal CQConnectorInterface owner;

        internal FileUploadWrapperTask(CQConnectorInterface owner, CQFileNode fileNode, string parentNodePath, string mainFilePath, string baseFilePath, ConcurrentHashSet processedSet, string session, CQNode parentNode, string userId) : base("FileUploadWrapperTask")
        {
            this.owner = owner;
            this.parentNodePath = parentNodePath;
            this.mainFilePath = mainFilePath;
            this.baseFilePath = baseFilePath;
            this.processedSet = processedSet;
            this.session = session;
            this.parentNode = parentNode;
            this.userId = userId;
            this.fileNode = fileNode;
        }

        /// <summary>
        /// Chooses the AddToMissingFile overload: the two-argument form when basePath is non-null
        /// and non-empty, and otherwise the form that takes only the local path.
        /// </summary>
        internal virtual void AddToMissingFileWrapper(string localPath, string basePath)
        {
            if (basePath != null && !java.lang.String.instancehelper_isEmpty(basePath))
            {
                CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{uploadAllNodes}:AddToMissingFile ").append(localPath).append(" ").append(basePath).toString());
                CQConnectorInterface.AddToMissingFile(localPath, basePath);
            }
            else
            {
                CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("{uploadAllNodes}:AddToMissingFile localPath").append(localPath).toString());
                CQConnectorInterface.AddToMissingFile(localPath);
            }
        }
    }
}
