/*
 * Uploads local files to a content server and takes WebDAV write locks on repository nodes, using
 * HTTP state kept per session. Each public method looks up the session's HttpRequestInfo in
 * m_SessionHttpClientMap by the cmsSession key and takes from it the client, target host, optional
 * request config and execution context, so the session must be registered there first.
 * PutNodeContentAEM posts a multipart form to a fixed listener path, while PutNodeContent sends
 * the raw file with PUT to the given path. Both treat statuses 200 to 399 as success and, when
 * asked, retry once on NoSuchElementException. LockNodeWebdav sends a LOCK request under the
 * workspace root and returns the server's lock token, or null.
 */
using java.io;
using org.apache.http;
using org.apache.http.client.config;
using org.apache.http.client.methods;
using org.apache.http.entity;
using org.apache.http.entity.mime;
using org.apache.http.entity.mime.content;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.util;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class MyHttpClient
{
    /// <summary>
    /// Returns true only when the server answers with a status from 200 to 399. A missing local
    /// file, any other status, or an exception all give false.
    /// </summary>
    public static bool PutNodeContentAEM(string cmsSession, string uri, string fileName, bool retry, string comment)
    {
        try
        {
            CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();

            // The target node is not part of this URL. It travels as the "path" form field, and
            // every upload goes to the same listener endpoint.
            string url = encodeQuery(targetHost.toURI() + "/bin/referencelistener");

            // Any literal '+' left in the URL is turned into %2b so it reaches the server as a
            // plus sign rather than a character that form decoding reads as a space.
            HttpPost AEMPost = new HttpPost(url.Replace("+", "%2b"));
            AddOauthHeader(AEMPost, java.lang.Boolean.valueOf(false));
            CQConnectorUtil.WriteStringToLog("{PutNodeContentAEM} HttpPost uri " + uri);
            File file = new File(fileName);
            // The file is checked before any request is built. This early return skips the failure
            // log at the end of the method.
            if (!file.exists())
            {
                CQConnectorUtil.WriteStringToLog("!!! [AEM]Put Content: File not exist !!!", file.getPath());
                return false;
            }
            else
            {
                // A null or empty comment is replaced, so the comment form field always carries
                // text.
                if (comment == null || comment.Length == 0)
                {
                    comment = "FrameMaker";
                }

                CQConnectorUtil.WriteStringToLog("[AEM] uri: " + url);
                FileBody fileBody = new FileBody(file);
                MultipartEntity multipartEntity = new MultipartEntity();
                // The comment and the path may hold non-ASCII text, so they are encoded explicitly
                // as UTF-8. The operation and createrev parts are ASCII literals, so the default
                // charset is enough for them.
                multipartEntity.addPart("comment", new StringBody(comment, java.nio.charset.Charset.forName("UTF-8")));
                multipartEntity.addPart("operation", new StringBody("postdita"));
                multipartEntity.addPart("createrev", new StringBody("true"));
                multipartEntity.addPart("path", new StringBody(uri, java.nio.charset.Charset.forName("UTF-8")));
                multipartEntity.addPart("file", fileBody);
                AEMPost.setEntity(multipartEntity);
                CQConnectorUtil.WriteStringToLog("{PutNodeContentAEM} HttpPost enitty comment operation createrev path file " + comment + "postdita true " + uri + fileBody.getFilename());
                // The request config is optional. When it is null, the request runs with the
                // client's own defaults.
                RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
                if (requestConfig != null)
                {
                    AEMPost.setConfig(requestConfig);
                }

                // The request runs with the session's stored context, so state kept there between
                // calls also applies to this request.
                CloseableHttpResponse response = client.execute(targetHost, AEMPost, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());

                // This logging is wrapped in its own try, so a failure while reading the reason
                // phrase cannot turn a finished upload into a failure.
                try
                {
                    CQConnectorUtil.WriteStringToLog("putnodecontentaem :: response " + response.getStatusLine().getReasonPhrase());
                }
                catch (System.Exception ex)
                {
                    CQConnectorUtil.WriteStackToLog(ex);
                }

                CQConnectorUtil.WriteStringToLog("[AEM] Response status is: " + response);
                int statusCode = response.getStatusLine().getStatusCode();

                CQConnectorUtil.WriteStringToLog("[AEM]Put Content response = " + statusCode, uri);
                // For example, 201 or 302 count as success, while 404 or 500 fall through to the
                // failure path.
                if (statusCode >= 200 && statusCode < 400)
                {
                    HttpEntity responseEntity = response.getEntity();
                    if (responseEntity != null)
                    {
                        java.lang.System.@out.println(ConvertStreamToString(responseEntity.getContent()));
                        // The response body is drained so the connection can go back to the client
                        // for reuse.
                        EntityUtils.consume(responseEntity);
                    }
                    else
                    {
                        java.lang.System.@out.println(response);
                        AEMPost.expectContinue();
                    }

                    CQConnectorUtil.WriteStringToLog("[AEM]Put Content Success", uri);
                    return true;
                }
                else
                {
                    // The failed response is drained, then control falls through to the failure
                    // log and the false return.
                    EntityUtils.consume(response.getEntity());
                }
            }
        }
        catch (java.util.NoSuchElementException ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, uri);
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("[AEM]Retry Put Content: ", uri);
                return PutNodeContentAEM(cmsSession, uri, fileName, false, comment);
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, uri);
        }

        CQConnectorUtil.WriteStringToLog("!!![AEM] Put Content Failed: Response is BAD !!!", uri);
        return false;
    }

    /// <summary>
    /// Follows the same flow and result rules as PutNodeContentAEM. Here, though, uri is appended
    /// to the host to form the request URL, and the body is the raw file rather than a multipart
    /// form.
    /// </summary>
    public static bool PutNodeContent(string cmsSession, string uri, string fileName, bool retry)
    {
        try
        {
            CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();

            string url = encodeQuery(targetHost.toURI() + uri);

            HttpPut filePut = new HttpPut(url.Replace("+", "%2b"));
            CQConnectorUtil.WriteStringToLog("{PutNodeContent} HttpPost uri " + uri);
            File file = new File(fileName);
            if (!file.exists())
            {
                CQConnectorUtil.WriteStringToLog("!!! Put Content: File not exist !!!", file.getPath());
                return false;
            }
            else
            {
                FileEntity fileEntity = new FileEntity(file);
                CQConnectorUtil.WriteStringToLog("{PutNodeContent} HttpPost entity " + fileName);
                filePut.setEntity(fileEntity);
                AddOauthHeader(filePut, java.lang.Boolean.valueOf(false));
                RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
                if (requestConfig != null)
                {
                    filePut.setConfig(requestConfig);
                }

                CloseableHttpResponse response = client.execute(targetHost, filePut, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());

                try
                {
                    CQConnectorUtil.WriteStringToLog("putnodecontent :: response " + response.getStatusLine().getReasonPhrase());
                }
                catch (System.Exception ex)
                {
                    CQConnectorUtil.WriteStackToLog(ex);
                }

                int statusCode = response.getStatusLine().getStatusCode();
                CQConnectorUtil.WriteStringToLog("Put Content response = " + statusCode, uri);
                if (statusCode >= 200 && statusCode < 400)
                {
                    HttpEntity responseEntity = response.getEntity();
                    if (responseEntity != null)
                    {
                        java.lang.System.@out.println(ConvertStreamToString(responseEntity.getContent()));
                        EntityUtils.consume(responseEntity);
                    }
                    else
                    {
                        java.lang.System.@out.println(response);
                        filePut.expectContinue();
                    }

                    CQConnectorUtil.WriteStringToLog("Put Content Success", uri);
                    return true;
                }
                else
                {
                    EntityUtils.consume(response.getEntity());
                }
            }
        }
        catch (java.util.NoSuchElementException ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, uri);
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("Retry Put Content: ", uri);
                // Passing false stops the recursion after this single retry.
                return PutNodeContent(cmsSession, uri, fileName, false);
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, uri);
        }

        CQConnectorUtil.WriteStringToLog("!!! Put Content Failed: Response is BAD !!!", uri);
        return false;
    }

    /// <summary>
    /// Reads the stream line by line and appends "\n" after each line. This turns CRLF into LF and
    /// always adds a final newline, so "a\r\nb" becomes "a\nb\n". The stream is closed only on
    /// success. On any exception, the message is printed and null is returned.
    /// </summary>
    private static string ConvertStreamToString(InputStream stream)
    {
        try
        {
            // No charset is given, so bytes are decoded with the platform default.
            BufferedReader reader = new BufferedReader(new InputStreamReader(stream));
            java.lang.StringBuilder builder = new java.lang.StringBuilder();

            string line;
            while ((line = reader.readLine()) != null)
            {
                builder.append(line + "\n");
            }

            stream.close();
            return builder.toString();
        }
        catch (System.Exception ex)
        {
            java.lang.System.@out.println(ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Builds the repository root path under the session's workspace. For example, a workspace "ws"
    /// gives "/crx/server/ws/jcr:root".
    /// </summary>
    private static string getServerRootPath(string cmsSession)
    {
        return "/crx/server/" + ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getWorkspace() + "/jcr:root";
    }

    /// <summary>
    /// Returns the lock token without angle brackets, or null when the status is outside 200 to 399
    /// or any exception occurs.
    /// </summary>
    public static string LockNodeWebdav(string cmsSession, string nodeName, string owner)
    {
        CQConnectorUtil.WriteStringToLog("HTTP LOCK TOKEN: ", nodeName);

        try
        {
            CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();

            // nodeName is appended directly after "jcr:root", so it needs a leading slash. For
            // example, "/content/a.xml" gives host + "/crx/server/ws/jcr:root/content/a.xml".
            string lockUri = encodeQuery(targetHost.toURI() + getServerRootPath(cmsSession) + nodeName);

            CQConnectorUtil.WriteStringToLog("{LockNodeWebdav} HttpPost uri " + lockUri);
            MyHttpClient.LockMethod lockMethod = new MyHttpClient.LockMethod(java.net.URI.create(lockUri));
            // The lockinfo body asks for an exclusive write lock. The owner value is placed inside
            // the D:owner element.
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:lockinfo xmlns:D='DAV:'><D:lockscope><D:exclusive/></D:lockscope><D:locktype><D:write/></D:locktype><D:owner>" + owner + "</D:owner></D:lockinfo>";
            CQConnectorUtil.WriteStringToLog("{LockNodeWebdav} HttpPost bosy " + body);
            StringEntity bodyEntity = new StringEntity(body, "UTF-8");
            bodyEntity.setContentType("application/xml");
            lockMethod.setEntity(bodyEntity);
            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                lockMethod.setConfig(requestConfig);
            }

            CloseableHttpResponse response = client.execute(targetHost, lockMethod, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());

            try
            {
                CQConnectorUtil.WriteStringToLog("locknodewebdav :: response " + response.getStatusLine().getReasonPhrase());
            }
            catch (System.Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex);
            }

            int statusCode = response.getStatusLine().getStatusCode();
            // The body is drained before the headers are read. The headers are already part of the
            // response object, so they stay readable after this.
            EntityUtils.consume(response.getEntity());
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP LOCK TOKEN response is GOOD, code = " + statusCode, nodeName);
                // getFirstHeader returns null when the header is absent. The next line then
                // throws, and the catch below returns null.
                BufferedHeader lockTokenHeader = (BufferedHeader)response.getFirstHeader(LOCK_TOKEN_HEADER);
                // For example, a header value "<opaquelocktoken:abc>" becomes
                // "opaquelocktoken:abc".
                return lockTokenHeader.getValue().Replace("<", "").Replace(">", "");
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP LOCK TOKEN response is BAD, code = " + statusCode, nodeName);
                return null;
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, nodeName);
            return null;
        }
    }
}
