/*
 * Deletes nodes together with their dependents, uploads local content into new repository nodes,
 * cancels checkouts recursively, checks files out into the sandbox, and turns XML preference and
 * query files into a query-builder search. Deletion, dependent cancel and checkout hand their work
 * to task objects through ExecuteTask. They share visited-path state (fileAlreadyProcessed,
 * m_nodePathMap, m_newNodePathSet), so each path is worked on once per operation. A search runs in
 * order: readPreference fills the type and tag maps and m_document, buildQuery turns a query file
 * into parameters, and executeQuery sends them and returns the local file holding the JSON result.
 */
using System.Linq;
using System.IO.Compression;
using System.Collections.Generic;
using org.apache.commons.io;
using javax.xml.parsers;
using javax.xml.transform;
using javax.xml.transform.dom;
using javax.xml.transform.stream;
using System.Xml.XPath;
using java.io;
using java.net;
using java.util;
using java.lang;
using java.util.concurrent.atomic;
using org.w3c.dom;
using System.Security.Cryptography;
namespace com.adobe.eacp.connectors.cqconnector;


public partial class CQConnectorInterface
{
	/// <summary>
	/// Resolves depPath against basePath as file URLs, so "/content/dam/a/" with "img/x.png" gives
	/// "/content/dam/a/img/x.png". A result that still holds ".." is logged and rejected. A
	/// malformed URL is also caught. In both cases null is returned, and callers skip that
	/// dependent.
	/// </summary>
	private static string relativizeNodePath(string basePath, string depPath) {
      string result = null;
      try {
        URL baseUrl   = new URL("file://" + basePath);
        URL urlDep = new URL(baseUrl, depPath);
        result = urlDep.getPath();
        if (result.Contains(@"..")) {
          CQConnectorUtil.WriteStringToLog("Could not relativize: " + depPath, basePath);
          result = null;
        }
      } catch (Exception e) {
        CQConnectorUtil.WriteStackToLog(e, "Could not relativize: " + depPath + " for: " + basePath);
        result = null;
      }
      return result;
    }

	/// <summary>
	/// Stops at once when the shared status flag is already false, so the first failure anywhere
	/// halts further work. A path seen before in this operation is skipped, which keeps cyclic
	/// dependent lists from looping. A missing node counts as success. A checked-out node fails the
	/// whole operation by clearing status. Each dependent that resolves to a repository path is
	/// handed to a CQDeleteDependentTask with the same session, flag and status.
	/// </summary>
	private void removeFilesFromCQ(string cmsSession, CQNode cmsNode, bool includeDependents, AtomicBoolean status) {
        if (!status.get())
        {
            return;
        }

        if (fileAlreadyProcessed(cmsNode.getPath()))
        {
            return;
        }

        string cmsNodePath = cmsNode.getPath();
        CQConnectorUtil.WriteStringToLog("DELETE NODE: started...", cmsNodePath);

        // Check if node exist.
        if (!cmsNode.exists())
        {
            CQConnectorUtil.WriteStringToLog("DELETE NODE: Node already deleted. Success", cmsNodePath);
            return;
        }
        if (cmsNode.isCheckedOut())
        {
            CQConnectorUtil.AlwaysWriteStringToLog("DELETE NODE: Node already checkedout. Failure", cmsNodePath);
            status.set(false);
            return;
        }

        if (includeDependents)
        {
            List fmDependents = cmsNode.getFmDependents();
            Iterator iterListFmDependents = fmDependents.iterator();
            while (iterListFmDependents.hasNext())
            {
                string cmsDependentURL = (string)iterListFmDependents.next();

                // Re-checked on every dependent, because a task started for an earlier dependent
                // may have cleared status in the meantime.
                if (!status.get())
                {
                    return;
                }

                // Convert relative path to repository path.
                string cmsDependentPath = relativizeNodePath(cmsNodePath.Substring(0 , cmsNodePath.LastIndexOf(@"/")+1), cmsDependentURL);
                if (cmsDependentPath == null)
                    continue;

                ExecuteTask(new CQDeleteDependentTask(this, cmsDependentPath, cmsSession, cmsNode, includeDependents, status));
            }
        }        
	}

