/*
 * Locks and unlocks repository files for a session and supplies small string, JSON and URL
 * helpers. LockNodeHttp and UnlockNodeHttp POST a url-encoded form with an OAuth header to the
 * fixed versioncontrol path on the session's target host, while UnlockNodeWebdav sends an UNLOCK
 * request carrying a lock token to a path under the server root. All three look up the session's
 * HttpRequestInfo in m_SessionHttpClientMap for the client, host, request config and context. They
 * treat status 200 to 399 as success and log and swallow exceptions. parseTokenForOauth extracts a
 * login token from a packed password string, and createURLOauth rebuilds a base URL from a
 * CustomPair.
 */
using com.google.gson;
using ikvm.@internal;
using java.net;
using java.util;
using org.apache.http;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.util;
using System;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class MyHttpClient : java.lang.Object
{
	/// <summary>
	/// Returns an empty string when the server answers 200 to 399, and null on any other status or
	/// exception. A session missing from the map also ends in the catch block and yields null.
	/// </summary>
	public static string LockNodeHttp(string cmsSession, string nodeName)
	{
		CQConnectorUtil.WriteStringToLog("HTTP LOCK NODE", nodeName);
		try
		{
			CloseableHttpClient client = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
			HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string url = MyHttpClient.encodeQuery(targetHost.toURI() + "/bin/fmdita/versioncontrol");
			HttpPost method = new HttpPost(url);
			MyHttpClient.AddOauthHeader(method, java.lang.Boolean.valueOf(false));
			CQConnectorUtil.WriteStringToLog("{LockNodeHttp} HttpPost uri " + url);
			ArrayList arrayList = new ArrayList();
			// The form carries three fields: charset, target path and operation; only the
			// operation value differs from UnlockNodeHttp.
			arrayList.add(new BasicNameValuePair("_charset_", "utf-8"));
			arrayList.add(new BasicNameValuePair("filePath", nodeName));
			arrayList.add(new BasicNameValuePair("operation", "lockfile"));
			CQConnectorUtil.WriteStringToLog("{LockNodeHttp} HttpPost basic name valie pair _charset_ utf-8 filePath operation lockfile" + nodeName);
			UrlEncodedFormEntity entity = new UrlEncodedFormEntity(arrayList, "UTF-8");
			method.setEntity(entity);
			// A null config leaves the request on the client's defaults.
			RequestConfig clientConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (clientConfig != null)
			{
				method.setConfig(clientConfig);
			}
			// Executing with the session's stored context means state kept there carries over
			// between calls for the same session.
			HttpResponse response = client.execute(targetHost, method, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
			// Logging the reason phrase is isolated so a failure there cannot skip the status
			// check below.
			try
			{
				CQConnectorUtil.WriteStringToLog("locknodehttp :: response " + response.getStatusLine().getReasonPhrase());
			}
			catch (Exception logEx)
			{
				CQConnectorUtil.WriteStackToLog(logEx);
			}
			int statusCode = response.getStatusLine().getStatusCode();
			// The status is read first, then the body is consumed so the connection can be
			// released for reuse.
			EntityUtils.consume(response.getEntity());
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP LOCK NODE response is GOOD, code = " + statusCode, nodeName);
				return "";
			}
			CQConnectorUtil.WriteStringToLog("HTTP LOCK NODE response is BAD, code = " + statusCode, nodeName);
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, nodeName);
		}
		return null;
	}

	/// <summary>
	/// Targets the file's own URL under the server root rather than the versioncontrol endpoint.
	/// Returns true only for status 200 to 399.
	/// </summary>
	public static bool UnlockNodeWebdav(string cmsSession, string remoteURI, string lockToken)
	{
		try
		{
			CloseableHttpClient client = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
			HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string url = MyHttpClient.encodeQuery(targetHost.toURI() + MyHttpClient.getServerRootPath(cmsSession) + remoteURI);
			CQConnectorUtil.WriteStringToLog("HTTP UNLOCK TOKEN ", url);
			UnlockMethod method = new UnlockMethod(URI.create(url));
			// The token is wrapped in angle brackets, the form WebDAV expects for this header.
			method.addHeader(LOCK_TOKEN_HEADER, "<" + lockToken + ">");
			RequestConfig clientConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (clientConfig != null)
			{
				method.setConfig(clientConfig);
			}
			HttpResponse response = client.execute(targetHost, method, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
			try
			{
				CQConnectorUtil.WriteStringToLog("unlock node http :: response " + response.getStatusLine().getReasonPhrase());
			}
			catch (Exception logEx)
			{
				CQConnectorUtil.WriteStackToLog(logEx);
			}
			int statusCode = response.getStatusLine().getStatusCode();
			EntityUtils.consume(response.getEntity());
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP UNLOCK TOKEN response is good, code = " + statusCode, url);
				return true;
			}
			CQConnectorUtil.WriteStringToLog("HTTP UNLOCK TOKEN response is bad, code = " + statusCode, url);
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, remoteURI);
		}
		return false;
	}

	/// <summary>
	/// Same request as LockNodeHttp with operation unlockfile; returns true for status 200 to 399
	/// and false otherwise or on exception.
	/// </summary>
	public static bool UnlockNodeHttp(string cmsSession, string remoteURI)
	{
		try
		{
			CloseableHttpClient client = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
			HttpHost targetHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string url = MyHttpClient.encodeQuery(targetHost.toURI() + "/bin/fmdita/versioncontrol");
			HttpPost method = new HttpPost(url);
			MyHttpClient.AddOauthHeader(method, java.lang.Boolean.valueOf(false));
			CQConnectorUtil.WriteStringToLog("HTTP UNLOCK NODE", url);
			CQConnectorUtil.WriteStringToLog("{LockNodeHttp} HttpPost uri " + url);
			ArrayList arrayList = new ArrayList();
			arrayList.add(new BasicNameValuePair("_charset_", "utf-8"));
			arrayList.add(new BasicNameValuePair("filePath", remoteURI));
			arrayList.add(new BasicNameValuePair("operation", "unlockfile"));
			CQConnectorUtil.WriteStringToLog("{LockNodeHttp} HttpPost basic name valie pair _charset_ utf-8 filePath operation unlockfile" + remoteURI);
			UrlEncodedFormEntity entity = new UrlEncodedFormEntity(arrayList, "UTF-8");
			method.setEntity(entity);
			RequestConfig clientConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (clientConfig != null)
			{
				method.setConfig(clientConfig);
			}
			HttpResponse response = client.execute(targetHost, method, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
			try
			{
				CQConnectorUtil.WriteStringToLog("unlock node http :: response " + response.getStatusLine().getReasonPhrase());
			}
			catch (Exception logEx)
			{
				CQConnectorUtil.WriteStackToLog(logEx);
			}
			int statusCode = response.getStatusLine().getStatusCode();
			EntityUtils.consume(response.getEntity());
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP UNLOCK NODE response is GOOD = " + statusCode, url);
				return true;
			}
			CQConnectorUtil.WriteStringToLog("HTTP UNLOCK NODE response is BAD = " + statusCode, url);
			EntityUtils.consume(response.getEntity());
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, remoteURI);
		}
		return false;
	}

	/// <summary>
	/// Gson's lenient parse turns text into a map, list, number, boolean or string. Only a
	/// top-level string is rejected, so "{\"a\":1}" gives true and "\"a\"" gives false.
	/// </summary>
	public static bool isJson(string Json)
	{
		Gson gson = new Gson();
		try
		{
			// Empty or null text parses to null, which is no JSON either.
			if (gson.fromJson(Json, ClassLiteral<java.lang.Object>.Value) == null)
			{
				return false;
			}
			// The text is parsed a second time here to get the runtime class of the result.
			java.lang.Class parsedClass = java.lang.Object.instancehelper_getClass(gson.fromJson(Json, ClassLiteral<java.lang.Object>.Value));
			if (parsedClass.equals(ClassLiteral<java.lang.String>.Value))
			{
				return false;
			}
			return true;
		}
		catch (JsonSyntaxException)
		{
			return false;
		}
	}

	/// <summary>
	/// Matching is ordinal, so removePrefix("/content/a", "/content") gives "/a". Null input or a
	/// prefix that does not match returns s unchanged.
	/// </summary>
	public static string removePrefix(string s, string prefix)
	{
		if (s != null && prefix != null && s.StartsWith(prefix, StringComparison.Ordinal))
		{
			return s.Substring(prefix.Length);
		}
		return s;
	}

	/// <summary>
	/// For example, removeSuffix("topic.xml", ".xml") gives "topic"; a null or non-matching suffix
	/// leaves s as is.
	/// </summary>
	public static string removeSuffix(string s, string suffix)
	{
		if (s != null && suffix != null && s.EndsWith(suffix, StringComparison.Ordinal))
		{
			return s.Substring(0, s.Length - suffix.Length);
		}
		return s;
	}

	/// <summary>
	/// The password is read as "key=value" entries separated by semicolons. An empty string returns
	/// null.
	/// </summary>
	public static CustomPair parseTokenForOauth(string password)
	{
		try
		{
			if (java.lang.String.instancehelper_isEmpty(password))
			{
				return null;
			}
			CustomPair customPair = new CustomPair();
			string[] pairs = java.lang.String.instancehelper_split(password, ";");
			string pair = "";
			for (int i = 0; i < pairs.Length; i++)
			{
				pair = pairs[i];
				// Java split drops trailing empty parts, so "key=" yields one part and "k=a=b"
				// yields three; both are skipped by the length-two check.
				string[] keyAndValue = java.lang.String.instancehelper_split(pair, "=");
				if (keyAndValue.Length > 0 && keyAndValue.Length == 2 && !java.lang.String.instancehelper_isEmpty(keyAndValue[1]))
				{
					CQConnectorUtil.WriteStringToLog("key in oauth map  " + keyAndValue[0]);
					// The key is compared ignoring case, and only the first matching entry is used
					// because the loop stops there.
					if (java.lang.String.instancehelper_equalsIgnoreCase(keyAndValue[0], CQConnectorUtil.LOGIN_TOKEN))
					{
						customPair.token = keyAndValue[1];
						break;
					}
				}
			}
			// The pair is stored even when no token entry matched, in which case its token field
			// is left as constructed.
			CQConnectorUtil.SetOauthDetails(customPair);
			return customPair;
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex);
		}
		return null;
	}

	/// <summary>
	/// Builds protocol, "://" and host, then appends ":port" only when the port is not the default
	/// for http or https and is not empty.
	/// </summary>
	public static string createURLOauth(CustomPair cp)
	{
		string port = cp.port;
		java.lang.StringBuilder stringBuilder = new java.lang.StringBuilder();

		stringBuilder.append(cp.protocol).append("://").append(cp.host);
		if ((java.lang.String.instancehelper_equals(cp.protocol, "http") && !java.lang.String.instancehelper_equals(port, "80")) || (java.lang.String.instancehelper_equals(cp.protocol, "https") && !java.lang.String.instancehelper_equals(port, "443")))
		{
			if (!java.lang.String.instancehelper_isEmpty(port))
			{
				stringBuilder.append(':').append(port);
			}
		}
		return stringBuilder.toString();
	}
}
