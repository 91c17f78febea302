// Stand-in for org.apache.http.impl.client (CloseableHttpClient, HttpClients, HttpClientBuilder, BasicCredentialsProvider, BasicAuthCache) (Apache HttpClient 4.5): a real client over System.Net.Http.SocketsHttpHandler; one cookie store per client, preemptive Basic auth from the context's auth cache, GET follows 301/302/303/307, a proxy from the request's RequestConfig.
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using org.apache.http.auth;
using org.apache.http.client;
using HttpClient = org.apache.http.client.HttpClient;
using org.apache.http.client.methods;
using org.apache.http.client.protocol;
using org.apache.http.message;
using org.apache.http.protocol;

namespace org.apache.http.impl.client
{
    /// <summary>
    /// Mirrors HttpClient 4.5's client classes with a working client: NetHttpClient keeps one
    /// SocketsHttpHandler per proxy (or none), all sharing one cookie container, turns each request
    /// into an HttpRequestMessage and follows GET redirects itself. Unlike the library, it answers
    /// no 401 challenges; Basic credentials from the context are sent only up front, when its auth
    /// cache holds a BasicScheme for the host.
    /// </summary>
    public abstract class CloseableHttpClient : java.lang.Object, HttpClient, java.io.Closeable
    {
        public abstract CloseableHttpResponse execute(HttpHost target, HttpRequest request, HttpContext context);
        HttpResponse HttpClient.execute(HttpHost target, HttpRequest request, HttpContext context) => execute(target, request, context);
        public virtual CloseableHttpResponse execute(HttpUriRequest request) => execute(null, request, null);
        public abstract void close();
    }

    public class HttpClients : java.lang.Object
    {
        public static HttpClientBuilder custom() => new();
        public static CloseableHttpClient createDefault() => new HttpClientBuilder().build();
    }

    public class HttpClientBuilder : java.lang.Object
    {
        org.apache.http.impl.conn.PoolingHttpClientConnectionManager pool;
        internal HttpClientBuilder() { }
        public virtual HttpClientBuilder setConnectionManager(org.apache.http.conn.HttpClientConnectionManager m) { pool = (org.apache.http.impl.conn.PoolingHttpClientConnectionManager)m; return this; }
        public virtual CloseableHttpClient build() => new NetHttpClient(pool ?? new org.apache.http.impl.conn.PoolingHttpClientConnectionManager());
    }

    public class BasicCredentialsProvider : java.lang.Object, CredentialsProvider
    {
        readonly Dictionary<AuthScope, Credentials> map = new();
        public BasicCredentialsProvider() { }
        public virtual void setCredentials(AuthScope scope, Credentials c) { lock (map) map[scope ?? throw new java.lang.IllegalArgumentException("Authentication scope may not be null")] = c; }
        public virtual Credentials getCredentials(AuthScope scope)
        {
            lock (map)
            {
                if (map.TryGetValue(scope, out var c)) return c;
                int best = -1;
                foreach (var kv in map) { int f = scope.match(kv.Key); if (f > best) { best = f; c = kv.Value; } }
                return c;
            }
        }
    }

    public class BasicAuthCache : java.lang.Object, AuthCache
    {
        readonly Dictionary<string, AuthScheme> map = new();
        public BasicAuthCache() { }
        public virtual void put(HttpHost host, AuthScheme s) { lock (map) map[host.key] = s; }
        public virtual AuthScheme get(HttpHost host) { lock (map) return map.TryGetValue(host.key, out var s) ? s : null; }
    }

    internal sealed class NetHttpClient : CloseableHttpClient
    {
        readonly CookieContainer cookies = new();
        readonly int maxPerRoute;
        readonly Dictionary<string, HttpMessageInvoker> invokers = new();

