/*
 * Sends three kinds of form-encoded POST requests to the host bound to a connector session. One
 * writes a list of dependents to a path, one adds the lockable and versionable mixin types to a
 * node, and one creates a folder node under a parent path. Each method reads the session's
 * HttpRequestInfo from m_SessionHttpClientMap for the client, target host, request config and
 * context, builds the URL from the host URI plus the path, and adds the OAuth header. It then
 * posts the form and treats any status from 200 to 399 as success. A NoSuchElementException
 * repeats the same call once with retry set to false, and other exceptions that map to
 * java.lang.Exception are logged and yield false.
 */
using System;
using System.Collections.Generic;
using ArrayList = java.util.ArrayList;
using BasicNameValuePair = org.apache.http.message.BasicNameValuePair;
using CloseableHttpClient = org.apache.http.impl.client.CloseableHttpClient;
using UrlEncodedFormEntity = org.apache.http.client.entity.UrlEncodedFormEntity;
using HttpEntityEnclosingRequestBase = org.apache.http.client.methods.HttpEntityEnclosingRequestBase;
using HttpPost = org.apache.http.client.methods.HttpPost;
using HttpHost = org.apache.http.HttpHost;
using HttpRequest = org.apache.http.HttpRequest;
using HttpResponse = org.apache.http.HttpResponse;
using RequestConfig = org.apache.http.client.config.RequestConfig;
using HttpEntity = org.apache.http.HttpEntity;
using EntityUtils = org.apache.http.util.EntityUtils;
using HttpClient = org.apache.http.client.HttpClient;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class MyHttpClient : java.lang.Object
{
    // interface function to call FMDependency Service
    public static bool SetFMDependencyProperty(string session, string path, string[] dependents, bool retry)
    {
        // Returns true only for a 2xx or 3xx response; any other status, a failed retry or a
        // logged exception falls through to the BAD log and false.
        try
        {
            // The session key is read from m_SessionHttpClientMap again for the host, config and
            // context, not cached in a local, so each lookup sees the map's current entry.
            CloseableHttpClient closeableHttpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getClient();
            HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getTargetHost();
            string url = MyHttpClient.encodeQuery(targetHost.toURI() + path);

            org.apache.http.client.methods.HttpPost httpPost = new HttpPost(url);

            MyHttpClient.AddOauthHeader(httpPost, java.lang.Boolean.valueOf(false));

            CQConnectorUtil.WriteStringToLog("{SetFMDependencyProperty} HttpPost uri " + url);

            ArrayList arrayList = new ArrayList();
            // The _charset_ field comes first, then one FM_DEPENDENTS field per entry, so the
            // server receives a repeated multi-value parameter; for dependents {"a","b"} the body
            // holds _charset_=utf-8 followed by two FM_DEPENDENTS pairs carrying a and b, in array
            // order.
            arrayList.add(new BasicNameValuePair("_charset_", "utf-8"));
            // A null or empty array still sends the FM_DEPENDENTS field once, with a null value,
            // so the request names the property even when no dependents are given.
            if (dependents != null && dependents.Length > 0)
            {
                // Walks indexes 0 to Length-1 once each; duplicate entries are sent as separate
                // pairs.
                int index = 0;
                while (true)
                {
                    if (index >= dependents.Length)
                        break;
                    arrayList.add(new BasicNameValuePair(CQConnectorInterface.FM_DEPENDENTS, dependents[index]));
                    index = index + 1;
                }
            }
            else
                arrayList.add(new BasicNameValuePair(CQConnectorInterface.FM_DEPENDENTS, null));

            // String.Join is used only when dependents is non-null; a null array is logged as the
            // text null.
            CQConnectorUtil.WriteStringToLog("{SetFMDependencyProperty} BasicNameValuePair " + (dependents != null ? string.Join(", ", dependents) : "null"));

            // The form body is encoded explicitly as UTF-8, matching the _charset_ value placed in
            // the form.
            UrlEncodedFormEntity urlEncodedFormEntity = new UrlEncodedFormEntity(arrayList, "UTF-8");
            httpPost.setEntity(urlEncodedFormEntity);
            // A null RequestConfig leaves the client's own defaults in place.
            RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getRequestConfig();
            if (requestConfig != null)
                httpPost.setConfig(requestConfig);
            // Executing with the session's stored context lets this request share state such as
            // cookies and authentication with other calls made for the same session.
            HttpResponse httpResponse = closeableHttpClient.execute(targetHost, httpPost, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getContext());

            // Logging the reason phrase sits in its own try, so a failure there is logged and does
            // not skip the status check below.
            try
            {
                CQConnectorUtil.WriteStringToLog("set fmdependencyproperty :: response " + httpResponse.getStatusLine().getReasonPhrase());
            }
            catch (Exception ex1)
            {
                // MapException converts the caught .NET exception to a java.lang.Exception; when
                // there is no such mapping it returns null and the original exception is rethrown
                // unchanged.
                java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex1, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
                if (ex2 == null)
                    throw;
                CQConnectorUtil.WriteStackToLog(ex2);
            }

            int statusCode = httpResponse.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("Set FMDependency Property: Response status is: " + statusCode, path);
            // Redirect codes count as success: 302 returns true, while 404 or 500 falls through to
            // false.
            if (statusCode >= 200 && statusCode < 400)
            {
                // The entity is consumed on both branches so the response content is fully read
                // and the connection can be reused by the session's shared client.
                EntityUtils.consume(httpResponse.getEntity());
                CQConnectorUtil.WriteStringToLog("Set FMDependency Property: Response is OK", path);
                return true;
            }
            EntityUtils.consume(httpResponse.getEntity());
        }
        catch (java.util.NoSuchElementException noSuchElementException)
        {
            CQConnectorUtil.WriteStackToLog(noSuchElementException, path);
            // Only one retry happens because the recursive call passes false; a second
            // NoSuchElementException is logged and the method returns false.
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("Retry Set FMDependency Property: ", path);
                return MyHttpClient.SetFMDependencyProperty(session, path, dependents, false);
            }
        }
        catch (Exception ex1)
        {
            // Any other exception that maps to java.lang.Exception is logged with the path and
            // ends in false instead of propagating.
            java.lang.Exception exception = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex1, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (exception == null)
                throw;
            CQConnectorUtil.WriteStackToLog(exception, path);
        }
        CQConnectorUtil.WriteStringToLog("!!! Set FMDependency Property: Response is BAD !!!", path);
        return false;
    }

    // interface function to call UpdateMixinProperties Service
    public static bool UpdateMixinProperties(string session, string path, bool retry)
    {
        try
        {
            CloseableHttpClient closeableHttpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getClient();
            HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getTargetHost();
            string url = MyHttpClient.encodeQuery(targetHost.toURI() + path);
            org.apache.http.client.methods.HttpPost httpPost = new HttpPost(url);
            MyHttpClient.AddOauthHeader(httpPost, java.lang.Boolean.valueOf(false));

            ArrayList arrayList = new ArrayList();
            // Both pairs share the name ./jcr:mixinTypes, so the server receives one multi-value
            // parameter holding mix:lockable and mix:versionable in that order; the values are
            // fixed and only the path comes from the caller.
            arrayList.add(new BasicNameValuePair("./jcr:mixinTypes", "mix:lockable"));
            arrayList.add(new BasicNameValuePair("./jcr:mixinTypes", "mix:versionable"));

            httpPost.setEntity(new UrlEncodedFormEntity(arrayList));

            CQConnectorUtil.WriteStringToLog("{UpdateMixinProperties} HttpPost uri " + url);

            CQConnectorUtil.WriteStringToLog("{UpdateMixinProperties} HttpPost BasicNameValuePair ./jcr:mixinTypes mix:lockable" + "./jcr:mixinTypes mix:versionable");

            RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getRequestConfig();
            if (requestConfig != null)
                httpPost.setConfig(requestConfig);

            // Same session lookup, optional config and shared context as SetFMDependencyProperty.
            HttpResponse httpResponse = closeableHttpClient.execute(targetHost, httpPost, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getContext());

            try
            {
                CQConnectorUtil.WriteStringToLog("updatemixinproperties :: response " + httpResponse.getStatusLine().getReasonPhrase());
            }
            catch (Exception ex1)
            {
                java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex1, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
                if (ex2 == null)
                    throw;
                CQConnectorUtil.WriteStackToLog(ex2);
            }

            int statusCode = httpResponse.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("Update Mixin Properties: Response status is: " + statusCode, path);
            // Same rule as the other methods: 200 to 399 returns true after consuming the entity,
            // anything else consumes it and falls through to false.
            if (statusCode >= 200 && statusCode < 400)
            {
                EntityUtils.consume(httpResponse.getEntity());
                CQConnectorUtil.WriteStringToLog("Update Mixin Properties: Response is OK", path);
                return true;
            }
            EntityUtils.consume(httpResponse.getEntity());
        }
        catch (java.util.NoSuchElementException noSuchElementException)
        {
            CQConnectorUtil.WriteStackToLog(noSuchElementException, path);
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("Retry Update Mixin Properties: ", path);
                // The recursive call passes false, so at most two attempts are made in total.
                return MyHttpClient.UpdateMixinProperties(session, path, false);
            }
        }
        catch (Exception ex1)
        {
            java.lang.Exception exception = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex1, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (exception == null)
                throw;
            CQConnectorUtil.WriteStackToLog(exception, path);
        }
        CQConnectorUtil.WriteStringToLog("!!! Update Mixin Properties: Response is BAD !!!", path);
        return false;
    }

    public static bool CreateFolder(string session, string parent, string folder, bool isDAM, bool retry)
    {
        try
        {
            CloseableHttpClient closeableHttpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getClient();
            HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getTargetHost();
            string url = MyHttpClient.encodeQuery(targetHost.toURI() + parent + "/" + folder);
            org.apache.http.client.methods.HttpPost httpPost = new HttpPost(url);

            MyHttpClient.AddOauthHeader(httpPost, java.lang.Boolean.valueOf(false));

            ArrayList arrayList = new ArrayList();
            arrayList.add(new BasicNameValuePair("_charset_", "utf-8"));
            // isDAM picks the node types: a DAM folder gets SLING_ORDERED_FOLDER as its primary
            // type plus a jcr:content child typed NT_UNSTRUCTURED, while any other folder gets
            // only NT_FOLDER.
            if (isDAM)
            {
                arrayList.add(new BasicNameValuePair("./jcr:primaryType", CQConnectorInterface.SLING_ORDERED_FOLDER));
                arrayList.add(new BasicNameValuePair("./jcr:content/jcr:primaryType", CQConnectorInterface.NT_UNSTRUCTURED));
            }
            else
                arrayList.add(new BasicNameValuePair("./jcr:primaryType", CQConnectorInterface.NT_FOLDER));

            httpPost.setEntity(new UrlEncodedFormEntity(arrayList));

            CQConnectorUtil.WriteStringToLog("{CreateFolder} HttpPost uri " + url);

            // These three log lines are written on every call regardless of isDAM, so together
            // they list both possible choices rather than only the pairs actually sent.
            CQConnectorUtil.WriteStringToLog("{CreateFolder} HttpPost BasicNameValuePair ./jcr:primaryType " + CQConnectorInterface.SLING_ORDERED_FOLDER);

            CQConnectorUtil.WriteStringToLog("{CreateFolder} HttpPost BasicNameValuePair ./jcr:content/jcr:primaryType" + CQConnectorInterface.NT_UNSTRUCTURED);

            CQConnectorUtil.WriteStringToLog("{CreateFolder} HttpPost if not dam BasicNameValuePair ./jcr:primaryType" + CQConnectorInterface.NT_FOLDER);

            RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getRequestConfig();
            if (requestConfig != null)
                httpPost.setConfig(requestConfig);

            HttpResponse httpResponse = closeableHttpClient.execute(targetHost, httpPost, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(session)).getContext());

            try
            {
                CQConnectorUtil.WriteStringToLog("createfolder :: response " + httpResponse.getStatusLine().getReasonPhrase());
            }
            catch (Exception ex1)
            {
                java.lang.Exception ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex1, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
                if (ex2 == null)
                    throw;
                CQConnectorUtil.WriteStackToLog(ex2);
            }

            int statusCode = httpResponse.getStatusLine().getStatusCode();
            // Status messages are logged against the full parent/folder path.
            CQConnectorUtil.WriteStringToLog("Create Folder: Response status is: " + statusCode, parent + "/" + folder);
            if (statusCode >= 200 && statusCode < 400)
            {
                EntityUtils.consume(httpResponse.getEntity());
                CQConnectorUtil.WriteStringToLog("Create Folder: Response is OK", parent + "/" + folder);
                return true;
            }
            EntityUtils.consume(httpResponse.getEntity());
        }
        catch (java.util.NoSuchElementException noSuchElementException)
        {
            // This branch logs against folder alone rather than parent/folder; the retry passes
            // the same parent, folder and isDAM with retry false.
            CQConnectorUtil.WriteStackToLog(noSuchElementException, folder);
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("Retry Create Folder: ", folder);
                return MyHttpClient.CreateFolder(session, parent, folder, isDAM, false);
            }
        }
        catch (Exception ex1)
        {
            java.lang.Exception exception = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex1, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (exception == null)
                throw;
            CQConnectorUtil.WriteStackToLog(exception, parent + "/" + folder);
        }
        // Reached after a status outside 200 to 399, a NoSuchElementException with retry already
        // false, or a logged exception.
        CQConnectorUtil.WriteStringToLog("!!! Create Folder: Response is BAD !!!", parent + "/" + folder);
        return false;
    }
}