	/// <summary>
	/// Uploads localFilePath to newNodesPath, then queues the locking mixins and opens the new
	/// node. It checks out a non-DAM node, writes its dependents and checks it back in. For the
	/// main node it records the path in m_uploadMainNodePath. Any exception is logged and
	/// swallowed, so the caller gets no failure signal beyond the missing-file record and the log.
	/// </summary>
	private static void executeUploadTask(string session, CQNode node, string newNodesPath, string nodeName, string localFilePath, string[] dependency, bool isMainNode, string baseFilePath) {

        CQStopWatch time = CQConnectorUtil.StartTime();
        try {
            CQConnectorUtil.WriteStringToLog("{executeUploadTask}:newNodesPath " + newNodesPath + " localFilePath dependency " + dependency.ToString() + " baseFilePath " + baseFilePath);

            // Is Dam file ?
            bool isDamFile = node.isDamAsset();
            
            // Upload Content            
            CQConnectorUtil.WriteStringToLog("  {executeUploadTask} Upload Content", newNodesPath);            
            // When the PUT fails, the path is added to the missing-file list, tagged with
            // baseFilePath only when that is non-empty. The method then returns before any
            // locking, checkout or dependent writes.
            if (!MyHttpClient.PutNodeContent(session, newNodesPath, localFilePath, node.getComment(), "upload")) {
                CQConnectorUtil.WriteStringToLog("  {executeUploadTask} Upload Content failed", newNodesPath, true);                
                if(baseFilePath != null && baseFilePath.Length != 0) {
                    AddToMissingFile("Creation failed: " + newNodesPath, baseFilePath);
                }
                else {
                    AddToMissingFile("Creation failed: " + newNodesPath);
                }                
                return;
            }
            CQConnectorUtil.WriteStringToLog("  {executeUploadTask} Upload Content", newNodesPath, true);
            queueLockingMixins(session, newNodesPath);
            
            // Retrieve new Node
            CQNode newNode = new CQNode(session, null, newNodesPath, node.getUserID());

            // Check out the file.
            if(!isDamFile && !newNode.isCheckedOut())
            {
                CQConnectorUtil.WriteStringToLog("executeUploadTask  setCheckOut to true");                
                newNode.setCheckOut(true);
            }

            // Write FmDependent Property
            CQConnectorUtil.WriteStringToLog("executeUploadTask  {setFMDependentProperty} ", newNode.getPath());
            // The extension is lower-cased before the lookup, so "Main.XML" and "main.xml" are
            // treated alike. Nodes whose extension is in TraverserExtension get no dependent
            // property written here.
            string strExtension = FilenameUtils.getExtension(newNodesPath).ToLower();
            bool contains_ = CQConnectorUtil.TraverserExtension.contains(strExtension);
            if(!contains_) {
                setFMDependentProperty(session, newNode, newNodesPath, dependency, isDamFile);
            }

            // Check in the file.
            if (!isDamFile && newNode.isCheckedOut())
            {                
                CQConnectorUtil.WriteStringToLog("executeUploadTask  setCheckOut to false");
                newNode.setCheckOut(false);
            }

            if (isMainNode)
            {
                m_uploadMainNodePath = newNodesPath;
            }			
		}
		catch (Exception	 e) {
		  CQConnectorUtil.WriteStackToLog(e, newNodesPath);
		}
        // The method name for the timing log comes from the first stack frame of a new exception,
        // which is the current method.
        CQConnectorUtil.EndTime(time, (new Exception()).getStackTrace()[0].getMethodName());
	}

	/// <summary>
	/// Cancels the checkout of cmsNode. When revertAllFile is set, it recurses into every existing
	/// dependent with the same arguments. It returns true when the path was already visited in this
	/// operation, and false when any step or any dependent fails, setting the error message on an
	/// exception.
	/// </summary>
	private bool allNodeCancelCheckout(string cmsSession, CQNode cmsNode, string cmsNodePath, string userId, bool revertAllFile, bool revertUnchangedFiles, List tokens, bool ignoreLockTokens) {

        // Add the new cms path to a Set (thread-safe "list") if not already added.
        // This is a recursive algorithmus that can walk down a wrong path (e.g. Binary/xyz.com/jpg/xyz.com/jpg/x... etc.)
        // If one path is added then the program has already started to traverse this path.
        // In that case there is no need to do it again .
        try
        {
            // The check and the add happen under one lock, so two concurrent tasks cannot both
            // claim the same path and both walk it.
            lock(m_nodePathMap)
            {
                if (m_nodePathMap.contains(cmsNodePath))
                {
                    CQConnectorUtil.WriteStringToLog("  {allNodeCancelCheckout} Cache Hit Successful", cmsNodePath);
                    return true;
                }
                m_nodePathMap.add(cmsNodePath);
                dumpNodeMap();
                CQConnectorUtil.WriteStringToLog("  {allNodeCancelCheckout} Cache not hit. Adding...", cmsNodePath);
            };
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, cmsNodePath);
            SetErrorMessage(e.getMessage());
            return false;
        }
        
