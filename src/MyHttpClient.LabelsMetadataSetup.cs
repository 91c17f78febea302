/*
 * Sends HTTP requests for a connector session to a content repository server: it posts version
 * labels, uploads a metadata JSON file with PUT, and reads the installed-package list to get a
 * version string. Each public method finds the session's HttpRequestInfo in the shared static map
 * m_SessionHttpClientMap, builds the URL from the target host's URI plus a path through
 * encodeQuery, applies the session's RequestConfig when there is one, adds an OAuth header and
 * runs the request with the session's context. Any status from 200 through 399 counts as success.
 * Response bodies are consumed so the pooled connection can be reused. Exceptions that map to
 * java.lang.Exception are logged and turned into false or null, and all others are rethrown.
 */
using com.google.gson.reflect;
using IKVM.Attributes;
using IKVM.Runtime;
using org.apache.http;
using org.apache.http.auth;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.entity;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.util;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class MyHttpClient : java.lang.Object
{
    /// <summary>
    /// Posts the versionLabels string unchanged as a UTF-8 text body. A session key missing from
    /// the map leads to a null HttpRequestInfo and a failure inside the try, so the method returns
    /// false.
    /// </summary>
    public static bool SetNodeVersionLabels(string cmsSession, string uri, string versionLabels)
    {
        // Declared outside the try so the status check below can read it; the catch returns, so
        // the variable is always assigned when control gets there.
        HttpResponse httpResponse;
        try
        {
            MyHttpClient.HttpRequestInfo httpRequestInfo = (MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession);
            CloseableHttpClient closeableHttpClient = httpRequestInfo.getClient();
            HttpHost targetHost = httpRequestInfo.getTargetHost();
            string url = MyHttpClient.encodeQuery(targetHost.toURI() + uri);
            // After encodeQuery, each literal plus sign is replaced with %2b so the server does
            // not read it as a space, e.g. "/a+b" becomes "/a%2bb". The pattern is a regex, so the
            // plus has to be escaped.
            HttpPost httpPost = new HttpPost(java.lang.String.instancehelper_replaceAll(url, "\\+", "%2b"));
            CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabels} HttpPost uri " + uri);
            CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabels} HttpPost sEntity " + versionLabels);
            StringEntity entity = new StringEntity(versionLabels, "UTF-8");
            httpPost.setEntity(entity);
            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpPost.setConfig(requestConfig);
            }
            MyHttpClient.AddOauthHeader(httpPost, java.lang.Boolean.valueOf(false));
            httpResponse = closeableHttpClient.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
            // A failure while only logging the reason phrase is logged and swallowed, so the
            // status is still checked.
            try
            {
                CQConnectorUtil.WriteStringToLog("SetVersionNodelabels :: response " + httpResponse.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception ex)
            {
                // MapException returns null when the .NET exception has no java.lang.Exception
                // form, such as an Error; those are rethrown unchanged instead of being turned
                // into false.
                java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (exception == null)
                {
                    throw;
                }
                CQConnectorUtil.WriteStackToLog(exception);
            }
        }
        catch (System.Exception ex)
        {
            java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception, uri);
            CQConnectorUtil.WriteStringToLog("!!! Put Content Failed: Response is BAD !!!", uri);
            return false;
        }
        try
        {
            int statusCode = httpResponse.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("Put Content response = " + statusCode, uri);
            // Redirect codes are included, so a 302 returns true just as a 200 does.
            if (statusCode >= 200 && statusCode < 400)
            {
                HttpEntity entity2 = httpResponse.getEntity();
                // A success response can have no body, as with 204, so the entity is consumed only
                // when present.
                if (entity2 != null)
                {
                    EntityUtils.consume(entity2);
                }
                CQConnectorUtil.WriteStringToLog("Put Content Success", uri);
                return true;
            }
            // Releases the connection on a failure status before the method falls through to
            // return false.
            EntityUtils.consume(httpResponse.getEntity());
        }
        catch (System.Exception ex)
        {
            java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception, uri);
        }
        CQConnectorUtil.WriteStringToLog("!!! Put Content Failed: Response is BAD !!!", uri);
        return false;
    }

    /// <summary>
    /// Sends a URL-encoded form with one pair, named versionLabel with value baseVersion; for
    /// example "lbl" and "1.2" give the body "lbl=1.2". Unlike the three-argument overload, no %2b
    /// replacement is done on the URL. Apart from the log text, success and failure work the same
    /// way.
    /// </summary>
    public static bool SetNodeVersionLabels(string session, string path, string baseVersion, string versionLabel)
    {
        HttpResponse httpResponse;
        try
        {
            MyHttpClient.HttpRequestInfo httpRequestInfo = (MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session);
            CloseableHttpClient closeableHttpClient = httpRequestInfo.getClient();
            HttpHost targetHost = httpRequestInfo.getTargetHost();
            string url = MyHttpClient.encodeQuery(targetHost.toURI() + path);
            HttpPost httpPost = new HttpPost(url);
            CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabels} HttpPost uri " + url);
            CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabels} HttpPost BasicNameValuePair " + versionLabel + " " + baseVersion);
            java.util.ArrayList arrayList = new java.util.ArrayList();
            // The form holds exactly this one pair, and UrlEncodedFormEntity escapes both name and
            // value.
            arrayList.add(new BasicNameValuePair(versionLabel, baseVersion));
            UrlEncodedFormEntity entity = new UrlEncodedFormEntity(arrayList, "utf-8");
            httpPost.setEntity(entity);
            MyHttpClient.AddOauthHeader(httpPost, java.lang.Boolean.valueOf(false));
            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getRequestConfig();
            if (requestConfig != null)
            {
                httpPost.setConfig(requestConfig);
            }
            httpResponse = closeableHttpClient.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("SetVersionnodelabels :: response " + httpResponse.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception ex)
            {
                java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (exception == null)
                {
                    throw;
                }
                CQConnectorUtil.WriteStackToLog(exception);
            }
        }
        catch (System.Exception ex)
        {
            java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception, path);
            CQConnectorUtil.WriteStringToLog("!!! Set FMDependency Property: Response is BAD !!!", path);
            return false;
        }
        try
        {
            // Same status rule as the other overload: 200 to 399 returns true, and anything else
            // consumes the body and falls through to false.
            int statusCode = httpResponse.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("Set FMDependency Property: Response status is: " + statusCode, path);
            if (statusCode >= 200 && statusCode < 400)
            {
                EntityUtils.consume(httpResponse.getEntity());
                CQConnectorUtil.WriteStringToLog("Set FMDependency Property: Response is OK", path);
                return true;
            }
            EntityUtils.consume(httpResponse.getEntity());
        }
        catch (System.Exception ex)
        {
            java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception, path);
        }
        CQConnectorUtil.WriteStringToLog("!!! Set FMDependency Property: Response is BAD !!!", path);
        return false;
    }

    /// <summary>
    /// Passes true as the extra argument to the four-argument overload, which does the request.
    /// </summary>
    public static bool SetFMDependencyProperty(string session, string path, string[] dependents)
    {
        return MyHttpClient.SetFMDependencyProperty(session, path, dependents, true);
    }

    /// <summary>
    /// Uploads the file at jsonFileName as the body of a PUT to nodeName. The FileEntity sets no
    /// content type. The file is only read when the request runs, so a missing or unreadable file
    /// surfaces as an exception there and the method returns false.
    /// </summary>
    public static bool PutMetadataInfo(string cmsSession, string nodeName, string jsonFileName)
    {
        HttpPut httpPut;
        HttpResponse httpResponse;
        try
        {
            // The session map is looked up again on each access below; every lookup must find the
            // same session entry.
            CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            string url = MyHttpClient.encodeQuery(targetHost.toURI() + nodeName);
            // Same plus-to-%2b replacement as the raw-text label post, so literal plus signs in
            // the node path survive.
            httpPut = new HttpPut(java.lang.String.instancehelper_replaceAll(url, "\\+", "%2b"));
            MyHttpClient.AddOauthHeader(httpPut, java.lang.Boolean.valueOf(false));
            java.io.File file = new java.io.File(jsonFileName);
            FileEntity entity = new FileEntity(file);
            CQConnectorUtil.WriteStringToLog("{PutMetadataInfo} HttpPost uri " + url);
            httpPut.setEntity(entity);
            CQConnectorUtil.WriteStringToLog("{PutMetadataInfo} HttpPost enity " + file.getPath());
            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpPut.setConfig(requestConfig);
            }
            httpResponse = closeableHttpClient.execute(targetHost, httpPut, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("putmetadatainfo :: response " + httpResponse.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception ex)
            {
                java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (exception == null)
                {
                    throw;
                }
                CQConnectorUtil.WriteStackToLog(exception);
            }
        }
        catch (System.Exception ex)
        {
            java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            // Failures here are written to standard output rather than to the connector log, and
            // the method returns false.
            java.lang.System.@out.println(java.lang.Throwable.instancehelper_getMessage(exception));
            return false;
        }
        try
        {
            int statusCode = httpResponse.getStatusLine().getStatusCode();
            // Any status from 200 through 399 returns true, whether or not there was a body to
            // consume.
            if (statusCode >= 200 && statusCode < 400)
            {
                HttpEntity entity2 = httpResponse.getEntity();
                if (entity2 != null)
                {
                    EntityUtils.consume(entity2);
                }
                else
                {
                    httpPut.expectContinue();
                }
                return true;
            }
            EntityUtils.consume(httpResponse.getEntity());
        }
        catch (System.Exception ex)
        {
            java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            java.lang.System.@out.println(java.lang.Throwable.instancehelper_getMessage(exception));
        }
        return false;
    }

    /// <summary>
    /// Lists packages through the package manager service with cmd=ls and hands the UTF-8 body to
    /// CQXmlParser.GetVersionFromCQPackageList, returning whatever that yields.
    /// </summary>
    public static string GetCustomPackageInstalledVersion(string cmsSession)
    {
        // These two lookups sit outside the try, so an unknown session key fails here and the
        // exception leaves the method instead of becoming null.
        CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        string url;
        HttpGet httpGet;
        RequestConfig requestConfig;
        HttpResponse httpResponse;
        try
        {
            url = MyHttpClient.encodeQuery(targetHost.toURI() + "/crx/packmgr/service.jsp?cmd=ls");
            httpGet = new HttpGet(url);
            CQConnectorUtil.WriteStringToLog("IsVersionAPIPackageInstalled ::HttpGet uri " + url);
            requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpGet.setConfig(requestConfig);
            }
            // This call passes true to AddOauthHeader, where the other requests in this file pass
            // false.
            MyHttpClient.AddOauthHeader(httpGet, java.lang.Boolean.valueOf(true));
            httpResponse = closeableHttpClient.execute(targetHost, httpGet, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
            try
            {
                CQConnectorUtil.WriteStringToLog("get custom package installed version :: response " + httpResponse.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception ex)
            {
                java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (exception == null)
                {
                    throw;
                }
                CQConnectorUtil.WriteStackToLog(exception);
            }
        }
        catch (System.Exception ex)
        {
            java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception);
            return null;
        }
        try
        {
            int statusCode = httpResponse.getStatusLine().getStatusCode();
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP GetCustomPackageInstalledVersion response is GOOD = " + statusCode, url);
                HttpEntity entity = httpResponse.getEntity();
                if (entity != null)
                {
                    // EntityUtils.toString reads the whole stream; the consume after it then finds
                    // nothing left, which does no harm.
                    string packageList = EntityUtils.toString(entity, "UTF-8");
                    EntityUtils.consume(entity);
                    // Returned only for a success status with a body; a success with no entity
                    // falls through to return null.
                    return CQXmlParser.GetVersionFromCQPackageList(packageList);
                }
            }
            else
            {
                // Failure statuses are logged with the URL and the body is discarded, so the
                // caller gets null.
                CQConnectorUtil.WriteStringToLog("HTTP GetCustomPackageInstalledVersion response is BAD = " + statusCode, url);
                EntityUtils.consume(httpResponse.getEntity());
            }
        }
        catch (System.Exception ex)
        {
            java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (exception == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(exception);
        }
        // Null covers a failure status, a missing body, and any mapped exception in the read
        // phase.
        return null;
    }

    /// <summary>
    /// Sets the class-wide defaults once, before any static member is used. The proxy settings
    /// start empty with port 0, and MAX_PROPS is set to 100.
    /// </summary>
    static MyHttpClient()
    {
        MAX_PROPS = 100;
        METADATA_FILE_NAME = "metadata.json";
        // ConcurrentHashMap lets several threads register and look up sessions at once; it rejects
        // null keys, so a null session string throws on get.
        m_SessionHttpClientMap = new java.util.concurrent.ConcurrentHashMap();
        m_proxyType = "";
        m_proxyServer = "";
        m_proxyPort = 0;
    }

    /// <summary>
    /// The Signature attribute keeps the generic type List&lt;String&gt; on this empty subclass, so
    /// Gson can read the element type from the generic superclass at run time.
    /// </summary>
    [Signature("Lcom/google/gson/reflect/TypeToken<Ljava/util/List<Ljava/lang/String;>;>;")]
    internal sealed class StringListTypeToken : TypeToken
    {
        internal StringListTypeToken()
        {
        }
    }

    /// <summary>
    /// Same pattern as StringListTypeToken, carrying List&lt;Long&gt; for Gson.
    /// </summary>
    [Signature("Lcom/google/gson/reflect/TypeToken<Ljava/util/List<Ljava/lang/Long;>;>;")]
    internal sealed class LongListTypeToken : TypeToken
    {
        internal LongListTypeToken()
        {
        }
    }

    public partial class HttpRequestInfo : java.lang.Object
    {
        /// <summary>
        /// Holds the per-session client, target host, credentials, workspace and request config.
        /// All are set once here and never changed. requestConfig may be null, and the request
        /// methods check for that before applying it.
        /// </summary>
        public HttpRequestInfo(CloseableHttpClient client, HttpHost targetHost, UsernamePasswordCredentials credentials, string workspace, RequestConfig requestConfig)
        {
            this.client = client;
            this.targetHost = targetHost;
            this.credentials = credentials;
            this.workspace = workspace;
            this.requestConfig = requestConfig;
        }

        /// <summary>
        /// Returns the credentials passed to the constructor, unchanged.
        /// </summary>
        public virtual UsernamePasswordCredentials getUserCredentials()
        {
            return this.credentials;
        }

        public virtual CloseableHttpClient getClient()
        {
            return this.client;
        }

        public virtual HttpHost getTargetHost()
        {
            return this.targetHost;
        }

        /// <summary>
        /// May return null; callers apply the config only when it is non-null.
        /// </summary>
        public virtual RequestConfig getRequestConfig()
        {
            return this.requestConfig;
        }

        /// <summary>
        /// Shared by every request made for the session, so it must not be closed while the session
        /// is still in the map.
        /// </summary>
        private readonly CloseableHttpClient client;

        /// <summary>
        /// Used both to build request URLs and as the explicit host for execute, so relative paths
        /// resolve against it.
        /// </summary>
        private readonly HttpHost targetHost;

        private readonly UsernamePasswordCredentials credentials;

        private readonly string workspace;

        private readonly RequestConfig requestConfig;
    }
}
