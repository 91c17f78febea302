/*
 * Wraps one repository node, addressed by a normalized path, whose metadata is fetched lazily from
 * the server as JSON and cached in fields. Most getters call ensureInit, which runs getNodeInfo
 * once to request the node's .1.json and hands the result to parseJson to fill the lock, version,
 * type, date, preference and child fields. forceInit clears the gathered lists and flags and
 * fetches again. Checkout state combines the JSON lock properties with an owner-and-status reply
 * from the server when a custom package is installed, and the node's primary type decides how the
 * lock owner is read. Dependents come either from a server API call or from the node's jcr:content
 * JSON.
 */
using System;
using System.IO;

using org.json.simple;
using org.json.simple.parser;
using org.apache.commons.io;

namespace com.adobe.eacp.connectors.cqconnector
{
    public class CQNode : java.lang.Object
    {
        private javax.jcr.Node node;
        private bool checkedOut;
        private bool checkedOutByCurrentUser;
        /// <summary>
        /// Set after the first ensureInit call whether or not the fetch succeeded, so getters never
        /// fetch a second time; only forceInit requests the data again.
        /// </summary>
        private bool init;
        private bool lockable;
        private bool versionable;
        private java.util.List fmDependents;
        /// <summary>
        /// Names of child nodes, taken from nested JSON objects in the metadata reply.
        /// </summary>
        private java.util.List children;
        private String lockOwner;
        private String userId;
        private String nodeType;
        private readonly String cmsSession;
        private String nodePath;
        private String created;
        /// <summary>
        /// Raw jcr:lastModified text read from jcr:content; it is parsed into a date only in
        /// getLastModified.
        /// </summary>
        private String lastModified;
        /// <summary>
        /// True only when the metadata request returned non-empty text and parsing then finished
        /// without an exception.
        /// </summary>
        private bool exist;
        private java.util.List fmPreference;
        /// <summary>
        /// Set from the sling resource type in parseJson and read by supportDam; it is independent
        /// of the type checks in isDamAsset.
        /// </summary>
        private bool isDam;
        private String baseVersion;
        private String versionHistory;
        private String uuid;
        private String comment;
        /// <summary>
        /// True after a dependents API call reports success; parseJson sets it false when that call
        /// fails, while getFmDependents leaves it unchanged on failure.
        /// </summary>
        private bool usedApiForDependats;
        /// <summary>
        /// When false, neither parseJson nor getFmDependents calls the dependents API or reads
        /// fmDependents from JSON, so the dependents list stays empty.
        /// </summary>
        private bool updateDependants;

        /*
     *
     *  Constructor
     *
     */
        public CQNode(String cmsSession, javax.jcr.Node node, String nodePath, String userId)
        {
            this.cmsSession = cmsSession;
            this.node = node;
            // The four-argument form always fetches dependents; the five-argument form takes this
            // flag from its caller.
            this.updateDependants = true;
            this.nodePath = nodePath;
            this.userId = userId;

            this.checkedOut = this.checkedOutByCurrentUser = false;
            this.lockOwner = null;
            this.usedApiForDependats = false;

            this.fmDependents = new java.util.ArrayList();

            this.init = false;
            this.setLockable(false);
            this.setNodeType(null);
            this.children = new java.util.ArrayList();
            this.versionable = false;
            this.setCreated(null);
            this.exist = false;
            this.fmPreference = new java.util.ArrayList();
            this.isDam = false;
            this.baseVersion = null;
            this.versionHistory = null;
            this.uuid = null;

            // Nothing is fetched in the constructor; the path is only normalized, so every later
            // request uses the stored forward-slash form.
            updatePathToAbsolutePath();
        }

        public CQNode(String cmsSession, javax.jcr.Node node, String nodePath, String userId, java.lang.Boolean fetchDependants)
        {
            this.cmsSession = cmsSession;
            this.node = node;
            this.updateDependants = fetchDependants.booleanValue();
            this.nodePath = nodePath;
            this.userId = userId;

            this.checkedOut = this.checkedOutByCurrentUser = false;
            this.lockOwner = null;
            this.usedApiForDependats = false;

            this.fmDependents = new java.util.ArrayList();

            this.init = false;
            this.setLockable(false);
            this.setNodeType(null);
            this.children = new java.util.ArrayList();
            this.versionable = false;
            this.setCreated(null);
            this.exist = false;
            this.fmPreference = new java.util.ArrayList();
            this.isDam = false;
            this.baseVersion = null;
            this.versionHistory = null;
            this.uuid = null;

            updatePathToAbsolutePath();
        }

