/*
 * Builds reports about a single repository node: its version list, its dependents, the checked-out
 * files beneath it, full-text search hits, DAM metadata and raw properties. The version,
 * dependents and checkout reports each build a DOM document with a "root" element. They write it
 * as indented UTF-8 XML to a file under the TEMP directory and return that file's path. The report
 * methods that catch exceptions log the stack, record the message through SetErrorMessage and
 * return null, so callers see failure as null plus a stored error. Metadata, properties and search
 * results come back as strings from MyHttpClient or createSearchResult instead of a file.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

using org.apache.commons.io;

namespace com.adobe.eacp.connectors.cqconnector;


public partial class CQConnectorInterface
{
    /// <summary>
    /// Lists the live node and each stored version of it as "node" elements and returns the path of
    /// the written XML file. It returns null when the node does not exist or any step throws. The
    /// first element describes the live node with version "latest"; the version elements follow in
    /// the order the version history node yields its children.
    /// </summary>
    public virtual String CRXNodeShowVersion(String cmsSession, String nodePath)
    {
        ClearOperationState();
        java.io.File xmlFile = null;
        String userid = null;
        try
        {
            // The user id is resolved once and reused for every CQNode created in this method,
            // including the nodes visited while climbing to the version history.
            userid = MyHttpClient.GetUserID(cmsSession);
            CQNode cqNode = new CQNode(cmsSession, null, nodePath, userid);
            if (!cqNode.exists())
            {
                return null;
            }

            javax.xml.parsers.DocumentBuilderFactory dbFactory = javax.xml.parsers.DocumentBuilderFactory.newInstance();
            javax.xml.parsers.DocumentBuilder dBuilder = dbFactory.newDocumentBuilder();
            org.w3c.dom.Document doc = dBuilder.newDocument();

            org.w3c.dom.Element rootElement = doc.createElement("root");
            org.w3c.dom.Element nodeElement = null;
            doc.appendChild(rootElement);

            // Each step is logged twice with the same message, once before the call and once with
            // a true flag after it, so the log brackets the call.
            CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Name", nodePath);
            String name = cqNode.getName();
            CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Name", nodePath, true);

            CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Path", nodePath);
            String path = cqNode.getPath();
            CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Path", nodePath, true);
            
            // The extension is everything after the last dot: for "guide.dita" LastIndexOf gives 5
            // and Length is 10, so Substring(6, 4) yields "dita". A name with no dot gives
            // LastIndexOf -1 and Substring(0, Length), which is the whole name.
            String fileType = name.Substring(name.LastIndexOf(".") + 1, name.Length - name.LastIndexOf(".") - 1); // extension
            String baseVersion = cqNode.getBaseVersion();

            // latest node
            nodeElement = doc.createElement("node");
            nodeElement.setAttribute("isLatestVersion", "True");
            nodeElement.setAttribute("serverpath", path);
            nodeElement.setAttribute("name", name);
            // ischeckedout and isCheckedOutByCurrentUser are always written, as the strings "True"
            // or "False", so every node element carries both attributes.
            if (cqNode.isCheckedOut())
            {
                nodeElement.setAttribute("ischeckedout", "True");
            }
            else
            {
                nodeElement.setAttribute("ischeckedout", "False");
            }

            nodeElement.setAttribute("version", "latest");
            nodeElement.setAttribute("filetype", fileType);
            if (cqNode.isCheckedOutByCurrentUser())
            {
                nodeElement.setAttribute("isCheckedOutByCurrentUser", "True");
            }
            else
            {
                nodeElement.setAttribute("isCheckedOutByCurrentUser", "False");
            }
            rootElement.appendChild(nodeElement);

            //// version storage node
            String repNodePath = MyHttpClient.GetAnyVersionNodePath(cmsSession, nodePath);
            //// get ALL version label nodes; version labels.
            java.util.List labelNodes = null;

            // With the custom package installed, version labels come from MyHttpClient here.
            // Otherwise they are read from the version history node further down, and only once
            // that node has been found with children.
            if (CQIsCustomPackageInstalled(cmsSession))
                labelNodes = MyHttpClient.GetAnyVersionCommentsNodePath(cmsSession, nodePath);

            // When repNodePath is null, no version elements are written and the report holds only
            // the live node.
            if (repNodePath != null)
            {
                CQNode repositoryNode = new CQNode(cmsSession, null, repNodePath, userid);
                // Walks upward one path segment per pass until it reaches a node whose type is
                // NT_VERSIONHISTORY; for example, "/a/b/c" becomes "/a/b". The loop also stops at
                // a node that does not exist, and the existence check on the next step then skips
                // the version list.
                while (repositoryNode.exists() && !(repositoryNode.getNodeType().Equals(NT_VERSIONHISTORY)))
                {
                    repositoryNode = new CQNode(cmsSession, null, repositoryNode.getPath().Substring(0, repositoryNode.getPath().LastIndexOf("/")), userid);
                }

                CQNode rootRepositoryNode = repositoryNode;
                if (rootRepositoryNode.exists() && !(rootRepositoryNode.getChildren().isEmpty()))
                {
                    if (!CQIsCustomPackageInstalled(cmsSession))
                    {
                        labelNodes = getAllVersionLabels(cmsSession, rootRepositoryNode);
                    }


                    //// iterator for file rendition that are present
                    java.util.Iterator renNodeEnum = rootRepositoryNode.getChildren().iterator();
                    while (renNodeEnum.hasNext())
                    {
                        String childNodeName = (String)renNodeEnum.next();
                        // Children named JCR_VERSION_LABELS or JCR_VERSION_ROOT are passed over.
                        // Every other child becomes a version element, with the child's name as
                        // its "version" attribute.
                        if (!(childNodeName.Equals(JCR_VERSION_LABELS)) && !(childNodeName.Equals(JCR_VERSION_ROOT)))
                        {
                            CQNode childNode = new CQNode(cmsSession, null, rootRepositoryNode.getPath() + "/" + childNodeName, userid);
                            
                            nodeElement = doc.createElement("node");
                            nodeElement.setAttribute("isLatestVersion", "False");
                            // serverpath and name repeat the live node's values, so each version
                            // element carries the same path and name as the latest one.
                            nodeElement.setAttribute("serverpath", path);
                            nodeElement.setAttribute("name", name);
                            nodeElement.setAttribute("version", childNodeName);
                            
                            CQConnectorUtil.WriteStringToLog("{ShowVersion} Version Node Property jcr:created", nodePath);
                            nodeElement.setAttribute("createdon", childNode.getCreated());
                            CQConnectorUtil.WriteStringToLog("{ShowVersion} Version Node Property jcr:created", nodePath, true);
                            
                            // The checkout attributes of a version element are read from the live
                            // node cqNode, not from childNode, so every element in the report
                            // shares the same checkout values.
                            if (cqNode.isCheckedOut())
                            {
                                nodeElement.setAttribute("ischeckedout", "True");
                            }
                            else
                            {
                                nodeElement.setAttribute("ischeckedout", "False");
                            }

                            // The labels for this version are found by matching the child node's
                            // UUID against the label list gathered above.
                            nodeElement.setAttribute("versionlabel", getVersionLabels(labelNodes, childNode.getUUID()));
                            nodeElement.setAttribute("filetype", fileType);
                            //set if version is checked out by user 

                            CQConnectorUtil.WriteStringToLog("{ShowVersion} Version Node Is CheckedOut By Current User", nodePath);
                            if (cqNode.isCheckedOutByCurrentUser())
                            {
                                nodeElement.setAttribute("isCheckedOutByCurrentUser", "True");
                            }
                            else
                            {
                                nodeElement.setAttribute("isCheckedOutByCurrentUser", "False");
                            }
                            CQConnectorUtil.WriteStringToLog("{ShowVersion} Version Node Is CheckedOut By Current User", nodePath, true);


                            rootElement.appendChild(nodeElement);
                        }
                    }
                }
            }

            javax.xml.transform.TransformerFactory transformerFactory = javax.xml.transform.TransformerFactory.newInstance();
            javax.xml.transform.Transformer transformer = transformerFactory.newTransformer();

            // The output is UTF-8 with an XML declaration and two-space indentation. The indent
            // amount is set under both the xalan and the xslt property names.
            transformer.setOutputProperty("encoding", "utf-8");
            transformer.setOutputProperty("omit-xml-declaration", "no");
            transformer.setOutputProperty("indent","yes");
            transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount","2");
            transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount","2");
    
            javax.xml.transform.dom.DOMSource source = new javax.xml.transform.dom.DOMSource(doc);

            // The file goes to the directory named by the TEMP environment variable, under a name
            // from generateUniqueXmlFileName. The caller receives its path, and nothing in this
            // method deletes the file.
            xmlFile = new java.io.File(generateUniqueXmlFileName(Environment.GetEnvironmentVariable("TEMP")));
            javax.xml.transform.stream.StreamResult result = new javax.xml.transform.stream.StreamResult(xmlFile);
            transformer.transform(source, result);
            
            return xmlFile.ToString();
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, nodePath);
            SetErrorMessage(ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Decides whether a file has dependents and returns them together with the answer: key holds
    /// the flag and value holds the list. Without the custom package, or when the extension is not
    /// in TraverserExtension, the result is an empty list with false and no dependents are fetched.
    /// </summary>
    public static CustomPair CheckandGetFMDependants(String cmsSession, String parentNodePath)
    {
        CQStopWatch stopWatch = CQConnectorUtil.StartTime();
        java.util.List outlist = new java.util.ArrayList();
        bool dependentsExist = false;


        if (CQIsCustomPackageInstalled(cmsSession))
        {
            // The extension is lowercased before the lookup, so "Guide.DITAMAP" is checked as
            // "ditamap".
            string extension = FilenameUtils.getExtension(parentNodePath).ToLower();
            bool extMatch = CQConnectorUtil.TraverserExtension.contains(extension);
     
            // This setting chooses between GetAllDependantsByBFSLevel1 and GetAllDependantsByBFS;
            // both branches then apply the same size rule to the returned list.
            if (CQConnectorUtil.GetResolveOneLevelDepOnOrOf())
            {


                if (extMatch)
                {
                    outlist = MyHttpClient.GetAllDependantsByBFSLevel1(cmsSession, parentNodePath);
                    // A list with zero entries or exactly one entry gives false; only two or more
                    // entries set the flag, so a list of 3 gives true. The list itself is returned
                    // either way, so a single entry still reaches the caller.
                    if (outlist.size() <= 0)
                    {

                        dependentsExist = false;
                    }
                    else
                    {

                        if (outlist.size() == 1)
                        {
                            dependentsExist = false;
                        }
                        else
                        {
                            dependentsExist = true;
                        }
                    }
                }
                else
                {
                    dependentsExist = false;
                }
            }
            else
            {
                if (extMatch)
                {
                    outlist = MyHttpClient.GetAllDependantsByBFS(cmsSession, parentNodePath);
                    if (outlist.size() <= 0)
                    {

                        dependentsExist = false;
                    }
                    else
                    {

                        if (outlist.size() == 1)
                        {
                            dependentsExist = false;
                        }
                        else
                        {
                            dependentsExist = true;
                        }
                    }
                }
                else
                {
                    dependentsExist = false;
                }
            }
        }
 

        CustomPair pair = new CustomPair();
        pair.value = outlist;
        pair.key = dependentsExist;
        // The elapsed time is recorded under the method's own name, taken by reflection.
        CQConnectorUtil.EndTime(stopWatch, System.Reflection.MethodBase.GetCurrentMethod().Name);
        return pair;
    }

    /// <summary>
    /// Writes an XML report of the dependents of nodePath and returns the file path, or null on any
    /// exception. allDependents is passed through to getDependencyData, which fills a set that is
    /// appended under the root once the walk has finished.
    /// </summary>
    public virtual String CRXNodeShowDependents(String cmsSession, String nodePath, Boolean allDependents)
    {
        CQStopWatch stopWatch = CQConnectorUtil.StartTime();
        CQConnectorUtil.WriteStringToLog("{CRXNodeShowDependents} nodePath "+ nodePath);

        ClearOperationState();
        java.io.File xmlFile = null;
        try
        {
            CQNode cqNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
            javax.xml.parsers.DocumentBuilderFactory dbFactory = javax.xml.parsers.DocumentBuilderFactory.newInstance();
            javax.xml.parsers.DocumentBuilder dBuilder = dbFactory.newDocumentBuilder();
            org.w3c.dom.Document doc = dBuilder.newDocument();

            org.w3c.dom.Element rootElement = doc.createElement("root");
            doc.appendChild(rootElement);

            CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Dependency Data", nodePath);
            // file level dependency of children of parent node are retrieved
            ConcurrentHashSet nodes = new ConcurrentHashSet();
            // initExecutor is paired with exitExecutor in the finally block below, so the executor
            // is shut down even when the walk throws.
            initExecutor();
            try
            {
                // The root node's path is passed to fileAlreadyProcessed before getDependencyData
                // runs, so it is recorded before any dependency is visited.
                fileAlreadyProcessed(cqNode.getPath());
                getDependencyData(cqNode, cmsSession, doc, allDependents, nodes);
            }
            finally
            {
                // The executor is shut down before the set is read, so iteration sees the finished
                // collection. The cyclic-dependency map is cleared afterwards so the next call
                // starts empty, also when the walk throws.
                exitExecutor();
                ClearCyclicDependancyMapDep();
            }

            // Each set entry is cast to a DOM Element and appended under the root. DOM appendChild
            // accepts only nodes owned by doc, which getDependencyData receives as a parameter.
            java.util.Iterator nodeIterator = nodes.iterator();
            while (nodeIterator.hasNext())
            {
                org.w3c.dom.Element nodeElement = (org.w3c.dom.Element)nodeIterator.next();
                rootElement.appendChild(nodeElement);
            }
            CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Dependency Data", nodePath, true);

            javax.xml.transform.TransformerFactory transformerFactory = javax.xml.transform.TransformerFactory.newInstance();
            javax.xml.transform.Transformer transformer = transformerFactory.newTransformer();

            transformer.setOutputProperty("encoding", "utf-8");
            transformer.setOutputProperty("omit-xml-declaration", "no");
            transformer.setOutputProperty("indent", "yes");
            transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
            transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");

            javax.xml.transform.dom.DOMSource source = new javax.xml.transform.dom.DOMSource(doc);


            xmlFile = new java.io.File(generateUniqueXmlFileName(Environment.GetEnvironmentVariable("TEMP")));
            javax.xml.transform.stream.StreamResult result = new javax.xml.transform.stream.StreamResult(xmlFile);
            transformer.transform(source, result);

            // The stopwatch is ended on the success path here and again after a caught exception,
            // so a call that fails inside the try block is still timed.
            CQConnectorUtil.EndTime(stopWatch, System.Reflection.MethodBase.GetCurrentMethod().Name);

            return xmlFile.ToString();
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex,nodePath);
            SetErrorMessage(ex.Message);
        }
            
        CQConnectorUtil.EndTime(stopWatch, System.Reflection.MethodBase.GetCurrentMethod().Name);
        return null;
    }

    /// <summary>
    /// Lists the checked-out files beneath nodePath in an XML file and returns its path. It returns
    /// null when the node does not exist or any step throws, and ends the stopwatch on each of
    /// those exits.
    /// </summary>
    public virtual String CRXNodeShowCheckout(String cmsSession, string nodePath)
    {
        CQStopWatch stopWatch = CQConnectorUtil.StartTime();
        CQConnectorUtil.WriteStringToLog("{CRXNodeShowCheckout} nodePath " + nodePath);
        ClearOperationState();
        java.io.File xmlFile = null;
        try
        {
            CQNode cqNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
            CQConnectorUtil.WriteStringToLog("{CRXNodeShowCheckout} cqRootNode "+ cqNode.getPath());

            if (!cqNode.exists())
            {
                CQConnectorUtil.EndTime(stopWatch, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return null;
            }

            javax.xml.parsers.DocumentBuilderFactory dbFactory = javax.xml.parsers.DocumentBuilderFactory.newInstance();
            javax.xml.parsers.DocumentBuilder dBuilder = dbFactory.newDocumentBuilder();
            org.w3c.dom.Document doc = dBuilder.newDocument();

            org.w3c.dom.Element rootElement = doc.createElement("root");
            doc.appendChild(rootElement);

            CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Checked Out Files", nodePath);
            // getCheckoutFiles receives both doc and rootElement and adds its entries under that
            // root before the document is serialized.
            getCheckoutFiles(cmsSession, cqNode, doc, rootElement);

            CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Checked Out Files", nodePath, true);
            javax.xml.transform.TransformerFactory transformerFactory = javax.xml.transform.TransformerFactory.newInstance();
            javax.xml.transform.Transformer transformer = transformerFactory.newTransformer();

            transformer.setOutputProperty("encoding", "utf-8");
            transformer.setOutputProperty("omit-xml-declaration", "no");
            transformer.setOutputProperty("indent", "yes");
            transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
            transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");

            javax.xml.transform.dom.DOMSource source = new javax.xml.transform.dom.DOMSource(doc);

            xmlFile = new java.io.File(generateUniqueXmlFileName(Environment.GetEnvironmentVariable("TEMP")));
            javax.xml.transform.stream.StreamResult result = new javax.xml.transform.stream.StreamResult(xmlFile);
            transformer.transform(source, result);
            CQConnectorUtil.WriteStringToLog("{CRXNodeShowCheckout} xmlFile " + xmlFile.ToString());
            CQConnectorUtil.EndTime(stopWatch, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return xmlFile.ToString();
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, nodePath);
            SetErrorMessage(ex.Message);
        }
        CQConnectorUtil.EndTime(stopWatch, System.Reflection.MethodBase.GetCurrentMethod().Name);
        return null;
    }

    /// <summary>
    /// Runs a full-text query under nodePath and returns the XML built by createSearchResult. It
    /// returns null when either argument is null, the start node is a file whose parent is missing,
    /// the query returns an empty string, or any step throws.
    /// </summary>
    public virtual String CRXNodeShowResult(String cmsSession, String nodePath, String searchString)
    {
        ClearOperationState();

        try
        {
            if (nodePath == null || searchString == null)
            {
                return null;
            }
            java.lang.StringBuilder predicates = new java.lang.StringBuilder();

            String userId = MyHttpClient.GetUserID(cmsSession);
            CQNode cqNode = new CQNode(cmsSession, null, nodePath, userId);
            // When the node is a valid file node, the search runs from its parent instead; for
            // example, "/content/dam/book/ch1.dita" becomes "/content/dam/book".
            if (IsValidFileNodeType(cqNode.getNodeType()))
            {
                CQConnectorUtil.WriteStringToLog("{ShowResult} Get Parent", nodePath);
                CQNode cqParentNode = new CQNode(cmsSession, null, nodePath.Substring(0, nodePath.LastIndexOf("/")), userId);
                if (cqParentNode.exists())
                {
                    cqNode = cqParentNode;
                }
                else
                {
                    return null;
                }

                CQConnectorUtil.WriteStringToLog("{ShowResult} Get Parent", nodePath, true);
            }
            // predicates becomes name=value pairs joined by "&", for example
            // "p.hitwriter=full&orderby=path&path=...&fulltext=...&p.limit=-1&p.offset=0". The two
            // DAM predicates go after p.hitwriter when the start node is a DAM asset.
            predicates.append("p.hitwriter=full&");
   
            CQConnectorUtil.WriteStringToLog("{ShowResult} Node allows DAM", nodePath);
            // if query begins at a content node of dam:asset, then append mainasset=true. This is needed to denote a full path(true) or relative path(false) of search path result in case of localized content search. current version search results only contain the file name.
            if (cqNode.isDamAsset())
            {
                predicates.append("mainasset=true&");//in case of localized content search results alone, this denotes full path of file
                predicates.append("type=dam:Asset&");//this is needed to prevent dependencies. of asset dependencies
            }
            CQConnectorUtil.WriteStringToLog("{ShowResult} Node allows DAM", nodePath, true);

            predicates.append("orderby=path&"); // arrange hits based on path in current version search results
            // The path and search text are escaped, so characters like "&" or "=" in them stay in
            // their values.
            predicates.append("path=" + URIUtils.urlEncode(cqNode.getPath()).Replace("+", "%20") + "&");
            // Every "+" in the encoded text is turned into "%20", so a space that the encoder
            // writes as a plus sign is sent as %20.
            predicates.append("fulltext=" + URIUtils.urlEncode(searchString).Replace("+", "%20") + "&");
            predicates.append("p.limit=-1&");//all results
            predicates.append("p.offset=0");//starts search at 0

            CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query", nodePath);
            String result = executeQuery(cmsSession, predicates);
            CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query", nodePath, true);

            // An empty response returns null without calling SetErrorMessage, so the error state
            // cleared at the start stays cleared.
            if (result.Length != 0)
            {
                CQConnectorUtil.WriteStringToLog("{ShowResult} Create search result", nodePath);
                String xmlString = createSearchResult(cmsSession, result);
                CQConnectorUtil.WriteStringToLog("{ShowResult} Create search result", nodePath, true);
                return xmlString;
            }
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, nodePath);
            SetErrorMessage(ex.Message);
        }
        return null;
    }

    // shows CRX node metadata
    public virtual String CRXNodeShowMetadata(String cmsSession, String nodePath)
    {
        // Returns a DAM asset's metadata as the string from GetMetaDataInfo, requested at nodePath
        // with CONTENT_METADATA_JSON appended. A missing node or a node that is not a DAM asset
        // gives null with no error message; an exception gives null with the message stored.
        CQStopWatch stopWatch = CQConnectorUtil.StartTime();
        CQConnectorUtil.WriteStringToLog("{CRXNodeShowMetadata} nodePath " + nodePath);
        ClearOperationState();
        try
        {

            CQNode cqNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
            if (cqNode.exists() && cqNode.isDamAsset())
            {
                CQConnectorUtil.WriteStringToLog("{ShowMetadata} Get Metadata Info", nodePath);
                var info = MyHttpClient.GetMetaDataInfo(cmsSession, nodePath + CONTENT_METADATA_JSON, MyHttpClient.METADATA_FILE_NAME);
                CQConnectorUtil.WriteStringToLog("{ShowMetadata} Get Metadata Info", nodePath, true);
                CQConnectorUtil.EndTime(stopWatch, System.Reflection.MethodBase.GetCurrentMethod().Name);
                return info;
            }
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, nodePath);
            SetErrorMessage(ex.Message);
        }
        CQConnectorUtil.EndTime(stopWatch, System.Reflection.MethodBase.GetCurrentMethod().Name);
        return null;
    }

    // shows CRX Node Properties
    public virtual String CRXNodeShowProperties(String cmsSession, String nodePath)
    {
        // Has no try block, so an exception from GetMetaDataInfo reaches the caller instead of
        // being logged and stored. The request path is nodePath with ".0.json" appended, passed
        // along with the name "nodeProperties.json".
        CQConnectorUtil.WriteStringToLog("{CRXNodeShowProperties} nodePath " + nodePath);
        ClearOperationState();
        return MyHttpClient.GetMetaDataInfo(cmsSession, nodePath + ".0.json", "nodeProperties.json");
    }

    #region Copy Methods

    /// <summary>
    /// Stub for performance testing.
    /// </summary>
    public static object CRXGetNode(String cmsSession, String cmsObjectPath)
    {
        // The try block only stops the stopwatch and returns null, so the method returns null on
        // every path. The catch handlers and the final EndTime run only if that first EndTime call
        // throws.
        CQStopWatch stopWatch = CQConnectorUtil.StartTime();
        try
        {
            CQConnectorUtil.EndTime(stopWatch, System.Reflection.MethodBase.GetCurrentMethod().Name);
            return null;
        }
        catch (java.lang.IllegalArgumentException e)
        {
            CQConnectorUtil.WriteStackToLog(e, cmsObjectPath);
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, cmsObjectPath);
        }

        CQConnectorUtil.EndTime(stopWatch, System.Reflection.MethodBase.GetCurrentMethod().Name);

        return null;
    }
    #endregion

}
