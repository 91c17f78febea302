/*
 * Runs checkout, cancel-checkout, upload and download work as CQTask subclasses, each doing its
 * whole job inside RunInternal. The tasks report results through static members of
 * CQConnectorInterface rather than return values: GetExecutor().SetTaskStatus(true) for success,
 * AddToMissingFile for paths that could not be handled, SetErrorMessage for caught errors, and
 * SetMainNodePath for the uploaded main file. Checkout and cancel build a CQNode and pass it to
 * the outer instance's checkoutFiles or allNodeCancelCheckout. The upload task first works out the
 * repository folder for a local file relative to the main file, and the checkout task walks a
 * node's dependents through checkoutFiles. Most tasks time themselves with StartTime and EndTime.
 */
using System;
using System.Runtime.CompilerServices;

using IKVM.Attributes;

using java.lang;
using java.net;
using java.util;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class CQConnectorInterface
{
    // Represents a task that handle the nodeCancel logic.
    internal class CancelCheckoutInit : CQTask
    {
        // Representing a Session identifier.
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private string cmsSession;

        // Representing whether to revert all files.
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private bool revertAllFile;

        // Representing whether to ignore lock tokens.
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private bool ignoreLockTokens;

        /// <summary>
        /// Repository path of the node whose checkout is cancelled; RunInternal passes it both to
        /// the CQNode constructor and to allNodeCancelCheckout.
        /// </summary>
        private string nodePath;

        // Representing whether to revert unchanged files.
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private bool revertUnchangedFile;

        // Representing a user identifier.
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private string userId;

        // A list holding all the lock tokens
        [Modifiers(Modifiers.Private | Modifiers.Final), Signature("Ljava/util/List<Ljava/lang/String;>;")]
        private List tokens;

        // The outer class.
        [Modifiers(Modifiers.Final | Modifiers.Synthetic)]
        internal CQConnectorInterface owner;

        // Constructs a new CancelCheckoutInit thread (task) with the given values.
        [LineNumberTable(new byte[] {
			157, 5, 65, 74, 104, 110, 127, 32, 104, 104, 
			104, 104, 105, 105, 104})]
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Signature("(Ljava/lang/String;Ljava/lang/String;ZZLjava/lang/String;Ljava/util/List<Ljava/lang/String;>;Z)V")]
        public CancelCheckoutInit(CQConnectorInterface owner, string cmsSession, string nodePath, bool revertAllFile, bool revertUnchangedFile, string userId, List tokens, bool ignoreLockTokens)
	:base("Cancel Checkout Initiator")
        {
            // Kept so RunInternal can call the outer instance's allNodeCancelCheckout, which does
            // the real cancel work.
            this.owner = owner;

            // The values are appended straight after the label list with no separators, so they
            // run together; for example, session "s1" and path "/a" log as
            // "...ignoreLockTokenss1/a...".
            CQConnectorUtil.WriteStringToLog(
                new StringBuilder().append("{CancelCheckoutInit} cmsSession nodePath userId revertAllFile revertUnchangedFile ignoreLockTokens").
                    append(cmsSession).append(nodePath).append(userId).append(revertAllFile).append(revertUnchangedFile).append(ignoreLockTokens).
                    toString());

            // Values are stored exactly as given with no null or format checks, so any bad path
            // only surfaces when RunInternal builds the CQNode.
            this.cmsSession = cmsSession;
            this.revertAllFile = revertAllFile;
            this.revertUnchangedFile = revertUnchangedFile;
            this.nodePath = nodePath;
            this.userId = userId;
            this.tokens = tokens;
            this.ignoreLockTokens = ignoreLockTokens;
        }

        // Overridden from CQTask:
        // Represents the real canceling checkout logic.
        [LineNumberTable(new byte[] {
            157, 2, 130, 103, 127, 6, 122, 127, 25, 101,
            140, 120 })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RunInternal()
        {
            // The timer starts before any logging so that EndTime measures the whole run; EndTime
            // names the method from the current stack frame.
            CQStopWatch startTime = CQConnectorUtil.StartTime();
            CQConnectorUtil.WriteStringToLog(new StringBuilder()
                .append("{RunInternal}CancelCheckoutInit ")
                .append(nodePath).toString());

            // The node is built with a null second argument, and the same path is also passed
            // separately to allNodeCancelCheckout.
            CQNode cqnode = new CQNode(cmsSession, null, nodePath, userId);

            // Only a true result changes anything here; on false the task status is left as it was
            // and no missing-file entry is added by this method.
            if (owner.allNodeCancelCheckout(cmsSession, cqnode, nodePath, userId,
				revertAllFile, revertUnchangedFile, tokens, ignoreLockTokens))
            {
                // The flag is set on the executor returned by the static GetExecutor, not on this
                // task object.
                CQConnectorInterface.GetExecutor().SetTaskStatus(true);
            }
            // Nothing here catches an exception, so an exception from allNodeCancelCheckout skips
            // this timing line.
            CQConnectorUtil.EndTime(startTime, new java.lang.Exception().getStackTrace()[0].getMethodName());
        }
    }

    // Represents the first (initial) moment of the checkout (download) process.
    internal class CheckoutInitTask : CQTask
    {
        // Representing a Session identifier.
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private string cmsSession;

        // Representing whether to ignore lock tokens.
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private bool ignoreLockTokens;

        /// <summary>
        /// Has no Final modifier because RunInternal overwrites it with a forward-slash copy of
        /// itself.
        /// </summary>
        private string nodePath;

        // Representing whether we have dependencies.
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private bool checkoutWithDependents;

        // A user identifier.
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private string userId;

        // Representing whether is the current directory is read-only.
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private bool curDirIsViewOnly;

        // The outer class.
        [Modifiers(Modifiers.Final | Modifiers.Synthetic)]
        internal CQConnectorInterface owner;

        // Represents the first (initial) moment of the checkout (download) process.
        [LineNumberTable(new byte[] {
			157, 36, 161, 74, 104, 110, 127, 32, 105, 104, 
			104, 104, 104, 104})]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CheckoutInitTask(CQConnectorInterface owner, string cmsSession, string nodePath, string userId, bool curDirIsViewOnly, bool checkoutWithDependents, bool ignoreLockTokens)
	:base("Checkout Initiator")
        {
            // Kept so RunInternal can call the outer instance's checkoutFiles.
            this.owner = owner;

            // As in the cancel task, the values are appended with no separators and run together
            // after the label list.
            CQConnectorUtil.WriteStringToLog(
				new StringBuilder().append("{CheckoutInitTask} cmsSession nodePath userId curDirIsViewOnly checkoutWithDependents ignoreLockTokens").
					append(cmsSession).append(nodePath).append(userId).append(curDirIsViewOnly).append(checkoutWithDependents).append(ignoreLockTokens).
					toString());

            // The path is stored with its original separators; backslashes are turned into forward
            // slashes only when RunInternal runs.
            this.userId = userId;
            this.cmsSession = cmsSession;
            this.curDirIsViewOnly = curDirIsViewOnly;
            this.checkoutWithDependents = checkoutWithDependents;
            this.nodePath = nodePath;
            this.ignoreLockTokens = ignoreLockTokens;
        }

        // Overridden from CQTask:
        // Represents the checkout process logic (first thing that happens).
        [LineNumberTable(new byte[] { 

			157, 32, 66, 135, 127, 6, 118, 122, 127, 6, 
			105, 127, 6, 108, 120, 166, 113, 159, 20, 127, 
			1, 108, 127, 1, 140, 223, 11, 3, 99, 141, 
			120})]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RunInternal()
        {
            // Every exception inside the try is caught and logged, so the EndTime call at the
            // bottom still runs; the missing-node branch ends its own timing before returning
            // early.
            CQStopWatch startTime = CQConnectorUtil.StartTime();
            try
            {
                // Logs the path before slash normalization, so the log shows whatever separators
                // the caller used.
                CQConnectorUtil.WriteStringToLog(new StringBuilder()
                    .append("{RunInternal}CheckoutInitTask ")
                    .append(nodePath).toString());

                // Convert all slashes to front slashes.
                nodePath = nodePath.Replace('\\', '/');

                // Gets the CQ node.
                CQNode cqnode = new CQNode(cmsSession, null, nodePath, userId);

                // Logs what the node reports as its path, which can be compared with the requested
                // nodePath in the log.
                CQConnectorUtil.WriteStringToLog(new StringBuilder()
                    .append("{RunInternal} cqRootNode ")
                    .append(cqnode.getPath()).toString());

                // A missing node is not an error here: it is recorded, timing is closed, and the
                // task status stays unset.
                if (!cqnode.exists())
                {
                    CQConnectorUtil.WriteStringToLog(new StringBuilder()
                        .append("{RunInternal} AddToMissingFile ")
                        .append(nodePath).toString());

                    // Records the normalized form of the path, with forward slashes.
                    CQConnectorInterface.AddToMissingFile(nodePath);
                    CQConnectorUtil.EndTime(startTime, new java.lang.Exception().getStackTrace()[0].getMethodName());
                    return;
                }
                else
                {
                    // Paired with the same call at the end of this branch that carries true, so
                    // the two log entries bracket the checkoutFiles call.
                    CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", nodePath);

                    // The final argument is passed as true; the string result is the only success
                    // signal this method reads.
                    string returnnode = owner.checkoutFiles(cmsSession, cqnode, nodePath,
                        curDirIsViewOnly, userId, checkoutWithDependents, ignoreLockTokens, true);

                    CQConnectorUtil.WriteStringToLog(new StringBuilder()
                        .append("{RunInternal} checkoutFiles returnnode")
                        .append(returnnode).toString());
                    // A null or "" result leaves the task status unchanged, while any non-empty
                    // string sets it to true.
                    if (returnnode != null && ! "".Equals(returnnode))
                    {
                        CQConnectorUtil.WriteStringToLog("{RunInternal} returnnode1=null and return node is emoty =false SetTaskStatus=true" + returnnode);
                        CQConnectorInterface.GetExecutor().SetTaskStatus(true);                        
                    }

                    CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", nodePath, true);
                }
            }
            catch (System.Exception ex)
            {
                // The exception is only logged; it neither sets the task status nor adds a
                // missing-file entry.
                CQConnectorUtil.WriteStackToLog(CQConnectorInterface.getStackTrace(ex));
            }
            // Reached after a normal run and after a caught exception, but not after the
            // missing-node return, which has already called EndTime.
            CQConnectorUtil.EndTime(startTime, new java.lang.Exception().getStackTrace()[0].getMethodName());
        }
    }

    // Represents a task that uploads all the nodes within a directory to CQCMS.
    internal partial class FileUploadWrapperTask : CQTask
    {
        // Represents a task that uploads all the nodes within a directory to CQCMS.
        [LineNumberTable(new byte[] {
            156, 205, 66, 135, 107, 136, 120, 127, 17, 127,
            12, 159, 1, 103, 136, 116, 127, 2, 110, 110,
            134, 238, 69, 127, 2, 127, 1, 113, 191, 1,
            99, 195, 103, 127, 5, 115, 127, 1, 111, 121,
            100, 127, 1, 238, 71, 108, 174, 127, 13, 115,
            127, 14, 136, 106, 127, 2, 159, 1, 141, 127,
            11, 127, 2, 152, 138, 147, 127, 9, 120, 198,
            108, 127, 3, 141, 104, 255, 10, 69, 3, 99,
            147, 120 })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RunInternal()
        {
            // Timing starts before the try; a caught exception falls through to the EndTime call
            // at the end, but the missing-file returns inside the try skip it.
            CQStopWatch startTime = CQConnectorUtil.StartTime();
            try
            {
                CQConnectorUtil.WriteStringToLog("{uploadAllNodes}:RunInternal");

                // a CQ node representing our custom CQ path for the CQ file that'll be uploaded.
                string curParentNodePath = parentNodePath;
                // Case-insensitive match against mainFilePath; the main file goes straight into
                // parentNodePath, while every other file is placed relative to it.
                bool isMainNode = string.Equals(mainFilePath, fileNode.getFile(), StringComparison.OrdinalIgnoreCase);

                CQConnectorUtil.WriteStringToLog("{uploadAllNodes}:curParentNodePath " +
                    curParentNodePath + " isMainNode " + (isMainNode ? "true" : "false"));

                // Replace '%' with "%25"
                string localFilePath = fileNode.getFile().
                    Replace("%", "%25").
                        // Find all '+' and replace with "%2b"
                        Replace("+", "%2b");

                // Escaping '%' before '+' matters, because doing it the other way round would turn
                // "%2b" into "%252b". For example, "a+b%c" becomes "a%2bb%25c", and the later
                // URLDecoder.decode turns it back into "a+b%c" instead of reading '+' as a space
                // or choking on a stray '%'.
                CQConnectorUtil.WriteStringToLog("{uploadAllNodes}:localFilePath " +
                    localFilePath);

                // If it's not the main node, the initial CQ path needs to be changed.
                if (!isMainNode)
                {
                    string upOneLevel = "../"; // parent
                    // Relative path from the main file to this file using backslash separators; a
                    // null or empty result means no relation could be found, and the file is
                    // recorded as missing.
                    string fileRelPath = CQConnectorUtil.getRelativePath(fileNode.getFile(), mainFilePath, "\\");
                    CQConnectorUtil.WriteStringToLog("{uploadAllNodes}:relNodePath " + fileRelPath);

                    if ((fileRelPath == null) || fileRelPath.Length == 0)
                    {
                        AddToMissingFileWrapper(fileNode.getFile(), baseFilePath);
                        // Returning here skips the EndTime call at the end of the method.
                        return;
                    }
                    // Forward slashes are needed so the "../" matching below finds each step up.
                    fileRelPath = fileRelPath.Replace('\\', '/');

                    // Each "../" removes one folder from the parent path and one prefix from the
                    // relative path. For example, "/content/proj" with "../img/a.png" becomes
                    // "/content" with "img/a.png". If no '/' is left while "../" remains, the
                    // parent becomes null and the file is later recorded as missing.
                    while (fileRelPath.Contains(upOneLevel))
                    {
                        if (!curParentNodePath.Contains("/"))
                        {
                            curParentNodePath = null;
                            break;
                        }
                        // On a path such as "/content", LastIndexOf gives 0, so the result is the
                        // empty string; the next iteration then sets null, or the empty check
                        // after the loop catches it.
                        curParentNodePath = curParentNodePath.Substring(0, curParentNodePath.LastIndexOf('/'));
                        fileRelPath = fileRelPath.Substring(fileRelPath.IndexOf(upOneLevel) + upOneLevel.Length);
                    }

                    // Let's get the path from the parent (PARENT PATH)
                    if (curParentNodePath != null)
                    {
                        // Continuing the example, "/content" + "/" + "img/a.png" gives
                        // "/content/img/a.png", which is trimmed back to the file's folder
                        // "/content/img".
                        string curParentDir = curParentNodePath + "/" + fileRelPath;
                        curParentNodePath = curParentDir.Substring(0, curParentDir.LastIndexOf('/'));
                        CQConnectorUtil.WriteStringToLog("CHECKING: " + curParentNodePath);

                        // Once a folder path has been added to processedSet, EnsureExist is not called for
                        // it again. A null result from EnsureExist is never added, and the null is
                        // then rejected by the check below.
                        if (!(processedSet.contains(curParentNodePath)))
                        {
                            // The DAM-asset flag comes from the task's parent node, and the
                            // returned path replaces the computed one, so later steps use whatever
                            // EnsureExist returns.
                            curParentNodePath = CQConnectorInterface.EnsureExist(session, parentNode.isDamAsset(), curParentNodePath);
                            if (curParentNodePath != null)
                            {
                                CQConnectorUtil.WriteStringToLog("ADDING: " + curParentNodePath);
                                processedSet.add(curParentNodePath);
                            }
                        }
                    }
                }

                // Catches a null from walking above the top folder, a null from EnsureExist, and
                // an empty path left by the trimming loop.
                if ((curParentNodePath == null) || curParentNodePath.Length == 0)
                {
                    AddToMissingFileWrapper(fileNode.getFile(), baseFilePath);
                    return;
                }

                CQNode curParentNode;
                // Get the current NODE PATH.
                if (!curParentNodePath.Equals(parentNodePath))
                {
                    // A new node is built only when the folder differs from parentNodePath;
                    // otherwise the existing parentNode object is reused.
                    curParentNode = new CQNode(session, null, curParentNodePath, userId);
                }
                else
                {
                    curParentNode = parentNode;
                }

                // Substring the nodename from the full localpath and add to the parentPath (that'll be the parent)
                string nodeName = fileNode.getFile().Substring(fileNode.getFile().LastIndexOf('\\') + 1);

                // Passing a presized string array makes toArray return a string array, which the
                // cast needs.
                string[] dependents = (string[])fileNode.getDependents().toArray(
                    new string[fileNode.getDependents().size()]);

                // The dependents are formatted into a string only when debug logging is on.
                if (CQConnectorUtil.DEBUGLOGGING)
                {
                    string dependentsString = Arrays.toString(dependents);
                    CQConnectorUtil.WriteStringToLog("dependents list: " + dependentsString);
                    CQConnectorUtil.WriteStringToLog("local file path: " + localFilePath);
                }

                // Replace all "%XX" hex formatted chars.
                localFilePath = URLDecoder.decode(localFilePath, "UTF-8");

                // The node name is the local file name after its last backslash, or the whole path
                // when it has no backslash.
                string currentNodePathInCQ = curParentNode.getPath() + "/" + nodeName;
                CQConnectorUtil.WriteStringToLog("currentNodePathInCQ: " + currentNodePathInCQ);

                // a node in CQ
                CQNode currentNodeInCQ = new CQNode(session, null, currentNodePathInCQ, curParentNode.getUserID());

                // BEGIN Check if the file already exist and is in checkout state and if the checkout was done by the current user
                if (currentNodeInCQ.exists())
                {
                    // The upload is refused only when the existing node is checked out by another
                    // user; a missing node, a node that is not checked out, or one checked out by
                    // the current user all go on to upload.
                    if (currentNodeInCQ.isCheckedOut() && !currentNodeInCQ.isCheckedOutByCurrentUser())
                    {
                        AddToMissingFileWrapper(currentNodePathInCQ + CQConnectorUtil.GetNodeIsLockedMessage(), baseFilePath);
                        // This return, unlike the earlier missing-file returns, closes the timing
                        // before leaving.
                        CQConnectorUtil.EndTime(startTime, new java.lang.Exception().getStackTrace()[0].getMethodName());
                        return;
                    }
                }
                // END Check if the file already exist and is in checkout state and if the checkout was done by the current user

                CQConnectorUtil.WriteStringToLog("  {UploadAllNodes} Upload file", localFilePath);
                // Receives the URL-decoded local path, not the escaped one.
                bool success = CQConnectorInterface.uploadSingleNode(session, curParentNode, localFilePath,
                    nodeName, dependents, userId, isMainNode, baseFilePath);
                CQConnectorUtil.WriteStringToLog("  {UploadAllNodes} Upload file", localFilePath, true);

                // Only a successful upload of the main file records its path; the path comes from
                // the node object built before the upload.
                if (success && isMainNode)
                {
                    CQConnectorInterface.SetMainNodePath(currentNodeInCQ.getPath());
                }
            }
            catch (System.Exception ex)
            {
                // The log entry carries the local file name; no missing-file entry is added for
                // the failure.
                CQConnectorUtil.WriteStackToLog(ex, fileNode.getFile());
            }
            CQConnectorUtil.EndTime(startTime, new java.lang.Exception().getStackTrace()[0].getMethodName());
        }
    }

    // Represents a task that downloads a CQ node (file) to a file.
    internal class CQDownloadTask : CQTask
    {
        /// <summary>
        /// Repository path whose content is fetched.
        /// </summary>
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private string nodePath;

        /// <summary>
        /// Local destination path, also used to mark the file read-only.
        /// </summary>
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private string filePath;

        /// <summary>
        /// Session identifier handed to MyHttpClient.
        /// </summary>
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private string cmsSession;

        /// <summary>
        /// When true, the downloaded file is marked read-only after a successful fetch.
        /// </summary>
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private bool readOnly;

        // Represents a task that downloads a CQ node (file) to a file.
        [LineNumberTable(new byte[] { 
            153, 236, 129, 68, 110, 104, 104, 104, 104})]
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal CQDownloadTask(string cmsSession, string nodePath, string filePath, bool readOnly)
	:base("Download")
        {
            // Takes no outer instance, because RunInternal uses only static members.
            this.nodePath = nodePath;
            this.filePath = filePath;
            this.cmsSession = cmsSession;
            this.readOnly = readOnly;
        }

        // Represents the real download file logic.
        [LineNumberTable(new byte[] { 
            153, 234, 162, 103, 123, 146, 106, 136, 99, 159,
            6, 152})]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RunInternal()
        {
            CQStopWatch startTime = CQConnectorUtil.StartTime();

            // On success the file may be made read-only; on failure the repository path is
            // recorded with the prefix "Download failed: ".
            if (MyHttpClient.GetNodeContent(cmsSession, nodePath, filePath))
            {
                java.io.File file = new java.io.File(filePath);

                if (readOnly)
                {
                    file.setReadOnly();
                }
            }
            else
            {
                CQConnectorInterface.AddToMissingFile("Download failed: " + nodePath);
            }

            // With no try block here, an exception from the fetch skips this timing call.
            CQConnectorUtil.EndTime(startTime, new java.lang.Exception().getStackTrace()[0].getMethodName());
        }
    }

    /// <summary>
    /// Checks out one node unless the current user already holds it, then, if asked, checks out
    /// each dependent through the outer instance's checkoutFiles.
    /// </summary>
    internal class CQCheckoutTask : CQTask
    {
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private CQNode node;
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private string cmsSession;
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private bool isNodeDamAsset;
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private bool ignoreLockTokens;
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private string filePath;
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private bool curDirIsViewOnly;
        [Modifiers(Modifiers.Private | Modifiers.Final)]
        private bool checkoutWithDependents;
        [Modifiers(Modifiers.Final | Modifiers.Synthetic)]
        internal CQConnectorInterface owner;

        /// <summary>
        /// Stores the values for RunInternal; the node's own user id is used later for the checkout
        /// and for every dependent.
        /// </summary>
        [LineNumberTable(new byte[] { 153, 252, 161, 77, 104, 111, 104, 104, 104, 105,
            104, 104, 104 })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal CQCheckoutTask(CQConnectorInterface owner, string cmsSession, CQNode node,
            bool isNodeDamAsset, string filePath, bool curDirIsViewOnly, bool downloadSuccess,
            bool checkoutWithDependents, bool ignoreLockTokens)
            : base("Checkout")
        {
            this.owner = owner;

            this.cmsSession = cmsSession;
            this.node = node;
            this.isNodeDamAsset = isNodeDamAsset;
            this.filePath = filePath;
            this.curDirIsViewOnly = curDirIsViewOnly;
            this.checkoutWithDependents = checkoutWithDependents;
            this.ignoreLockTokens = ignoreLockTokens;
        }

        // Overridden from CQTask:
        // Represents a task that happens when a CQ node is being CHECKED-OUT or DOWNLOADED.
        [LineNumberTable(new byte[] {
			153, 248, 66, 109, 113, 110, 127, 1, 134, 127,
			25, 134, 105, 102, 109, 109, 103, 118, 104, 142,
			108, 127, 4, 147, 109, 119, 142, 106, 170, 115,
			159, 13, 255, 1, 70, 227, 61, 99, 109, 141})]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RunInternal()
        {
            try
            {
                string nodePath = node.getPath();

                // If the current user already holds the checkout, no checkout is attempted and the
                // method goes straight to the dependents.
                if (!node.isCheckedOutByCurrentUser())
                {
                    // A checkout held by someone else is recorded as a missing file, and the
                    // dependents are not processed.
                    if (node.isCheckedOut())
                    {
                        CQConnectorInterface.AddToMissingFile("File is already checked out by other user: " + nodePath);
                        return;
                    }

                    // A false result ends the task with no missing-file entry added here.
                    if (!owner.NodeTryCheckout(cmsSession,
                        node, nodePath, isNodeDamAsset, node.getUserID(), filePath, ignoreLockTokens))
                    {
                        return;
                    }
                }

                // Without the dependents flag, the task ends once the node itself is handled.
                if (!checkoutWithDependents)
                {
                    return;
                }

                // Marks the CQNode object as held by the current user before the dependents are
                // walked.
                node.setCheckedOutByCurrentUser(true);

                // A null dependents list means there is nothing further to check out.
                List dependents = node.getFmDependents();
                if (dependents != null)
                {
                    // The kept prefix includes the trailing '/'. Dependent names are resolved
                    // against the node's own folder; for example, "/a/b/x.doc" gives "/a/b/".
                    // Dependents from the add-on's walk are repository paths and are used as they are.
                    string path = nodePath.Substring(0, nodePath.LastIndexOf('/') + 1);

                    Iterator dependentIterator = dependents.iterator();

                    string userId = node.getUserID();

                    while (dependentIterator.hasNext())
                    {
                        // Both branches call next() exactly once, so each pass through the loop
                        // consumes one entry.
                        string dependentPath = node.isusedApiForDependats() ? (string)dependentIterator.next() : path + dependentIterator.next();
                        CQNode cqdep = new CQNode(cmsSession, null, dependentPath, userId);

                        CQConnectorUtil.WriteStringToLog("  {downloadNodeAndDependents} Get Path", dependentPath);
                        // A missing dependent keeps its computed path for the record; an existing
                        // one uses the path the node reports.
                        string nodeDepPath = !(cqdep.exists()) ? dependentPath : cqdep.getPath();
                        CQConnectorUtil.WriteStringToLog("  {downloadNodeAndDependents} Get Path", dependentPath, true);

                        if (!(cqdep.exists()))
                        {
                            CQConnectorInterface.AddToMissingFile(nodeDepPath);
                        }
                        else
                        {
                            // A fresh CQNode is built on the resolved path rather than reusing
                            // cqdep.
                            CQNode cqdepNode = new CQNode(cmsSession, null, nodeDepPath, userId);

                            // checkoutWithDependents is passed on, so checkoutFiles also handles
                            // dependents of dependents; its string result is ignored here.
                            owner.checkoutFiles(cmsSession, cqdepNode, nodeDepPath,
                                curDirIsViewOnly, userId, checkoutWithDependents, ignoreLockTokens, true);
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                // The error is logged and its message stored; this method never calls StartTime or
                // EndTime.
                CQConnectorUtil.WriteStackToLog(CQConnectorInterface.getStackTrace(exception));
                CQConnectorInterface.SetErrorMessage(Throwable.instancehelper_getMessage(exception));
            }
        }
    }
}

public class CQConnectorTest
{
    // Initializes a new instance of the CQConnectorTest class.
    [LineNumberTable(2), MethodImpl(MethodImplOptions.NoInlining)]
    public CQConnectorTest()
    {
    }

    /// <summary>
    /// Builds a connection argument array and a new CQConnectorInterface, and prints the stack
    /// trace of any exception to standard output.
    /// </summary>
    [LineNumberTable(new byte[] {
        159, 140, 130, 191, 17, 254, 80, 3, 98, 145})]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void main(string[] args)
    {
        try
        {
            string[] strArray = new string[]{
                "aemserver",
                "http://cq-author.example:4502/crx/server",
                "admin",
                "PASSWORD_PLACEHOLDER",
                "crx.default"};

            // Any exception from the constructor is caught below.
            CQConnectorInterface connector = new CQConnectorInterface();
        }
        catch (System.Exception ex)
        {
            // The stack trace is formatted by CQConnectorInterface.getStackTrace before printing.
            java.lang.System.@out.println(CQConnectorInterface.getStackTrace(ex));
        }
    }
}
