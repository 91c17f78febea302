/*
 * Static string helpers for URLs: form-encoding values, splitting a query string into a map,
 * cutting a URI back to its last slash, and decoding Base64 text. Encoding defaults to UTF-8, and
 * an unsupported charset name is wrapped in an unchecked RuntimeException. The class has no state
 * and can't be instantiated.
 */
using System;
using System.Runtime.CompilerServices;
using java.lang;
using java.util;
using java.io;
using java.net;
using java.nio.charset;
using IKVM.Runtime;
using IKVM.Attributes;
namespace com.adobe.eacp.connectors.cqconnector;

public sealed class URIUtils : java.lang.Object {
    private const int RADIX = 16;

    private const byte ESCAPE_CHAR = 37;

    private const byte PLUS_CHAR = 43;

    [LineNumberTable(48)]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string urlEncode(string value) {
        return urlEncode(value, StandardCharsets.UTF_8.name());
    }

    [LineNumberTable(new byte[] {
        159, 129, 98, 126, 98
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string urlEncode(string value, string enc) {
        // URLEncoder produces application/x-www-form-urlencoded output, so a space becomes '+'
        // rather than "%20".
        try {
            return URLEncoder.encode(value, enc);
        } catch (UnsupportedEncodingException e) {
            throw new RuntimeException(e);
        }
    }

    [LineNumberTable(new byte[] {
        159, 132, 162, 135
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    private URIUtils() {
    }

    /// <summary>
    /// Keys are lower-cased, but values are kept as written without percent-decoding. A pair
    /// without '=' maps to an empty value, and the tokenizer skips empty pairs such as those in
    /// "&amp;&amp;". A repeated key keeps its last value, so "A=1&amp;b&amp;a=2" gives {a=2, b=""}.
    /// </summary>
    [Signature("(Ljava/lang/String;)Ljava/util/Map<Ljava/lang/String;Ljava/lang/String;>;")]
    [LineNumberTable(new byte[] {
        159, 108, 98, 103, 109, 105, 104, 106,
        101, 149, 115, 38, 167, 102
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Map parseQueryString(string s) {
        HashMap map = new HashMap();
        StringTokenizer st = new StringTokenizer(s, "&");
        while (st.hasMoreTokens()) {
            string pair = st.nextToken();
            int separator = pair.IndexOf('=');
            if (separator == -1) {
                map.put(pair.ToLower(), "");
            } else {
                map.put(pair.Substring(0, separator).ToLower(), pair.Substring(separator + 1));
            }
        }
        return map;
    }

    /// <summary>
    /// Drops the last '/' and everything after it: "x/y/z" gives "x/y", "x/" gives "x", and a
    /// string without '/' comes back unchanged.
    /// </summary>
    [LineNumberTable(new byte[] {
        159, 103, 130, 106, 99, 101, 138
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string getStem(string baseURI) {
        int lastSlash = baseURI.LastIndexOf('/');
        string result = baseURI;
        if (lastSlash != -1) {
            result = baseURI.Substring(0, lastSlash);
        }
        return result;
    }

    /// <summary>
    /// A Java exception thrown while decoding is logged and turned into an empty string, so bad
    /// input and empty content look the same to callers. Exceptions that don't map to a Java
    /// exception are rethrown.
    /// </summary>
    [LineNumberTable(new byte[] {
        159, 100, 98, 104, 157, 130, 135
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string DecodeBase64EncodedString(string encoded) {
        try {
            return org.apache.jackrabbit.util.Base64.decode(encoded);
        } catch (System.Exception ex) {
            java.lang.Exception e = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if ((object)e == null) {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(e);
            return "";
        }
    }
}