        /// <summary>
        /// The library caps connections both per route and in total; here the smaller of the two
        /// becomes only a per-server limit on each handler, so there is no overall cap across
        /// hosts.
        /// </summary>
        internal NetHttpClient(org.apache.http.impl.conn.PoolingHttpClientConnectionManager pool) => maxPerRoute = System.Math.Min(pool.maxPerRoute, pool.maxTotal);

        HttpMessageInvoker invoker(HttpHost proxy)
        {
            lock (invokers)
            {
                string key = proxy?.key ?? "";
                if (!invokers.TryGetValue(key, out var inv))
                    invokers[key] = inv = new HttpMessageInvoker(new SocketsHttpHandler
                    {
                        AllowAutoRedirect = false, UseCookies = true, CookieContainer = cookies, MaxConnectionsPerServer = maxPerRoute,
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                        UseProxy = proxy != null, Proxy = proxy == null ? null : new WebProxy(new System.Uri(proxy.key))
                    });
                return inv;
            }
        }

        public override void close()
        {
            lock (invokers) { foreach (var i in invokers.Values) i.Dispose(); invokers.Clear(); }
        }

        // java.net.URI.toASCIIString without the fragment, as HttpClient puts it on the request line; sent as is
        static System.Uri netUri(java.net.URI u)
        {
            string s = u.toASCIIString();
            int hash = s.IndexOf('#');
            if (hash >= 0) s = s.Substring(0, hash);
            try { return new System.Uri(s, new System.UriCreationOptions { DangerousDisablePathAndQueryCanonicalization = true }); }
            catch (System.UriFormatException e) { throw new ClientProtocolException(e.Message, e); }
        }

        public override CloseableHttpResponse execute(HttpHost target, HttpRequest request, HttpContext context)
        {
            var req = (HttpRequestBase)request;
            string method = req.getMethod();
            java.net.URI uri = req.getURI();
            if (!uri.isAbsolute())
                uri = java.net.URI.create((target ?? throw new ClientProtocolException("URI does not specify a valid host name: " + uri)).toURI() + uri.toString());
            var proxy = req.getConfig()?.getProxy();
            var visited = new HashSet<string>();
            for (int hops = 0; ; hops++)
            {
                var u = netUri(uri);
                var host = new HttpHost(u.Host, u.IsDefaultPort && uri.getPort() == -1 ? -1 : u.Port, u.Scheme);
                var msg = new HttpRequestMessage(new HttpMethod(method), u);
                if (req is HttpEntityEnclosingRequestBase er)
                {
                    var entity = er.getEntity();
                    msg.Content = entity == null ? new ByteArrayContent(new byte[0]) : ((org.apache.http.entity.AbstractHttpEntity)entity).toContent();
                    if (entity?.getContentType() != null)
                    {
                        msg.Content.Headers.Remove("Content-Type");
                        msg.Content.Headers.TryAddWithoutValidation("Content-Type", entity.getContentType().getValue());
                    }
                }
                var explicitContent = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
                foreach (var h in req.getAllHeaders())
                {
                    if (msg.Headers.TryAddWithoutValidation(h.getName(), h.getValue()) || msg.Content == null) continue;
                    if (explicitContent.Add(h.getName())) msg.Content.Headers.Remove(h.getName());
                    msg.Content.Headers.TryAddWithoutValidation(h.getName(), h.getValue());
                }
                if (!req.containsHeader("Connection")) msg.Headers.TryAddWithoutValidation("Connection", "Keep-Alive");
                // A fixed string, whereas the library builds this header from its own and the
                // JVM's actual versions.
                if (!req.containsHeader("User-Agent")) msg.Headers.TryAddWithoutValidation("User-Agent", "Apache-HttpClient/4.5.13 (Java/1.8.0)");
                if (!req.containsHeader("Authorization") && context != null
                    && (context.getAttribute(HttpClientContext.AUTH_CACHE) as AuthCache)?.get(host) is org.apache.http.impl.auth.BasicScheme
                    && (context.getAttribute(HttpClientContext.CREDS_PROVIDER) as CredentialsProvider)?.getCredentials(new AuthScope(host.getHostName(), u.Port)) is UsernamePasswordCredentials c)
                    msg.Headers.TryAddWithoutValidation("Authorization", org.apache.http.impl.auth.BasicScheme.authenticate(c));

                HttpResponseMessage resp;
                try { resp = invoker(proxy).Send(msg, System.Threading.CancellationToken.None); }
                catch (HttpRequestException e) { throw new java.io.IOException("Connect to " + host + " failed: " + (e.InnerException ?? e).Message, e); }
                catch (System.Exception e) when (e is System.IO.IOException or System.OperationCanceledException) { throw new java.io.IOException(e.Message, e); }

                int status = (int)resp.StatusCode;
                string location = resp.Headers.Location?.OriginalString;
                // The library's default redirect strategy also follows HEAD, and for 303 any
                // method, turning it into a GET; here only GET is followed, so other methods get
                // the 3xx response back.
                if (method == "GET" && location != null && (status == 301 || status == 302 || status == 303 || status == 307))
                {
                    resp.Dispose();
                    if (hops >= 50) throw new ClientProtocolException("Maximum redirects (50) exceeded");
                    try { uri = java.net.URI.create(new System.Uri(u, location).AbsoluteUri); }
                    catch (System.UriFormatException e) { throw new ClientProtocolException("Invalid redirect URI: " + location, e); }
                    if (!visited.Add(uri.toString())) throw new ClientProtocolException("Circular redirect to '" + uri + "'");
                    continue;
                }
                return new NetResponse(resp, method);
            }
        }
    }

