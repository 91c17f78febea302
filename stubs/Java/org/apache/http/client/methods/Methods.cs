// Stand-in for org.apache.http.client.methods (HttpRequestBase, HttpEntityEnclosingRequestBase, HttpGet/Post/Put/Delete, HttpUriRequest, CloseableHttpResponse), client.config.RequestConfig and client.protocol.HttpClientContext (Apache HttpClient 4.5)
using org.apache.http.client.config;

namespace org.apache.http.client.methods
{
    /// <summary>
    /// Mirrors the HttpClient 4.5 request classes, RequestConfig and HttpClientContext; a request
    /// here holds only a method, a URI, headers, a config and, for POST and PUT, an entity.
    /// </summary>
    public interface HttpUriRequest : HttpRequest
    {
        string getMethod();
        java.net.URI getURI();
    }

    public interface CloseableHttpResponse : HttpResponse, java.io.Closeable { }

    public abstract class HttpRequestBase : org.apache.http.message.AbstractHttpMessage, HttpUriRequest
    {
        java.net.URI uri;
        RequestConfig config;
        public abstract string getMethod();
        public virtual java.net.URI getURI() => uri;
        public virtual void setURI(java.net.URI uri) => this.uri = uri;
        public virtual RequestConfig getConfig() => config;
        public virtual void setConfig(RequestConfig config) => this.config = config;
        public override string toString() => getMethod() + " " + uri + " HTTP/1.1";
    }

    public abstract class HttpEntityEnclosingRequestBase : HttpRequestBase
    {
        HttpEntity entity;
        public virtual HttpEntity getEntity() => entity;
        public virtual void setEntity(HttpEntity entity) => this.entity = entity;
        public virtual bool expectContinue() => "100-continue".Equals(getFirstHeader("Expect")?.getValue(), System.StringComparison.OrdinalIgnoreCase);
    }

    public class HttpGet : HttpRequestBase
    {
        public HttpGet(string uri) => setURI(java.net.URI.create(uri));
        public HttpGet(java.net.URI uri) => setURI(uri);
        public override string getMethod() => "GET";
    }

    public class HttpDelete : HttpRequestBase
    {
        public HttpDelete(string uri) => setURI(java.net.URI.create(uri));
        public override string getMethod() => "DELETE";
    }

    public class HttpPost : HttpEntityEnclosingRequestBase
    {
        public HttpPost(string uri) => setURI(java.net.URI.create(uri));
        public HttpPost(java.net.URI uri) => setURI(uri);
        public override string getMethod() => "POST";
    }

    public class HttpPut : HttpEntityEnclosingRequestBase
    {
        public HttpPut(string uri) => setURI(java.net.URI.create(uri));
        public override string getMethod() => "PUT";
    }
}

namespace org.apache.http.client.config
{
    /// <summary>
    /// Carries only a proxy, whereas the library's RequestConfig also holds timeouts, redirect,
    /// cookie and other settings, none of which exist in this stub.
    /// </summary>
    public class RequestConfig : java.lang.Object
    {
        readonly HttpHost proxy;
        RequestConfig(HttpHost proxy) { this.proxy = proxy; }
        public static readonly RequestConfig DEFAULT = new(null);
        public static Builder custom() => new();
        public virtual HttpHost getProxy() => proxy;
        public override string toString() => "[proxy=" + proxy + "]";

        public class Builder : java.lang.Object
        {
            HttpHost proxy;
            internal Builder() { }
            public virtual Builder setProxy(HttpHost proxy) { this.proxy = proxy; return this; }
            public virtual RequestConfig build() => new(proxy);
        }
    }
}

namespace org.apache.http.client.protocol
{
    public class HttpClientContext : org.apache.http.protocol.BasicHttpContext
    {
        public const string CREDS_PROVIDER = "http.auth.credentials-provider", AUTH_CACHE = "http.auth.auth-cache";
        public HttpClientContext() { }
        public static HttpClientContext create() => new();
        public virtual void setCredentialsProvider(CredentialsProvider p) => setAttribute(CREDS_PROVIDER, p);
        public virtual CredentialsProvider getCredentialsProvider() => getAttribute(CREDS_PROVIDER) as CredentialsProvider;
        public virtual void setAuthCache(AuthCache c) => setAttribute(AUTH_CACHE, c);
        public virtual AuthCache getAuthCache() => getAttribute(AUTH_CACHE) as AuthCache;
    }
}
