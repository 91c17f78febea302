// Stand-in for the org.apache.http core types (HttpHost, HttpMessage, HttpRequest, HttpResponse, HttpEntity, Header, StatusLine, NameValuePair) and for org.apache.http.protocol / auth / client / conn interfaces and small classes (Apache HttpClient 4.5)
using System.Collections.Generic;

namespace org.apache.http
{
    /// <summary>
    /// Mirrors the HttpClient 4.5 host, message, context, auth, client and connection-manager
    /// types, but the interfaces declare only part of the library's methods.
    /// </summary>
    public sealed class HttpHost : java.lang.Object
    {
        readonly string hostname, schemeName;
        readonly int port;
        public HttpHost(string hostname, int port, string scheme)
        {
            this.hostname = hostname ?? throw new java.lang.IllegalArgumentException("Host name may not be null");
            this.port = port;
            schemeName = (scheme ?? "http").ToLowerInvariant();
        }
        public HttpHost(string hostname, int port) : this(hostname, port, null) { }
        public HttpHost(string hostname) : this(hostname, -1, null) { }
        public string getHostName() => hostname;
        public int getPort() => port;
        public string getSchemeName() => schemeName;
        public string toURI() => schemeName + "://" + hostname + (port != -1 ? ":" + port : "");
        public override string toString() => toURI();
        public override bool equals(object o) => o is HttpHost h && h.hostname.ToLowerInvariant() == hostname.ToLowerInvariant() && h.port == port && h.schemeName == schemeName;
        public override int hashCode() => hostname.ToLowerInvariant().GetHashCode() ^ port ^ schemeName.GetHashCode();
        // the route key: port -1 resolved to the scheme's default port
        internal string key => schemeName + "://" + hostname.ToLowerInvariant() + ":" + (port >= 0 ? port : schemeName == "https" ? 443 : 80);
    }

    public interface HttpMessage
    {
        Header getFirstHeader(string name);
        void addHeader(string name, string value);
    }

    public interface HttpRequest : HttpMessage { }

    public interface HttpResponse : HttpMessage
    {
        StatusLine getStatusLine();
        HttpEntity getEntity();
    }

    public interface HttpEntity
    {
        java.io.InputStream getContent();
        Header getContentType();
        long getContentLength();
    }

    public interface Header
    {
        string getName();
        string getValue();
    }

    public interface StatusLine
    {
        int getStatusCode();
        string getReasonPhrase();
    }

    public interface NameValuePair
    {
        string getName();
        string getValue();
    }
}

namespace org.apache.http.protocol
{
    public interface HttpContext
    {
        object getAttribute(string id);
        void setAttribute(string id, object obj);
    }

    public class BasicHttpContext : java.lang.Object, HttpContext
    {
        readonly Dictionary<string, object> map = new();
        /// <summary>
        /// Unlike the library's BasicHttpContext, there is no parent context to fall back on when
        /// an id is missing here.
        /// </summary>
        public virtual object getAttribute(string id) { lock (map) return map.TryGetValue(id, out var v) ? v : null; }
        public virtual void setAttribute(string id, object obj) { lock (map) { if (obj == null) map.Remove(id); else map[id] = obj; } }
    }
}

namespace org.apache.http.auth
{
    public interface Credentials
    {
        string getPassword();
    }

    public interface AuthScheme
    {
        string getSchemeName();
    }

    public class UsernamePasswordCredentials : java.lang.Object, Credentials
    {
        readonly string user, password;
        public UsernamePasswordCredentials(string userName, string password)
        {
            user = userName ?? throw new java.lang.IllegalArgumentException("Username may not be null");
            this.password = password;
        }
        public virtual string getUserName() => user;
        public virtual string getPassword() => password;
        public override string toString() => "[principal: " + user + "]";
    }

    public class AuthScope : java.lang.Object
    {
        public const string ANY_HOST = null;
        public const int ANY_PORT = -1;
        readonly string host;
        readonly int port;
        public AuthScope(string host, int port) { this.host = host?.ToLowerInvariant(); this.port = port < 0 ? ANY_PORT : port; }
        public virtual string getHost() => host;
        public virtual int getPort() => port;
        // Java's AuthScope.match: -1 when the scopes do not match, else a score (exact parts weigh more)
        public virtual int match(AuthScope that)
        {
            // The library's match also weighs scheme and realm; this stub has neither, so it
            // scores only port (4) and host (8), and the order of matches stays the same.
            int factor = 0;
            if (port == that.port) factor += 4; else if (port != ANY_PORT && that.port != ANY_PORT) return -1;
            if (host == that.host) factor += 8; else if (host != ANY_HOST && that.host != ANY_HOST) return -1;
            return factor;
        }
        public override bool equals(object o) => o is AuthScope a && a.host == host && a.port == port;
        public override int hashCode() => (host ?? "").GetHashCode() ^ port;
        public override string toString() => "<any realm>@" + (host ?? "<any host>") + (port < 0 ? "" : ":" + port);
    }
}

namespace org.apache.http.client
{
    public interface HttpClient
    {
        HttpResponse execute(HttpHost target, HttpRequest request, org.apache.http.protocol.HttpContext context);
    }

    /// <summary>
    /// Empty here, whereas the library's CookieStore declares methods to add, list and clear
    /// cookies.
    /// </summary>
    public interface CookieStore { }

    public interface CredentialsProvider
    {
        void setCredentials(org.apache.http.auth.AuthScope authscope, org.apache.http.auth.Credentials credentials);
        org.apache.http.auth.Credentials getCredentials(org.apache.http.auth.AuthScope authscope);
    }

    public interface AuthCache
    {
        void put(HttpHost host, org.apache.http.auth.AuthScheme authScheme);
        org.apache.http.auth.AuthScheme get(HttpHost host);
    }

    public class ClientProtocolException : java.io.IOException
    {
        public ClientProtocolException(string m) : base(m) { }
        public ClientProtocolException(string m, System.Exception c) : base(m, c) { }
    }
}

namespace org.apache.http.conn
{
    public interface HttpClientConnectionManager { }
}

namespace org.apache.http.impl.conn
{
    /// <summary>
    /// Only stores the two limits, with the library's defaults of 20 and 2; unlike the library's
    /// pool, it opens and pools no connections itself.
    /// </summary>
    public class PoolingHttpClientConnectionManager : java.lang.Object, org.apache.http.conn.HttpClientConnectionManager
    {
        internal int maxTotal = 20, maxPerRoute = 2;
        public PoolingHttpClientConnectionManager() { }
        public virtual void setMaxTotal(int max) => maxTotal = max > 0 ? max : throw new java.lang.IllegalArgumentException("Max value may not be negative or zero");
        public virtual void setDefaultMaxPerRoute(int max) => maxPerRoute = max > 0 ? max : throw new java.lang.IllegalArgumentException("Default max per route may not be negative or zero");
        public virtual int getMaxTotal() => maxTotal;
        public virtual int getDefaultMaxPerRoute() => maxPerRoute;
    }
}

namespace org.apache.http.impl.auth
{
    public class BasicScheme : java.lang.Object, org.apache.http.auth.AuthScheme
    {
        public BasicScheme() { }
        public virtual string getSchemeName() => "basic";
        // credentials are encoded as US-ASCII, HttpClient 4.5's default credential charset
        internal static string authenticate(org.apache.http.auth.UsernamePasswordCredentials c) =>
            "Basic " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(c.getUserName() + ":" + (c.getPassword() ?? "null")));
    }
}