        /*
     *
     *  Public functions
     *
     */

        public virtual bool exists()
        {
            ensureInit();
            return this.exist;
        }

        public virtual void setComment(String comment)
        {
            this.comment = comment;
        }

        public virtual bool isCheckedOutByCurrentUser()
        {
            ensureInit();
            return this.checkedOutByCurrentUser;
        }

        public virtual String getPath()
        {
            return this.nodePath;
        }

        public virtual bool isCheckedOut()
        {
            ensureInit();
            return this.checkedOut;
        }

        public virtual String getName()
        {
            // A slash at index 0 alone does not count, so "/a.xml" is returned whole,
            // "/content/dam/a.xml" yields "a.xml", and a path ending in a slash yields an empty
            // string.
            if (this.nodePath.LastIndexOf('/') > 0)
            {
                return this.nodePath.Substring(this.nodePath.LastIndexOf('/') + 1);
            }
            return this.nodePath;
        }

        /// <summary>
        /// Dependents from the API replace the list each time this runs with fetching enabled, so
        /// those read while parsing are not listed twice. The list is returned even when the API
        /// reports failure.
        /// </summary>
        public virtual java.util.List getFmDependents()
        {
            ensureInit();
            // On the first call ensureInit may already have called the dependents API during
            // parsing, so this can send a second request for the same path.
            if (this.updateDependants)
            {
                CustomPair statusAndFmDependents = CQConnectorInterface.CheckandGetFMDependants(this.cmsSession, this.nodePath);
                java.util.List fmDependants = statusAndFmDependents.value;

                if (statusAndFmDependents.key)
                {
                    this.usedApiForDependats = true;
                    this.fmDependents.clear();
                    for (int index = 0; index < fmDependants.size(); index++)
                    {
                        this.fmDependents.add(fmDependants.get(index));
                    }
                }
            }
            return this.fmDependents;
        }

        public virtual bool isDamAsset()
        {
            ensureInit();

            // Cast nodeType to a string and decide if it is a dam asset or folder
            // Apply the same checks to the parent folder/asset
            if (this.nodeType == null)
            {
                // Try to see if it is Dam asset
                if (this.node == null)
                {
                    CQConnectorUtil.AlwaysWriteStringToLog("!!! Node is NULL !!!", this.nodePath);
                    return false;
                }

                // The type is unknown here when the JSON had no primary type or the fetch failed,
                // so the JCR node itself is asked and, failing that, its parent.
                try
                {
                    if (isNodeDamType(this.node))
                    {
                        return true;
                    }
                }
                catch (javax.jcr.RepositoryException e)
                {
                    CQConnectorUtil.AlwaysWriteStringToLog("!!! COULD NOT DETERMINE NODE TYPE !!!", this.nodePath);
                    return false;
                }
                // A node that is not itself one of the four asset or folder types still counts as
                // DAM when its parent is one of them.
                try
                {
                    javax.jcr.Node parentNode = this.node.getParent();
                    if (parentNode == null)
                    {
                        return false;
                    }
                    if (isNodeDamType(parentNode))
                    {
                        return true;
                    }
                }
                catch (javax.jcr.RepositoryException e)
                {
                    CQConnectorUtil.AlwaysWriteStringToLog("!!! COULD NOT DETERMINE NODE TYPE !!!", this.nodePath);
                    return false;
                }
                return false;
            }
            // Once a type was read from JSON, only that string is compared and the parent is not
            // consulted.
            return this.isStringDamType(this.nodeType);
        }

        public virtual String getBaseVersion()
        {
            ensureInit();
            return this.baseVersion;
        }

        public virtual String getNodeType()
        {
            ensureInit();
            return this.nodeType;
        }

