/*
 * Handles the folder and upload side of the connector. It decides whether a node path falls under
 * the configured DAM folder roots, checks node names against an allowed-character bitmask, and
 * creates folders through MyHttpClient. uploadAllNodes queues one FileUploadWrapperTask per
 * existing file on the executor, and every task shares one ConcurrentHashSet seeded with the
 * parent path; missing files are recorded instead. exitExecutor should follow the queuing: it
 * waits for CQTask's concurrent count to reach zero, then shuts the executor down and waits for it
 * to terminate. ClearOperationState resets the shared per-operation state, and the print helpers
 * log maps only when DEBUGLOGGING is on.
 */
using java.util;
using java.util.concurrent;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class CQConnectorInterface : java.lang.Object
{
	private bool isDamFolder(string nodePath, string nodeType, bool isFile)
	{
		bool inside = true;
		try
		{
			// A null nodeType rejects the node even when isFile is true; otherwise the node must
			// be one of the three folder types or a file.
			if (nodeType == null || (!java.lang.String.instancehelper_equals(nodeType, SLING_FOLDER) && !java.lang.String.instancehelper_equals(nodeType, SLING_ORDERED_FOLDER) && !java.lang.String.instancehelper_equals(nodeType, NT_FOLDER) && !isFile))
			{
				inside = false;
			}
			// With no roots configured, any node that passed the type check counts as inside.
			if (inside && m_DamFolders != null && m_DamFolders.Length > 0)
			{
				bool matched = false;
				int i = 0;
				// The loop keeps going after a match, so every configured root is visited.
				while (i < m_DamFolders.Length)
				{
					string damFolder = java.lang.String.instancehelper_trim(m_DamFolders[i]);

					// Containment is a substring test in both directions. For example, with root
					// "/content/dam/a", nodePath "/content/dam" matches because the longer root
					// contains it, and "/content/dam/a/b" matches because it contains the root.
					if (java.lang.String.instancehelper_length(damFolder) > java.lang.String.instancehelper_length(nodePath))
					{
						if (damFolder.Contains(nodePath))
						{
							matched = true;
						}
					}
					else if (nodePath.Contains(damFolder))
					{
						matched = true;
					}
					i++;
				}
				if (!matched)
				{
					inside = false;
				}
			}
		}
		catch (System.Exception ex)
		{
			java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (ex2 == null)
			{
				throw;
			}
			// A mapped Java exception is only logged. The method then returns whatever inside holds
			// at that point, which may be true.
			CQConnectorUtil.WriteStackToLog(getStackTrace(ex2));
		}
		return inside;
	}

	private string generateUniqueXmlFileName(string directory)
	{
		bool nameIsFree = false;
		string fileName = "";
		// Builds candidates from the GMT date string with spaces and colons removed, plus epoch
		// millis, joined with a backslash, until no such file exists; each retry reads a fresh
		// millis value.
		while (!nameIsFree)
		{
			long millis = java.lang.System.currentTimeMillis();
			string date = new java.util.Date().toGMTString();
			date = date.Replace(" ", "");
			date = date.Replace(":", "");
			fileName = directory + "\\" + date + "_" + millis + ".xml";

			CQConnectorUtil.WriteStringToLog(fileName);
			if (!new java.io.File(fileName).exists())
			{
				nameIsFree = true;
			}
		}
		return fileName;
	}

	private static bool checkIfNodeNameIsValid(string name, bool updateFileName)
	{
		string checkedName;
		// With updateFileName set, the text from the last dot onward is dropped, so "my-pic.jpg"
		// is checked as "my-pic".
		if (updateFileName && name.Contains("."))
		{
			checkedName = java.lang.String.instancehelper_substring(name, 0, java.lang.String.instancehelper_lastIndexOf(name, "."));
		}
		else
		{
			checkedName = name;
		}
		// Values of 1 or less, or any odd value, accept every name. A value such as 4, which has
		// neither bit 1 nor bit 2 set, also falls through to true.
		if (m_iAllowedChar <= 1 || (m_iAllowedChar & 1) == 1)
		{
			return true;
		}
		if ((m_iAllowedChar & 2) == 2)
		{
			for (int i = 0; i < java.lang.String.instancehelper_length(checkedName); i++)
			{
				int c = java.lang.String.instancehelper_charAt(checkedName, i);

				// Only ASCII letters and digits pass without a lookup; anything else must appear
				// in m_allowedChars. For example, with mask 2 and "-_" configured, "a-b" is valid
				// and "a b" is not.
				if ((c >= 97 && c <= 122) || (c >= 65 && c <= 90))
				{
					continue;
				}
				if (c >= 48 && c <= 57)
				{
					continue;
				}
				// With no extra characters configured, any other character makes the name invalid.
				if (m_allowedChars != null && !java.lang.String.instancehelper_isEmpty(m_allowedChars))
				{
					bool allowed = false;
					for (int j = 0; j < java.lang.String.instancehelper_length(m_allowedChars); j++)
					{
						if (c == java.lang.String.instancehelper_charAt(m_allowedChars, j))
						{
							allowed = true;
							break;
						}
					}
					if (!allowed)
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
		}
		return true;
	}

	private static void nodeInternalError()
	{
		m_executor.InternalError();
	}

	private static string addFolderName(string cmsSession, CQNode node, string folderName, bool alreadyExistAsError)
	{
		// The path is built before folderName is checked, so a null name is logged as ".../null".
		string folderPath = node.getPath() + "/" + folderName;
		CQConnectorUtil.WriteStringToLog("{addFolderName}: cmsObjectPath" + folderPath);
		try
		{
			if (folderName == null || java.lang.String.instancehelper_isEmpty(java.lang.String.instancehelper_trim(folderName)))
			{
				CQConnectorUtil.WriteStringToLog("{addFolderName}: folder name empty");
				return null;
			}
			// When alreadyExistAsError is false, an existing folder is reused and its path is
			// returned. When it is true, creation is attempted anyway.
			if (!alreadyExistAsError)
			{
				CQNode cQNode = new CQNode(cmsSession, null, folderPath, MyHttpClient.GetUserID(cmsSession));
				CQConnectorUtil.WriteStringToLog("  {addFolderName} Folder already exists", folderName);
				if (cQNode.exists())
				{
					return cQNode.getPath();
				}
			}
			CQConnectorUtil.WriteStringToLog("  {addFolderName} Trying to create folder", folderName);
			// On a failed create, the add_node permission check picks between an access-denied
			// message and a plain failure message; either way the caller gets null.
			if (!MyHttpClient.CreateFolder(cmsSession, node.getPath(), folderName, node.isDamAsset()))
			{
				if (!checkPermission(cmsSession, node.getPath(), "add_node"))
				{
					SetErrorMessage("Creation failed : " + folderName + " (Access denied in " + node.getPath() + ")");
				}
				else
				{
					SetErrorMessage("Creation failed: " + folderName);
				}
				return null;
			}
			CQConnectorUtil.WriteStringToLog("  {addFolder} Folder created", folderName);
			CQConnectorUtil.WriteStringToLog("{addFolderName}:return value " + folderPath);
			return folderPath;
		}
		catch (System.Exception ex)
		{
			// Exceptions that do not map to a Java exception are rethrown. Mapped ones are logged,
			// stored as the error message, and produce null.
			java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (ex2 == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex2, folderPath);
			SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex2));

			return null;
		}
	}

	/// <summary>
	/// Resets the internal error flag, counts, new-node paths, property map, main upload path, node
	/// tokens and log stack. Reentrant data is cleared only on request.
	/// </summary>
	private void ClearOperationState(bool clearRenterantData)
	{
		CQConnectorUtil.WriteStringToLog("CLEARED DATA");
		setInternalError(0);
		clearCountMap();
		m_newNodePathSet.clear();
		m_propertyMap.clear();
		if (clearRenterantData)
		{
			ClearRenterantData();
		}
		m_uploadMainNodePath = null;
		CQNodeToken.ClearNodeTokenList();
		CQConnectorUtil.ClearLogStack();
	}

	public virtual void initExecutor()
	{
		m_executor.initCQExecutor();
	}

	private void uploadAllNodes(string session, CQNode parentNode, ArrayList files, string baseFilePath)
	{
		CQStopWatch cQStopWatch = CQConnectorUtil.StartTime();
		CQConnectorUtil.WriteStringToLog("{uploadAllNodes}:parentNode " + parentNode);
		CQConnectorUtil.WriteStringToLog("{uploadAllNodes}:list of files " + CQConnectorUtil.ArrayListToStringNode(files));
		CQConnectorUtil.WriteStringToLog("{uploadAllNodes}:baseFilePath " + baseFilePath);
		if (files.size() == 0)
		{
			return;
		}
		// The first file in the list is passed to every task.
		string firstFile = ((CQFileNode)files.get(0)).getFile();
		string path = parentNode.getPath();
		string userID = parentNode.getUserID();
		// Seeded with the parent path and handed to each task, so all uploads in this call share
		// one set.
		ConcurrentHashSet concurrentHashSet = new ConcurrentHashSet();
		concurrentHashSet.add(path);
		java.util.Iterator iterator = files.iterator();
		while (iterator.hasNext())
		{
			CQFileNode cQFileNode = (CQFileNode)iterator.next();
			string file = cQFileNode.getFile();
			// Only files present on disk are queued. The method returns once queuing is done and
			// does not wait for the tasks.
			if (new java.io.File(file).exists())
			{
				ExecuteTask(new FileUploadWrapperTask(this, cQFileNode, path, firstFile, baseFilePath, concurrentHashSet, session, parentNode, userID));
				continue;
			}
			CQConnectorUtil.WriteStringToLog("  {UploadAllNodes} File doesn't exists: ", file);
			// A missing file is recorded together with the base path when one is given.
			if (baseFilePath != null && !java.lang.String.instancehelper_isEmpty(baseFilePath))
			{
				AddToMissingFile(file, baseFilePath);
			}
			else
			{
				AddToMissingFile(file);
			}
		}

		// Frame 0 of a freshly created exception names this method, which labels the timing entry.
		CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
	}

	public virtual void exitExecutor()
	{
		// Polls every 10 ms until no CQTask is running; interruptions are swallowed and polling
		// continues.
		while (CQTask.getConcurrentTasks().get() > 0)
		{
			try
			{
				java.lang.Thread.sleep(10L);
			}
			catch (java.lang.InterruptedException)
			{
			}
		}
		m_executor.shutdown();
		// After shutdown, waits in 5-second slices until the executor reports termination.
		while (!m_executor.isTerminated())
		{
			try
			{
				m_executor.awaitTermination(5L, TimeUnit.SECONDS);
			}
			catch (java.lang.InterruptedException)
			{
			}
		}
	}

	private bool updateProperties(string cmsSession, string nodePath, java.util.concurrent.ConcurrentHashMap propsMap)
	{
		CQStopWatch cQStopWatch = CQConnectorUtil.StartTime();
		CQConnectorUtil.WriteStringToLog("{updateProperties} propsMap ");
		printStringPropertyMap(propsMap);
		CQConnectorUtil.WriteStringToLog("{updateProperties} nodePath " + nodePath);
		// The timer stops before the HTTP update, so the logged time excludes it.
		CQConnectorUtil.EndTime(cQStopWatch, java.lang.Throwable.instancehelper_getStackTrace(new java.lang.Exception())[0].getMethodName());
		return MyHttpClient.UpdateProperties(cmsSession, nodePath, propsMap);
	}

	public static void printStringPropertyMap(java.util.concurrent.ConcurrentHashMap currentMap)
	{
		if (CQConnectorUtil.DEBUGLOGGING)
		{
			try
			{
				if (currentMap != null)
				{
					java.util.Iterator iterator = currentMap.entrySet().iterator();
					while (iterator.hasNext())
					{
						java.util.Map.Entry entry = (java.util.Map.Entry)iterator.next();
						string key = (string)entry.getKey();
						// Each value is cast to an ArrayList of strings. A failed cast is mapped,
						// logged and stored as the error message, not thrown.
						ArrayList arrayList = (ArrayList)entry.getValue();
						CQConnectorUtil.WriteStringToLog("printStringPropertyMap: key" + key + " ");
						if (arrayList != null && arrayList.size() > 0)
						{
							java.util.Iterator iterator2 = arrayList.iterator();
							while (iterator2.hasNext())
							{
								string propertyValue = (string)iterator2.next();
								CQConnectorUtil.WriteStringToLog("printStringPropertyMap : key" + key + " values" + propertyValue);
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStackToLog(ex2);
				SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex2));
			}
		}
	}

	public static void printStringOfFolderDependency(java.util.List currentMap)
	{
		if (CQConnectorUtil.DEBUGLOGGING)
		{
			try
			{
				if (currentMap != null && currentMap.size() > 0)
				{
					int num = 0;
					while (num < currentMap.size())
					{
						// Each element is a Map.Entry whose key is a string and whose value is a
						// list of CQFileNode; the file path of each node is logged.
						java.util.Map.Entry entry = (java.util.Map.Entry)currentMap.get(num);
						string key = (string)entry.getKey();
						ArrayList arrayList = (ArrayList)entry.getValue();
						CQConnectorUtil.WriteStringToLog("printStringOfFolderDependency: key" + key + " ");
						if (arrayList != null && arrayList.size() > 0)
						{
							java.util.Iterator iterator = arrayList.iterator();
							while (iterator.hasNext())
							{
								CQFileNode cQFileNode = (CQFileNode)iterator.next();
								CQConnectorUtil.WriteStringToLog("printStringOfFolderDependency : key" + key + " values" + cQFileNode.getFile());
							}
						}
						num++;
					}
				}
			}
			catch (System.Exception ex)
			{
				java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStackToLog(ex2);
				SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex2));
			}
		}
	}
}
