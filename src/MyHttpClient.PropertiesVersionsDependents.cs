/*
 * Sends property updates to a content repository over HTTP and reads version and dependency data
 * back, using the client, target host, request config and context stored for each session key in
 * m_SessionHttpClientMap. A session must be registered in that map before any of these methods is
 * called. The two version readers fetch JSON through GetMetaDataInfoAsString by appending a
 * selector to the node path, then parse it with json-simple. The dependents lookup checks the
 * CQConnectorInterface cache before its request and records its outcome there afterwards. Errors
 * that ByteCodeHelper.MapException can map are logged and turned into a false, null or partial
 * result; any other error is rethrown.
 */
using java.lang;
using java.util;
using java.util.concurrent;
using org.apache.http;
using org.apache.http.client;
using org.apache.http.client.methods;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.utils;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.util;
using org.json.simple;
using org.json.simple.parser;
using IKVM.Runtime;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class MyHttpClient
{
    /// <summary>
    /// Posts form-encoded properties to nodePath, where each propsMap value must be an ArrayList of
    /// strings. A key whose list is empty is sent once with a null value, which the log treats as a
    /// removal. Returns true only when the last request answers 2xx or 3xx. A value of any other
    /// type fails its cast and lands in the outer catch, which returns false.
    /// </summary>
    public static bool UpdateProperties(string cmsSession, string nodePath, ConcurrentHashMap propsMap)
    {
        try
        {
            CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            // The target host URI and nodePath are joined before encodeQuery runs, so nodePath
            // needs its leading slash.
            HttpPost httpPost = new HttpPost(encodeQuery(new StringBuilder().append(targetHost.toURI()).append(nodePath).toString()));
            AddOauthHeader(httpPost, Boolean.valueOf(false));
            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{UpdateProperties} HttpPost uri ").append(targetHost.toURI()).append(nodePath).toString());
            ArrayList urlParameters = new ArrayList();
            // Every batch begins with _charset_, and it is added again after each flush below, so
            // each request carries it.
            urlParameters.add(new BasicNameValuePair("_charset_", "utf-8"));
            Iterator iterator = propsMap.entrySet().iterator();
            while (iterator.hasNext())
            {
                Map.Entry keyValue = (Map.Entry)iterator.next();
                if (((ArrayList)keyValue.getValue()).size() == 0)
                {
                    urlParameters.add(new BasicNameValuePair((string)keyValue.getKey(), null));
                    CQConnectorUtil.WriteStringToLog("HTTP UPDATE REMOVING PROPERTY", (string)keyValue.getKey());
                }
                else
                {
                    Iterator iterator2 = ((ArrayList)keyValue.getValue()).iterator();
                    while (iterator2.hasNext())
                    {
                        string val = (string)iterator2.next();
                        urlParameters.add(new BasicNameValuePair((string)keyValue.getKey(), val));
                        CQConnectorUtil.WriteStringToLog(new StringBuilder().append("HTTP UPDATE PROPERTIES: value = ").append(val).toString(), (string)keyValue.getKey());
                    }
                }
                // The size check runs only after all of a key's values have been added, so one
                // key's values are never split across requests and a batch can go past MAX_PROPS.
                // If MAX_PROPS were 3, two keys with two values each would give 1+2=3 pairs (no
                // flush), then 5 pairs, which are all sent together.
                if (urlParameters.size() > MyHttpClient.MAX_PROPS)
                {
                    UrlEncodedFormEntity entity = new UrlEncodedFormEntity(urlParameters, "UTF-8");
                    // The same HttpPost is reused for each batch, with only its entity replaced.
                    httpPost.setEntity(entity);
                    RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
                    if (requestConfig != null)
                    {
                        httpPost.setConfig(requestConfig);
                    }
                    // The status of an intermediate batch is only logged, and a failing batch
                    // neither stops the loop nor affects the return value.
                    HttpResponse response = closeableHttpClient.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
                    // A failure while reading the reason phrase is logged here, so it does not
                    // abort the update.
                    try
                    {
                        CQConnectorUtil.WriteStringToLog(new StringBuilder().append("update properties :: response ").append(response.getStatusLine().getReasonPhrase()).toString());
                    }
                    catch (System.Exception ex)
                    {
                        Exception e1 = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
                        if (e1 == null)
                            throw;
                        CQConnectorUtil.WriteStackToLog(e1);
                    }
                    int statusCode = response.getStatusLine().getStatusCode();
                    // The response is consumed so the connection is released before the same
                    // client sends the next batch.
                    EntityUtils.consume(response.getEntity());
                    CQConnectorUtil.WriteStringToLog(new StringBuilder().append("HTTP UPDATE PROPERTIES: Response status is: ").append(statusCode).toString());
                    if (statusCode >= 200 && statusCode < 400)
                    {
                        CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
                    }
                    urlParameters = new ArrayList();
                    urlParameters.add(new BasicNameValuePair("_charset_", "utf-8"));
                }
            }
            // Sends what is left after the loop. An empty propsMap, or a flush on the last key,
            // leaves a request holding only _charset_.
            UrlEncodedFormEntity entity2 = new UrlEncodedFormEntity(urlParameters, "UTF-8");
            httpPost.setEntity(entity2);
            RequestConfig requestConfig2 = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig2 != null)
            {
                httpPost.setConfig(requestConfig2);
            }
            HttpResponse response2 = closeableHttpClient.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
            int statusCode2 = response2.getStatusLine().getStatusCode();
            EntityUtils.consume(response2.getEntity());
            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("HTTP UPDATE PROPERTIES: Response status is: ").append(statusCode2).toString());
            // Any other status skips this return and reaches the BAD log and false below.
            if (statusCode2 >= 200 && statusCode2 < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
                return true;
            }
        }
        catch (System.Exception ex)
        {
            // When the mapping gives null, the original exception is rethrown; otherwise it is
            // logged and the method reports false.
            Exception e2 = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (e2 == null)
                throw;
            CQConnectorUtil.WriteStackToLog(e2);
        }
        CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is BAD");
        return false;
    }

    /*
     * Used to get version labels on versioned nodes
     */
    public static string GetNodeVersionLabels(string session, string path)
    {
        // Returns the raw text for path plus ".0.json" without parsing it, so "/content/a" is
        // fetched as "/content/a.0.json".
        return GetMetaDataInfoAsString(session, new StringBuilder().append(path).append(".0.json").toString());
    }

    /// <summary>
    /// Reads nodePath plus ".version.json" and returns the renditionsPath of the first object in
    /// the "versions" array that has one. Returns null if there is no such entry, the key is absent
    /// or not an array, or fetching or parsing fails.
    /// </summary>
    public static string GetAnyVersionNodePath(string cmsSession, string nodePath)
    {
        string result = null;
        try
        {
            string versionJson = GetMetaDataInfoAsString(cmsSession, new StringBuilder().append(nodePath).append(".version.json").toString());
            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("VersionJson:").append(versionJson).toString());
            JSONParser jsonParser = new JSONParser();
            global::System.Object parsed = jsonParser.parse(versionJson);

            // A reply whose root is not a JSON object fails this cast; the failure is logged and
            // the method returns null.
            JSONObject jsonobj = (JSONObject)parsed;

            global::System.Object obj = jsonobj.get("versions");
            if (obj is JSONArray)
            {
                JSONArray jsonArray = (JSONArray)obj;

                for (int index = 0; index < jsonArray.size(); ++index)
                {
                    // Entries that are not objects are skipped without being logged.
                    if (jsonArray.get(index) is JSONObject)
                    {
                        global::System.Object version = jsonArray.get(index);
                        if (((JSONObject)version).containsKey("renditionsPath"))
                        {
                            result = Object.instancehelper_toString(((JSONObject)version).get("renditionsPath"));
                            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("versionRenditionPath:").append(result).toString());
                            // The first match wins, so later versions are never examined.
                            break;
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Exception e = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (e == null)
                throw;
            CQConnectorUtil.WriteStackToLog(e);
        }
        return result;
    }

    /// <summary>
    /// Builds one pair for each object in "versions" that has a "comment", in array order, using
    /// the same ".version.json" reply as the method above. If fetching or parsing fails before the
    /// list is created, it returns null. If "versions" is missing, it returns an empty list.
    /// </summary>
    public static List GetAnyVersionCommentsNodePath(string cmsSession, string nodePath)
    {
        string versionComment = null;
        ArrayList comments = null;
        try
        {
            string versionJson = GetMetaDataInfoAsString(cmsSession, new StringBuilder().append(nodePath).append(".version.json").toString());
            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("VersionJson:").append(versionJson).toString());
            JSONParser jsonParser = new JSONParser();
            global::System.Object parsed = jsonParser.parse(versionJson);

            JSONObject jsonobj = (JSONObject)parsed;

            global::System.Object obj = jsonobj.get("versions");
            // The list is created only after parsing succeeds, so callers must handle a null
            // result as well as an empty one.
            comments = new ArrayList();
            if (obj is JSONArray)
            {
                JSONArray jsonArray = (JSONArray)obj;

                for (int index = 0; index < jsonArray.size(); ++index)
                {
                    if (jsonArray.get(index) is JSONObject)
                    {
                        global::System.Object version = jsonArray.get(index);
                        if (((JSONObject)version).containsKey("comment"))
                        {
                            versionComment = Object.instancehelper_toString(((JSONObject)version).get("comment"));
                            string versionId = Object.instancehelper_toString(((JSONObject)version).get("id"));
                            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("comment:").append(versionComment).append("id ").append(versionId).toString());
                            // The comment goes in the name slot and the version id in the value
                            // slot, so readers call getName for the comment and getValue for the
                            // id.
                            comments.add(new BasicNameValuePair(versionComment, versionId));
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Exception e = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (e == null)
                throw;
            CQConnectorUtil.WriteStackToLog(e);
        }
        return comments;
    }

    /// <summary>
    /// Asks /bin/publishlistener for the paths that the node references directly, one level deep,
    /// and returns the strings from "paths" followed by those from "missing". Failures are logged
    /// and give a list holding whatever had been gathered, often empty. Only an answer read in full
    /// is recorded against the request URL in the connector cache.
    /// </summary>
    public static List GetAllDependantsByBFSLevel1(string cmsSession, string path)
    {
        // Both the success return and the fallback exit stop the watch, but the cache-hit return
        // skips EndTime.
        CQStopWatch stopWatch = CQConnectorUtil.StartTime();
        // Unlike the rest of the method, these lookups sit outside the try, so any exception they
        // raise reaches the caller instead of being logged.
        CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        ArrayList dependents = new ArrayList();
        string url;
        // Both strings start empty, so the final cache update still has a URL if building the
        // request fails.
        string uri = url = "";
        try
        {
            string serviceUri = encodeQuery(new StringBuilder().append(targetHost.toURI()).append("/bin/publishlistener").toString());
            ArrayList parameters = new ArrayList();
            parameters.add(new BasicNameValuePair("operation", "visit"));
            parameters.add(new BasicNameValuePair("traverse", "DIRECTNONKEYEDREFS"));
            parameters.add(new BasicNameValuePair("root", path));
            parameters.add(new BasicNameValuePair("visitor", "path"));
            // For root "/content/a" the query is
            // operation=visit&traverse=DIRECTNONKEYEDREFS&root=%2Fcontent%2Fa&visitor=path, and
            // this full string is the cache key.
            url = uri = new StringBuilder().append(serviceUri).append("?").append(URLEncodedUtils.format(parameters, "utf-8")).toString();
            CustomPair pair = CQConnectorInterface.addToCache(path, uri);
            // A non-null value on the returned pair is taken as the earlier answer and returned as
            // is, with no request sent.
            if (pair != null && pair.value != null)
                return (List)pair.value;
            HttpGet httpGet = new HttpGet(uri);
            AddOauthHeader(httpGet, Boolean.valueOf(true));
            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpGet.setConfig(requestConfig);
            }
            HttpResponse response = client.execute(targetHost, httpGet, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog(new StringBuilder().append("is version api package installed :: response ").append(response.getStatusLine().getReasonPhrase()).toString());
            }
            catch (System.Exception ex)
            {
                Exception e2 = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (e2 == null)
                    throw;
                CQConnectorUtil.WriteStackToLog(e2);
            }
            int statusCode = response.getStatusLine().getStatusCode();
            // Only a 2xx or 3xx status with a body parses the reply. A good status with no entity
            // falls through to the shared exit, which returns the empty list without caching it.
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog(new StringBuilder().append("HTTP GetAllDependantsByBFS response is GOOD = ").append(statusCode).toString(), uri);
                HttpEntity entity = response.getEntity();
                if (entity != null)
                {
                    // The whole body is read as UTF-8 before it is logged and parsed.
                    string body = EntityUtils.toString(entity, "UTF-8");
                    CQConnectorUtil.WriteStringToLog(new StringBuilder().append("HTTP GetAllDependantsByBFS Response = ").append(body).toString());
                    // The body has already been read into a string, so this consume only releases the
                    // connection.
                    EntityUtils.consume(entity);
                    JSONParser jsonParser = new JSONParser();
                    global::System.Object parsed = jsonParser.parse(body);
                    // A body that is not a JSON object fails here; the error is logged and control
                    // falls to the fallback exit.
                    JSONObject jsonobj = (JSONObject)parsed;
                    global::System.Object obj = jsonobj.get("paths");
                    if (obj is JSONArray)
                    {
                        JSONArray jsonArray = (JSONArray)obj;

                        for (int index = 0; index < jsonArray.size(); ++index)
                        {
                            // Entries that are not strings are dropped, and duplicates across the
                            // two arrays are kept. {"paths":["/a","/b"],"missing":["/c"]} gives
                            // ["/a","/b","/c"].
                            if (jsonArray.get(index) is string)
                            {
                                dependents.add(Object.instancehelper_toString(jsonArray.get(index)));
                            }
                        }
                    }
                    obj = jsonobj.get("missing");
                    if (obj is JSONArray)
                    {
                        JSONArray jsonArray = (JSONArray)obj;

                        for (int index = 0; index < jsonArray.size(); ++index)
                        {
                            if (jsonArray.get(index) is string)
                            {
                                dependents.add(Object.instancehelper_toString(jsonArray.get(index)));
                            }
                        }
                    }
                    CQConnectorUtil.EndTime(stopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
                    // Only this path stores a non-null list, so only a fully parsed reply is
                    // answered later from the cache.
                    CQConnectorInterface.updateWithResponse(path, url, false, dependents);
                    return dependents;
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog(new StringBuilder().append("HTTP CommentStatusChange response is BAD = ").append(statusCode).toString(), uri);
                // On a bad status the entity is consumed so the connection is released even though
                // the body is ignored.
                EntityUtils.consume(response.getEntity());
            }
        }
        catch (System.Exception ex)
        {
            Exception e = ByteCodeHelper.MapException<Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (e == null)
                throw;
            CQConnectorUtil.WriteStackToLog(e);
        }
        // This exit is reached on a bad status, on a good status with no entity, and after any
        // caught exception.
        CQConnectorUtil.EndTime(stopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
        // The fallback path leaves the entry under the same URL without a result, so a failed
        // lookup is asked again instead of being answered from the cache.
        CQConnectorInterface.updateWithResponse(path, url, false, null);
        return dependents;
    }
}
