/*
 * Builds the pieces for authenticated WebDAV-style requests made through Apache HttpClient: a
 * per-request context that carries basic-auth credentials, and request classes for the LABEL, LOCK
 * and UNLOCK verbs. HttpRequestInfo.getContext pairs the instance's credentials with its target
 * host and caches a basic scheme, so the credentials go out with the first request. Each request
 * class takes its URI in the constructor. When single sign-on is on, each also adds a login-token
 * cookie that it reads from CQConnectorUtil at construction time. InputStreamProvider lets callers
 * hand over a source of stream content that may throw IOException.
 */
using java.io;
using java.net;
using System;
using System.Runtime.CompilerServices;
using System.Text;
using IKVM.Attributes;
using org.apache.http.auth;
using org.apache.http.client.methods;
using org.apache.http.impl.auth;
using org.apache.http.impl.client;
using org.apache.http.client.protocol;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class MyHttpClient : java.lang.Object {
    /// <summary>
    /// Implementations supply the stream only when asked, and getInputStream may throw
    /// java.io.IOException.
    /// </summary>
    public interface InputStreamProvider {
        [Throws(new string[] {
            "java.io.IOException"
        })]
        InputStream getInputStream();
    }

    public partial class HttpRequestInfo : java.lang.Object {
        /// <summary>
        /// Builds a fresh context on each call, so requests share no auth state through it. The
        /// credentials are scoped to the target host's name and port only.
        /// </summary>
        [LineNumberTable(new byte[] {
            159, 112, 130, 103, 109, 60, 230, 69,
            135, 103, 174, 103, 104, 104
        })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual HttpClientContext getContext() {
            BasicCredentialsProvider basicCredentialsProvider = new BasicCredentialsProvider();
            basicCredentialsProvider.setCredentials(new AuthScope(targetHost.getHostName(), targetHost.getPort()), credentials);
            // Putting a BasicScheme for the host into the auth cache makes HttpClient send the
            // Authorization header up front instead of waiting for a 401 challenge.
            BasicAuthCache authCache = new BasicAuthCache();
            BasicScheme basicAuth = new BasicScheme();
            authCache.put(targetHost, basicAuth);
            HttpClientContext localContext = HttpClientContext.create();
            localContext.setCredentialsProvider(basicCredentialsProvider);
            localContext.setAuthCache(authCache);
            return localContext;
        }

        [LineNumberTable(145)]
        public virtual string getWorkspace() {
            return workspace;
        }
    }

    /// <summary>
    /// LABEL request that can carry an entity body, with Content-Type fixed to application/xml.
    /// </summary>
    [InnerClass(null, Modifiers.Private | Modifiers.Static)]
    internal class LabelMethod : HttpEntityEnclosingRequestBase {
        [LineNumberTable(new byte[] {
            158, 32, 162, 105, 168, 113, 113, 113,
            113, 145, 113, 113, 168, 127, 6, 205
        })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LabelMethod(URI uri) {
            setURI(uri);
            addHeader("Accept-Encoding", "gzip,deflate,sdch");
            addHeader("Accept-Language", "en");
            addHeader("Content-Type", "application/xml");
            addHeader("Accept", "*/*");
            addHeader("Connection", "keep-alive");
            // Depth 0 limits the operation to the addressed resource and leaves out its members.
            addHeader("Depth", "0");
            addHeader("Timeout", "Infinite");
            // The token is read when the request object is built, so a token renewed later isn't
            // seen by this instance.
            if (CQConnectorUtil.GetisSingleSignOn()) {
                string token = new java.lang.StringBuilder().append("login-token=").append(CQConnectorUtil.GetOauthDetails().token).toString();
                addHeader("Cookie", token);
            }
        }

        /// <summary>
        /// The base class leaves the method name to subclasses, and this string becomes the verb in
        /// the request line.
        /// </summary>
        [LineNumberTable(1490)]
        public override string getMethod() {
            return "LABEL";
        }
    }

    /// <summary>
    /// LOCK request with the same headers as LabelMethod and an XML body for the lock request.
    /// </summary>
    [InnerClass(null, Modifiers.Private | Modifiers.Static)]
    internal class LockMethod : HttpEntityEnclosingRequestBase {
        [LineNumberTable(new byte[] {
            157, 252, 130, 105, 168, 113, 113, 113,
            113, 145, 113, 113, 168, 127, 6, 205
        })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LockMethod(URI uri) {
            setURI(uri);
            addHeader("Accept-Encoding", "gzip,deflate,sdch");
            addHeader("Accept-Language", "en");
            addHeader("Content-Type", "application/xml");
            addHeader("Accept", "*/*");
            addHeader("Connection", "keep-alive");
            addHeader("Depth", "0");
            // Timeout Infinite asks the server for a lock with no expiry, and Depth 0 locks only
            // the addressed resource.
            addHeader("Timeout", "Infinite");
            if (CQConnectorUtil.GetisSingleSignOn()) {
                string token = new java.lang.StringBuilder().append("login-token=").append(CQConnectorUtil.GetOauthDetails().token).toString();
                addHeader("Cookie", token);
            }
        }

        [LineNumberTable(1633)]
        public override string getMethod() {
            return "LOCK";
        }
    }

    /// <summary>
    /// Unlike the other two request classes, this one sets no headers beyond the optional single
    /// sign-on cookie.
    /// </summary>
    [InnerClass(null, Modifiers.Protected | Modifiers.Static)]
    public class UnlockMethod : HttpEntityEnclosingRequestBase {
        [LineNumberTable(new byte[] {
            157, 243, 98, 105, 104, 168, 127, 6,
            141
        })]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnlockMethod(URI uri) {
            setURI(uri);
            if (CQConnectorUtil.GetisSingleSignOn()) {
                string token = new java.lang.StringBuilder().append("login-token=").append(CQConnectorUtil.GetOauthDetails().token).toString();
                addHeader("Cookie", token);
            }
        }

        [LineNumberTable(1656)]
        public override string getMethod() {
            return "UNLOCK";
        }
    }
}
