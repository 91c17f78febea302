/*
 * Public entry points that create a folder node, upload files listed in an XML file, check out or
 * download a node with its dependents, and test a node for FM dependents, all working against
 * repository paths reached through the session string cmsSession. Most calls follow one shape:
 * start a stopwatch, reset the per-operation state, build a CQNode for the path and return early
 * when it does not exist, then do the work between initExecutor and exitExecutor. Uploads read
 * their result from the static fields m_propertyMap and m_uploadMainNodePath after the work ends.
 * Downloads and checkout first set the instance field m_currentDir to an application directory.
 * Failures that map to java.lang.Exception are logged and stored with SetErrorMessage, and the
 * call returns null or false instead of throwing.
 */
using System;

using System.Runtime.CompilerServices;

namespace com.adobe.eacp.connectors.cqconnector
{
	
	public partial class CQConnectorInterface : java.lang.Object
	{
		/// <summary>
		/// Returns the repository path of folderName under nodePath, or null. A missing parent, an
		/// invalid name, a null from addFolderName or a mapped exception all give null. An existing
		/// folder gives null with the message "Folder already exists" when alreadyExistAsError is
		/// true. When alreadyExistAsError is false, the existing folder's path is returned without
		/// calling addFolderName.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual string CRXAddFolder(string cmsSession, string nodePath, string folderName, bool alreadyExistAsError)
		{
			// Every return path below passes this stopwatch to EndTime. The name given to EndTime
			// is read from the top frame of a freshly created exception, which is the method that
			// created it. NoInlining on the method keeps that frame in the trace.
			com.adobe.eacp.connectors.cqconnector.CQStopWatch cQStopWatch = com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.StartTime();
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: Add Folder");
			ClearOperationState();
			try
			{
				
				// The name is checked with the second argument false. An invalid name ends the
				// call before the user ID is read or any node is looked up.
				if (!checkIfNodeNameIsValid(folderName, false))
				{
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: Name invallid");
					nodeInternalError();
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
					return null;
				}
				else
				{
					
					string userID = com.adobe.eacp.connectors.cqconnector.MyHttpClient.GetUserID(cmsSession);
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXAddFolder}: userid ").append(userID).toString());
					// The parent is looked up with a null javax.jcr.Node, the path and the user
					// ID. A missing parent returns null without setting an error message.
					com.adobe.eacp.connectors.cqconnector.CQNode cQNode = new com.adobe.eacp.connectors.cqconnector.CQNode(cmsSession, (javax.jcr.Node)null, nodePath, userID);
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXAddFolder}: cqroot ").append(cQNode.getPath()).toString());
					if (!cQNode.exists())
					{
						com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
						return null;
					}
					else
					{
						
						// Each literal % becomes %25 and each + becomes %2b. The plus is escaped
						// in the pattern because replaceAll treats + as a regex quantifier. After
						// the decode below, "a+b%20c" becomes "a%2bb%2520c" and then "a+b%20c"
						// again, so a plus is not turned into a space and a percent sign is not
						// read as the start of an escape.
						folderName = java.lang.String.instancehelper_replaceAll(java.lang.String.instancehelper_replaceAll(folderName, "%", "%25"), "\\+", "%2b");
						// Decoding runs after the validity check above. The name that is
						// checked is therefore the encoded form, not the final node name.
						folderName = java.net.URLDecoder.decode(folderName, "UTF-8");
						com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXAddFolder}: foldername ").append(folderName).toString());
						// The child path is nodePath, a slash and the decoded name:
						// "/content/docs" and "x" give "/content/docs/x". The existence test below
						// decides between returning this path, failing, and handing the name to
						// addFolderName.
						com.adobe.eacp.connectors.cqconnector.CQNode folderNode = new com.adobe.eacp.connectors.cqconnector.CQNode(cmsSession, (javax.jcr.Node)null, (new java.lang.StringBuilder()).append(nodePath).append("/").append(folderName).toString(), userID);
						com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXAddFolder}: folderNode ").append(folderNode.getPath()).toString());
						if (folderNode.exists())
						{
							if (alreadyExistAsError)
							{
								com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: folder already exists");
								SetErrorMessage("Folder already exists");
								com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
								return null;
							}
							else
							{
								com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXAddFolder}: return value").append(folderNode.getPath()).toString());
								com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
								return folderNode.getPath();
							}
						}
						else
						{
							// addFolderName receives the parent CQNode and the decoded name. A
							// non-null result is returned as is, while null falls through to the
							// final return null after the try block, with no message of its own.
							string folderNodePath = addFolderName(cmsSession, cQNode, folderName, alreadyExistAsError);
							com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXAddFolder}: folderNodePath").append(folderNodePath).toString());
							if (folderNodePath != null)
							{
								com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
								return folderNodePath;
							}
						}
					}
				}
			}
			catch (global::System.Exception ex)
			{
				// MapException converts the .NET exception to its Java form. A null result means
				// it is not a java.lang.Exception, and such throwables are rethrown unchanged
				// instead of being logged.
				java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				// The log entry is tagged with the input nodePath, and the exception message is
				// stored through SetErrorMessage before null is returned.
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStackToLog(ex2, nodePath);
				SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex2));
			}
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
			return null;
		}
		
		/// <summary>
		/// Runs uploadAllNodes for the files listed in xmlFileName under the existing node
		/// nodePath. It returns the static m_uploadMainNodePath, or null when the parent is
		/// missing, that field is null, or an exception is mapped. The return value does not come
		/// from uploadAllNodes, so the caller gets whatever that field holds once the upload steps
		/// finish.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual string CRXUploadFile(string cmsSession, string nodePath, string xmlFileName)
		{
			com.adobe.eacp.connectors.cqconnector.CQStopWatch cQStopWatch = com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.StartTime();
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("CRXUploadFile nodePath ").append(nodePath).append(" xmlFileName ").append(xmlFileName).toString());
			ClearOperationState(false);
			try
			{
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Pre Upload}", nodePath);
				com.adobe.eacp.connectors.cqconnector.CQNode cQNode = new com.adobe.eacp.connectors.cqconnector.CQNode(cmsSession, (javax.jcr.Node)null, nodePath, com.adobe.eacp.connectors.cqconnector.MyHttpClient.GetUserID(cmsSession));
				if (!cQNode.exists())
				{
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
					return null;
				}
				else
				{
					// parseXML yields a list of CQFileNode entries. The loop below only logs them,
					// and only when DEBUGLOGGING is set, so the same list reaches uploadAllNodes
					// either way.
					java.util.ArrayList arrayList = com.adobe.eacp.connectors.cqconnector.CQXmlParser.parseXML(xmlFileName);
					if (com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.DEBUGLOGGING)
					{
						com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{Upload} list of files ").append(com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.ArrayListToStringNode(arrayList)).toString());
						com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload} files list");
						if (arrayList != null && arrayList.size() > 0)
						{
							java.util.Iterator iterator = arrayList.iterator();
							while (iterator.hasNext())
							{
								com.adobe.eacp.connectors.cqconnector.CQFileNode cQFileNode = (com.adobe.eacp.connectors.cqconnector.CQFileNode)iterator.next();
								com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{Upload} files list").append(cQFileNode.getFile()).append("\n").toString());
							}
						}
					}
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload}", nodePath);
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload} init executor");
					// initExecutor and exitExecutor bracket uploadAllNodes. The property update
					// and the read of m_uploadMainNodePath come after exitExecutor, so they run
					// only once the upload call has returned.
					initExecutor();
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload} upload all nodes");
					uploadAllNodes(cmsSession, cQNode, arrayList, null);
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload} upload all nodes endd");
					exitExecutor();
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload} exist executor");
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload}", nodePath, true);
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload}: Update Properties");
					// updateProperties applies the static m_propertyMap to nodePath, the parent
					// passed in, not to the returned main node path. Because the map and
					// m_uploadMainNodePath are static, they are shared by every instance of this
					// class.
					updateProperties(cmsSession, nodePath, com.adobe.eacp.connectors.cqconnector.CQConnectorInterface.m_propertyMap);
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload} printing property map");
					printStringPropertyMap(com.adobe.eacp.connectors.cqconnector.CQConnectorInterface.m_propertyMap);
					if (com.adobe.eacp.connectors.cqconnector.CQConnectorInterface.m_uploadMainNodePath == null)
					{
						com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
						return null;
					}
					else
					{
						com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{Upload} return value ").append(com.adobe.eacp.connectors.cqconnector.CQConnectorInterface.m_uploadMainNodePath).toString());
						com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
						return com.adobe.eacp.connectors.cqconnector.CQConnectorInterface.m_uploadMainNodePath;
					}
				}
			}
			catch (global::System.Exception ex)
			{
				java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStackToLog(ex2, nodePath);
				SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex2));
			}
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
			return null;
		}
		
		/// <summary>
		/// Uploads several folders described by one XML file. parseFolderXML yields map entries
		/// whose key is a repository path and whose value is the list of CQFileNode files for that
		/// path. Entries whose node does not exist are skipped. One executor session spans all
		/// entries, and the properties are applied once, afterwards, to the first entry's path.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual string CRXUploadFolder(string cmsSession, string xmlFileName)
		{
			com.adobe.eacp.connectors.cqconnector.CQStopWatch cQStopWatch = com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.StartTime();
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} clear state");
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXUploadFolder} xml filename ").append(xmlFileName).toString());
			ClearOperationState(false);
			// result starts empty and is set to the first non-empty key. For entries "/a" and
			// "/a/b" it stays "/a". It is passed to updateProperties and tags any error log, but
			// it is not the return value.
			string result = "";
			try
			{
				
				java.util.List list = com.adobe.eacp.connectors.cqconnector.CQXmlParser.parseFolderXML(xmlFileName);
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} dependency list");
				printStringOfFolderDependency(list);
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} init executor");
				initExecutor();
				java.util.Iterator iterator = list.iterator();
				while (iterator.hasNext())
				{
					
					java.util.Map.Entry entry = (java.util.Map.Entry)iterator.next();
					string nodePath = (string)entry.getKey();
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXUploadFolder} current node path ").append(nodePath).toString());
					// The first path is recorded before the existence test, so a first entry whose
					// node is missing still becomes result.
					if (java.lang.String.instancehelper_isEmpty(result))
					{
						result = nodePath;
					}
					java.util.ArrayList arrayList = (java.util.ArrayList)entry.getValue();
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload}", nodePath);
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload} list of files", com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.ArrayListToStringNode(arrayList));
					com.adobe.eacp.connectors.cqconnector.CQNode cQNode = new com.adobe.eacp.connectors.cqconnector.CQNode(cmsSession, (javax.jcr.Node)null, nodePath, com.adobe.eacp.connectors.cqconnector.MyHttpClient.GetUserID(cmsSession));
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXUploadFolder} rootNode ").append(cQNode.getPath()).toString());
					if (!cQNode.exists())
					{
						// A missing node is skipped without an error message, and the remaining
						// entries are still uploaded.
						continue;
					}
					// arrayList.get(0) needs at least one file in each entry. An empty list
					// throws, and the catch turns that into an error message and a null return.
					// The first file is passed as the fourth argument of uploadAllNodes, which
					// CRXUploadFile leaves null.
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXUploadFolder} start uploading all files").append(((com.adobe.eacp.connectors.cqconnector.CQFileNode)arrayList.@get(0)).getFile()).toString());
					uploadAllNodes(cmsSession, cQNode, arrayList, ((com.adobe.eacp.connectors.cqconnector.CQFileNode)arrayList.@get(0)).getFile());
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{Upload}", nodePath, true);
				}
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} exit executor");
				exitExecutor();
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXUploadFolder}: Update Properties");
				// Properties go to result, the first listed path. As in CRXUploadFile, the
				// returned value comes from the static m_uploadMainNodePath, not from result.
				updateProperties(cmsSession, result, com.adobe.eacp.connectors.cqconnector.CQConnectorInterface.m_propertyMap);
				printStringPropertyMap(com.adobe.eacp.connectors.cqconnector.CQConnectorInterface.m_propertyMap);
				if (com.adobe.eacp.connectors.cqconnector.CQConnectorInterface.m_uploadMainNodePath == null)
				{
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
					return null;
				}
				else
				{
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
					return com.adobe.eacp.connectors.cqconnector.CQConnectorInterface.m_uploadMainNodePath;
				}
			}
			catch (global::System.Exception ex)
			{
				java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				// Errors are tagged with result, which is still empty if the failure came before
				// the first entry, for example inside parseFolderXML.
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStackToLog(ex2, result);
				SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex2));
			}
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
			return null;
		}
		
		/// <summary>
		/// Returns true only when the node's getFmDependents list is non-null and has at least one
		/// element. It neither clears the operation state nor sets an error message. A mapped
		/// exception also yields false, so false covers both "no dependents" and a failed lookup.
		/// The node's existence is not tested before the property is read.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual bool CRXNodeContainsFMDependents(string cmsSession, string nodePath)
		{
			com.adobe.eacp.connectors.cqconnector.CQStopWatch cQStopWatch = com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.StartTime();
			try
			{
				
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get content node", nodePath);
				com.adobe.eacp.connectors.cqconnector.CQNode cQNode = new com.adobe.eacp.connectors.cqconnector.CQNode(cmsSession, (javax.jcr.Node)null, nodePath, com.adobe.eacp.connectors.cqconnector.MyHttpClient.GetUserID(cmsSession));
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get content node", nodePath, true);
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get FM_DEPENDENTS property", nodePath);
				// getFmDependents is called twice. The && stops at the null test, so size is
				// called only on a non-null list.
				bool result = cQNode.getFmDependents() != null && cQNode.getFmDependents().size() > 0;
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get FM_DEPENDENTS property", nodePath, true);
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
				return result;
			}
			catch (global::System.Exception ex)
			{
				java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStackToLog(ex2, nodePath);
			}
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
			return false;
		}
		
		/// <summary>
		/// Runs downloadNodeAndDependents for nodePath and returns the local path it produces, or
		/// null. A missing node, a mapped exception or a path absent on disk all give null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual string CRXNodeOpenReadOnly(string cmsSession, string nodePath, bool viewOnlyDir)
		{
			com.adobe.eacp.connectors.cqconnector.CQStopWatch cQStopWatch = com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.StartTime();
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXNodeOpenReadOnly} nodePath ").append(nodePath).append(" viewOnlyDir").append(viewOnlyDir).toString());
			ClearOperationState();
			// viewOnlyDir chooses the directory: true gives getViewOnlyApplicationDir, false gives
			// getWorkingApplicationDir. The field is set before the try block and before the
			// existence test, so it keeps this value even when the call returns early.
			m_currentDir = ((!viewOnlyDir)?com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.getWorkingApplicationDir(cmsSession):com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.getViewOnlyApplicationDir(cmsSession));
			string localPath = null;
			try
			{
				
				// Backslashes become forward slashes, so "\content\dam\a.fm" becomes
				// "/content/dam/a.fm". The normalized path is used for the lookup, for
				// downloadNodeAndDependents and in the error log.
				nodePath = java.lang.String.instancehelper_replace(nodePath, '\\', '/');
				string userID = com.adobe.eacp.connectors.cqconnector.MyHttpClient.GetUserID(cmsSession);
				com.adobe.eacp.connectors.cqconnector.CQNode cQNode = new com.adobe.eacp.connectors.cqconnector.CQNode(cmsSession, (javax.jcr.Node)null, nodePath, userID);
				if (!cQNode.exists())
				{
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
					return null;
				}
				else
				{
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{OpenReadOnly} Download file(s)", nodePath);
					initExecutor();
					// viewOnlyDir is forwarded here as well. CRXNodeDownloadDependents makes the
					// same call with false.
					localPath = downloadNodeAndDependents(cmsSession, cQNode, nodePath, viewOnlyDir);
					// ClearCyclicDependancyMap runs after the download and before exitExecutor, in
					// the same order as in CRXNodeDownloadDependents.
					ClearCyclicDependancyMap();
					exitExecutor();
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{OpenReadOnly} Download file(s)", nodePath, true);
				}
			}
			catch (global::System.Exception ex)
			{
				java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStackToLog(ex2, nodePath);
				SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex2));
			}
			// The returned path is checked with java.io.File.exists, which is true for a file or a
			// directory. A null path or a path that is not on disk yields null.
			if (localPath != null && new java.io.File(localPath).exists())
			{
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
				return localPath;
			}
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
			return null;
		}
		
		/// <summary>
		/// Runs checkoutFiles for nodePath with the working application directory as m_currentDir
		/// and returns the local path. It returns null when the node is missing or when nodePath
		/// appears in the executor's missing file list. checkoutWithDependents and downloadcontent
		/// are passed through to checkoutFiles, and downloadcontent also decides the argument to
		/// ClearOperationState. An exception from the checkout is logged and stored, but the
		/// missing-file test still runs, and if it passes the possibly null localPath is returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual string CRXNodeCheckout(string cmsSession, string nodePath, bool checkoutWithDependents, bool downloadcontent)
		{
			com.adobe.eacp.connectors.cqconnector.CQStopWatch cQStopWatch = com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.StartTime();
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeCheckout} clearing operation state");
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeCheckout} clearing operation state");
			ClearOperationState(!downloadcontent);
			m_currentDir = com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.getWorkingApplicationDir(cmsSession);
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{NodeCheckout} appdir ").append(m_currentDir).toString());
			string localPath = null;
			try
			{
				
				string userID = com.adobe.eacp.connectors.cqconnector.MyHttpClient.GetUserID(cmsSession);
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{NodeCheckout} userid ").append(userID).toString());
				// Whether lock tokens are ignored is decided once, before checkout. The same
				// decision controls both checkoutFiles and the WriteTokenInfo step below.
				bool ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, nodePath);
				com.adobe.eacp.connectors.cqconnector.CQNode cQNode = new com.adobe.eacp.connectors.cqconnector.CQNode(cmsSession, (javax.jcr.Node)null, nodePath, userID);
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{NodeCheckout} rootnode ").append(cQNode.getName()).append(" ").append(cQNode.getPath()).toString());
				if (!cQNode.exists())
				{
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
					return null;
				}
				else
				{
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeCheckout} rootnode exists");
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", nodePath);
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeCheckout} starting executor");
					initExecutor();
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeCheckout} calling checkout files");
					// The fourth argument is fixed at false. The user ID and the lock-token
					// decision come from the steps above.
					localPath = checkoutFiles(cmsSession, cQNode, nodePath, false, userID, checkoutWithDependents, ignoreLockTokens, downloadcontent);
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeCheckout} finidhed checkout files");
					exitExecutor();
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeCheckout} exit executror");
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", nodePath, true);
					if (!ignoreLockTokens)
					{
						com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeCheckout} writing token info");
						// Token information is written after exitExecutor, once checkoutFiles has
						// returned, and only when lock tokens are not ignored.
						WriteTokenInfo(cmsSession, userID);
					}
				}
			}
			catch (global::System.Exception ex)
			{
				java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStackToLog(ex2, nodePath);
				SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex2));
			}
			// This runs after the try block, so it also runs after a mapped exception. The test is
			// a substring match on one string: for nodePath "/d/a", an entry "/d/a.fm" in the list
			// matches too.
			string missingFileList = m_executor.GetMissingFileList();
			if (missingFileList.Contains(nodePath))
			{
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.AlwaysWriteStringToLog("{NodeCheckout} contains missing files");
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
				return null;
			}
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{NodeCheckout} return value").append(localPath).toString());
			// The owner and file status are fetched only for the log and do not change the result.
			// A failure here sets the error message, yet localPath is still returned.
			try
			{
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{NodeCheckout} Getting lock node status").append(nodePath).toString());
				string ownerAndFileStatus = com.adobe.eacp.connectors.cqconnector.MyHttpClient.GetOwnerAndFileStatus(cmsSession, nodePath);
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{NodeCheckout} Getting lock node status ").append(ownerAndFileStatus).toString());
			}
			catch (global::System.Exception ex3)
			{
				java.lang.Exception ex4 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex3, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (ex4 == null)
				{
					throw;
				}
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStackToLog(ex4, nodePath);
				SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex4));
			}
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
			return localPath;
		}
		
		/// <summary>
		/// Follows the same sequence as CRXNodeOpenReadOnly with viewOnlyDir fixed at false. The
		/// working application directory is used, downloadNodeAndDependents gets false, and the
		/// result is returned only when it exists on disk. Unlike CRXNodeOpenReadOnly, backslashes
		/// in nodePath are not converted.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual string CRXNodeDownloadDependents(string cmsSession, string nodePath)
		{
			com.adobe.eacp.connectors.cqconnector.CQStopWatch cQStopWatch = com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.StartTime();
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} clearing state");
			ClearOperationState();
			m_currentDir = com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.getWorkingApplicationDir(cmsSession);
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXNodeDownloadDependents} current dir ").append(m_currentDir).toString());
			string localPath = null;
			try
			{
				
				string userID = com.adobe.eacp.connectors.cqconnector.MyHttpClient.GetUserID(cmsSession);
				com.adobe.eacp.connectors.cqconnector.CQNode cQNode = new com.adobe.eacp.connectors.cqconnector.CQNode(cmsSession, (javax.jcr.Node)null, nodePath, userID);
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXNodeDownloadDependents} root node ").append(cQNode.getName()).append(" ").append(cQNode.getPath()).toString());
				if (!cQNode.exists())
				{
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
					return null;
				}
				else
				{
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} root node exists");
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeDownloadDependents} Download file(s)", nodePath);
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} init executror");
					initExecutor();
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} downloading dependants");
					localPath = downloadNodeAndDependents(cmsSession, cQNode, nodePath, false);
					ClearCyclicDependancyMap();
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog((new java.lang.StringBuilder()).append("{CRXNodeDownloadDependents} dependants result = ").append(localPath).toString());
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} end downloading dependants");
					exitExecutor();
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} end exetor");
					com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{NodeDownloadDependents} Download file(s)", nodePath, true);
				}
			}
			catch (global::System.Exception ex)
			{
				java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStackToLog(ex2, nodePath);
				SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex2));
			}
			// File.exists accepts a directory as well as a file. A null path, or one not on disk,
			// gives null.
			if (localPath != null && new java.io.File(localPath).exists())
			{
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents}return node exists and returning file");
				com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
				return localPath;
			}
			com.adobe.eacp.connectors.cqconnector.CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
			return null;
		}
	}
}
