/*
 * Opens, checks, browses, searches and closes connector sessions against a content repository
 * reached over HTTP. CreateCRXSession must run first for a session name. It sets the global
 * logging and dependency flags, initialises that session's HTTP client and records the user's
 * preference node path, and the later calls reach that client through the same cmsSession string.
 * Each public method times itself with a stopwatch. Java exceptions are logged, and in several
 * methods stored as the error message, rather than thrown, so callers see null or false.
 * GetChildrenNode turns a JSON listing into an XML file in the TEMP folder and returns its path.
 */
using System;
using IKVM.Runtime;
using java.io;
using java.net;
using java.util;
using javax.xml.parsers;
using javax.xml.transform;
using javax.xml.transform.dom;
using javax.xml.transform.stream;
using org.apache.jackrabbit.jcr2dav;
using org.json.simple;
using org.json.simple.parser;
using org.w3c.dom;
using Exception = java.lang.Exception;
using Throwable = java.lang.Throwable;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class CQConnectorInterface
	: java.lang.Object
{
    /// <summary>
    /// Returns true only when the session's HTTP client initialises and the repository check and
    /// preference lookup finish without an exception. A failed client init returns false without
    /// storing an error message. An exception clears m_rep and m_server, stores its message and
    /// returns false. The name parameter is the cmsSession key that the other methods use to reach
    /// this session.
    /// </summary>
    public virtual bool CreateCRXSession(String name, String server, String userName, String password, String workSpace, String userArea, String pid, String mainIsServer, bool isDebugLogOn, bool isResolveOneLevelDepOn, bool isCheckinWithDep, bool useoauth)
    {
        CQStopWatch cQStopWatch = CQConnectorUtil.StartTimeF();
        CQConnectorUtil.AlwaysWriteStringToLog("{CreateCRXSession} :");
        try
        {
            m_fmprocid = pid;
            // The comparison is exact and case-sensitive: only "YES" marks this as the main
            // server, while any other value, including "yes", leaves the flag false.
            if (java.lang.String.instancehelper_equals(mainIsServer, "YES"))
            {
                isMainServer = true;
            }
            else
            {
                isMainServer = false;
            }
            // Cache settings are read before the cache is built, and the new InMemoryCache
            // replaces whatever inmemCache held, so creating a session again starts with an empty
            // cache object.
            CQXmlParser.GetCacheInitDetails();
            inmemCache = new InMemoryCache(CQConnectorUtil.MaxCacheCapacity.intValue());
        }
        catch (System.Exception ex)
        {
            // MapException yields null when the caught .NET exception has no java.lang.Exception
            // form. Those exceptions are rethrown unchanged, and only Java exceptions are handled
            // here. Every catch block below follows the same pattern.
            Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            // A failure in this setup block is recorded, but it does not end the login: execution
            // goes on to ClearOperationState and the second block.
            m_rep = null;
            m_server = null;
            SetErrorMessage(Throwable.instancehelper_getMessage(exception));
            CQConnectorUtil.WriteStackToLog(exception);
        }
        ClearOperationState();
        try
        {
            CQConnectorUtil.SetDebugLogOnOrOff(isDebugLogOn);
            CQConnectorUtil.SetResolveOneLevelDepOnOrOf(isResolveOneLevelDepOn);
            CQConnectorUtil.SetCheckInWithDep(isCheckinWithDep);
            CQConnectorUtil.SetisSingleSignOn(useoauth);
            CQConnectorUtil.WriteStringToLog("{CreateSession} Login");
            String cmsSession = name;
            CQConnectorUtil.WriteStringToLog("{CreateSession} Login", true);
            CQConnectorUtil.WriteStringToLog("{CreateSession} : cmsSession" + name);
            // The call receives both the session name as given and its lower-cased form, so names
            // differing only in case pass the same lower-cased value.
            CQConnectorUtil.createCRXApplicationDir(cmsSession, userArea, java.lang.String.instancehelper_toLowerCase(name));
            CQConnectorUtil.AlwaysWriteStringToLog("{CreateSession} : createCRXApplicationDir " + userArea + " " + java.lang.String.instancehelper_toLowerCase(name));
            if (useoauth)
            {
                // Clearing and reloading the token list inside one lock keeps other code that
                // locks OauthVariables from seeing the list empty or half loaded.
                lock (OauthVariables)
                {
                    OauthVariables.clear();
                    CQXmlParser.GetOauthTokenListFromCQPreferenceFile();
                }
            }
            URL uRL = new URL(server);
            int port = uRL.getPort();
            m_server = uRL.getProtocol() + "://" + uRL.getHost() + ":" + java.lang.Integer.toString(port);
            CQConnectorUtil.AlwaysWriteStringToLog("{CreateSession} : server " + m_server);
            CQConnectorUtil.WriteStringToLog("{CreateSession} Init HttpClient");
            // The OAuth and password paths differ only in which initializer builds the session's
            // HTTP client. A failure of either ends the login with false and leaves no error
            // message.
            if (useoauth)
            {
                if (!MyHttpClient.InitHttpClientOauth(cmsSession, m_server, userName, password, workSpace))
                {
                    CQConnectorUtil.WriteStringToLog("{CreateSession} Init HttpClient", true);
                    CQConnectorUtil.EndTimeF(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
                    return false;
                }
            }
            else if (!MyHttpClient.InitHttpClient(cmsSession, m_server, userName, password, workSpace))
            {
                CQConnectorUtil.WriteStringToLog("{CreateSession} Init HttpClient", true);
                CQConnectorUtil.EndTimeF(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
                return false;
            }
            CQConnectorUtil.AlwaysWriteStringToLog("{CreateSession} Init HttpClient", true);
            CQConnectorUtil.AlwaysWriteStringToLog("{CreateSession} Repository is CQ");
            RepositoryIsCQ(cmsSession);
            CQConnectorUtil.WriteStringToLog("{CreateSession} Repository is CQ", true);
            // m_rep is reset on every successful login, so a repository object obtained earlier by
            // CheckIfServerIsRunning is dropped.
            m_rep = null;
            m_SortChildren = false;
            // The map is keyed by session name, so logging in again with the same name overwrites
            // the stored preference node path.
            m_SessionUserPrefNodeMap.put(cmsSession, MyHttpClient.GetPreferenceNodePath(cmsSession, userName));
            CQConnectorUtil.EndTimeF(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
            return true;
        }
        catch (System.Exception ex)
        {
            Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            m_rep = null;
            m_server = null;
            SetErrorMessage(Throwable.instancehelper_getMessage(exception));
            CQConnectorUtil.WriteStackToLog(exception);
            CQConnectorUtil.EndTimeF(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
            return false;
        }
    }

    /// <summary>
    /// Errors from the delete are logged and swallowed, apart from non-Java exceptions, so the
    /// caller gets no signal when the file remains.
    /// </summary>
    public static void DeleteLocalFile(String filename, String cmssesion)
    {
        CQStopWatch cQStopWatch = CQConnectorUtil.StartTime();
        try
        {
            CQConnectorUtil.deleteLocalFile(filename);
        }
        catch (System.Exception ex)
        {
            Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception);
        }
        // Index 0 of a freshly created stack trace is the current method, so the timing entry is
        // labelled with this method's name. The other timing calls in the file use the same
        // lookup.
        CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
    }

    /// <summary>
    /// Succeeds when the JCR-over-WebDAV factory returns a repository for the given URI, which is
    /// also kept in m_rep as a side effect. A null repository or any Java exception gives false.
    /// </summary>
    public virtual bool CheckIfServerIsRunning(String server)
    {
        CQStopWatch cQStopWatch = CQConnectorUtil.StartTime();
        try
        {
            Jcr2davRepositoryFactory jcr2davRepositoryFactory = new Jcr2davRepositoryFactory();
            HashMap hashMap = new HashMap();
            hashMap.put("org.apache.jackrabbit.repository.uri", server);
            CQConnectorUtil.WriteStringToLog("{Get Repository}");
            m_rep = jcr2davRepositoryFactory.getRepository(hashMap);
            CQConnectorUtil.WriteStringToLog("{Get Repository}", true);
            if (m_rep != null)
            {
                CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
                return true;
            }
        }
        catch (System.Exception ex)
        {
            Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception);
        }
        CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
        return false;
    }

    /// <summary>
    /// Builds a CQNode for the path with the session's user ID and reports whether the node exists.
    /// A missing node gives false, but an exception during the lookup returns whatever
    /// CRXSessionRefresh returns for the session.
    /// </summary>
    public virtual bool CRXNodeRefresh(String cmsSession, String nodePath)
    {
        CQStopWatch cQStopWatch = CQConnectorUtil.StartTime();
        try
        {
            CQConnectorUtil.WriteStringToLog("{CRXNodeRefresh}" + cmsSession + " " + nodePath);
            CQNode cQNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
            CQConnectorUtil.WriteStringToLog("{CRXNodeRefresh} cq node is " + cQNode.getName() + " " + cQNode.getPath());
            if (cQNode.exists())
            {
                CQConnectorUtil.WriteStringToLog("{CRXNodeRefresh} cq node is exsists" + cQNode.getName() + " " + cQNode.getPath());
                CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
                return true;
            }
        }
        catch (System.Exception ex)
        {
            Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            // The node path goes into the stack log, so the failing path can be identified.
            CQConnectorUtil.WriteStackToLog(exception, nodePath);
            CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
            return CRXSessionRefresh(cmsSession);
        }
        CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
        return false;
    }

    public virtual void setResolveLevelOneDep(bool newval)
    {
        CQConnectorUtil.SetResolveOneLevelDepOnOrOf(newval);
    }

    public virtual bool CRXIsNode(String cmsSession, String nodePath)
    {
        CQStopWatch cQStopWatch = CQConnectorUtil.StartTime();
        try
        {
            // PathExists is called once for this log line and again for the returned value, so the
            // logged value and the result come from separate calls.
            CQConnectorUtil.WriteStringToLog("{CRXIsNode} : nodePath " + nodePath + " PathExists" + java.lang.String.valueOf(MyHttpClient.PathExists(cmsSession, nodePath)));
            CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
            return MyHttpClient.PathExists(cmsSession, nodePath);
        }
        catch (System.Exception ex)
        {
            Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception, nodePath);
            CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
        }
        // This line is reached only after a Java exception, because every normal path through the
        // try block returns.
        return false;
    }

    /// <summary>
    /// m_document and m_element are cleared before parsing, so readPreference starts without a
    /// previously loaded document. On an exception the message is stored and the method returns
    /// false.
    /// </summary>
    public virtual bool CQReadPreference(String prefFileName, String appDataPrefFile)
    {
        CQStopWatch cQStopWatch = CQConnectorUtil.StartTime();
        try
        {
            m_document = null;
            m_element = null;
            CQConnectorUtil.WriteStringToLog("{Read Preference}" + appDataPrefFile + " " + prefFileName);
            bool result = readPreference(prefFileName, appDataPrefFile);
            CQConnectorUtil.WriteStringToLog("{Read Preference}", true);
            CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
            return result;
        }
        catch (System.Exception ex)
        {
            Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception);
            SetErrorMessage(Throwable.instancehelper_getMessage(exception));
            CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
        }
        return false;
    }

    /// <summary>
    /// Works in three stages: buildQuery turns the query file into text, executeQuery runs that
    /// text for the session, and createSearchResult converts the raw result into the returned
    /// string. The result is null when the built query is null or empty, when the raw result is
    /// empty, or on any Java exception, which also stores the error message.
    /// </summary>
    public virtual String CQAdvanceSearchQueryExec(String cmsSession, String queryFile)
    {
        CQStopWatch cQStopWatch = CQConnectorUtil.StartTime();
        ClearOperationState();
        try
        {
            CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Builder");
            java.lang.StringBuilder stringBuilder = buildQuery(queryFile);
            CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Builder", true);
            if (stringBuilder == null || stringBuilder.length() == 0)
            {
                CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
                return null;
            }
            CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Execute");
            String queryResult = executeQuery(cmsSession, stringBuilder);
            CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Execute", true);
            if (!java.lang.String.instancehelper_isEmpty(queryResult))
            {
                CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query - Search Result");
                String searchResult = createSearchResult(cmsSession, queryResult);
                CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query - Search Result", true);
                CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
                return searchResult;
            }
        }
        catch (System.Exception ex)
        {
            Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception);
            SetErrorMessage(Throwable.instancehelper_getMessage(exception));
        }
        CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
        return null;
    }

    /// <summary>
    /// Returns a fixed marker string whatever the session. ClearOperationState still runs here, as
    /// it does in the other browsing calls.
    /// </summary>
    public virtual String GetRootNode(String cmsSession)
    {
        CQConnectorUtil.WriteStringToLog("{GetRootNode}");
        ClearOperationState();
        return "/:/";
    }

    public virtual String GetChildrenNode(String cmsSession, String parentNodePath)
    {
        CQStopWatch cQStopWatch = CQConnectorUtil.StartTime();
        CQConnectorUtil.WriteStringToLog("{GetChildrenNode} cmsSession " + cmsSession + " parentNodePath  " + parentNodePath);
        ClearOperationState();
        try
        {
            String metaDataInfoAsString = MyHttpClient.GetMetaDataInfoAsString(cmsSession, parentNodePath + ".1.json");
            File file = null;
            CQConnectorUtil.WriteStringToLog("GetChildrenNode GetMetaDataInfoAsString result " + metaDataInfoAsString);
            DocumentBuilderFactory documentBuilderFactory = DocumentBuilderFactory.newInstance();
            DocumentBuilder documentBuilder = documentBuilderFactory.newDocumentBuilder();
            // parseJson adds the children under a single "root" element, so the written document
            // has exactly one root even when nothing is appended.
            Document document = documentBuilder.newDocument();
            Element element = document.createElement("root");
            document.appendChild(element);
            document.setStrictErrorChecking(false);
            String userId = MyHttpClient.GetUserID(cmsSession);
            JSONParser jSONParser = new JSONParser();
            // parse returns null only for JSON "null" text, which is logged and leads to a null
            // return. A top-level array fails the JSONObject cast and goes to the catch, which
            // also returns null.
            object obj = jSONParser.parse(metaDataInfoAsString);
            if (obj != null)
            {
                JSONObject json = (JSONObject)obj;
                parseJson(cmsSession, json, element, document, parentNodePath, userId, null, false, false);
                TransformerFactory transformerFactory = TransformerFactory.newInstance();
                Transformer transformer = transformerFactory.newTransformer();
                transformer.setOutputProperty("encoding", "utf-8");
                transformer.setOutputProperty("omit-xml-declaration", "no");
                transformer.setOutputProperty("standalone", "no");
                transformer.setOutputProperty("indent", "yes");
                // Both vendor-specific indent-amount keys are set, so the two-space indent applies
                // whichever of the two transformer families is loaded. The standard "indent"
                // property alone leaves the amount to the implementation.
                transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
                transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
                DOMSource domSource = new DOMSource(document);
                // The file is named inside the folder given by the TEMP environment variable. The
                // file stays there after the method returns, and only its path goes back to the
                // caller.
                file = new File(generateUniqueXmlFileName(java.lang.System.getenv("TEMP")));
                StreamResult streamResult = new StreamResult(file);
                transformer.transform(domSource, streamResult);
                CQConnectorUtil.WriteStringToLog("GetChildrenNode xmlFile " + file.toString());
                String xmlFilePath = file.toString();
                return xmlFilePath;
            }
            CQConnectorUtil.WriteStringToLog("GetChildrenNode GetMetaDataInfoAsString result empty and object null");
        }
        catch (System.Exception ex)
        {
            Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception);
            // Here the message is stored wrapped in parentheses, while the other methods store it
            // bare.
            SetErrorMessage("(" + Throwable.instancehelper_getMessage(exception) + ")");
        }
        CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
        return null;
    }

    /// <summary>
    /// Logs out the session's HTTP client, then calls cleanUp for that session. If logout throws,
    /// cleanUp is skipped, and the error is logged with a marker text and stored.
    /// </summary>
    public virtual void CRXSessionLogout(String cmsSession)
    {
        CQStopWatch cQStopWatch = CQConnectorUtil.StartTime();
        CQConnectorUtil.WriteStringToLog("CRXSessionLogout cmsSession " + cmsSession);
        ClearOperationState();
        try
        {
            MyHttpClient.LogoutHttpClient(cmsSession);
            CQConnectorUtil.cleanUp(cmsSession);
        }
        catch (System.Exception ex)
        {
            Exception exception = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception, "!!! COULD NOT LOGOUT GRACEFULLY !!!");
            SetErrorMessage(Throwable.instancehelper_getMessage(exception));
        }
        CQConnectorUtil.EndTime(cQStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
    }
}