		bool dependentsCancelled = true;
		try {
			// The node itself is always handled first. Without revertAllFile only this node is
			// cancelled and the result is true unless an exception occurs.
			executeCancelCheckout(cmsSession, cmsNode, cmsNodePath, revertUnchangedFiles, userId, tokens, ignoreLockTokens);
			if (revertAllFile) {
                // cancel all dependent file.

				// Get dependents
				List fmDependents = cmsNode.getFmDependents();
                if (fmDependents != null)
                {
                    if (fmDependents.size() != 0)
                    {
                        Iterator iterListFmDependents = fmDependents.iterator();
                        while (iterListFmDependents.hasNext())
                        {
                            // Dependents here are joined to the parent folder by plain
                            // concatenation, not through relativizeNodePath:
                            // "/content/dam/a/main.fm" with "img/x.png" gives
                            // "/content/dam/a/img/x.png"; those from the add-on's walk are
                            // repository paths, used as they are. Dependents that do not exist
                            // are skipped.
                            string cmsDependentURL = cmsNode.isusedApiForDependats() ? (string)iterListFmDependents.next() : cmsNodePath.Substring(0,cmsNodePath.LastIndexOf(@"/")+1) + (string)iterListFmDependents.next();
                            CQNode cmsDependentNode = new CQNode(cmsSession, null, cmsDependentURL, userId);
                            
                            if(!cmsDependentNode.exists()) {
                                continue;
                            }

                            // The call catches its own errors and returns false; a dependent whose
                            // cancel fails makes the whole cancel fail.
                            dependentsCancelled &= allNodeCancelCheckout(cmsSession, cmsDependentNode, cmsDependentURL, userId, revertAllFile, revertUnchangedFiles, tokens, ignoreLockTokens);
                        }
                    }
                }
            }
        } catch(Exception e) {
            CQConnectorUtil.WriteStackToLog(e, cmsNodePath);
			SetErrorMessage(e.getMessage());
			return false;
		}
		// True only if every existing dependent reached through the recursion was cancelled, or if
		// there were none.
		return dependentsCancelled;
	}

	/// <summary>
	/// Returns the local sandbox path of the file. For a path already processed, no work is done:
	/// it returns m_currentDir plus the node path with slashes turned into backslashes, so
	/// "/content/a.fm" ends in "\content\a.fm".
	/// </summary>
	private string checkoutFiles(string cmsSession, CQNode node, string objectNodePath, bool curDirIsViewOnly, string userId, bool checkoutWithDependents, bool ignoreLockTokens, bool downloadcontent) {
		
		if(fileAlreadyProcessed(objectNodePath)) {
			CQConnectorUtil.WriteStringToLog("{checkoutFiles} file is already processed" + objectNodePath);
            CQConnectorUtil.WriteStringToLog("{checkoutFiles} file is already processed" + (m_currentDir + objectNodePath).Replace(@"/", @"\"));
			return (m_currentDir + objectNodePath).Replace(@"/", @"\");
		}

        // Add objectNodePath to Set for unmark later, if error occured or via action on cancel of IC
        m_newNodePathSet.add(objectNodePath);
        CQConnectorUtil.WriteStringToLog("UNMARKED ENTRIES: new size is: " + m_newNodePathSet.size(), objectNodePath);
		// CheckOut File
		// 1. IF file is NOT in sandbox
		//    Download File from CMS Repository.
		// 0. Click CheckoutFile.
		// 1. ReadOnlyFileLock
		// 2. Send Request to server
		// 3. Create sandbox file.
		bool isDamFile = node.isDamAsset();

		string localFilePath = "";

		// With downloadcontent the repository content is fetched into the sandbox. Otherwise the
		// existing local file is looked up and only its read-only lock is removed.
		if (downloadcontent) {
			// Download Content
			localFilePath = downloadContent(cmsSession, node, objectNodePath, false, curDirIsViewOnly);
	        CQConnectorUtil.WriteStringToLog("{checkoutFiles} have to download the content" + localFilePath);

		} else {

	        CQConnectorUtil.WriteStringToLog("checkoutFiles: ", objectNodePath);
			// Update local File.
			localFilePath = CQNodeGetLocalFilePath(cmsSession, objectNodePath);
	        CQConnectorUtil.WriteStringToLog("{checkoutFiles} local file path" + localFilePath);
	        CQConnectorUtil.WriteStringToLog("checkoutFiles: RemoveReadOnlyLock ", objectNodePath);
			// RemoveReadOnplyLock
			RemoveReadOnlyLock(cmsSession, node, objectNodePath, false, curDirIsViewOnly);
		}

		// Checkout file.
		// Execute the rest of the task.
		CQCheckoutTask task = new CQCheckoutTask(this, cmsSession, node, isDamFile, localFilePath, curDirIsViewOnly, true, checkoutWithDependents, ignoreLockTokens);
		// The checkout request and sandbox update run inside CQCheckoutTask. The returned path is
		// computed above and does not reflect whether that task succeeded.
		ExecuteTask(task);

		return localFilePath;
	}

	private void ClearOperationState() {
		ClearOperationState(true);
	}

	/// <summary>
	/// m_RepositoryIsCQ is reset to false first, so it stays false when the root node cannot be
	/// read or the check throws.
	/// </summary>
	private void RepositoryIsCQ(string session) {
		m_RepositoryIsCQ = false;

		try {
			CQConnectorUtil.WriteStringToLog("  {RepositoryIsCQ} Get NodeTypeManager");
			CQNode rootNode = new CQNode(session, null, "/", null);
			m_RepositoryIsCQ = rootNode.supportDam();
			CQConnectorUtil.WriteStringToLog("  {RepositoryIsCQ} Get NodeTypeManager", true);
		} catch (Exception e) {
			CQConnectorUtil.WriteStackToLog(getStackTrace(e));
		}
	}

    /// <summary>
    /// The try block only writes log lines and returns true. The catch path records the error
    /// message and returns false, and both paths end the timer.
    /// </summary>
    public virtual bool CRXSessionRefresh(string cmsSession) {
        CQStopWatch stime = CQConnectorUtil.StartTime();
        try
        {
            CQConnectorUtil.WriteStringToLog("{SessionRefresh}");
            CQConnectorUtil.WriteStringToLog("{SessionRefresh}", true);
            CQConnectorUtil.EndTime(stime, (new Exception()).getStackTrace()[0].getMethodName());
            return true;
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
            SetErrorMessage(e.getMessage());
            CQConnectorUtil.EndTime(stime, (new Exception()).getStackTrace()[0].getMethodName());
            return false;
        }
    }

    /// <summary>
    /// Returns false when the preference file is missing, a section fails or parsing throws. It
    /// rebuilds m_document as an AdvanceSearch root with FileTypes and Tags children and fills the
    /// nine type and tag maps from the file. The rebuilt document is written to appDataPrefFile
    /// only when every section was read.
    /// </summary>
    private bool readPreference(string prefFileName, string appDataPrefFile) {
        try
        {
            File file = new File(prefFileName);
            int allSectionsRead = 1;
            if (!file.exists())
                return false;
            // m_document is replaced on every call, so a partly built tree from an earlier failed
            // read is not carried over.
            m_document = DocumentBuilderFactory.newInstance().newDocumentBuilder().newDocument();
            Element element = m_document.createElement("AdvanceSearch");
            m_document.appendChild(element);
            m_element = null;
            // m_element is switched from FileTypes here to Tags later, so the first four sections
            // and the last five fall under different group elements.
            m_element = m_document.createElement("FileTypes");
            element.appendChild(m_element);
            // The parser is set not to load external general or parameter entities while reading
            // the preference file.
            DocumentBuilderFactory factory = DocumentBuilderFactory.newInstance();
            factory.setFeature("http://xml.org/sax/features/external-general-entities", false);
            factory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
            Document doc = factory.newDocumentBuilder().parse(file);
            // allSectionsRead starts at 1, and each ternary keeps it only while every section so far has
            // succeeded. One failed section drops it to 0 for good, so the copy is written only
            // when all nine sections were read.
            allSectionsRead = readSection(doc, "FmDocuments", m_SearchFileTypeFmDocumentsMap) ? allSectionsRead : 0;
            allSectionsRead = readSection(doc, "Images", m_SearchFileTypeImagesMap) ? allSectionsRead : 0;
            allSectionsRead = readSection(doc, "Documents", m_SearchFileTypeDocumentsMap) ? allSectionsRead : 0;
            allSectionsRead = readSection(doc, "Multimedia", m_SearchFileTypeMultimediaMap) ? allSectionsRead : 0;
            m_element = null;
            m_element = m_document.createElement("Tags");
            element.appendChild(m_element);
            allSectionsRead = readSection(doc, "Business", m_SearchTagBusinessMap) ? allSectionsRead : 0;
            allSectionsRead = readSection(doc, "Industry", m_SearchTagIndustryMap) ? allSectionsRead : 0;
            allSectionsRead = readSection(doc, "Lifestyle", m_SearchTagLifeStyleMap) ? allSectionsRead : 0;
            allSectionsRead = readSection(doc, "Nature", m_SearchTagNatureMap) ? allSectionsRead : 0;
            allSectionsRead = readSection(doc, "Vectors", m_SearchTagVectorsMap) ? allSectionsRead : 0;
            m_element = null;
            if (allSectionsRead == 1)
            {
                TransformerFactory transformerFactory = TransformerFactory.newInstance();
                Transformer transformer = transformerFactory.newTransformer();
                transformer.setOutputProperty("encoding", "utf-8");
                transformer.setOutputProperty("omit-xml-declaration", "no");
                transformer.setOutputProperty("indent", "yes");
                // The indent amount is set under both processor namespaces, so the two-space
                // indent applies whichever transformer implementation the factory returns.
                transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
                transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount",  "2");
                DOMSource source = new DOMSource(m_document);
                StreamResult result = new StreamResult(new File(appDataPrefFile));
                transformer.transform(source, result);
            }
            return allSectionsRead != 0;
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(e));
            return false;
        }
    }

    /// <summary>
    /// Builds a "name=value&amp;" query-builder string from the query file. It has fixed parameters
    /// for full hits, main DAM assets only and ordering by path, plus the file's full-text, path,
    /// date and type/tag parts. It ends with "p.limit=-1&amp;p.offset=0", so all hits come back
    /// from the first one and the string has no trailing "&amp;". It returns null when the file is
    /// missing or cannot be parsed.
    /// </summary>
    private StringBuilder buildQuery(string queryFile) {
        try
        {
            File file = new File(queryFile);
            if (!file.exists())
                return null;
            DocumentBuilderFactory factory = DocumentBuilderFactory.newInstance();
            // The same entity restrictions as in readPreference apply to the query file.
            factory.setFeature("http://xml.org/sax/features/external-general-entities", false);
            factory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
            DocumentBuilder documentBuilder = factory.newDocumentBuilder();
            Document doc = documentBuilder.parse(file);
            StringBuilder stringBuilder = new StringBuilder();
            int groupIndex = 0;
            stringBuilder.append("p.hitwriter=full&");
            stringBuilder.append("mainasset=true&");
            stringBuilder.append("type=dam:Asset&");
            readNodeAttribute(doc, "FullText", "fulltext", "label", stringBuilder);
            readNodeAttribute(doc, "Path", "path", "path", stringBuilder);
            stringBuilder.append("orderby=path&");
            // groupIndex++ passes 0 to the date section and 1 to the type and tag section.
            readDateBetweenSection(doc, stringBuilder, groupIndex++);
            readSearchTypeAndTagSection(doc, stringBuilder, groupIndex);
            stringBuilder.append("p.limit=-1&");
            stringBuilder.append("p.offset=0");
            return stringBuilder;
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
            return null;
        }
    }

    /// <summary>
    /// Sends the built parameters as a GET to /bin/querybuilder.json and writes the response to
    /// searchResult.json in the TEMP folder. It returns that file path, or null on a failed request
    /// or exception. The file name is fixed, so every search overwrites the previous result.
    /// </summary>
    private string executeQuery(string cmsSession, StringBuilder queryBuilder) {
        try
        {
            string resultFile = System.Environment.GetEnvironmentVariable("TEMP") + "\\searchResult.json";
            CQConnectorUtil.WriteStringToLog("  {executeQuery} Get Node Content");
            // The parameters are appended exactly as built, and no URL encoding is done here.
            if (!MyHttpClient.GetNodeContent(cmsSession, "/bin/querybuilder.json?" + queryBuilder.toString(), resultFile))
            {
                CQConnectorUtil.WriteStringToLog("  {executeQuery} Get Node Content", true);
                return null;
            }
            CQConnectorUtil.WriteStringToLog("  {executeQuery} Get Node Content", true);
            return resultFile;
        }
        catch (Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
            return null;
        }
    }
}
