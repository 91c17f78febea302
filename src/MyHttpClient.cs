/*
 * Keeps one pooled Apache HttpClient per connector session in a static concurrent map and sends
 * that session's requests to a single content server. One of the two init methods (plain
 * credentials or an OAuth token) builds the client, target host, credentials and optional proxy
 * config, stores them under the session key, then probes "/.0.json" and drops the entry if the
 * probe returns nothing. Every other method looks up the same entry, so init must have succeeded
 * for a session first. The lookups read JSON metadata to find a user's home node or a version's
 * renditions path, and ask for a file's lock owner and status, which is cached through
 * CQConnectorInterface. LogoutHttpClient removes the entry.
 */
using System;
using java.net;
using org.apache.http;
using org.apache.http.auth;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.impl.client;
using org.apache.http.impl.conn;
using org.apache.http.message;
using org.apache.http.util;
using org.json.simple;
using org.json.simple.parser;
namespace com.adobe.eacp.connectors.cqconnector;
public partial class  MyHttpClient  {
private static int MAX_PROPS;
private const string  LOCK_TOKEN_HEADER = "Lock-Token";
public static string  METADATA_FILE_NAME;
/// <summary>
/// Maps session key to HttpRequestInfo, which every request method reads. An entry lives from a
/// successful init until LogoutHttpClient, and a failed init removes it again.
/// </summary>
static java.util.concurrent.ConcurrentHashMap m_SessionHttpClientMap;
/// <summary>
/// Only the types "http" and "https", compared case-insensitively, produce a proxy config together
/// with m_proxyServer and m_proxyPort. Any other non-empty value leaves requests without a proxy.
/// </summary>
static string m_proxyType;
static string m_proxyServer;
static int m_proxyPort;
public static bool InitHttpClientOauth(string cmsSession, string server, string userName, string password, string workspace)
{
try {
// This is a JVM-wide system property, so it applies to every HTTPS connection made afterwards in
// the process, not only this session's.
java.lang.System.setProperty("https.protocols", "TLSv1,TLSv1.1,TLSv1.2");
// The token from this exchange replaces the password as the credential secret stored for the
// session.
CustomPair accessTokenAndRefreshToken = getAccessTokenFromCode(cmsSession, server, userName, password, workspace);
PoolingHttpClientConnectionManager poolingHttpClientConnectionManager = new PoolingHttpClientConnectionManager();
// Pool total and per-route limit are both MYTHREADS. Every request here targets the one session
// host, so the per-route limit is in effect the whole pool.
poolingHttpClientConnectionManager.setMaxTotal(CQConnectorInterface.MYTHREADS);
poolingHttpClientConnectionManager.setDefaultMaxPerRoute(CQConnectorInterface.MYTHREADS);
CloseableHttpClient closeableHttpClient = HttpClients.custom().setConnectionManager(poolingHttpClientConnectionManager).build();
password = accessTokenAndRefreshToken.token;
if(userName == null) {
userName = "";
}
URL url = new URL(server);
HttpHost httpHost = new HttpHost(url.getHost(), url.getPort(), url.getProtocol());
CQConnectorUtil.WriteStringToLog("url host  " + url.getHost());
CQConnectorUtil.WriteStringToLog("url port " + url.getPort());
CQConnectorUtil.WriteStringToLog("url.getProtocol() " + url.getProtocol());
RequestConfig requestConfig = null;
// With a recognised proxy type every request later gets this config. Otherwise requestConfig stays
// null and the request methods skip setConfig.
if (m_proxyType.Length != 0) {
if ((m_proxyType.ToLower().Equals("http"))) {
CQConnectorUtil.WriteStringToLog("proxy type is http" + m_proxyType);
HttpHost proxy = new HttpHost(m_proxyServer, m_proxyPort, "http");
requestConfig = RequestConfig.custom().setProxy(proxy).build();
}
 else if ((m_proxyType.ToLower().Equals("https"))) {
CQConnectorUtil.WriteStringToLog("proxy type is https" + m_proxyType);
HttpHost proxy = new HttpHost(m_proxyServer, m_proxyPort, "https");
requestConfig = RequestConfig.custom().setProxy(proxy).build();
}
}
if((accessTokenAndRefreshToken == null)) {
CQConnectorUtil.AlwaysWriteStringToLog("No token for auth");
return false;
}
// The entry is stored before the probe because GetMetaDataInfoAsString finds the client by looking
// up cmsSession in this map.
MyHttpClient.HttpRequestInfo httpRequestInfo = new MyHttpClient.HttpRequestInfo(closeableHttpClient, httpHost, new UsernamePasswordCredentials(userName, accessTokenAndRefreshToken.token), workspace, requestConfig);
m_SessionHttpClientMap.put(cmsSession, httpRequestInfo);
// Fetches the root node's JSON as a connectivity and auth check. A null result removes the session
// and the method returns false.
string metaData = GetMetaDataInfoAsString(cmsSession, "/.0.json");
CQConnectorUtil.WriteStringToLog("InitHttpClient :: GetMetaDataInfoAsString " + metaData);
if(metaData != null) {
Console.WriteLine(metaData);
return true;
}
 else 
LogoutHttpClient(cmsSession);
}
catch (System.Exception e) {
CQConnectorUtil.WriteStackToLog(e);
// Any exception, including one from the token exchange, removes whatever entry was stored, so a
// failed init never leaves a half-built session behind.
LogoutHttpClient(cmsSession);
}
return false;
}
public static bool InitHttpClient(string cmsSession, string server, string userName, string password, string workspace)
{
try {
URL url = new URL(server);
java.lang.System.setProperty("https.protocols", "TLSv1,TLSv1.1,TLSv1.2");
PoolingHttpClientConnectionManager poolingHttpClientConnectionManager = new PoolingHttpClientConnectionManager();
poolingHttpClientConnectionManager.setMaxTotal(CQConnectorInterface.MYTHREADS);
poolingHttpClientConnectionManager.setDefaultMaxPerRoute(CQConnectorInterface.MYTHREADS);
CloseableHttpClient closeableHttpClient = HttpClients.custom().setConnectionManager(poolingHttpClientConnectionManager).build();
HttpHost httpHost = new HttpHost(url.getHost(), url.getPort(), url.getProtocol());
CQConnectorUtil.WriteStringToLog("url host  " + url.getHost());
CQConnectorUtil.WriteStringToLog("url port " + url.getPort());
CQConnectorUtil.WriteStringToLog("url.getProtocol() " + url.getProtocol());
RequestConfig requestConfig = null;
if (m_proxyType.Length != 0) {
if ((m_proxyType.ToLower().Equals("http"))) {
CQConnectorUtil.WriteStringToLog("proxy type is http" + m_proxyType);
HttpHost proxy = new HttpHost(m_proxyServer, m_proxyPort, "http");
requestConfig = RequestConfig.custom().setProxy(proxy).build();
}
 else if ((m_proxyType.ToLower().Equals("https"))) {
CQConnectorUtil.WriteStringToLog("proxy type is https" + m_proxyType);
HttpHost proxy = new HttpHost(m_proxyServer, m_proxyPort, "https");
requestConfig = RequestConfig.custom().setProxy(proxy).build();
}
}
// This path stores the user name and password themselves as the session credentials.
MyHttpClient.HttpRequestInfo httpRequestInfo = new MyHttpClient.HttpRequestInfo(closeableHttpClient, httpHost, new UsernamePasswordCredentials(userName, password), workspace, requestConfig);
m_SessionHttpClientMap.put(cmsSession, httpRequestInfo);
// Same probe as the OAuth init: null metadata logs the session out and the method returns false.
string metaData = GetMetaDataInfoAsString(cmsSession, "/.0.json");
CQConnectorUtil.WriteStringToLog("InitHttpClient :: GetMetaDataInfoAsString " + metaData);
if(metaData != null) {
Console.WriteLine(metaData);
return true;
}
 else 
LogoutHttpClient(cmsSession);
}
catch (System.Exception e) {
CQConnectorUtil.WriteStackToLog(e);
LogoutHttpClient(cmsSession);
}
return false;
}
public static string GetPreferenceNodePath(string cmsSession, string username)
{
// urlEncode is form-style and turns spaces into "+", so each "+" is rewritten to %20. For example,
// "a b" becomes filter=a%20b, and a null user name gives an empty filter.
string nodeuri = "/bin/security/authorizables.json?filter=" + URIUtils.urlEncode(username ?? "").Replace("+", "%20");
string userNodePath = null;
try {
CQConnectorUtil.WriteStringToLog("Trying to get user preference node", "nodeuri");
string response = GetMetaDataInfoAsString(cmsSession, nodeuri);
JSONParser parser = new JSONParser();
// If the fetch returned null or text that is not JSON, parse throws. The catch logs it and the
// method returns null.
object obj = parser.parse(response);
JSONObject respJson = (JSONObject)obj;
if(respJson.containsKey("authorizables")) {
object authorizables = respJson.get("authorizables");
if(authorizables is JSONArray) {
JSONArray jsonArray = (JSONArray)authorizables;
for (int i = 0; i < jsonArray.size(); i++) {
if(jsonArray.get(i) is JSONObject) {
object jsonObject = jsonArray.get(i);
// The filter also matches authorizables whose names only contain the user's, so the entry must be
// the user's own; without a user name (single sign-on) the first entry is taken.
if(((JSONObject)jsonObject).containsKey("principal") && ((JSONObject)jsonObject).containsKey("type") && ((JSONObject)jsonObject).containsKey("home") && (string.IsNullOrEmpty(username) || username.Equals(((JSONObject)jsonObject).get("principal")?.ToString(), StringComparison.OrdinalIgnoreCase))) {
object home = ((JSONObject)jsonObject).get("home");
// The first qualifying entry in array order wins and its "home" value is returned.
userNodePath = home.ToString();
return userNodePath;
}
}
}
}
}
}
catch (System.Exception e) {
CQConnectorUtil.WriteStackToLog(e, nodeuri);
}
// Reached when no entry qualifies or after an exception.
CQConnectorUtil.WriteStringToLog("!!! GetPreferenceNodePath :: Response is BAD !!!", nodeuri);
return null;
}
public static string GetUserID(string cmsSession)
{
try {
CQConnectorUtil.WriteStringToLog("{GetUserID} cmsSession" + cmsSession);
// The user name is the one given at init, or "" for an OAuth session started with a null name. An
// unknown session throws here and the method returns null.
CQConnectorUtil.WriteStringToLog("{GetUserID} return value" + ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getUserCredentials().getUserName());
return ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getUserCredentials().getUserName();
}
catch (System.Exception e) {
CQConnectorUtil.WriteStackToLog(e);
}
return null;
}
public static bool PathExists(string session, string path)
{
// ".1.json" asks for the node with one level of children. Any non-null response counts as
// existing, so a request that fails for an existing path also reports false.
return GetMetaDataInfoAsString(session, path + ".1.json") != null;
}
public static string GetMetaDataInfoAsString(string cmsSession, string nodeuri)
{
return GetMetaDataInfoAsString(cmsSession, nodeuri, true);
}
public static string GetOwnerAndFileStatus(string cmsSession, string path)
{
// This lookup is outside the try, so an unknown session throws to the caller instead of returning
// the default.
CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
HttpHost httpHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
// Default result: NULLSTRING, separator, NULLSTRING. It is returned whenever no owner and status
// could be determined.
string ownerAndStatus = CQConnectorUtil.NULLSTRING + CQConnectorUtil.OWNERSTATUSSEPARATOR + CQConnectorUtil.NULLSTRING;
string cacheUri = "";
try {
string url = encodeQuery(httpHost.toURI() + "/bin/fmdita/versioncontrol");
cacheUri = url;
// The cache is keyed by path and the version-control URL. A cached non-empty list returns its last
// element without sending any request.
CustomPair pathToStatusPair = CQConnectorInterface.addToCache(path,url);
if(pathToStatusPair != null && pathToStatusPair.value != null && !pathToStatusPair.value.isEmpty()){
return (string)pathToStatusPair.value.get(pathToStatusPair.value.size() - 1);
}
HttpPost httpPost = new HttpPost(url);
AddOauthHeader(httpPost, java.lang.Boolean.valueOf(false));
CQConnectorUtil.WriteStringToLog("GetOwnerAndFileStatus : HttpPost uri " + url);
// Form fields request the lockstatus operation for the single given path.
java.util.List nameValuePairs = new java.util.ArrayList();
nameValuePairs.add(new BasicNameValuePair("_charset_", "utf-8"));
nameValuePairs.add(new BasicNameValuePair("operation", "lockstatus"));
nameValuePairs.add(new BasicNameValuePair("files", path));
CQConnectorUtil.WriteStringToLog("GetOwnerAndFileStatus : HttpPost BasicNameValuePair _charset_ utf-8 operation lockstatus files " + path);
UrlEncodedFormEntity reqEntity = new UrlEncodedFormEntity(nameValuePairs, "UTF-8");
httpPost.setEntity(reqEntity);
RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
if (requestConfig != null) {
httpPost.setConfig(requestConfig);
}

HttpResponse httpResponse = closeableHttpClient.execute(httpHost, httpPost, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
try {
CQConnectorUtil.WriteStringToLog("get owner and file status :: response " + httpResponse.getStatusLine().getReasonPhrase());
}
catch (System.Exception e) {
CQConnectorUtil.WriteStackToLog(e);
}
CQConnectorUtil.WriteStringToLog("GetOwnerAndFileStatus response=" + httpResponse);
int statusCode = httpResponse.getStatusLine().getStatusCode();
HttpEntity responseEntity = null;
// Any 2xx or 3xx status counts as an answer worth parsing. Other statuses are only logged.
if (statusCode >= 200 && statusCode < 400) {
CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is GOOD = " + statusCode, url);
CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is GOOD for path= ", path);
responseEntity = httpResponse.getEntity();
string response = EntityUtils.toString(httpResponse.getEntity(), "UTF-8");
CQConnectorUtil.WriteStringToLog("response", response);
if (!response.Contains("\"status\":\"error\"")) {
// Cuts from the last '{' to the first '}', which assumes a single flat object, possibly wrapped.
// For example, [{"status":"s","owner":""}] yields the inner object.
int firstIndex = response.LastIndexOf('{');
int lastIndex = response.IndexOf('}');
response = response.Substring(firstIndex, (lastIndex + 1) - (firstIndex));
JSONParser parser = new JSONParser();
JSONObject fileInfo = (JSONObject)parser.parse(response);
string fileStatus = CQConnectorUtil.EMPTYSTRING, fileLockOwner = CQConnectorUtil.NULLSTRING, isOwner = "no", owner = CQConnectorUtil.NULLSTRING;
fileStatus = (string)fileInfo.get("status");
fileLockOwner = (string)fileInfo.get("currentuser");
isOwner = (string)fileInfo.get("isOwner");
owner = (string)fileInfo.get("owner");
// A null owner throws here, and the catch keeps the default. A non-empty owner gives "owner +
// separator + status".
if (!owner.Equals(CQConnectorUtil.EMPTYSTRING)) {
ownerAndStatus = owner + CQConnectorUtil.OWNERSTATUSSEPARATOR + fileStatus;
}
 else  {
// With an empty owner, only an unlocked status yields "currentuser + separator + status". Any
// other status leaves the default.
if ((fileStatus.Equals(CQConnectorUtil.FILEUNLOCKEDSTRING) && owner.Equals(CQConnectorUtil.EMPTYSTRING))) {
ownerAndStatus = fileLockOwner + CQConnectorUtil.OWNERSTATUSSEPARATOR + fileStatus;
}
 
}
CQConnectorUtil.WriteStringToLog("fileInfo current user is  ", fileLockOwner);
CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is = " + response, url);
if (responseEntity != null) {
EntityUtils.consume(responseEntity);
}
}
 else {
if (responseEntity != null) {
EntityUtils.consume(responseEntity);
}
CQConnectorUtil.WriteStringToLog("response", response);
CQConnectorUtil.WriteStringToLog("response has status error");
}
 
}
 else {
CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is BAD = " + statusCode, url);
CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is BAD for path= ", path);
}
 
// Consuming the entity releases the connection back to the pool. Without it, repeated calls could
// use up the MYTHREADS connections.
EntityUtils.consume(httpResponse.getEntity());
}
catch (System.Exception e) {
CQConnectorUtil.WriteStackToLog(e);
}
// The cache stores a list, and the lookup above returns its last element.
java.util.ArrayList ownerStatusList = new java.util.ArrayList(java.util.Arrays.asList(new object[] { ownerAndStatus }));
// A failed lookup leaves ownerAndStatus at null:null and is not cached, so the next call asks again.
CQConnectorInterface.updateWithResponse(path, cacheUri, false, ownerAndStatus.Equals(CQConnectorUtil.NULLSTRING + CQConnectorUtil.OWNERSTATUSSEPARATOR + CQConnectorUtil.NULLSTRING) ? null : ownerStatusList);
return ownerAndStatus;
}
public static void LogoutHttpClient(string cmsSession)
{
try {
// Only the map entry is removed. Every later lookup for this session finds nothing until init runs
// again.
m_SessionHttpClientMap.remove(cmsSession);
}
catch (System.Exception e) {
CQConnectorUtil.WriteStackToLog(e);
}
}
public static string GetVersionNodePath(string cmsSession, string nodePath, string version)
{
string versionRenditionNodePath = null;
try {
// Reads the node's version listing. A null or malformed response throws in parse, and the method
// returns null.
string response = GetMetaDataInfoAsString(cmsSession, nodePath + ".version.json");
JSONParser parser = new JSONParser();
object obj = parser.parse(response);
JSONObject respJson = (JSONObject)obj;
object versions = respJson.get("versions");
if(versions is JSONArray) {
JSONArray jsonArray = (JSONArray)versions;
for (int i = 0; i < jsonArray.size(); i++) {
if(jsonArray.get(i) is JSONObject) {
object jsonObject = jsonArray.get(i);
if(((JSONObject)jsonObject).containsKey("version")) {
string v = ((JSONObject)jsonObject).get("version").ToString();
// Exact, case-sensitive comparison of the version label as text.
if(v.Equals(version)) {
if(!((JSONObject)jsonObject).containsKey("renditionsPath")) {
// The first matching version ends the search even without a renditionsPath, and null is returned.
break;
}
versionRenditionNodePath = ((JSONObject)jsonObject).get("renditionsPath").ToString();
break;
}
}
}
}
}
}
catch (System.Exception e) {
CQConnectorUtil.WriteStackToLog(e);
}
return versionRenditionNodePath;
}
}
