/*
 * Queries the repository for checked-out nodes under a folder, lists checked-out files as XML,
 * reads version-label data, queues property values, parses lock-token strings and unlocks nodes.
 * folderHasLockedNodes builds a query string, runs it through executeQuery and passes the response
 * to checkSearchResultHasCheckedOutNodes. getCheckoutFiles walks a node tree recursively and
 * appends one element per checked-out file under the supplied root. queueLockingMixins and
 * setFMDependentProperty write into the shared static m_propertyMap, keyed by a node path plus a
 * property name. Messages and missing-file entries are forwarded to the shared m_executor.
 */
using java.lang;
using java.util;
using java.io;
using java.net;
using org.json.simple;
using org.json.simple.parser;
using org.apache.http;
using org.apache.http.message;
using org.w3c.dom;
namespace com.adobe.eacp.connectors.cqconnector;


 public partial class CQConnectorInterface
    {
        /// <summary>
        /// Returns true only when the query response, checked by
        /// checkSearchResultHasCheckedOutNodes, reports checked-out nodes. It returns false when a
        /// file's parent folder does not exist, when the response is empty, or after any exception,
        /// which is logged and stored as the error message.
        /// </summary>
        public virtual bool folderHasLockedNodes(string cmsSession, CQNode cqNode)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                string userID = MyHttpClient.GetUserID(cmsSession);

                string localPath = cqNode.getPath();

                // For a file node the search runs on its folder, so a lock on any sibling file
                // also counts.
                if (IsValidFileNodeType(cqNode.getNodeType()))
                {
                    CQConnectorUtil.WriteStringToLog("{ShowResult} Get Parent", localPath);
                    // The parent path is the text before the last "/", so "/content/dam/a/b.xml"
                    // gives "/content/dam/a". A path with no "/" makes Substring throw, and the
                    // catch below turns that into false.
                    CQNode parent = new CQNode(cmsSession, null, localPath.Substring(0, localPath.LastIndexOf("/")), userID);
                    if (parent.exists())
                        cqNode = parent;
                    else
                        return false;
                    CQConnectorUtil.WriteStringToLog("{ShowResult} Get Parent", localPath, true);
                }

                // The query parameters are joined with "&". The path is escaped, so a path that
                // contains "&" or "=" stays one value.
                builder.append("p.hitwriter=full&");

                CQConnectorUtil.WriteStringToLog("{ShowResult} Node allows DAM", localPath);
                // For a DAM asset folder the hits are narrowed to main assets of type dam:Asset.
                if (cqNode.isDamAsset())
                {
                    builder.append("mainasset=true&");
                    builder.append("type=dam:Asset&");
                }
                CQConnectorUtil.WriteStringToLog("{ShowResult} Node allows DAM", localPath, true);

                builder.append("orderby=path&");
                // Any "+" in the encoded path is rewritten as %20, so a space encoded as "+"
                // reaches the server as %20.
                builder.append("path=" + URIUtils.urlEncode(cqNode.getPath()).Replace("+", "%20") + "&");
                // A limit of -1 with offset 0 asks for every hit in a single page, so no paging
                // loop is needed.
                builder.append("p.limit=-1&");
                builder.append("p.offset=0");

                CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query", localPath);
                string response = executeQuery(cmsSession, builder);
                CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query", localPath, true);
                if (response.Length != 0)
                {
                    return checkSearchResultHasCheckedOutNodes(cmsSession, response);
                }
            }// End of try
            catch (System.Exception ex)
            {
                // By this point cqNode may already be the parent folder, so the logged path can
                // differ from the path the caller passed.
                CQConnectorUtil.WriteStackToLog(ex, cqNode.getPath());
                SetErrorMessage(Throwable.instancehelper_getMessage(ex));
            }
            return false;
        }//End of method folderHasLockedNodes()


        /// <summary>
        /// Reads the whole file as UTF-8 text. It returns null on any failure, after logging the
        /// stack trace.
        /// </summary>
        private string readJsonFile(string fileName)
        {
            try
            {
                FileInputStream inputStream = new FileInputStream(fileName);
                var reader = new InputStreamReader(inputStream, "UTF-8");
                var writer = new StringWriter();
                org.apache.commons.io.IOUtils.copy(reader, writer);
                inputStream.close();
                return writer.toString();
            }
            catch (System.Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(getStackTrace(ex));
                return null;
            }
        }

        /// <summary>
        /// Parses a saved search result that has a "total" count and a "hits" array. It returns the
        /// first hit whose jcr:path exists as a node for the session's user. It returns null when
        /// total is zero or less, when no hit exists, or when reading or parsing fails. The
        /// stopwatch is ended on each of these exits so the timing is logged.
        /// </summary>
        private CQNode matchVersionHistoryNode(string cmsSession, string jsonName)
        {

            CQStopWatch stopWatch = CQConnectorUtil.StartTime();
             
            try
            {
                
                JSONParser parser = new JSONParser();
                string jsonText = readJsonFile(jsonName);
                JSONObject jobj = (JSONObject)parser.parse(jsonText);
                // json-simple returns integer values as Long, so the cast holds for a numeric
                // "total".
                long Total = ((Long)jobj.get("total")).longValue();
                if (Total <= 0)
                {
                    CQConnectorUtil.EndTime(stopWatch, new Exception().getStackTrace()[0].getMethodName());
                    return null;
                }
                string userName = MyHttpClient.GetUserID(cmsSession);
                JSONArray list = (JSONArray)jobj.get("hits");
                foreach (object _object in list)
                {
                    
                    JSONObject obj = (JSONObject)_object;
                    string path = (string)obj.get("jcr:path");

                    CQNode versionNode = new CQNode(cmsSession, null, path, userName);
                    if (versionNode.exists())
                    {
                        CQConnectorUtil.EndTime(stopWatch, new Exception().getStackTrace()[0].getMethodName());
                        return versionNode;
                    }
                }
            }
            catch (System.Exception e) {
                CQConnectorUtil.WriteStackToLog(e);
            }
            CQConnectorUtil.EndTime(stopWatch, new Exception().getStackTrace()[0].getMethodName());
           
            return null;
        }

        /// <summary>
        /// Fetches the jcr:versionLabels content of a version history node and splits it as text
        /// rather than with the JSON parser. Each result pair holds a label as its name and a
        /// version node name as its value. It returns null for a null or empty response, or after
        /// an exception.
        /// </summary>
        private List getAllVersionLabels(string cmsSession, CQNode versionHistoryNode)
        {
            CQStopWatch stopWatch = CQConnectorUtil.StartTime();
            CQConnectorUtil.WriteStringToLog("{getAllVersionLabels} versionHistoryNode " + versionHistoryNode.getPath());
            try
            {
                /* Get jcr:versionLabels.json Content */
                string versionLabelsStr = MyHttpClient.GetNodeVersionLabels(cmsSession, versionHistoryNode.getPath() + "/" + JCR_VERSION_LABELS); //jcr:versionLabels.json

                if (string.ReferenceEquals(versionLabelsStr, null) || versionLabelsStr.Length == 0)
                {
                    CQConnectorUtil.EndTime(stopWatch, new Exception().getStackTrace()[0].getMethodName());
                    return null;
                }

                /* Delete the brace "{  }" of versionLabelsStr */
                versionLabelsStr = versionLabelsStr.Replace('{', ' ').Replace('}', ' ').Trim();

                bool versionLabelsStrIsEmpty = string.ReferenceEquals(versionLabelsStr, null) || versionLabelsStr.Length == 0;

                /* Split each version-node named "1.0,1.1,1.2,...1.n" */
                string[] versionNodesArr = versionLabelsStrIsEmpty ? null : versionLabelsStr.Split(new string[] { "\",\"" }, System.StringSplitOptions.None);

                if (versionNodesArr.Length < 0)
                {
                    CQConnectorUtil.EndTime(stopWatch, new Exception().getStackTrace()[0].getMethodName());
                    return null;
                }
               List versionLabels = new ArrayList();

                foreach (string s in versionNodesArr)
                {
                    
                    string[] summaryArr = s.Split(new string[] { "\":\"" }, System.StringSplitOptions.None);
                    bool summaryArrLen = summaryArr.Length < 0;
                    if (summaryArrLen)
                    {
                        /* Ignore */
                    }
                    else
                    {
                        // Quotes become spaces and only the ends are trimmed, so a quote inside a
                        // value is left as an inner space.
                        summaryArr[0] = summaryArr[0].Replace('"', ' ').Trim();
                        summaryArr[1] = summaryArr[1].Replace('"', ' ').Trim();

                        versionLabels.add(new BasicNameValuePair(summaryArr[0], summaryArr[1]));
                    }
                }
                CQConnectorUtil.EndTime(stopWatch, new Exception().getStackTrace()[0].getMethodName());
                return versionLabels;
            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e);
                CQConnectorUtil.EndTime(stopWatch, new Exception().getStackTrace()[0].getMethodName());
            }
            return null;
        }

        /// <summary>
        /// Joins, with commas, every label whose version node equals versionNode. With the pairs
        /// (v1,1.0), (v2,1.1) and (rel,1.0), the input "1.0" gives "v1,rel". It returns an empty
        /// string when nothing matches.
        /// </summary>
        private string getVersionLabels(List versionLabels,string versionNode)
        {
            CQStopWatch stopWatch = CQConnectorUtil.StartTime();
            StringBuilder sb = new StringBuilder();
            foreach (NameValuePair nameValuePair in versionLabels)
            {//version label, version node

                if (nameValuePair.getValue().Equals(versionNode))
                {
                    sb.append(nameValuePair.getName() + ",");
                }
            }
            if (sb.length() > 0)
            {
                CQConnectorUtil.EndTime(stopWatch, new Exception().getStackTrace()[0].getMethodName());
                // Removes the trailing comma left by the loop.
                return sb.deleteCharAt(sb.lastIndexOf(",")).toString();
            }
            CQConnectorUtil.EndTime(stopWatch, new Exception().getStackTrace()[0].getMethodName());
            return sb.toString();
        }

        private void ClearCyclicDependancyMapDep()
        {
            m_nodePathMapCheckCylicDependancyDep.clear();
        }

        /// <summary>
        /// Depth-first walk that adds a "node" element under root for each checked-out node of a
        /// valid file type. It returns before visiting children when it reaches a jcr:content node,
        /// so those subtrees are skipped entirely. Each recursive call has its own catch, so a
        /// failure on one node is logged and only that node's subtree is lost.
        /// </summary>
        private void getCheckoutFiles(string cmsSession, CQNode node, Document document, Element root)
        {
            try
            {
                Element element = null;
                if (node == null)
                {
                    return;
                }
                string path = node.getPath();

                CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Name", path);
                string name = path.Substring(path.LastIndexOf('/') + 1);
                CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Name", path, true);
                if (name.Equals(CQConnectorInterface.JCR_CONTENT))
                {
                    return;
                }
                if (node.isCheckedOut() && IsValidFileNodeType(node.getNodeType()))
                {
                    element = document.createElement("node");
                    element.setAttribute("name", name);
                    element.setAttribute("serverpath", path);


                    if (node.isVersionable())
                    {
                        CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Base Version", path);
                        // Versionable nodes are labelled "latest" instead of a version number, and
                        // other nodes get an empty version.
                        element.setAttribute("version", "latest");
                        CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Base Version", path, true);
                    }
                    else
                    {
                        element.setAttribute("version", "");
                    }

                    CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Node Property jcr:created", path);
                    element.setAttribute("createdon", node.getCreated());
                    CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Node Property jcr:created", path, true);


                    if (node.isCheckedOut())
                    {
                        element.setAttribute("ischeckedout", "True");
                    }
                    else
                    {
                        element.setAttribute("ischeckedout", "False");
                    }
                    // The file type is the text after the last dot: "a.b.xml" gives "xml". A name
                    // with no dot gives -1 here, so the whole name is used.
                    int lastdot = name.LastIndexOf(".");
                    string type = name.Substring(lastdot + 1);
                    element.setAttribute("filetype", type);
                    if (node.isCheckedOutByCurrentUser())
                    {
                        element.setAttribute("isCheckedOutByCurrentUser", "True");
                    }
                    else
                    {
                        element.setAttribute("isCheckedOutByCurrentUser", "False");
                    }
                    element.setAttribute("isLatestVersion", "True");
                    root.appendChild(element);
                }
                CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Child Nodes", path);
                List childNodeNames = node.getChildren();
                CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Child Nodes", path, true);
                foreach (string childNodeName in childNodeNames)
                {
                    // Each child is built with the parent's user ID, so the whole walk runs as one
                    // user.
                    CQNode childNode = new CQNode(cmsSession, null, node.getPath() + "/" + childNodeName, node.getUserID());

                    getCheckoutFiles(cmsSession, childNode, document, root);
                }

            }//End of try
            catch (System.Exception ex)
            {
               
                CQConnectorUtil.WriteStackToLog(ex, node.getPath());
            }
        }//End of method getCheckoutFiles

        private static bool checkPermission(string session, string nodePath, string action)
        {
            return true;
        }

        /// <summary>
        /// Converts a file URI to a canonical local path before recording it. If building the URI
        /// or the path throws, the raw string is recorded instead and an exception line is logged.
        /// Each entry is given a trailing newline.
        /// </summary>
        public static void AddToMissingFile(string file, string nodeLocalPath)
        {
            CQConnectorUtil.WriteStringToLog("  {AddToMissingFile}", nodeLocalPath);
            try
            {
                File realFile = new File(new URI(file));
                m_executor.AddToMissingFileList(realFile.getCanonicalPath() + "\n", nodeLocalPath);
                return;

            }
            catch (System.Exception)
            {
            }
            CQConnectorUtil.WriteStringToLog(" EXCEPTION {AddToMissingFile}", nodeLocalPath);
            m_executor.AddToMissingFileList(file + "\n", nodeLocalPath);
        }

        /// <summary>
        /// Stores the versionable and lockable mixin names under "&lt;nodePath&gt;/jcr:mixinTypes"
        /// in the shared property map. put replaces any list already stored for that key.
        /// </summary>
        private static void queueLockingMixins(string session, string nodePath)
        {
          
           ArrayList tempList = new ArrayList();
           tempList.add(MIX_VERSIONABLE);
            tempList.add(MIX_LOCKABLE);
            
            CQConnectorUtil.WriteStringToLog("queueLockingMixins :: " + nodePath + " " + CQConnectorUtil.ArrayListToString(tempList));
            m_propertyMap.put(nodePath + "/jcr:mixinTypes", tempList);
          
        }

        /// <summary>
        /// Appends each dependency to the list stored at
        /// "&lt;newNodesPath&gt;/&lt;JCR_CONTENT&gt;/&lt;FM_DEPENDENTS&gt;", creating the list on
        /// first use. Repeated calls add to the same list and keep duplicates. Nothing is added
        /// unless the node exists.
        /// </summary>
        private static void setFMDependentProperty(string session, CQNode node, string newNodesPath, string[] dependency, bool isNodeDamAsset)
        {
            try
            {
                CQConnectorUtil.WriteStringToLog("setFMDependentProperty  node" + node.getPath() + " newNodesPath " + newNodesPath + " dependency" + dependency);

                if (node != null && node.exists())
                {
                    string key = newNodesPath + "/" + JCR_CONTENT + "/" + FM_DEPENDENTS;
                    CQConnectorUtil.WriteStringToLog("{setFMDependentProperty}  key " + key);
                    if (dependency != null && dependency.Length > 0)
                    {
                        for (int i = 0; i < dependency.Length; i++)
                        {
                            if (!m_propertyMap.containsKey(key))
                            {
                                m_propertyMap.put(key, new ArrayList());
                            }
                            ArrayList fmDependentList = (ArrayList)m_propertyMap.get(key);
                            fmDependentList.add(dependency[i]);
                            CQConnectorUtil.WriteStringToLog("{setFMDependentProperty}  list " + CQConnectorUtil.ArrayListToString(fmDependentList));
                        }
                    }
                }
                else
                {
                    return;
                }
            }
            catch (System.Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(getStackTrace(ex));
            }
        }

        /// <summary>
        /// Writes the exception's printStackTrace output into a string, so it can go to the text
        /// log.
        /// </summary>
        public static string getStackTrace(System.Exception t)
        {
            StringWriter sw = new StringWriter();
            Throwable.instancehelper_printStackTrace(t, new PrintWriter(sw));
            return sw.toString();
        }

        private static void dumpNodeMap()
        {
       
        }

        private static void nodeInternalError(string nodeLocalPath)
        {
            m_executor.InternalError(nodeLocalPath);
        }

        public static void SetErrorMessage(string errMsg, string nodeLocalPath)
        {
            m_executor.AddTaskMessage(errMsg, nodeLocalPath);
        }

        /// <summary>
        /// Entries have the form "path::token" or "path::token::time", and the first entry whose
        /// path matches is used. The result is the text between the first and the last "::":
        /// "/a/b::tok1::1700" gives "tok1", and "/a/b::tok1" also gives "tok1". It returns null for
        /// a null list or when no path matches.
        /// </summary>
        private static string getTokenInfoFromList(string cmsSession, string nodePath, List tockenInfos)
        {

            if (tockenInfos == null)
            {
                return null;
            }

            for (int i = 0; i < tockenInfos.size(); i++)
            {
                string tokenInfo = (string)tockenInfos.get(i);
                int indx = tokenInfo.IndexOf("::");
                string _path = tokenInfo.Substring(0, indx);
                if (_path.Equals(nodePath))
                {
                    tokenInfo = tokenInfo.Substring(indx + 2);
                    int _indx = tokenInfo.LastIndexOf("::");
                    if (_indx != -1)
                    {
                        return tokenInfo.Substring(0, _indx);
                    }
                    else
                    {
                        return tokenInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same entry format as getTokenInfoFromList but returns the text after the last
        /// "::" as a base-10 long. "/a/b::tok1::1700" gives 1700, while "/a/b::tok1", a null list
        /// or no matching path gives 0.
        /// </summary>
        private long getCreationTimeInfo(string cmsSession, string nodePath, List tockenInfos)
        {
           if (tockenInfos == null) {
               return 0;
            }
     
              for (int i = 0; i < tockenInfos.size(); i++) {
                 string tokenInfo = (string)tockenInfos.get(i);
                  int indx = tokenInfo.IndexOf("::");
                 string _path = tokenInfo.Substring(0, indx);
                  if (_path.Equals(nodePath)) {
                       tokenInfo = tokenInfo.Substring(indx + 2);
                       int _indx = tokenInfo.LastIndexOf("::");
                       if (_indx != -1) {
                            return Long.parseLong(tokenInfo.Substring(_indx + 2), 10);
                       } else {                  
                        return 0;
                       }
                 }
         }
         
      return 0;
        }

        /// <summary>
        /// When tokens are required, a null or empty token returns false at once, without
        /// contacting the server. Otherwise the outcome comes from MyHttpClient.UnlockNode and is
        /// logged as success or failure for the node path.
        /// </summary>
        private static bool unlockNode(string cmsSession, string nodePath, string lockToken, bool ignoreLockTokens)
        {
            CQConnectorUtil.WriteStringToLog("  {unlockNode} nodePath lockToken" + nodePath + lockToken);
            if (!ignoreLockTokens)
            {
                if (string.ReferenceEquals(lockToken, null) || lockToken.Length == 0)
                {
                    return false;
                }
                CQConnectorUtil.WriteStringToLog("Unlocking using token: " + lockToken, nodePath);
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("Unlocking without using token", nodePath);
            }

            // With ignoreLockTokens set, lockToken is passed through as given, which may be null or
            // empty, and the flag tells the client to unlock without it.
            bool success = MyHttpClient.UnlockNode(cmsSession, nodePath, lockToken, ignoreLockTokens);

            if (success)
            {
                CQConnectorUtil.WriteStringToLog("Unlocking Success", nodePath);
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("Unlocking Failure", nodePath);
            }

            return success;
        }
    }//End of class CQConnectorInterface
