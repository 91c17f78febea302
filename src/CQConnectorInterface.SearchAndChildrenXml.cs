/*
 * Turns repository JSON into XML DOM documents that describe nodes. The search path reads a result
 * JSON file and resolves each hit to a CQNode. It skips folders and repeated paths, adds one
 * "node" element per remaining hit, and writes the document to a uniquely named file under TEMP,
 * returning that file's path. The browse path walks a JSON node tree recursively, with array
 * values handed to a helper that calls back into the walker. It creates "node" elements for
 * object-valued keys and sets attributes on the element that stands for the current node, using
 * its properties and optional server owner/status data. Node-type checks depend on the static
 * m_RepositoryIsCQ flag, and the custom-package check is cached per session in a shared map.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Net.Sockets;


using System.Diagnostics;

using System.Text.RegularExpressions;

using System.Reflection;
using System.Security.Cryptography;

using System.Xml.Serialization;

using org.json.simple.parser;

using javax.xml.transform;
using javax.xml.transform.dom;
using javax.xml.transform.stream;
using org.w3c.dom;
using java.util;
using javax.xml.parsers;
using System.Security.Cryptography.X509Certificates;
using org.json.simple;

namespace com.adobe.eacp.connectors.cqconnector;

public partial class CQConnectorInterface
{
    /// <summary>
    /// Returns the path of the written XML file, or null when the total is zero or below or when
    /// anything in the try block throws, so callers get null for both "no hits" and "failure".
    /// </summary>
    private string createSearchResult(string cmsSession, string jsonName)
    {
        string resultPath = null;
        try
        {
            // create comparitor to see if hashset contains "jcr:path"
            HashSet<string> addedPaths = new HashSet<string>();
            JSONParser parser = new JSONParser();
            string content = readJsonFile(jsonName);
            JSONObject json = (JSONObject)(parser.parse(content));

            Int64 total = ((java.lang.Long)json.get("total")).longValue();
            // An empty result never creates a file; resultPath is still null here.
            if (total <= 0)
            {
                return resultPath;
            }

            java.io.File xmlResult = null;
            DocumentBuilderFactory docFactory = DocumentBuilderFactory.newInstance();
            DocumentBuilder docBuilder = docFactory.newDocumentBuilder();
            Document resultsDoc = docBuilder.newDocument();
            Element root = resultsDoc.createElement("root");
            resultsDoc.appendChild(root);

            // The user id is fetched once and given to every CQNode, so each node's
            // checked-out-by-current-user flag is judged against the same user.
            string userId = MyHttpClient.GetUserID(cmsSession);

            JSONArray hits = (JSONArray)json.get("hits");
            Iterator e = hits.iterator();
            while (e.hasNext())
            {
                object o = e.next();
                JSONObject hitObject = (JSONObject)o;

                string strPath = (string)hitObject.get("jcr:path");
                CQNode node = new CQNode(cmsSession, null, strPath, userId);

                // Hits whose node no longer exists are skipped without any element or log entry.
                if (node.exists())
                {
                    // create a child if parent allows
                    if (nodeIsFolder(cmsSession, node))
                    {
                        // Folders are left out, so the result lists only non-folder nodes.
                        continue;
                    }

                    // HashSet.Add returns false for a path already present, so a path listed twice
                    // in hits yields one element; this runs after the folder test, so folder paths
                    // never enter the set.
                    if (!addedPaths.Add(strPath))
                    {
                        continue;
                    }

                    Element child = null;

                    CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Path", strPath);
                    string path = node.getPath();
                    CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Path", strPath, true);

                    CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Name", strPath);
                    String name = node.getName();
                    CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Name", strPath, true);

                    child = resultsDoc.createElement("node");
                    child.setAttribute("name", name);
                    child.setAttribute("serverpath", path);

                    // Versionable nodes get the lowercase "latest" here, while the array walker
                    // below writes "Latest"; anything reading the attribute sees whichever string
                    // produced it.
                    if (node.isVersionable())
                    {
                        CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Base Version", strPath);
                        child.setAttribute("version", "latest");
                        CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Base Version", strPath, true);
                    }
                    else
                    {
                        child.setAttribute("version", "");
                    }

                    CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get jcr:created", strPath);
                    child.setAttribute("createdon", node.getCreated());
                    CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get jcr:created", strPath, true);

                    // Check if child is checked out
                    if (node.isCheckedOut())
                    {
                        child.setAttribute("ischeckedout", "True");
                    }
                    else
                    {
                        child.setAttribute("ischeckedout", "False");
                    }

                    // The file type is the text after the last dot, e.g. "guide.pdf" gives ind 5
                    // and Substring(6, 3) = "pdf"; with no dot ind is -1, so the whole name is
                    // used, e.g. "README" stays "README".
                    int ind = name.LastIndexOf(".");
                    string fileType = name.Substring(ind + 1, name.Length - ind - 1);

                    child.setAttribute("filetype", fileType);
                    if (node.isCheckedOutByCurrentUser())
                    {
                        child.setAttribute("isCheckedOutByCurrentUser", "True");
                    }
                    else
                    {
                        child.setAttribute("isCheckedOutByCurrentUser", "False");
                    }
                    // Search results always name the latest version, whatever the node's version
                    // history.
                    child.setAttribute("isLatestVersion", "True");
                    root.appendChild(child);
                }
            }

            TransformerFactory transformerFactory = TransformerFactory.newInstance();
            Transformer transformer = transformerFactory.newTransformer();
            // The output is UTF-8 with an XML declaration, indented two spaces; both indent-amount
            // property names are set so a transformer that reads either key indents the same way.
            transformer.setOutputProperty(OutputKeys.ENCODING, "utf-8");
            transformer.setOutputProperty(OutputKeys.OMIT_XML_DECLARATION, "no");
            transformer.setOutputProperty(OutputKeys.INDENT, "yes");
            transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
            transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");

            DOMSource source = new DOMSource(resultsDoc);
            // The file is placed in the directory named by the TEMP environment variable, under a
            // name from generateUniqueXmlFileName.
            xmlResult = new java.io.File(generateUniqueXmlFileName(Environment.GetEnvironmentVariable("TEMP")));
            StreamResult result = new StreamResult(xmlResult);

            // Output to file
            transformer.transform(source, result);
            resultPath = xmlResult.ToString();
        }
        catch (Exception ex)
        {
            // Parse, cast, DOM and I/O failures all end here; the document is discarded and null
            // is returned.
            CQConnectorUtil.WriteStackToLog(ex);
            return null;
        }

        return resultPath;
    }

    /// <summary>
    /// Sets attributes on root from jsonObject's properties, where root stands for the node at
    /// parentNodePath, and recurses into object-valued keys. Returns false when root is null or
    /// when DAM-only mode rejects the node, and true otherwise, even after a caught DOMException.
    /// The caller uses that result to decide whether to attach the element. nodeType and isFile are
    /// passed by value, so changes made here reach only the recursive calls made after the change.
    /// </summary>
    private bool parseJson(string cmsSession, JSONObject jsonObject,
        org.w3c.dom.Element root, org.w3c.dom.Document document,
        string parentNodePath, string userId, string nodeType, bool isFile, bool nested)
    {
        CQStopWatch watch = CQConnectorUtil.StartTime();

        CQConnectorUtil.WriteStringToLog("{parseJson} cmsSession" + cmsSession + " parentNodePath " + parentNodePath);
        // A null root returns false before any parsing, but the stopwatch is still closed.
        if (root == null)
        {
            CQConnectorUtil.EndTime(watch,
                 new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            return false;
        }

        org.w3c.dom.Element child = null;

        try
        {
            string strNodePath = null;
            int lockStatus = 0;
            string strLockOwner = null;

            Set keys = jsonObject.keySet();
            Iterator it = keys.iterator();
            // Keys are visited in keySet order, so a child or array reached before
            // "jcr:primaryType" gets the nodeType passed in, not this node's own type.
            while (it.hasNext())
            {
                object key = it.next();
                if (jsonObject.get(key) is JSONArray)
                {
                    getArray(cmsSession, key.ToString(), jsonObject.get(key), root, document, parentNodePath, userId, nodeType, isFile);
                }
                else if (jsonObject.get(key) is JSONObject)
                {
                    string strKey = key.ToString();

                    if (strKey.Equals(JCR_CONTENT))
                    {
                        if (!jsonObject.containsKey(JCR_CONTENT))
                        {
                            continue;
                        }
                    }
                    // The join avoids a double slash: parent "/" and key "content" give
                    // "/content", and parent "/content" with key "dam" gives "/content/dam".
                    if (parentNodePath.Equals("/"))
                    {
                        strNodePath = parentNodePath + strKey;
                    }
                    else
                    {
                        strNodePath = parentNodePath + "/" + strKey;
                    }

                    CQConnectorUtil.WriteStringToLog("{parseJson} nodePath " + strNodePath);

                    child = document.createElement("node");
                    child.setAttribute("name", strKey);
                    child.setAttribute("serverpath", strNodePath);

                    JSONObject childObject = (JSONObject)jsonObject.get(key);
                    // An empty object carries no properties, so the node's own JSON is fetched
                    // from strNodePath + ".0.json". A failed fetch is logged and stored via
                    // SetErrorMessage, and parsing carries on with the empty object, so the
                    // element gets default attribute values.
                    if (childObject.isEmpty())
                    {
                        try
                        {
                            String nodeContent = MyHttpClient.GetMetaDataInfoAsString(cmsSession, strNodePath + ".0.json");
                            CQConnectorUtil.WriteStringToLog("parse json GetMetaDataInfoAsString result " + nodeContent);
                            JSONParser parser = new JSONParser();

                            // If it is not null then set childObject.
                            if (nodeContent != null && nodeContent.Length != 0)
                            {
                                childObject = (JSONObject)parser.parse(nodeContent);
                            }
                        }
                        catch (Exception ex)
                        {
                            CQConnectorUtil.WriteStackToLog(ex);
                            SetErrorMessage("(" + ex.Message + ")");
                        }
                    }

                    // The recursive call fills child's attributes from childObject with nested set
                    // to true. Object-valued keys inside childObject still get elements built, but
                    // those are not attached, because the nested call skips the append.
                    bool accepted = parseJson(cmsSession, childObject, child, document, strNodePath, userId, nodeType, isFile, true);

                    // add child if it is not nested with a parent
                    if (accepted && !nested)
                    {
                        // Check the currently chosen option for sorting child folders.
                        org.w3c.dom.Element prevElem = findNodeToInsertBefore(root, strKey);
                        if (null == prevElem)
                        {
                            root.appendChild(child);
                        }
                        else
                        {
                            root.insertBefore(child, prevElem);
                        }
                    }
                }
                else
                {
                    // Of the scalar properties only these three are read; jcr:isCheckedOut counts
                    // as locked only when its text is exactly "true".
                    string name = key.ToString();
                    if (name.Equals("jcr:primaryType"))
                    {
                        nodeType = jsonObject.get(key).ToString();
                    }
                    else if (name.Equals("jcr:isCheckedOut"))
                    {
                        if (jsonObject.get(key).ToString().Equals("true"))
                        {
                            lockStatus = 1;
                        }
                    }
                    else if (name.Equals("jcr:lockOwner"))
                    {
                        strLockOwner = jsonObject.get(key).ToString();
                    }
                }
            }

            // get file owner and status
            string fileUser = CQConnectorUtil.EMPTYSTRING;
            string strCheckedOut = CQConnectorUtil.EMPTYSTRING;

            // With the custom package present, the server's owner/status for this node can
            // override the lock data read from JSON.
            if (CQIsCustomPackageInstalled(cmsSession))
            {
                // cms only
                string ownerStatus = MyHttpClient.GetOwnerAndFileStatus(cmsSession, parentNodePath);

                CQConnectorUtil.WriteStringToLog("{parseJson} ownerStatus " + ownerStatus);
                string[] values = Regex.Split(ownerStatus, CQConnectorUtil.OWNERSTATUSSEPARATOR);

                // The server values are used only when the split gives exactly two parts, neither
                // equals NULLSTRING and the owner is not empty. A FILELOCKEDSTRING status then
                // forces lockStatus to 1 and makes fileUser the lock owner.
                if (values != null &&
                    values.Length == 2 &&
                    !values[0].Equals(CQConnectorUtil.NULLSTRING) &&
                    !values[1].Equals(CQConnectorUtil.NULLSTRING) &&
                    !values[0].Equals(CQConnectorUtil.EMPTYSTRING) &&
                    values[0] != null &&
                    values[1] != null)
                {
                    fileUser = values[0];
                    strCheckedOut = values[1];

                    if (strCheckedOut.Equals(CQConnectorUtil.FILELOCKEDSTRING))
                    {
                        CQConnectorUtil.WriteStringToLog("{parseJson} ownerStatus file is checked out and owner is " + fileUser);
                        // override the checked out status as CQ can not detect 
                        // lock status if there is no write access
                        lockStatus = 1; // checked out
                        strLockOwner = fileUser;
                    }
                    CQConnectorUtil.WriteStringToLog("{parseJson} inside loop ownerStatus fileUser" + fileUser + " strCheckedOut " + strCheckedOut
                            + " values[0] " + values[0] + " values[1] " + values[1]);
                }

                // Regex.Split always returns at least one element, so values[0] is safe; the
                // length guard keeps a one-part reply from indexing past the end.
                CQConnectorUtil.WriteStringToLog("{parseJson} outside loop ownerStatus fileUser" + fileUser + " strCheckedOut " + strCheckedOut
                            + " values[0] " + values[0] + " values[1] " + (values.Length > 1 ? values[1] : null));
            }

            // set is checked out based on lock status
            // if current repository is CQ, then validate node type for lock info
            bool nodeIsCheckedOutByCurrentUser = CQConnectorUtil.FALSE;

            bool isDamAssetNode = IsNodeDamAsset(nodeType);

            // For DAM assets the lock owner alone decides: any owner means checked out, and no
            // owner means not checked out, even if jcr:isCheckedOut was "true". Other types keep
            // lockStatus and only add the current-user flag when the owner matches userId.
            if (isDamAssetNode)
            {
                if (strLockOwner != null)
                {
                    if (strLockOwner.Equals(userId))
                        nodeIsCheckedOutByCurrentUser = CQConnectorUtil.TRUE;
                    lockStatus = 1;
                }
                else
                {
                    lockStatus = 0;
                }
            }
            else
            {
                if (lockStatus == 1)
                {
                    if ((strLockOwner != null) && (strLockOwner.Equals(userId)))
                    {
                        nodeIsCheckedOutByCurrentUser = CQConnectorUtil.TRUE;
                    }
                }
            }

            // isFile can only be switched on here, so a true value passed in by the caller stays
            // true.
            if (IsValidFileNodeType(nodeType))
            {
                isFile = CQConnectorUtil.TRUE;
            }

            if (lockStatus == 1)
            {
                root.setAttribute("ischeckedout", "True");
            }
            else
            {
                root.setAttribute("ischeckedout", "False");
            }

            if (!isFile)
            {
                root.setAttribute("iscontainer", "True");
            }
            else
            {
                root.setAttribute("iscontainer", "False");
            }

            // The type is File for file nodes, Folder for the four listed folder types, and
            // General for everything else, including a null nodeType.
            if (isFile)
            {
                root.setAttribute("type", "File");
            }
            else if (nodeType != null &&
                (nodeType.Equals("rep:AuthorizableFolder") || nodeType.Equals(NT_FOLDER) ||
                nodeType.Equals(SLING_FOLDER) || nodeType.Equals(SLING_ORDERED_FOLDER)))
            {
                root.setAttribute("type", "Folder");
            }
            else
            {
                root.setAttribute("type", "General");
            }

            if (isFile)
            {
                // The file type is the text after the last dot of the node path, e.g.
                // "/content/dam/report.docx" gives "docx"; a path with no dot at all gives the
                // whole path.
                int ind = parentNodePath.LastIndexOf(".");
                string fileType = parentNodePath.Substring(ind + 1, parentNodePath.Length - ind - 1);

                root.setAttribute("filetype", fileType);
            }
            else
            {
                root.setAttribute("filetype", "General");
            }

            if (nodeIsCheckedOutByCurrentUser)
            {
                root.setAttribute("isCheckedOutByCurrentUser", "True");
            }
            else
            {
                root.setAttribute("isCheckedOutByCurrentUser", "False");
            }
            CQConnectorUtil.WriteStringToLog("{parseJson} isFile " + isFile + " isCheckedOutByCurrentUser  " + nodeIsCheckedOutByCurrentUser);

            // Show dependents menu item for files that are checked out by current user.
            if (isFile && (lockStatus == 1) && (nodeIsCheckedOutByCurrentUser == CQConnectorUtil.TRUE))
            {
                CQNode node = new CQNode(cmsSession, null, parentNodePath, userId);
                if (node.getFmDependents() != null && (node.getFmDependents().size() > 0))
                {
                    root.setAttribute("showDownloadDepMenu", "True");
                }
                else
                {
                    root.setAttribute("showDownloadDepMenu", "False");
                }
            }
            else
            {
                root.setAttribute("showDownloadDepMenu", "False");
            }

            // In DAM-only mode a node that fails isDamFolder returns false after all its
            // attributes are set, and the caller then leaves its element unattached.
            if (showDamFileOnly() && !isDamFolder(parentNodePath, nodeType, isFile))
            {
                // Watch End
                CQConnectorUtil.EndTime(watch,
                     new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
                return false;
            }
        }
        catch (DOMException domEx)
        {
            // Only DOMException is caught here; it is logged and the method still returns true.
            // Other exceptions propagate to the caller.
            CQConnectorUtil.WriteStringToLog(domEx.Message);
        }

        // Watch End
        CQConnectorUtil.EndTime(watch,
                     new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
        return true;
    }

    /// <summary>
    /// Walks one JSON array property. Object items are parsed with the same element as root and
    /// with nested false, so their object-valued keys become direct children of element and their
    /// properties overwrite element's attributes, with the last item winning. Of the scalar items,
    /// only MIX_VERSIONABLE inside "jcr:mixinTypes" has an effect. Any exception is logged and
    /// stops the walk at the failing item, and nothing is returned.
    /// </summary>
    private void getArray(string cmsSession, string propName, object value, org.w3c.dom.Element element,
        org.w3c.dom.Document document, string parentNodePath, string userId, string nodeType, bool isFile)
    {
        CQStopWatch watch = CQConnectorUtil.StartTime();

        try
        {
            JSONArray array = (JSONArray)(value);
            for (int i = 0; i < array.size(); i++)
            {
                if (array.get(i) is JSONObject)
                {
                    parseJson(cmsSession, ((JSONObject)(array.get(i))), element, document, parentNodePath, userId, nodeType, isFile, false);
                }
                else
                {
                    string item = array.get(i).ToString();
                    if ((propName.Equals("jcr:mixinTypes")) &&
                        item.Equals(MIX_VERSIONABLE))
                    {
                        element.setAttribute("version", "Latest");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex);
        }

        // Watch End
        CQConnectorUtil.EndTime(watch,
                     new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
    }

    // This method will find the node that needs to be added after
    // if need to be added after, else return null
    private org.w3c.dom.Element findNodeToInsertBefore(org.w3c.dom.Element root, string name)
    {
        // With sorting off this always returns null, so children are appended in the order their
        // keys are visited.
        if (m_SortChildren)
        {
            try
            {
                // getElementsByTagName searches all descendants; only direct children of root can
                // be the insertion point, so nested node elements are passed over.
                org.w3c.dom.NodeList lst = root.getElementsByTagName("node");
                // Returns the first direct child whose name sorts after the new name, ignoring
                // case. For example, with children "Alpha" and "delta", inserting "Charlie"
                // returns "delta" and the new node goes before it. The order stays sorted only
                // while every insertion goes through this method.
                for (int i = 0; i < lst.getLength(); i++)
                {
                    org.w3c.dom.Element elem = (org.w3c.dom.Element)lst.item(i);

                    string childName = elem.getAttributes().getNamedItem("name").getNodeValue();
                    if (elem.getParentNode() == root && string.Compare(childName, name, StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        return elem;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure, such as an element with no name attribute, the exception is logged
                // and null is returned, so the node is appended at the end.
                CQConnectorUtil.WriteStackToLog(ex);
            }
        }
        return null;
    }

    /// <summary>
    /// Asks the server only on the first call for a session, then stores the answer as a java
    /// Boolean in the shared static map. Later calls return the cached value, so a package
    /// installed or removed after that is not seen for the same session.
    /// </summary>
    public static bool CQIsCustomPackageInstalled(string cmsSession)
    {
        HashMap sessionCustomPackageInstalled = CQConnectorUtil.m_sessionCustomPackageInstalledMap;

        if (sessionCustomPackageInstalled.containsKey(cmsSession))
        {
            return ((java.lang.Boolean)sessionCustomPackageInstalled.get(cmsSession)).booleanValue();
        }

        bool customPackageInstalled = MyHttpClient.IsCustomPackageInstalled(cmsSession);

        sessionCustomPackageInstalled.put(cmsSession, java.lang.Boolean.valueOf(customPackageInstalled));

        return customPackageInstalled;
    }

    /// <summary>
    /// True only in a CQ repository and only when nodeType equals DAM_ASSET; a null type, or any
    /// other repository, gives false.
    /// </summary>
    public static bool IsNodeDamAsset(string nodeType)
    {
        try
        {

            if (CQConnectorInterface.m_RepositoryIsCQ &&
                nodeType != null &&
                CQConnectorInterface.DAM_ASSET.Equals(nodeType))
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(ex));
        }

        return false;
    }

    /// <summary>
    /// In a CQ repository both NT_FILE and DAM_ASSET count as files; elsewhere only NT_FILE does,
    /// and a null type is never a file.
    /// </summary>
    private bool IsValidFileNodeType(string nodeType)
    {
        try
        {
            if (CQConnectorInterface.m_RepositoryIsCQ && nodeType != null)
            {
                if (CQConnectorInterface.NT_FILE.Equals(nodeType) ||
                    CQConnectorInterface.DAM_ASSET.Equals(nodeType))
                {
                    return true;
                }
            }
            else if (nodeType != null && CQConnectorInterface.NT_FILE.Equals(nodeType))
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(ex));
        }

        return false;
    }

    /// <summary>
    /// Reads the static m_ShowDamFilesOnly flag, which is shared by every instance.
    /// </summary>
    private bool showDamFileOnly()
    {
        return CQConnectorInterface.m_ShowDamFilesOnly;
    }
}