    internal sealed class NetResponse : AbstractHttpMessage, CloseableHttpResponse
    {
        readonly StatusLine status;
        readonly ResponseEntity entity;
        readonly HttpResponseMessage resp;

        internal NetResponse(HttpResponseMessage r, string method)
        {
            resp = r;
            int code = (int)r.StatusCode;
            status = new BasicStatusLine("HTTP/" + r.Version.Major + "." + r.Version.Minor, code, r.ReasonPhrase ?? "");
            foreach (var h in r.Headers.NonValidated) foreach (var v in h.Value) addHeader(h.Key, v);
            foreach (var h in r.Content.Headers.NonValidated) foreach (var v in h.Value) addHeader(h.Key, v);
            if (method == "HEAD" || code == 204 || code == 205 || code == 304) r.Dispose();
            else entity = new ResponseEntity(r, getFirstHeader("Content-Type"));
        }

        public StatusLine getStatusLine() => status;
        public HttpEntity getEntity() => entity;
        public void close() => resp.Dispose();
        public override string toString() => "HttpResponseProxy{" + status + " [" + string.Join(", ", (object[])getAllHeaders()) + "]" + (entity == null ? "" : " " + entity) + "}";
    }

    internal sealed class ResponseEntity : java.lang.Object, HttpEntity
    {
        readonly HttpResponseMessage resp;
        readonly Header type;
        java.io.StreamInputStream content;

        internal ResponseEntity(HttpResponseMessage r, Header type) { resp = r; this.type = type; }
        public Header getContentType() => type;
        public long getContentLength() => resp.Content.Headers.ContentLength ?? -1;
        public java.io.InputStream getContent()
        {
            lock (this) return content ??= new java.io.StreamInputStream(resp.Content.ReadAsStream());
        }

        // reads the rest so the connection goes back to the pool, then closes
        internal void consume()
        {
            var s = getContent();
            try { var buf = new byte[8192]; while (s.read(buf, 0, buf.Length) != -1) { } }
            catch (java.io.IOException) { }
            s.close();
            resp.Dispose();
        }

        public override string toString() => "ResponseEntityProxy{[" + (type == null ? "" : type + ",") + "Content-Length: " + getContentLength() + ",Chunked: " + (resp.Headers.TransferEncodingChunked == true ? "true" : "false") + "]}";
    }
}
