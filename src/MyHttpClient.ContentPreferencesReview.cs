/*
 * Runs HTTP calls against a content server for sessions held in the shared m_SessionHttpClientMap.
 * The calls download a node's content to a local file, read and write per-user preference values
 * on a node, pick a lock strategy, and fetch or start review comments through the
 * /bin/publishlistener endpoint. Each request method looks up the session's HttpRequestInfo for
 * its client, target host, optional RequestConfig and context, adds an OAuth header, executes the
 * request and treats status 200–399 as success. It then consumes the response entity. Errors are
 * logged, not thrown, so callers see false, an empty list, an empty string or nothing.
 */
using java.io;
using java.lang;
using java.util;
using org.apache.commons.io;
using org.apache.http;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.client.utils;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.protocol;
using org.apache.http.util;
using org.json.simple;
using org.json.simple.parser;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class MyHttpClient : Object
{
    /// <summary>
    /// Returns true only when the status is 200–399, the target file passes the write probe, the
    /// entity is non-null and WriteToFile finishes without throwing; every other path logs and
    /// returns false. An unknown cmsSession makes the map lookup null, which throws inside the try
    /// and ends in false.
    /// </summary>
    public static bool GetNodeContent(string cmsSession, string nodeuri, string fileName)
    {
        CQStopWatch timeTaken = CQConnectorUtil.StartTime();
        try
        {
            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("HTTP DOWNLOAD FILE: ").append(fileName).toString(), nodeuri);
            CloseableHttpClient httpclient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            // The node path is appended to the host URI before encodeQuery runs. The next line
            // turns each literal '+' into %2b so the server does not read it as a space, for
            // example "a+b.xml" becomes "a%2bb.xml". The log line after it records the URL before
            // that replacement.
            string url = encodeQuery(new StringBuilder().append(targetHost.toURI()).append(nodeuri).toString());
            HttpGet httpget = new HttpGet(String.instancehelper_replaceAll(url, "\\+", "%2b"));
            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("GetNodeContent ::HttpGet uri ").append(url).toString());
            RequestConfig config = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (config != null)
            {
                httpget.setConfig(config);
            }
            AddOauthHeader(httpget, Boolean.valueOf(false));
            HttpResponse response = httpclient.execute(targetHost, httpget, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
            // The reason phrase is logged inside its own try, so a failure while reading or
            // logging it does not abort the download.
            try
            {
                CQConnectorUtil.WriteStringToLog(new StringBuilder().append("GetNodeContent :: response ").append(response.getStatusLine().getReasonPhrase()).toString());
            }
            catch (System.Exception exception)
            {
                CQConnectorUtil.WriteStackToLog(exception, nodeuri);
            }
            int status = response.getStatusLine().getStatusCode();
            // Redirect codes (3xx) count as success here, the same as 2xx.
            if (status >= 200 && status < 400)
            {
                CQConnectorUtil.WriteStringToLog(new StringBuilder().append("HTTP DOWNLOAD FILE response is GOOD = ").append(status).toString(), nodeuri);
                HttpEntity entity = response.getEntity();
                File file = new File(fileName);
                // Renaming an existing file onto itself serves as a write-permission probe: a
                // failed rename marks it unwritable. A file that does not exist yet always counts
                // as writable.
                bool cannotWrite = file.exists() && !file.renameTo(file);
                if (cannotWrite)
                {
                    // The entity is consumed before the early return so the connection is released
                    // even though nothing is written.
                    EntityUtils.consume(entity);
                    CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE not written to file PASS due to permissions", nodeuri);
                    CQConnectorUtil.EndTime(timeTaken, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
                    return false;
                }
                if (entity != null)
                {
                    WriteToFile(entity.getContent(), fileName);
                    EntityUtils.consume(entity);
                    CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE written to file PASS", nodeuri);
                    CQConnectorUtil.EndTime(timeTaken, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
                    return true;
                }
                // With a null entity, control falls through to the BAD log and to consume, which
                // does nothing for a null entity, and then the method returns false.
                CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE written to file FAIL", nodeuri);
            }
            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("HTTP DOWNLOAD FILE response is BAD = ").append(status).toString(), nodeuri);
            EntityUtils.consume(response.getEntity());
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, nodeuri);
        }
        // Reached on every non-success path. EndTime is labelled with the name of the current
        // method, taken from the first frame of a fresh exception's stack trace.
        CQConnectorUtil.EndTime(timeTaken, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
        return false;
    }

    /// <summary>
    /// Parses the node's metadata JSON and returns the values stored under userId. For
    /// {"u1":["a","b"]} and userId "u1" it returns [a, b]; for {"u1":5} it returns ["5"]. A missing
    /// key or unparsable JSON gives an empty list.
    /// </summary>
    public static List GetGroupPreferenceNodeInfo(string cmsSession, string nodePath, string userId)
    {
        ArrayList values = new ArrayList();
        try
        {
            string metaDataInfoAsString = GetMetaDataInfoAsString(cmsSession, nodePath);
            JSONParser jSONParser = new JSONParser();
            JSONObject jSONObject = (JSONObject)jSONParser.parse(metaDataInfoAsString);
            if (jSONObject.containsKey(userId))
            {
                object obj = jSONObject.get(userId);
                if (obj is JSONArray)
                {
                    JSONArray jSONArray = (JSONArray)obj;
                    Iterator iterator = jSONArray.iterator();
                    while (iterator.hasNext())
                    {
                        object item = iterator.next();
                        // Each array element is cast to string. A non-string element throws, the
                        // exception is caught and logged, and the elements added before it are
                        // still returned.
                        values.add((string)item);
                    }
                }
                else
                {
                    values.add(Object.instancehelper_toString(obj));
                }
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex);
        }
        return values;
    }

    /// <summary>
    /// Posts a URL-encoded form to the node path that sets fmPreference to every non-empty token.
    /// Tokens ["t1", "", "t2"] send _charset_=utf-8&amp;fmPreference=t1&amp;fmPreference=t2. The
    /// method returns nothing; the outcome is visible only in the log.
    /// </summary>
    public static void SetUserFMPreferneceInfo(string cmsSession, string nodePath, List lockTokenList)
    {
        try
        {
            CloseableHttpClient httpclient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            HttpPost httpPost = new HttpPost(encodeQuery(new StringBuilder().append(targetHost.toURI()).append(nodePath).toString()));
            AddOauthHeader(httpPost, Boolean.valueOf(false));
            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{SetUserFMPreferneceInfo} HttpPost uri ").append(targetHost.toURI()).append(nodePath).toString());
            ArrayList parameters = new ArrayList();
            parameters.add(new BasicNameValuePair("_charset_", "utf-8"));
            // Only a truly empty list sends the null fmPreference entry. A list holding nothing
            // but empty tokens sends _charset_ alone.
            if (!lockTokenList.isEmpty())
            {
                Iterator iterator = lockTokenList.iterator();
                while (iterator.hasNext())
                {
                    string lockToken = (string)iterator.next();
                    if (String.instancehelper_isEmpty(lockToken) || String.instancehelper_equals(lockToken, ""))
                    {
                        continue;
                    }
                    parameters.add(new BasicNameValuePair("fmPreference", lockToken));
                }
            }
            else
            {
                // A pair with a null value is formatted as the bare name, so the body becomes
                // "_charset_=utf-8&fmPreference".
                parameters.add(new BasicNameValuePair("fmPreference", null));
            }
            UrlEncodedFormEntity entity = new UrlEncodedFormEntity(parameters, "UTF-8");
            httpPost.setEntity(entity);
            RequestConfig config = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (config != null)
            {
                httpPost.setConfig(config);
            }
            HttpResponse response = httpclient.execute(targetHost, httpPost, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog(new StringBuilder().append("set user fm preference :: response ").append(response.getStatusLine().getReasonPhrase()).toString());
            }
            catch (System.Exception exception)
            {
                CQConnectorUtil.WriteStackToLog(exception);
            }
            int status = response.getStatusLine().getStatusCode();
            // The entity is consumed before the status is checked, so the connection is freed
            // whatever the outcome. A status outside 200–399 is logged but not reported to the
            // caller.
            EntityUtils.consume(response.getEntity());
            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("HTTP UPDATE PROPERTIES: Response status is: ").append(status).toString());
            if (status >= 200 && status < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex);
        }
    }

    /// <summary>
    /// Same request as the three-argument overload, except that each token is posted under the
    /// field name userName instead of fmPreference. An empty list sends userName with a null value,
    /// which is formatted as the bare name.
    /// </summary>
    public static void SetUserFMPreferneceInfo(string cmsSession, string nodePath, string userName, List lockTokenList)
    {
        try
        {
            CloseableHttpClient httpclient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            HttpPost httpPost = new HttpPost(encodeQuery(new StringBuilder().append(targetHost.toURI()).append(nodePath).toString()));
            AddOauthHeader(httpPost, Boolean.valueOf(false));
            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("{SetUserFMPreferneceInfo} HttpPost uri ").append(targetHost.toURI()).append(nodePath).toString());
            ArrayList parameters = new ArrayList();
            parameters.add(new BasicNameValuePair("_charset_", "utf-8"));
            if (!lockTokenList.isEmpty())
            {
                Iterator iterator = lockTokenList.iterator();
                while (iterator.hasNext())
                {
                    string lockToken = (string)iterator.next();
                    if (String.instancehelper_isEmpty(lockToken) || String.instancehelper_equals(lockToken, ""))
                    {
                        continue;
                    }
                    parameters.add(new BasicNameValuePair(userName, lockToken));
                }
            }
            else
            {
                parameters.add(new BasicNameValuePair(userName, null));
            }
            UrlEncodedFormEntity entity = new UrlEncodedFormEntity(parameters, "UTF-8");
            httpPost.setEntity(entity);
            RequestConfig config = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (config != null)
            {
                httpPost.setConfig(config);
            }
            HttpResponse response = httpclient.execute(targetHost, httpPost, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog(new StringBuilder().append("set user fm prefernce :: response ").append(response.getStatusLine().getReasonPhrase()).toString());
            }
            catch (System.Exception exception)
            {
                CQConnectorUtil.WriteStackToLog(exception);
            }
            int status = response.getStatusLine().getStatusCode();
            EntityUtils.consume(response.getEntity());
            CQConnectorUtil.WriteStringToLog(new StringBuilder().append("HTTP UPDATE PROPERTIES: Response status is: ").append(status).toString());
            if (status >= 200 && status < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex);
        }
    }

    /// <summary>
    /// When ignoreLockTokens is false, locks through LockNodeWebdav with the owner. When it is
    /// true, uses LockNodeHttp, and the owner argument is not passed on.
    /// </summary>
    public static string LockNode(string cmsSession, string nodeName, string owner, bool ignoreLockTokens)
    {
        if (!ignoreLockTokens)
        {
            return LockNodeWebdav(cmsSession, nodeName, owner);
        }
        return LockNodeHttp(cmsSession, nodeName);
    }

    /// <summary>
    /// Forwards to the three-argument overload with true as its last argument.
    /// </summary>
    public static bool UpdateMixinProperties(string session, string path)
    {
        return UpdateMixinProperties(session, path, true);
    }

    /// <summary>
    /// Sends GET /bin/publishlistener?source=&lt;nodePath&gt;&amp;operation=COMMENTS and returns
    /// the response body decoded as UTF-8. It returns "" on a non-2xx/3xx status, a null entity or
    /// a caught exception.
    /// </summary>
    public static string GetReviewComments(string cmsSession, string nodePath)
    {
        // These session lookups sit outside the try, so an unregistered cmsSession throws to the
        // caller instead of returning "".
        CloseableHttpClient httpclient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        string comments = "";
        try
        {
            string url = encodeQuery(targetHost.toURI() + "/bin/publishlistener");
            ArrayList parameters = new ArrayList();
            parameters.add(new BasicNameValuePair("source", nodePath));
            parameters.add(new BasicNameValuePair("operation", "COMMENTS"));
            // The query is appended after encodeQuery and is form-encoded by URLEncodedUtils, so
            // "/content/a b" is sent as source=%2Fcontent%2Fa+b&operation=COMMENTS.
            url = url + "?" + URLEncodedUtils.format(parameters, "utf-8");
            HttpGet httpget = new HttpGet(url);
            AddOauthHeader(httpget, Boolean.valueOf(true));
            RequestConfig config = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (config != null)
            {
                httpget.setConfig(config);
            }
            HttpResponse response = httpclient.execute(targetHost, httpget, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            int statusCode = response.getStatusLine().getStatusCode();
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP GetReviewComments response is GOOD = " + statusCode, url);
                HttpEntity entity = response.getEntity();
                if (entity != null)
                {
                    InputStream input = entity.getContent();
                    // The whole body is read into memory before the entity is consumed. A failure
                    // while reading leaves comments as "".
                    comments = IOUtils.toString(input, "UTF-8");
                    EntityUtils.consume(entity);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP GetReviewComments response is BAD = " + statusCode, url);
                EntityUtils.consume(response.getEntity());
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex);
        }
        return comments;
    }

    /// <summary>
    /// Sends the same listener request with operation=REVIEW and returns true for any status from
    /// 200 to 399, whatever the body holds. As in GetReviewComments, the session lookup runs before
    /// the try, so an unknown session throws instead of returning false.
    /// </summary>
    public static bool StartReviewComments(string cmsSession, string nodePath)
    {
        CloseableHttpClient httpclient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        Boolean result = Boolean.valueOf(false);
        try
        {
            string url = encodeQuery(targetHost.toURI() + "/bin/publishlistener");
            ArrayList parameters = new ArrayList();
            parameters.add(new BasicNameValuePair("source", nodePath));
            parameters.add(new BasicNameValuePair("operation", "REVIEW"));
            url = url + "?" + URLEncodedUtils.format(parameters, "utf-8");
            HttpGet httpget = new HttpGet(url);
            AddOauthHeader(httpget, Boolean.valueOf(true));
            RequestConfig config = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (config != null)
            {
                httpget.setConfig(config);
            }
            HttpResponse response = httpclient.execute(targetHost, httpget, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            int statusCode = response.getStatusLine().getStatusCode();
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP StartReviewComments response is GOOD = " + statusCode, url);
                result = Boolean.valueOf(true);
                HttpEntity entity = response.getEntity();
                if (entity != null)
                {
                    // The body is not used; it is consumed only to release the connection.
                    EntityUtils.consume(entity);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP StartReviewComments response is BAD = " + statusCode, url);
                EntityUtils.consume(response.getEntity());
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex);
        }
        // result is a boxed Boolean, so it is checked for null before it is unboxed. False is
        // returned unless the success branch has run.
        return result != null && result.booleanValue();
    }
}