        public virtual java.util.List getChildren()
        {
            ensureInit();
            return this.children;
        }

        public virtual String getCreated()
        {
            ensureInit();
            return this.created;
        }

        public virtual String getUUID()
        {
            ensureInit();
            return this.uuid;
        }

        public virtual String getUserID()
        {
            return this.userId;
        }

        public virtual String getComment()
        {
            return this.comment;
        }

        /// <summary>
        /// A value set before the first fetch is overwritten as soon as any lazy getter runs,
        /// because parseJson always reassigns checkedOut.
        /// </summary>
        public virtual void setCheckOut(bool value)
        {
            this.checkedOut = value;
        }

        /// <summary>
        /// parseJson only ever sets this flag to true, so a true set here survives a later parse;
        /// forceInit clears it.
        /// </summary>
        public virtual void setCheckedOutByCurrentUser(bool value)
        {
            this.checkedOutByCurrentUser = value;
        }

        public virtual bool isLockable()
        {
            ensureInit();
            return this.lockable;
        }

        public virtual String getLockOwner()
        {
            ensureInit();
            return this.lockOwner;
        }

        public virtual bool isusedApiForDependats()
        {
            ensureInit();
            return this.usedApiForDependats;
        }

        public virtual java.util.Date getLastModified()
        {
            ensureInit();

            java.text.SimpleDateFormat aemFormat;
            // Day and month names are read in the default locale, and the zone after the literal
            // GMT is parsed by the z pattern letter.
            aemFormat = new java.text.SimpleDateFormat("EEE MMM dd yyyy HH:mm:ss 'GMT'z", java.util.Locale.getDefault());

            try
            {
                // Fri Jul 24 2020 15:42:39 GMT+0000
                java.util.Date d = aemFormat.parse(this.lastModified);
                if (d != null)
                {
                    return d;
                }
            }
            catch (Exception e)
            {
            }
            // Any failure, including a node without jcr:lastModified that leaves the text null, is
            // logged and the current time is returned, so the result is never null.
            CQConnectorUtil.AlwaysWriteStringToLog("!!! DATE NOT IN STANDARD FORMAT " + this.lastModified + "!!!", this.nodePath);
            // Let us just return todays date
            return new java.util.Date();
        }

        public virtual bool isVersionable()
        {
            ensureInit();
            return this.versionable;
        }

        public virtual bool supportDam()
        {
            ensureInit();
            return this.isDam;
        }

        /// <summary>
        /// Unlike most getters this does not trigger the lazy fetch, so the list stays empty until
        /// another getter or forceInit has loaded the node.
        /// </summary>
        public virtual java.util.List getFmPreference()
        {
            return this.fmPreference;
        }

        /*
     *
     *  Private functions
     *
     */

        private void setLockable(bool lockable)
        {
            this.lockable = lockable;
        }

        public virtual void setNodeType(String nodeType)
        {
            this.nodeType = nodeType;
        }

        public virtual void setCreated(String created)
        {
            this.created = created;
        }

        private void updatePathToAbsolutePath()
        {
            try
            {
                CQConnectorUtil.WriteStringToLog("{Pre updatePathToAbsolutePath}", this.nodePath);

                // normalize resolves "." and ".." segments and converts separators to the
                // platform's own, which is why the slash replacement follows.
                this.nodePath = FilenameUtils.normalize(this.nodePath);
                // The regular expression matches a single backslash, so content\dam\a.xml becomes
                // content/dam/a.xml on any platform.
                this.nodePath = java.lang.String.instancehelper_replaceAll(this.nodePath, "\\\\", "/");

                CQConnectorUtil.WriteStringToLog("{Post updatePathToAbsolutePath}", this.nodePath);
            }
            catch (Exception e)
            {
                // On failure the exception is logged and nodePath keeps whatever value was last
                // assigned to it.
                CQConnectorUtil.WriteStackToLog(e);
            }
        }

        private void ensureInit()
        {
            if (!this.init)
            {
                this.getNodeInfo();
            }
            // Marking init even after a failed fetch means a node that could not be read reports
            // exists() as false until forceInit runs.
            this.init = true;
        }

