/*
 * Calls a content server over HTTP on behalf of a login session, using the client, target host,
 * request settings and context kept for that session in m_SessionHttpClientMap. It lists the
 * dependents of a path through a breadth-first visit endpoint, downloads a node into a file under
 * TEMP, routes uploads, check-ins and unlocks to other overloads, and sets version labels either
 * through a form POST or a WebDAV LABEL request. The request methods follow the same sequence:
 * look up the session entry, build the request, attach the OAuth header and any RequestConfig,
 * execute with the session context, log the reason phrase, and treat status 200–399 as success.
 * Failures are logged and turned into an empty list, null or false rather than thrown. Exceptions
 * that do not map to java.lang.Exception are rethrown.
 */
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;
using java.lang;
using java.util;
using org.apache.http;
using org.apache.http.client;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.client.utils;
using org.apache.http.entity;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.util;
using org.json.simple;
using org.json.simple.parser;
using String = java.lang.String;
using Exception = java.lang.Exception;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class MyHttpClient
{
[LineNumberTable(new byte[] { 157, 14, 98, 103, 119, 119, 103, 100, 168, 127, 8, 104, 120, 120, 116, 
		120, 127, 16, 101, 106, 107, 133, 143, 110, 120, 101, 138, 159, 2, 223, 33, 31, 9, 
		99, 159, 5, 143, 121, 127, 4, 106, 136, 111, 127, 2, 127, 2, 104, 104, 108, 106, 
		111, 138, 106, 143, 145, 246, 60, 233, 72, 111, 138, 106, 143, 145, 246, 60, 233, 72, 
		120, 107, 134, 163, 127, 4, 255, 10, 70, 227, 61, 131, 136, 120, 107 })]
[MethodImpl(MethodImplOptions.NoInlining)]
public static List GetAllDependantsByBFS(string cmsSession, string path)
{
		// The stopwatch is closed with EndTime on every exit except the cached return below, which
		// leaves without timing.
		CQStopWatch cqStopWatch = CQConnectorUtil.StartTime();
		// The session lookups run before the try, so an error here is not caught by this method's
		// handler.
		CloseableHttpClient httpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		ArrayList dependents = new ArrayList();
		// url starts empty so that if building the URI throws, the cache is still updated at the
		// end, with "" as its key.
		string url = "";
		try
		{
			// Only the base address goes through encodeQuery. The query is added afterwards by
			// URLEncodedUtils.format, which form-encodes each value and joins the pairs with '&'.
			// For example, root "/c/a b" gives
			// "operation=visit&traverse=bfs&root=%2Fc%2Fa+b&visitor=path".
			string uri = encodeQuery(targetHost.toURI() + "/bin/publishlistener");
			ArrayList parameters = new ArrayList();
			parameters.add(new BasicNameValuePair("operation", "visit"));
			parameters.add(new BasicNameValuePair("traverse", "bfs"));
			parameters.add(new BasicNameValuePair("root", path));
			parameters.add(new BasicNameValuePair("visitor", "path"));
			uri = uri + "?" + URLEncodedUtils.format(parameters, "utf-8");
			url = uri;
			HttpGet httpGet = new HttpGet(uri);
			// A pair holding a list means this path and URL already have a cached result, so it is
			// returned without any network call.
			CustomPair customPair = CQConnectorInterface.addToCache(path, uri);
			if (customPair != null && customPair.value != null)
			{
				return customPair.value;
			}
			// This request passes true to AddOauthHeader, whereas the other requests in this file
			// pass false.
			MyHttpClient.AddOauthHeader(httpGet, java.lang.Boolean.valueOf(true));
			RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpGet.setConfig(requestConfig);
			}
			HttpResponse response = httpClient.execute(targetHost, httpGet, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
			// Reading the reason phrase has its own try, so a failure there is logged and the
			// status is still checked.
			try
			{
				CQConnectorUtil.WriteStringToLog("is version api package installed :: response " + response.getStatusLine().getReasonPhrase());
			}
			catch (System.Exception ex3)
			{
				// Exceptions that map to java.lang.Exception are logged and handling continues;
				// any others are rethrown unchanged.
				Exception ex = ByteCodeHelper.MapException<Exception>(ex3, ByteCodeHelper.MapFlags.None);
				if (ex == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStackToLog(ex);
			}
			int statusCode = response.getStatusLine().getStatusCode();
			// Redirect codes (3xx) count as success along with 2xx.
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP GetAllDependantsByBFS response is GOOD = " + statusCode, url);
				HttpEntity entity = response.getEntity();
				if (entity != null)
				{
					string body = EntityUtils.toString(entity, "UTF-8");
					CQConnectorUtil.WriteStringToLog("HTTP GetAllDependantsByBFS response =" + body);
					CQConnectorUtil.WriteStringToLog("HTTP GetAllDependantsByBFS Response = " + body);
					// The body is already held in a string, so the entity is consumed before parsing
					// to release the connection.
					EntityUtils.consume(entity);
					JSONParser jSONParser = new JSONParser();
					object obj = jSONParser.parse(body);
					// A body that does not parse, or whose top level is not a JSON object, throws.
					// That exception is caught by the outer handler, so the list comes back empty.
					JSONObject jSONObject = (JSONObject)obj;
					obj = jSONObject.get("paths");
					// Entries from "paths" are added first, then those from "missing", keeping
					// duplicates and skipping any element that is not a string. For example,
					// {"paths":["/a",3],"missing":["/b"]} yields ["/a","/b"].
					if (obj is JSONArray)
					{
						JSONArray jSONArray = (JSONArray)obj;
						for (int index = 0; index < jSONArray.size(); index++)
						{
							if (jSONArray.get(index) is string)
							{
								dependents.add(jSONArray.get(index).ToString());
							}
						}
					}
					obj = jSONObject.get("missing");
					if (obj is JSONArray)
					{
						JSONArray jSONArray = (JSONArray)obj;
						for (int index = 0; index < jSONArray.size(); index++)
						{
							if (jSONArray.get(index) is string)
							{
								dependents.add(jSONArray.get(index).ToString());
							}
						}
					}
					CQConnectorUtil.EndTime(cqStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
					// Storing the list under this path and URL lets the next addToCache lookup
					// return it without a request.
					CQConnectorInterface.updateWithResponse(path, url, false, dependents);
					return dependents;
				}
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("HTTP CommentStatusChange response is BAD = " + statusCode, url);
				// On a bad status the body is discarded unread and control falls through to the
				// uncached return below.
				EntityUtils.consume(response.getEntity());
			}
		}
		catch (System.Exception ex4)
		{
			Exception ex2 = ByteCodeHelper.MapException<Exception>(ex4, ByteCodeHelper.MapFlags.None);
			if (ex2 == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex2);
		}
		// Reached on a bad status, a success with no entity, or an exception. The empty or partial
		// list is returned but not cached, so the next call asks the server again.
		CQConnectorUtil.EndTime(cqStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
		CQConnectorInterface.updateWithResponse(path, url, false, null);
		return dependents;
}

[LineNumberTable(new byte[]
{
	158, 229, 66, 135, 108, 119, 151, 127, 3, 120,
	127, 1, 120, 101, 106, 110, 191, 2, 223, 33,
	31, 6, 99, 191, 6, 143, 127, 3, 121, 106,
	104, 159, 13, 111, 104, 108, 120, 167, 191, 10,
	3, 99, 201, 120
})]
[MethodImpl(MethodImplOptions.NoInlining)]
public static string GetMetaDataInfo(string cmsSession, string nodeuri, string fileName)
{
	// Returns the local path of the downloaded file, or null when nothing was written.
	CQStopWatch cqStopWatch = CQConnectorUtil.StartTime();
	try
	{
		CQConnectorUtil.WriteStringToLog("Trying to get metadata", nodeuri);
		CloseableHttpClient httpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		// After encoding, every '+' in the address is replaced with "%2b" before the request is
		// built. For example, "/a+b.xml" becomes "/a%2bb.xml". The log line below still shows the
		// address before that replacement.
		string source = encodeQuery(targetHost.toURI() + nodeuri);
		HttpGet httpGet = new HttpGet(String.instancehelper_replaceAll(source, "\\+", "%2b"));
		CQConnectorUtil.WriteStringToLog("HttpGet GetMetaDataInfo :: uri " + source);
		RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
		if (requestConfig != null)
		{
			httpGet.setConfig(requestConfig);
		}
		// This request passes false to AddOauthHeader.
		MyHttpClient.AddOauthHeader(httpGet, java.lang.Boolean.valueOf(false));
		HttpResponse httpResponse = httpClient.execute(targetHost, httpGet, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
		try
		{
			CQConnectorUtil.WriteStringToLog("GetMetadataInfo:: response " + httpResponse.getStatusLine().getReasonPhrase());
		}
		catch (System.Exception ex2)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(ex2, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			// Unlike some of the other methods here, this handler logs the node URI along with the
			// stack.
			CQConnectorUtil.WriteStackToLog(ex, nodeuri);
		}
		int statusCode = httpResponse.getStatusLine().getStatusCode();
		CQConnectorUtil.WriteStringToLog("Response status is: " + statusCode, nodeuri);
		if (statusCode >= 200 && statusCode < 400)
		{
			HttpEntity entity = httpResponse.getEntity();
			if (entity != null)
			{
				// The target file is the TEMP directory joined to fileName with a backslash. The
				// response stream is written there before the entity is consumed.
				string filePath = java.lang.System.getenv("TEMP") + "\\" + fileName;
				WriteToFile(entity.getContent(), filePath);
				EntityUtils.consume(entity);
				CQConnectorUtil.WriteStringToLog("Response is OK", nodeuri);
				CQConnectorUtil.EndTime(cqStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
				return filePath;
			}
		}
		// Reached on a bad status or a success with no entity. EntityUtils.consume does nothing
		// for a null entity.
		EntityUtils.consume(httpResponse.getEntity());
	}
	catch (System.Exception ex5)
	{
		Exception ex = ByteCodeHelper.MapException<Exception>(ex5, ByteCodeHelper.MapFlags.None);
		if (ex == null)
		{
			throw;
		}
		CQConnectorUtil.WriteStackToLog(ex, nodeuri);
	}
	CQConnectorUtil.EndTime(cqStopWatch, Throwable.instancehelper_getStackTrace(new Exception())[0].getMethodName());
	// Null tells the caller that no file was produced, whether the cause was a bad status, an
	// empty response or an exception.
	return null;
}

[MethodImpl(MethodImplOptions.NoInlining)]
[LineNumberTable(new byte[]
{
	158, 121, 161, 67
})]
public static bool CreateFolder(string session, string parent, string folder, bool isDAM)
{
	// Forwards to the five-argument overload with true as its last argument.
	return MyHttpClient.CreateFolder(session, parent, folder, isDAM, true);
}

[LineNumberTable(new byte[]
{
	158, 104, 66, 104, 146, 107, 236, 69, 146, 107,
	107, 235, 70, 107
})]
[MethodImpl(MethodImplOptions.NoInlining)]
public static bool PutNodeContent(string cmsSession, string uri, string fileName, string comment, string type)
{
	// The session's package answer (probed at login) is reused by both branches: the request
	// cache would hand parallel check-in tasks an entry still waiting for its answer (false).
	bool customPackageInstalled = CQConnectorInterface.CQIsCustomPackageInstalled(cmsSession);
	// Only a "checkin" with the package installed takes comment. Both remaining paths call the
	// same four-argument overload with true and drop comment; they differ only in what they log.
	// The type match is case-sensitive.
	if (customPackageInstalled && String.instancehelper_equals(type, "checkin"))
	{
		CQConnectorUtil.WriteStringToLog("PutNodeContent is custom package and type equals checkin");
		return MyHttpClient.PutNodeContentAEM(cmsSession, uri, fileName, true, comment);
	}
	if (customPackageInstalled && String.instancehelper_equals(type, "upload"))
	{
		CQConnectorUtil.WriteStringToLog("PutNodeContent is custom package and type equals upload");
		CQConnectorUtil.WriteStringToLog("!!! AEM Upload pt node content normal");
		return MyHttpClient.PutNodeContent(cmsSession, uri, fileName, true);
	}
	CQConnectorUtil.WriteStringToLog("PutNodeContent custom package not installed");
	return MyHttpClient.PutNodeContent(cmsSession, uri, fileName, true);
}

[LineNumberTable(new byte[]
{
	157, 187, 65, 67, 132, 202
})]
[MethodImpl(MethodImplOptions.NoInlining)]
public static bool UnlockNode(string cmsSession, string nodeName, string lockToken, bool ignoreLockTokens)
{
	// With lock tokens in use, the WebDAV unlock receives lockToken. Otherwise the plain HTTP
	// unlock is called with the node name only, and lockToken is not used.
	if (!ignoreLockTokens)
	{
		return MyHttpClient.UnlockNodeWebdav(cmsSession, nodeName, lockToken);
	}
	return MyHttpClient.UnlockNodeHttp(cmsSession, nodeName);
}

[LineNumberTable(new byte[]
{
	158, 23, 98, 172, 119, 151, 127, 7, 104, 109,
	127, 1, 104, 120, 116, 152, 116, 127, 7, 111,
	137, 120, 101, 137, 191, 1, 223, 33, 31, 6,
	99, 159, 5, 111, 141, 147, 127, 3, 198, 127,
	3, 255, 10, 69, 3, 99, 169
})]
[MethodImpl(MethodImplOptions.NoInlining)]
public static bool SetNodeVersionLabelHttp(string cmsSession, string nodeName, string label)
{
	// Returns true only when the server answers 200–399; a bad status or any caught exception
	// yields false.
	CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL: ", nodeName);
	try
	{
		CloseableHttpClient httpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		string source = encodeQuery(targetHost.toURI() + "/bin/fmdita/versioncontrol");
		HttpPost httpPost = new HttpPost(source);
		MyHttpClient.AddOauthHeader(httpPost, java.lang.Boolean.valueOf(false));
		CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabelHttp} HttpPost uri " + source);
		// The four fields are sent as a UTF-8 URL-encoded form body, so nodeName and label need no
		// escaping by the caller.
		ArrayList parameters = new ArrayList();
		parameters.add(new BasicNameValuePair("_charset_", "utf-8"));
		parameters.add(new BasicNameValuePair("filePath", nodeName));
		parameters.add(new BasicNameValuePair("operation", "setVersionLabel"));
		parameters.add(new BasicNameValuePair("label", label));
		CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabelHttp} HttpPost basic name value pair _charset_ utf-8  filePath operation setVersionLabel label" + nodeName + label);
		UrlEncodedFormEntity httpEntity = new UrlEncodedFormEntity(parameters, "UTF-8");
		httpPost.setEntity(httpEntity);
		RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
		if (requestConfig != null)
		{
			httpPost.setConfig(requestConfig);
		}
		HttpResponse response = httpClient.execute(targetHost, httpPost, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
		try
		{
			CQConnectorUtil.WriteStringToLog("setnodeversionlabelhttp :: response " + response.getStatusLine().getReasonPhrase());
		}
		catch (System.Exception ex2)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(ex2, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex);
		}
		int statusCode = response.getStatusLine().getStatusCode();
		// The body is consumed before the status is checked, because neither branch reads it.
		EntityUtils.consume(response.getEntity());
		if (statusCode >= 200 && statusCode < 400)
		{
			CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is GOOD = " + statusCode, source);
			return true;
		}
		CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is BAD = " + statusCode, source);
		EntityUtils.consume(response.getEntity());
	}
	catch (System.Exception ex5)
	{
		Exception ex = ByteCodeHelper.MapException<Exception>(ex5, ByteCodeHelper.MapFlags.None);
		if (ex == null)
		{
			throw;
		}
		CQConnectorUtil.WriteStackToLog(ex, nodeName);
	}
	// Reached after a bad status or a logged exception.
	return false;
}

/// <summary>
/// Sends a WebDAV LABEL request that sets label on nodeName. On success it returns the value of the
/// LOCK_TOKEN_HEADER header, or "" when the answer has none, otherwise it returns null.
/// </summary>
[MethodImpl(MethodImplOptions.NoInlining)]
[LineNumberTable(new byte[]
{
	158, 10, 162, 140, 119, 151, 127, 3, 127, 1,
	141, 223, 8, 127, 2, 111, 109, 137, 120, 101,
	105, 191, 1, 223, 33, 31, 6, 99, 191, 5,
	111, 141, 121, 127, 3, 116, 159, 91, 223, 31,
	3, 99, 137
})]
public static string SetNodeVersionLabelWebdav(string cmsSession, string nodeName, string label)
{
	CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL: ", nodeName);
	try
	{
		CloseableHttpClient httpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		// The address is the host, then the session's server root path, then nodeName, all passed
		// through encodeQuery.
		string uri = encodeQuery(targetHost.toURI() + getServerRootPath(cmsSession) + nodeName);
		CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabelWebdav} HttpPost uri " + uri);
		// The node path is appended to the WebDAV root, as LOCK and UNLOCK build theirs, and
		// encoded with encodeQuery.
		MyHttpClient.LabelMethod labelMethod = new MyHttpClient.LabelMethod(java.net.URI.create(uri));
		// label is escaped for XML and placed inside the D:label-name element of the request body.
		string requestBody = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:label xmlns:D='DAV:'><D:set><D:label-name>" + System.Security.SecurityElement.Escape(label) + "</D:label-name></D:set></D:label>";
		CQConnectorUtil.WriteStringToLog("{SetNodeVersionLabelWebdav} HttpPost requestBody" + requestBody);
		// The StringEntity is encoded in UTF-8. setContentType then replaces its default type with
		// "application/xml".
		StringEntity stringEntity = new StringEntity(requestBody, "UTF-8");
		stringEntity.setContentType("application/xml");
		labelMethod.setEntity(stringEntity);
		RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
		if (requestConfig != null)
		{
			labelMethod.setConfig(requestConfig);
		}
		// The custom LABEL request goes through the same session client and context as the other
		// calls.
		HttpResponse response = httpClient.execute(targetHost, labelMethod, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
		try
		{
			CQConnectorUtil.WriteStringToLog("setnodeversionlabelwebdav :: response " + response.getStatusLine().getReasonPhrase());
		}
		catch (System.Exception ex2)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(ex2, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex);
		}
		int statusCode = response.getStatusLine().getStatusCode();
		// The body is consumed before the status check, because only a header is read from a
		// successful answer.
		EntityUtils.consume(response.getEntity());
		if (statusCode >= 200 && statusCode < 400)
		{
			CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is GOOD, code = " + statusCode, nodeName);
			BufferedHeader firstHeader = (BufferedHeader)response.getFirstHeader(LOCK_TOKEN_HEADER);
			// Strips the angle brackets, so a header value of "<abc>" is returned as "abc". A LABEL
			// answer normally has no such header; the label is set all the same.
			return firstHeader == null ? "" : firstHeader.getValue().Replace("<", "").Replace(">", "");
		}
		// A bad status falls through to return null, as does any exception that is caught and
		// logged below.
		CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is BAD, code = " + statusCode, nodeName);
	}
	catch (System.Exception ex5)
	{
		Exception ex = ByteCodeHelper.MapException<Exception>(ex5, ByteCodeHelper.MapFlags.None);
		if (ex == null)
		{
			throw;
		}
		CQConnectorUtil.WriteStackToLog(ex, nodeName);
	}
	return null;
}
}
