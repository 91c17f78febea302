/*
 * Static helpers send single HTTP requests to the server tied to a session. Each looks up the
 * HttpRequestInfo stored under the cmsSession key in m_SessionHttpClientMap and takes its client,
 * target host, optional request config and execution context from it. URLs are built from the host
 * plus a path and passed through encodeQuery, and AddOauthHeader adds a login cookie when single
 * sign-on is on. A status from 200 to 399 counts as success, and the entity is consumed on each
 * path that reads a status. Other helpers set the proxy fields, pull a token out of a password
 * string and copy a stream to a file.
 */
using System;
using java.io;
using java.net;
using java.util;
using org.apache.commons.io;
using org.apache.http;
using org.apache.http.client.config;
using org.apache.http.client.methods;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.util;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class MyHttpClient : java.lang.Object
{
	public static bool IsVersionAPIPackageInstalled(string cmsSession, string path)
	{
		// These two lookups sit outside the try, so an unregistered session (the map returns null)
		// throws to the caller instead of returning false.
		CloseableHttpClient httpClient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost host = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		bool installed = false;
		try 
		{
			string url = encodeQuery(host.toURI() + "/bin/fmdita/versioncontrol");
			CQConnectorUtil.WriteStringToLog("IsVersionAPIPackageInstalled :: uri " + url);
			ArrayList pairs = new ArrayList();
			pairs.add(new BasicNameValuePair("operation", "lockstatus"));
			pairs.add(new BasicNameValuePair("filePath", path));
			CQConnectorUtil.WriteStringToLog("IsVersionAPIPackageInstalled :: basic name value  operation lockstatus filePath " + path);
			// URLEncodedUtils form-encodes the pairs itself, so they are appended after
			// encodeQuery has run on the bare endpoint; a path "a b" is sent as filePath=a+b.
			url = url + "?" + org.apache.http.client.utils.URLEncodedUtils.format(pairs, "utf-8");
			HttpGet httpGet = new HttpGet(url);
			AddOauthHeader(httpGet, java.lang.Boolean.valueOf(true));
			RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpGet.setConfig(requestConfig);
			}
			HttpResponse response = httpClient.execute(host, httpGet, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			// A failure while logging the reason phrase is logged and does not stop the status
			// check below.
			try
			{
				CQConnectorUtil.WriteStringToLog("is version api package installed :: response " + response.getStatusLine().getReasonPhrase());
			}
			catch (Exception _e)
			{
				CQConnectorUtil.WriteStackToLog(_e);
			}
			int status = response.getStatusLine().getStatusCode();
			// Any 2xx or 3xx answer, such as 302, is taken to mean the endpoint exists; a 404 or
			// 500 leaves installed false, and the body is never read.
			if (status >= 200 && status < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP IsVersionAPIPackageInstalled response is GOOD = " + status, url);
				installed = true;
				HttpEntity responseEntity = response.getEntity();
				if (responseEntity != null)
				{
					EntityUtils.consume(responseEntity);
				}
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("HTTP IsVersionAPIPackageInstalled response is BAD = " + status, url);
				EntityUtils.consume(response.getEntity());
			}
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex);
		}
		return installed;
	}

	public static void SetProxyInfo(string proxyType, string server, string port)
	{
		CQConnectorUtil.WriteStringToLog("SetProxyInfo");
		// The type and server are stored before the port is parsed, so a non-numeric port throws
		// NumberFormatException after those two fields have changed, and m_proxyPort keeps its
		// previous value.
		m_proxyType = proxyType;
		CQConnectorUtil.WriteStringToLog("proxyType" + proxyType);
		m_proxyServer = server;
		CQConnectorUtil.WriteStringToLog("server" + server);
		m_proxyPort = java.lang.Integer.parseInt(port);
		CQConnectorUtil.WriteStringToLog("m_proxyPort" + m_proxyPort);
	}
	
	public static bool Delete(string cmsSession, string nodeuri)
	{
		try
		{
			// Here the lookups are inside the try, so an unknown session ends in the catch and the
			// method returns false.
			CloseableHttpClient httpClient = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			HttpHost host = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string url = encodeQuery(host.toURI() + nodeuri);
			// The replacement runs on the whole encoded URL, so a literal plus is sent as %2b.
			HttpDelete http = new HttpDelete(url.Replace("+", "%2b"));
			CQConnectorUtil.WriteStringToLog("{Delete} HttpDelete uri " + url);
			RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				http.setConfig(requestConfig);
			}
			AddOauthHeader(http, java.lang.Boolean.valueOf(false));
			HttpResponse response = httpClient.execute(host, http, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			try
			{
				CQConnectorUtil.WriteStringToLog("Delete :: response " + response.getStatusLine().getReasonPhrase());
			}
			catch (Exception _e)
			{
				CQConnectorUtil.WriteStackToLog(_e, nodeuri);
			}
			int status = response.getStatusLine().getStatusCode();
			CQConnectorUtil.WriteStringToLog("HTTP DELETE Response status is: " + status, nodeuri);
			// True is returned only from here; every other path, including exceptions, falls
			// through to the BAD log and false.
			if (status >= 200 & status < 400)
			{
				EntityUtils.consume(response.getEntity());
				CQConnectorUtil.WriteStringToLog("HTTP DELETE Response is Ok", nodeuri);
				return true;
			}
			else
			{
				EntityUtils.consume(response.getEntity());
			}
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, nodeuri);
		}
		CQConnectorUtil.WriteStringToLog("HTTP DELETE: Response is BAD", nodeuri);
		return false;
	}
	
	public static CustomPair getAccessTokenFromCode(string cmsSession, string server, string userName, string password, string workspace)
	{
		try
		{
			string json = "";
			// The password may hold ';'-separated segments. The loop stops at the first non-empty
			// one that contains jsonResult; if none does, json is left as the last segment.
			string[] tokenArray = password.Split(';');
			for (int i = 0; i < tokenArray.Length; i++)
			{
				json = tokenArray[i];
				if (!string.IsNullOrEmpty(json))
				{
					if (json.IndexOf("jsonResult", StringComparison.Ordinal) != -1)
					{
						break;
					}
				}
			}
			string[] nameValuePair = json.Split('=');
			// Only a segment with exactly two '=' signs, whose first part is jsonResult in any
			// case and whose third part is non-empty, replaces the password. For example,
			// "x=1;jsonResult=k=abc" yields abc, while "jsonResult=abc" splits into two parts and
			// keeps the whole password.
			if (nameValuePair.Length > 0 && nameValuePair.Length == 3 && nameValuePair[2].Length != 0 && string.Equals(nameValuePair[0], "jsonResult", StringComparison.OrdinalIgnoreCase))
			{
				password = nameValuePair[2];
			}
			CustomPair customPair = new CustomPair();
			customPair.token = password;
			customPair.username = userName;
			CQConnectorUtil.SetOauthDetails(customPair);
			return customPair;
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex);
		}
		// Null is returned only when an exception is thrown, for example when a null password
		// fails at Split.
		return null;
	}
	
	public static string encodeQuery(string querystr)
	{
		try
		{
			CQConnectorUtil.WriteStringToLog("Received URL:" + querystr);
			// java.net.URL splits the string into protocol, user info, host, port, path, query and
			// fragment; a malformed URL throws and the method returns querystr unchanged.
			java.net.URL url = new java.net.URL(querystr);
			string query = url.getQuery();
			// The URI constructor quotes what is illegal in each part, so the query is handed to it
			// as it is and reaches the server encoded once. It also quotes the '%' of an octet a
			// caller escaped in a value ("%26" for '&'); such octets are put back in the query.
			URI uri = new URI(url.getProtocol(), url.getUserInfo(), url.getHost(), url.getPort(), url.getPath(), query, url.getRef());
			// Without a query the rebuilt URL is returned as it is. With one, only the raw query
			// after '?' is rewritten, so a rebuilt "?p=a%252Fb" becomes "?p=a%2Fb".
			string encoded = query == null ? uri.toURL().ToString() : uri.toURL().ToString().Replace("?" + uri.getRawQuery(), "?" + java.lang.String.instancehelper_replaceAll(uri.getRawQuery(), "%25([0-9a-fA-F]{2})", "%$1"));
			CQConnectorUtil.WriteStringToLog("Encoded URL:" + encoded);
			return encoded;
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex);
		}
		return querystr;
	}
	
			public static void AddOauthHeader(HttpRequestBase httprequest, java.lang.Boolean hasotherParams)
		{
			// The cookie is added only under single sign-on; otherwise the request is left as it
			// is.
			if (CQConnectorUtil.GetisSingleSignOn())
			{
				string login_cookie = "login-token" + "=" + CQConnectorUtil.GetOauthDetails().token;
				httprequest.addHeader("Cookie", login_cookie);
			}
		}

		public static void WriteToFile(InputStream instream, string fileName)
		{
			FileOutputStream fout = null;
			try
			{
				File outputFile = new File(fileName);
				// An existing file is deleted and then recreated by FileOutputStream; a missing
				// one first gets its parent folders made.
				if (!outputFile.exists())
				{
					outputFile.getParentFile().mkdirs();
					outputFile.createNewFile();
				}
				else
				{
					outputFile.delete();
				}
				fout = new FileOutputStream(outputFile);
				IOUtils.copyLarge(instream, fout);
				// The caller's input stream is closed here after copying. On failure the message is
				// printed, both streams are closed and the failure is passed on, so the caller does
				// not report a file that was not written.
				instream.close();
				fout.flush();
				fout.close();
			}

			catch (Exception e)
			{
				java.lang.System.@out.println(java.lang.Throwable.instancehelper_getMessage(e));
				if (fout != null)
				{
					fout.close();
				}
				instream.close();
				throw;
			}

		}
		
	public static string GetMetaDataInfoAsString(string cmsSession, string nodeuri, bool retry)
	{
		try
		{
			CQConnectorUtil.WriteStringToLog("{GetMetaDataInfoAsString}");
			// As in Delete, a failed lookup for an unknown session is caught and ends in a null
			// return.
			CloseableHttpClient httpClient = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
			HttpHost host = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string url = encodeQuery(host.toURI() + nodeuri);
			HttpGet http = new HttpGet(url.Replace("+", "%2b"));
			CQConnectorUtil.WriteStringToLog("GetMetaDataInfoAsString HttpGet uri " + url);
			RequestConfig requestConfig = ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				http.setConfig(requestConfig);
			}
			AddOauthHeader(http, java.lang.Boolean.valueOf(false));
			HttpResponse response = httpClient.execute(host, http, ((HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());
			try
			{
				CQConnectorUtil.WriteStringToLog("GetMetaDataInfoAsString :: response " + response.getStatusLine().getReasonPhrase());
			}
			catch (Exception _e)
			{
				CQConnectorUtil.WriteStackToLog(_e, nodeuri);
			}
			CQConnectorUtil.WriteStringToLog("response=" + ((object)response).ToString());
			int status = response.getStatusLine().getStatusCode();
			CQConnectorUtil.WriteStringToLog("Response status is[info as string]: " + status, nodeuri);
			// A success status with no entity still falls through to the consume below and the
			// null return.
			if (status >= 200 & status < 400)
			{
				HttpEntity responseEntity = response.getEntity();
				if (responseEntity != null)
				{
					// The body is decoded as UTF-8 before consume, so consume only closes the
					// stream that has already been read.
					string response_string = EntityUtils.toString(responseEntity, "UTF-8");
					EntityUtils.consume(responseEntity);
					CQConnectorUtil.WriteStringToLog("Response is Ok", nodeuri);
					return response_string;
				}
			}
			EntityUtils.consume(response.getEntity());
		}
		catch (java.util.NoSuchElementException ex)
		{
			// A NoSuchElementException gets one more attempt. The recursive call passes retry
			// false, so a second failure of that kind ends in null instead of recursing again.
			CQConnectorUtil.WriteStackToLog(ex, nodeuri);
			if (retry)
			{
				CQConnectorUtil.WriteStringToLog("Retry getting metadata [info as string]: ", nodeuri);
				return GetMetaDataInfoAsString(cmsSession, nodeuri, false);
			}
		}
		catch (Exception ex)
		{
			CQConnectorUtil.WriteStackToLog(ex, nodeuri);
		}
		CQConnectorUtil.WriteStringToLog("!!! GetMetaDataInfoAsString :: Response is BAD !!!", nodeuri);
		return null;
	}
}
