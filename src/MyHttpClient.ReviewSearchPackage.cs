/*
 * Sends review, comment, search and status requests for a CMS session to one listener address on
 * the session's server, using the Apache HttpClient objects stored for that session in
 * m_SessionHttpClientMap. Each request method looks up the session's client, target host, request
 * config and context. It then builds the listener URL with form-encoded query parameters, adds the
 * OAuth header and executes the request. A status from 200 to 399 counts as success, and the
 * response body is either drained or parsed with Gson into a list. Java exceptions are logged and
 * become the method's default result, while other throwables propagate; IsCustomPackageInstalled
 * also checks CQConnectorInterface.addToCache first and records its outcome with
 * updateWithResponse.
 */
using IKVM.Runtime;
using com.google.gson;
using java.lang;
using java.lang.reflect;
using java.util;
using org.apache.http;
using org.apache.http.client.config;
using org.apache.http.client.methods;
using org.apache.http.client.utils;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.util;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class MyHttpClient : java.lang.Object
{
	public static bool AddReviewComment(string cmsSession, string nodePath, string comment)
	{
		// The client, host, config and context used below all come from the same map entry for
		// cmsSession; these first lookups sit outside the try, so anything they throw reaches the
		// caller.
		CloseableHttpClient closeableHttpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost httpHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		// Set to true before the body is drained, so an exception while draining still lets the
		// method return true.
		Boolean succeeded = Boolean.valueOf(false);
		try
		{
			// encodeQuery is applied only to the base address; parameter values are encoded
			// separately by URLEncodedUtils.format below.
			string url = MyHttpClient.encodeQuery(httpHost.toURI() + "/bin/publishlistener");
			ArrayList arrayList = new ArrayList();
			arrayList.add(new BasicNameValuePair("source", nodePath));
			arrayList.add(new BasicNameValuePair("comment", comment));
			arrayList.add(new BasicNameValuePair(":operation", "ADDCOMMENT"));
			// Parameters travel in the query string even for this POST, form-encoded in insertion
			// order: comment "looks good" becomes comment=looks+good, and the operation key
			// becomes %3Aoperation=ADDCOMMENT.
			url = url + "?" + URLEncodedUtils.format(arrayList, "utf-8");
			HttpPost httpPost = new HttpPost(url);
			// Every listener call here passes true except IsCustomPackageInstalled, which passes
			// false.
			MyHttpClient.AddOauthHeader(httpPost, Boolean.valueOf(true));
			RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			// A null config leaves the client's own defaults in effect for this request.
			if (requestConfig != null)
			{
				httpPost.setConfig(requestConfig);
			}
			HttpResponse httpResponse = closeableHttpClient.execute(httpHost, httpPost, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
			int statusCode = httpResponse.getStatusLine().getStatusCode();
			// Redirect codes such as 302 are treated as success along with every 2xx code.
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP AddReviewComment response is GOOD = " + statusCode, url);
				succeeded = Boolean.valueOf(true);
				HttpEntity entity;
				if ((entity = httpResponse.getEntity()) != null)
				{
					// Draining the entity releases the underlying connection so the shared session
					// client can reuse it.
					EntityUtils.consume(entity);
				}
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("HTTP AddReviewComment response is BAD = " + statusCode, url);
				EntityUtils.consume(httpResponse.getEntity());
			}
		}
		catch (System.Exception exception)
		{
			// MapException returns null when the throwable is not a java.lang.Exception; those are
			// rethrown unchanged, while everything else is logged and the method returns false.
			Exception ex = ByteCodeHelper.MapException<Exception>(exception, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex);
		}
		return succeeded.booleanValue();
	}

	public static bool AddReviewReply(string cmsSession, string nodePath, string commentId, string reply)
	{
		CloseableHttpClient closeableHttpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost httpHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		Boolean succeeded = Boolean.valueOf(false);
		try
		{
			string url = MyHttpClient.encodeQuery(httpHost.toURI() + "/bin/publishlistener");
			ArrayList arrayList = new ArrayList();
			arrayList.add(new BasicNameValuePair("source", nodePath));
			arrayList.add(new BasicNameValuePair("commentId", commentId));
			arrayList.add(new BasicNameValuePair("reply", reply));
			// Same request shape as AddReviewComment, but it sends commentId and reply with the
			// ADDREPLY operation.
			arrayList.add(new BasicNameValuePair(":operation", "ADDREPLY"));
			url = url + "?" + URLEncodedUtils.format(arrayList, "utf-8");
			HttpPost httpPost = new HttpPost(url);
			MyHttpClient.AddOauthHeader(httpPost, Boolean.valueOf(true));
			RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpPost.setConfig(requestConfig);
			}
			HttpResponse httpResponse = closeableHttpClient.execute(httpHost, httpPost, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
			int statusCode = httpResponse.getStatusLine().getStatusCode();
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP AddReviewReply response is GOOD = " + statusCode, url);
				succeeded = Boolean.valueOf(true);
				HttpEntity entity;
				if ((entity = httpResponse.getEntity()) != null)
				{
					EntityUtils.consume(entity);
				}
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("HTTP AddReviewReply response is BAD = " + statusCode, url);
				EntityUtils.consume(httpResponse.getEntity());
			}
		}
		catch (System.Exception exception)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(exception, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex);
		}
		return succeeded.booleanValue();
	}

	public static List GetSearchResults(string cmsSession, string path, string query)
	{
		CloseableHttpClient closeableHttpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost httpHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		string body = "";
		// Returned as this empty list on a bad status, a missing body or a logged exception.
		List list = new ArrayList();
		try
		{
			string url = MyHttpClient.encodeQuery(httpHost.toURI() + "/bin/publishlistener");
			ArrayList parameters = new ArrayList();
			parameters.add(new BasicNameValuePair("path", path));
			// A query containing the FM_SEP marker becomes an attribute search:
			// "statusFM_SEPdraft" sends attrname=status and attrvalue=draft. Pieces after a second
			// marker are not sent, and a query without the marker is sent as free text.
			if (query.Contains("FM_SEP"))
			{
				string[] array = query.Split(new string[] { "FM_SEP" }, System.StringSplitOptions.None);
				parameters.add(new BasicNameValuePair("attrname", array[0]));
				parameters.add(new BasicNameValuePair("attrvalue", array[1]));
			}
			else
			{
				parameters.add(new BasicNameValuePair("text", query));
			}
			// The GET requests use the plain key "operation", while the POST methods use
			// ":operation".
			parameters.add(new BasicNameValuePair("operation", "SEARCH_EX"));
			url = url + "?" + URLEncodedUtils.format(parameters, "utf-8");
			HttpGet httpGet = new HttpGet(url);
			MyHttpClient.AddOauthHeader(httpGet, Boolean.valueOf(true));
			RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpGet.setConfig(requestConfig);
			}
			HttpResponse httpResponse = closeableHttpClient.execute(httpHost, httpGet, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
			int statusCode = httpResponse.getStatusLine().getStatusCode();
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP GetSearchResults response is GOOD = " + statusCode, url);
				HttpEntity entity;
				if ((entity = httpResponse.getEntity()) != null)
				{
					Gson gson = new Gson();
					// The body is read as UTF-8 and parsed as a JSON array into a List of the type
					// StringListTypeToken describes.
					body = EntityUtils.toString(entity, "UTF-8");
					Type type = new StringListTypeToken().getType();
					list = (List)gson.fromJson(body, type);
					// Gson returns null for an empty body, so this keeps the returned list
					// non-null.
					if (list == null)
					{
						list = new ArrayList();
					}
					// toString has already read the content, so this only finishes releasing the
					// entity.
					EntityUtils.consume(entity);
				}
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("HTTP GetSearchResults response is BAD = " + statusCode, url);
				EntityUtils.consume(httpResponse.getEntity());
			}
		}
		catch (System.Exception exception)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(exception, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex);
		}
		return list;
	}

	public static int IsUnderReview(string cmsSession, string nodePath)
	{
		CloseableHttpClient closeableHttpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost httpHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		// Stays 0 on a bad status, a missing body or a logged exception.
		int reviewStatus = 0;
		List list = new ArrayList();
		try
		{
			string url = MyHttpClient.encodeQuery(httpHost.toURI() + "/bin/publishlistener");
			ArrayList parameters = new ArrayList();
			parameters.add(new BasicNameValuePair("topics", "[\"" + nodePath + "\"]"));
			parameters.add(new BasicNameValuePair("operation", "REVIEWSTATUS"));
			url = url + "?" + URLEncodedUtils.format(parameters, "utf-8");
			HttpGet httpGet = new HttpGet(url);
			MyHttpClient.AddOauthHeader(httpGet, Boolean.valueOf(true));
			RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpGet.setConfig(requestConfig);
			}
			HttpResponse httpResponse = closeableHttpClient.execute(httpHost, httpGet, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
			int statusCode = httpResponse.getStatusLine().getStatusCode();
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP IsUnderReview response is GOOD = " + statusCode, url);
				HttpEntity entity;
				if ((entity = httpResponse.getEntity()) != null)
				{
					Gson gson = new Gson();
					string body = EntityUtils.toString(entity, "UTF-8");
					Type type = new LongListTypeToken().getType();
					list = (List)gson.fromJson(body, type);
					// Only the first number of the returned array is used, narrowed from Long to
					// int. A null or empty list throws here, and the catch logs it and leaves
					// reviewStatus at 0.
					reviewStatus = ((Long)list.get(0)).intValue();
					EntityUtils.consume(entity);
				}
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("HTTP IsUnderReview response is BAD = " + statusCode, url);
				EntityUtils.consume(httpResponse.getEntity());
			}
		}
		catch (System.Exception exception)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(exception, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex);
		}
		return reviewStatus;
	}

	public static bool CommentStatusChange(string cmsSession, string nodePath, string commentId, string status)
	{
		CloseableHttpClient closeableHttpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost httpHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		Boolean succeeded = Boolean.valueOf(false);
		try
		{
			string url = MyHttpClient.encodeQuery(httpHost.toURI() + "/bin/publishlistener");
			ArrayList arrayList = new ArrayList();
			arrayList.add(new BasicNameValuePair("source", nodePath));
			arrayList.add(new BasicNameValuePair("commentId", commentId));
			arrayList.add(new BasicNameValuePair("status", status));
			// Same request shape as AddReviewReply, carrying status in place of reply, with the
			// COMMENTSTATUSCHANGE operation.
			arrayList.add(new BasicNameValuePair(":operation", "COMMENTSTATUSCHANGE"));
			url = url + "?" + URLEncodedUtils.format(arrayList, "utf-8");
			HttpPost httpPost = new HttpPost(url);
			MyHttpClient.AddOauthHeader(httpPost, Boolean.valueOf(true));
			RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpPost.setConfig(requestConfig);
			}
			HttpResponse httpResponse = closeableHttpClient.execute(httpHost, httpPost, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
			int statusCode = httpResponse.getStatusLine().getStatusCode();
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP CommentStatusChange response is GOOD = " + statusCode, url);
				// As in AddReviewComment, success is fixed before draining, so a later logged
				// exception does not undo it.
				succeeded = Boolean.valueOf(true);
				HttpEntity entity;
				if ((entity = httpResponse.getEntity()) != null)
				{
					EntityUtils.consume(entity);
				}
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("HTTP CommentStatusChange response is BAD = " + statusCode, url);
				EntityUtils.consume(httpResponse.getEntity());
			}
		}
		catch (System.Exception exception)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(exception, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex);
		}
		return succeeded.booleanValue();
	}

	public static string GetServerURL(string cmsSession)
	{
		HttpHost httpHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		return httpHost.toURI();
	}

	public static bool IsCustomPackageInstalled(string cmsSession)
	{
		CloseableHttpClient closeableHttpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost httpHost = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		string cacheUrl = "";
		// Any answer from 200 to 399 at the listener address counts as installed.
		bool installed = false;
		try
		{
			string url = MyHttpClient.encodeQuery(httpHost.toURI() + "/bin/publishlistener");
			// A cache hit for this session and address returns the stored flag at once, and that
			// early return skips the updateWithResponse call at the end.
			CustomPair customPair = CQConnectorInterface.addToCache(cmsSession, url);
			if (customPair != null)
			{
				return customPair.key;
			}
			// cacheUrl is set only after a cache miss, so the stored entry uses the same encoded
			// address that was looked up.
			cacheUrl = url;
			HttpGet httpGet = new HttpGet(url);
			CQConnectorUtil.WriteStringToLog("IsCustomPackageInstalled :: uri " + url);
			RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpGet.setConfig(requestConfig);
			}
			// Unlike the other requests, this one passes false for the header flag, and the header
			// is added after the request config is set.
			MyHttpClient.AddOauthHeader(httpGet, Boolean.valueOf(false));
			HttpResponse httpResponse = closeableHttpClient.execute(httpHost, httpGet, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
			// Reading and logging the reason phrase has its own catch, so a failure there is
			// logged and the status check below still runs.
			try
			{
				CQConnectorUtil.WriteStringToLog("is custom package installed :: response " + httpResponse.getStatusLine().getReasonPhrase());
			}
			catch (System.Exception innerException)
			{
				Exception innerEx = ByteCodeHelper.MapException<Exception>(innerException, ByteCodeHelper.MapFlags.None);
				if (innerEx == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStackToLog(innerEx);
			}
			int statusCode = httpResponse.getStatusLine().getStatusCode();
			if (statusCode >= 200 && statusCode < 400)
			{
				// Both outcomes here go through AlwaysWriteStringToLog, whereas the other methods
				// use WriteStringToLog.
				CQConnectorUtil.AlwaysWriteStringToLog("HTTP IsCustomPackageInstalled response is GOOD = " + statusCode, url);
				installed = true;
				HttpEntity entity;
				if ((entity = httpResponse.getEntity()) != null)
				{
					EntityUtils.consume(entity);
				}
			}
			else
			{
				CQConnectorUtil.AlwaysWriteStringToLog("HTTP IsCustomPackageInstalled response is BAD = " + statusCode, url);
				EntityUtils.consume(httpResponse.getEntity());
			}
		}
		catch (System.Exception exception)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(exception, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex);
		}
		// This runs on a bad status and after a logged exception too, so a false result is stored
		// just like a true one. If encodeQuery threw, cacheUrl is still "".
		CQConnectorInterface.updateWithResponse(cmsSession, cacheUrl, installed, null);
		return installed;
	}
}