        private void parseJson(JSONObject jsonObject, String parentNodePath)
        {
            // getStringProperty returns null for a missing key, so lockOwner is null when the JSON
            // has no lock owner.
            this.lockOwner = this.getStringProperty(jsonObject, "jcr:lockOwner");
            String primaryType = this.getStringProperty(jsonObject, "jcr:primaryType");
            String isCheckedOut = this.getStringProperty(jsonObject, "jcr:isCheckedOut");

            // Anything other than a case-insensitive "true", including a missing property, counts
            // as not checked out.
            this.checkedOut = isCheckedOut != null && isCheckedOut.Equals("true", StringComparison.OrdinalIgnoreCase);

            this.nodeType = this.getStringProperty(jsonObject, CQConnectorInterface.JCR_PRIMARY_TYPE);
            this.setCreated(this.getStringProperty(jsonObject, CQConnectorInterface.JCR_CREATED));

            String resType = this.getStringProperty(jsonObject, CQConnectorInterface.SLING_REOURCE_TYPE);
            // Only an exact, case-sensitive "sling:redirect" resource type sets DAM support.
            this.isDam = (resType != null && resType.Length != 0 && resType.Equals("sling:redirect"));

            this.versionHistory = this.getStringProperty(jsonObject, CQConnectorInterface.JCR_VERSION_HISTORY);
            this.baseVersion = this.getStringProperty(jsonObject, CQConnectorInterface.JCR_BASE_VERSION);
            this.uuid = this.getStringProperty(jsonObject, CQConnectorInterface.JCR_UUID);

            // An array adds each element cast to a string; a single value is added as text unless
            // it is a lone newline. Values accumulate until forceInit clears the list.
            if (jsonObject.containsKey("fmPreference"))
            {
                Object fmPreference = jsonObject.get("fmPreference");
                if (fmPreference is JSONArray)
                {
                    JSONArray preferenceArr = (JSONArray)fmPreference;
                    java.util.Iterator e = preferenceArr.iterator();
                    while (e.hasNext())
                    {
                        object temp = e.next();
                        this.fmPreference.add((String)temp);
                    }
                }
                else if (!java.lang.Object.instancehelper_equals(fmPreference, "\n"))
                {
                    this.fmPreference.add(fmPreference.ToString());
                }
            }

            if (jsonObject.containsKey("jcr:mixinTypes"))
            {
                CQConnectorUtil.WriteStringToLog("Found MIXIN", parentNodePath);
                // The value must be a JSON array; any other type makes the cast throw, which
                // getNodeInfo catches, marking the node as not existing while fields already read
                // stay set.
                JSONArray vals = (JSONArray)jsonObject.get("jcr:mixinTypes");
                if (vals.contains(CQConnectorInterface.MIX_LOCKABLE))
                {
                    CQConnectorUtil.WriteStringToLog("Node is lockable", parentNodePath);
                    this.setLockable(true);
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog("Node is NOT lockable", parentNodePath);
                }
                if (vals.contains(CQConnectorInterface.MIX_VERSIONABLE))
                {
                    CQConnectorUtil.WriteStringToLog("Node is versionable", parentNodePath);
                    this.versionable = true;
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog("Node is NOT versionable", parentNodePath);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("Did NOT find MIXIN", parentNodePath);
            }

            if (jsonObject.containsKey("jcr:content"))
            {
                JSONObject jsonContent = (JSONObject)jsonObject.get("jcr:content");
                // API results are appended without clearing; getFmDependents clears the list
                // before refilling it, and forceInit clears it before parsing again.
                if (this.updateDependants)
                {
                    CustomPair statusAndFmDependents = CQConnectorInterface.CheckandGetFMDependants(this.cmsSession, parentNodePath);
                    java.util.List fmDependants = statusAndFmDependents.value;

                    if (statusAndFmDependents.key)
                    {
                        this.usedApiForDependats = true;
                        for (int index = 0; index < fmDependants.size(); index++)
                        {
                            this.fmDependents.add(fmDependants.get(index));
                        }
                    }
                    else
                    {
                        this.usedApiForDependats = false;
                        // The JSON fallback accepts an array of strings or a single value
                        // converted to text.
                        if (jsonContent.containsKey("fmDependents"))
                        {
                            Object fmDependents = jsonContent.get("fmDependents");
                            if (fmDependents is JSONArray)
                            {
                                JSONArray dependentsArr = (JSONArray)fmDependents;
                                java.util.Iterator e = dependentsArr.iterator();
                                while (e.hasNext())
                                {
                                    object temp = e.next();
                                    this.fmDependents.add((String)temp);
                                }
                            }
                            else
                            {
                                this.fmDependents.add(fmDependents.ToString());
                            }
                        }
                    }
                }
                // A node without jcr:content leaves lastModified unset, and getLastModified then
                // falls back to the current time.
                this.lastModified = this.getStringProperty(jsonContent, CQConnectorInterface.JCR_LASTMODIFIED);
            }

            String ownerName = CQConnectorUtil.EMPTYSTRING;
            String fileStatus = CQConnectorUtil.EMPTYSTRING;
            // The owner and status from the server replace the JSON lock state only when the reply
            // splits into exactly two parts. Neither part may be the null marker, and the owner
            // may not be empty. Only the locked status sets checkedOut and lockOwner; any other status
            // leaves the JSON values as they are.
            if (CQConnectorInterface.CQIsCustomPackageInstalled(this.cmsSession))
            {
                // Get Lock Owner and Status
                String ownerAndStatus = MyHttpClient.GetOwnerAndFileStatus(this.cmsSession, parentNodePath);
                // split treats the separator as a regular expression and drops trailing empty
                // parts, so a reply of an owner followed by the separator and no status gives one
                // part and is ignored.
                String[] ownerStatusArr = java.lang.String.instancehelper_split(ownerAndStatus, CQConnectorUtil.OWNERSTATUSSEPARATOR);

                if (ownerStatusArr != null && ownerStatusArr.Length == 2 && !ownerStatusArr[0].Equals(CQConnectorUtil.NULLSTRING) && !ownerStatusArr[1].Equals(CQConnectorUtil.NULLSTRING) &&
                    !ownerStatusArr[0].Equals(CQConnectorUtil.EMPTYSTRING) && ownerStatusArr[0] != null && ownerStatusArr[1] != null)
                {
                    ownerName = ownerStatusArr[0];
                    fileStatus = ownerStatusArr[1];
                    if (fileStatus.Equals(CQConnectorUtil.FILELOCKEDSTRING))
                    {
                        this.checkedOut = true;
                        this.lockOwner = ownerName;
                    }
                }
            }

            // primaryType comes from the literal jcr:primaryType key. For these types the presence
            // of a lock owner alone decides checkedOut, overriding the JSON flag and any server
            // status: an owner equal to userId makes both flags true, and no owner makes
            // checkedOut false even if jcr:isCheckedOut was true.
            if (this.isStringDamType(primaryType))
            {
                // If path is in a DAM folder it should be checked out
                if (this.lockOwner != null)
                {
                    if (this.lockOwner.Equals(this.userId))
                    {
                        this.checkedOutByCurrentUser = true;
                    }
                    this.checkedOut = true;
                }
                else
                {
                    // Path is not checked out
                    this.checkedOut = false;
                }
            }
            else
            {
                // We are checked out by someone, IF we were checked out when we came in here
                // and the person who checked us out is me, THEN I am checked out by me

                if (this.checkedOut && this.lockOwner != null && this.lockOwner.Equals(this.userId))
                {
                    this.checkedOutByCurrentUser = true;
                }
            }

            // Every key whose value is a JSON object, other than jcr:content, is taken as a child
            // node name; scalar properties and arrays are skipped.
            java.util.Set keys = jsonObject.keySet();
            java.util.Iterator itr = keys.iterator();

            while (itr.hasNext())
            {
                object key = itr.next();

                if (jsonObject.get(key) is JSONObject)
                {
                    if (!key.ToString().Equals("jcr:content"))
                    {
                        this.children.add(key.ToString());
                    }
                }
            }
        }

        private void getNodeInfo()
        {
            try
            {
                // The .1.json suffix asks for the node together with one level of children, which
                // parseJson turns into the children list.
                String jsonInfo = MyHttpClient.GetMetaDataInfoAsString(this.cmsSession, this.nodePath + ".1.json");
                // A null or empty reply means the node does not exist; parseJson is not called, so
                // the fields keep their earlier values.
                if ((jsonInfo == null) || (jsonInfo.Length == 0))
                {
                    this.exist = false;
                }
                else
                {
                    this.exist = true;
                    JSONParser parser = new JSONParser();
                    object jsonObj = parser.parse(jsonInfo);
                    JSONObject jsonObject = (JSONObject)jsonObj;
                    this.parseJson(jsonObject, this.nodePath);

                }
            }
            catch (Exception e)
            {
                // Any exception from the request, the parser or parseJson leaves exist false,
                // while fields parseJson already set keep their new values.
                CQConnectorUtil.WriteStackToLog(e, this.nodePath);
                this.exist = false;
            }
        }

        private String getStringProperty(JSONObject jsonObject, String property)
        {
            try
            {
                if (jsonObject.containsKey(property))
                {
                    // A key that is present with a JSON null value makes ToString throw; that is
                    // logged and null is returned, the same as for an absent key.
                    return jsonObject.get(property).ToString();
                }
            }
            catch (Exception e)
            {
                CQConnectorUtil.WriteStringToLog(java.lang.Throwable.instancehelper_getMessage(e));
            }
            return null;
        }

        private bool isStringDamType(String str)
        {
            // str must not be null, since Equals is called on it; it is matched case-insensitively
            // against the four asset and folder type names.
            return str.Equals(CQConnectorInterface.DAM_ASSET, StringComparison.OrdinalIgnoreCase) || str.Equals(CQConnectorInterface.SLING_ORDERED_FOLDER, StringComparison.OrdinalIgnoreCase) || str.Equals(CQConnectorInterface.SLING_FOLDER, StringComparison.OrdinalIgnoreCase) || str.Equals(CQConnectorInterface.NT_FOLDER, StringComparison.OrdinalIgnoreCase);
        }

        private bool isNodeDamType(javax.jcr.Node node)
        {
            // isNodeType can throw RepositoryException, which isDamAsset catches; under JCR rules
            // a subtype or mixin of a listed type also matches.
            return node.isNodeType(CQConnectorInterface.DAM_ASSET) || node.isNodeType(CQConnectorInterface.SLING_ORDERED_FOLDER) || node.isNodeType(CQConnectorInterface.SLING_FOLDER) || node.isNodeType(CQConnectorInterface.NT_FOLDER);
        }

        public virtual String getSession()
        {
            return this.cmsSession;
        }

        /// <summary>
        /// Fetches again on every call, unlike ensureInit. The lists are emptied and the flags that
        /// parsing only ever switches on are cleared first, so the new answer replaces the old.
        /// </summary>
        public virtual void forceInit()
        {
            this.children.clear();
            this.fmPreference.clear();
            this.fmDependents.clear();
            // lockOwner, checkedOut, nodeType, isDam, uuid and the version fields need no reset
            // here because parseJson reassigns them, but only when the fetch returns data.
            this.checkedOutByCurrentUser = this.lockable = this.versionable = false;
            // init is not changed here, so if forceInit runs before any getter, the first getter
            // still runs its own fetch.
            this.getNodeInfo();
        }

        public virtual javax.jcr.Node getNode()
        {
            return this.node;
        }

        public virtual void setNode(javax.jcr.Node newNode)
        {
            // Replacing the node affects only getNode and the fallback checks in isDamAsset; the
            // cached JSON fields are not refreshed.
            this.node = newNode;
        }

        public virtual bool hasNode(String folderName)
        {
            this.ensureInit();
            java.util.Iterator nodeIt = this.getChildren().iterator();
            while (nodeIt.hasNext())
            {
                // Child names are compared exactly and case-sensitively, and folderName must be a
                // bare node name, not a path.
                if (!java.lang.String.instancehelper_equals((String)nodeIt.next(), folderName))
                {
                    continue;
                }
                return true;
            }
            return false;
        }

        public virtual String getVersionHistory()
        {
            this.ensureInit();
            return this.versionHistory;
        }
    }
}
