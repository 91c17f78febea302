/*
 * Static helpers for URI strings: computing a relative reference between two URIs,
 * percent-escaping characters a URI can't hold literally, and turning a path list into URLs.
 * relativize walks the raw scheme-specific parts of both URIs to find their shared prefix and
 * trims that prefix back to a directory with getRoot. It then lets java.net.URI strip that
 * directory from the target and prefixes one "../" per base slash after the mismatch. escapeChars
 * relies on isExcluded to choose which characters to encode. The class holds no state and can't be
 * instantiated.
 */
using java.lang;
using java.util;
using java.io;
using java.net;
using java.nio.charset;
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
namespace com.adobe.eacp.connectors.cqconnector;

public sealed class URIParserUtil : java.lang.Object {
    /// <summary>
    /// Characters in this set are escaped even though they are printable ASCII.
    /// </summary>
    private const string EXCLUDED_CHARS = "<>\"{}|\\^`";

    private const string HEX_DIGITS = "0123456789abcdef";

    /// <summary>
    /// Excludes space and control characters (code 32 and below), DEL and everything above ASCII
    /// (127 and up), plus the punctuation in EXCLUDED_CHARS.
    /// </summary>
    [LineNumberTable(new byte[] {
        159, 133, 97, 67
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool isExcluded(char ch) {
        int code = ch;
        return code <= 32 || code >= 127 || EXCLUDED_CHARS.IndexOf(ch) != -1;
    }

    /// <summary>
    /// Returns null if either URI is null or only one is absolute. Only the raw (still escaped)
    /// scheme-specific parts are compared. With base "//h/a/b/c" and target "//h/a/x/y", the
    /// shared prefix is "//h/a/", and one '/' follows the mismatch in the base, giving "../x/y".
    /// </summary>
    [Throws(new string[] {
        "java.net.URISyntaxException"
    })]
    [LineNumberTable(new byte[] {
        159, 117, 162, 103, 131, 112, 131, 104,
        104, 104, 104, 100, 131, 100, 104, 100,
        108, 107, 102, 113, 141, 100, 103, 201,
        103, 231, 51, 236, 81, 127, 10, 104,
        106, 46, 169, 107
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string relativize(URI baseURI, URI toBeRelativizedURI) {
        if (baseURI == null || toBeRelativizedURI == null) {
            return null;
        }
        // XOR is true only when exactly one of the two URIs has a scheme.
        if (baseURI.isAbsolute() ^ toBeRelativizedURI.isAbsolute()) {
            return null;
        }
        string basePart = baseURI.getRawSchemeSpecificPart();
        string targetPart = toBeRelativizedURI.getRawSchemeSpecificPart();
        int baseLength = basePart.Length;
        int targetLength = targetPart.Length;
        // An empty base yields the target's raw scheme-specific part unchanged.
        if (baseLength == 0) {
            return targetPart;
        }
        int upLevels = 0;
        StringBuilder common = new StringBuilder();
        bool diverged = false;
        // Characters are copied to the common prefix while they agree position by position. From
        // the first difference on, every '/' left in the base counts as one level up, and this
        // includes slashes that lie past the end of the target.
        for (int i = 0; i < baseLength; i++) {
            char c = basePart[i];
            if (i < targetLength) {
                if (!diverged && c == targetPart[i]) {
                    common.append(c);
                    continue;
                }
                diverged = true;
                if (c == '/') {
                    upLevels++;
                }
            } else if (c == '/') {
                upLevels++;
            }
        }
        // java.net.URI.relativize strips the root from the front of the target. If the root isn't
        // a prefix of the target, it returns the target unchanged, and the "../" steps are then
        // put in front of the whole target.
        string relative = new URI(getRoot(common.toString())).relativize(new URI(targetPart)).toString();
        StringBuilder result = new StringBuilder();
        for (int j = 0; j < upLevels; j++) {
            result.append("../");
        }
        result.append(relative);
        return result.toString();
    }

    [LineNumberTable(new byte[] {
        159, 106, 130, 106, 108, 99, 101, 135
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string getRoot(string uri) {
        // Trims a string back to and including its last '/', so "//h/a/b" gives "//h/a/". A string
        // already ending in '/' comes back unchanged. An empty string also passes that first test,
        // because -1 equals its length minus one. A string with no slash gives an empty root.
        int lastSlash = uri.LastIndexOf('/');
        if (lastSlash == ((uri != null) ? uri.Length : 0) - 1) {
            return uri;
        }
        if (lastSlash == -1) {
            return "";
        }
        return uri.Substring(0, lastSlash + 1);
    }

    [LineNumberTable(new byte[] {
        159, 134, 66, 135
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    private URIParserUtil() {
    }

    /// <summary>
    /// Splits on the platform path separator, so "a:b" on Unix gives two file URLs resolved against
    /// the working directory. Entries that can't become a URL are logged and skipped, and the array
    /// is then trimmed to the URLs kept.
    /// </summary>
    [LineNumberTable(new byte[] {
        159, 132, 98, 109, 109, 99, 108, 114,
        132, 191, 3, 3, 99, 136, 101, 138,
        102, 102, 105, 108, 132
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static URL[] pathToURLs(string path) {
        StringTokenizer tokenizer = new StringTokenizer(path, File.pathSeparator);
        URL[] urls = new URL[tokenizer.countTokens()];
        int count = 0;
        while (tokenizer.hasMoreTokens()) {
            File file = new File(tokenizer.nextToken());
            URL url = null;
            try {
                url = file.toURI().toURL();
            } catch (MalformedURLException ex) {
                ex.printStackTrace();
            }
            if (url != null) {
                urls[count++] = url;
            }
        }
        if (urls.Length != count) {
            URL[] trimmed = new URL[count];
            Array.Copy(urls, 0, trimmed, 0, count);
            urls = trimmed;
        }
        return urls;
    }

    /// <summary>
    /// Each excluded character becomes its UTF-8 bytes as lowercase %xx escapes, and every other
    /// character is copied unchanged. A space gives "%20", and 'é' (UTF-8 bytes C3 A9) gives
    /// "%c3%a9".
    /// </summary>
    [LineNumberTable(new byte[] {
        159, 126, 98, 141, 111, 105, 108, 114,
        106, 106, 120, 249, 61, 233, 69, 99,
        233, 54, 234, 77
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string escapeChars(string s) {
        StringBuilder stringBuilder = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++) {
            char c = s[i];
            if (isExcluded(c)) {
                // A surrogate pair is encoded as the one character it stands for.
                byte[] bytes = java.lang.String.instancehelper_getBytes(char.IsSurrogatePair(s, i) ? s.Substring(i++, 2) : Character.toString(c), StandardCharsets.UTF_8);
                for (int j = 0; j < bytes.Length; j++) {
                    stringBuilder.append('%');
                    // C# bytes are unsigned, so shifting right by four yields 0 to 15, which is a
                    // valid index into HEX_DIGITS.
                    stringBuilder.append(HEX_DIGITS[bytes[j] >> 4]);
                    stringBuilder.append(HEX_DIGITS[bytes[j] & 0xF]);
                }
            } else {
                stringBuilder.append(c);
            }
        }
        return stringBuilder.toString();
    }

    /// <summary>
    /// Returns null if either string is null. Otherwise it parses both, so a malformed string
    /// throws URISyntaxException before any comparison.
    /// </summary>
    [Throws(new string[] {
        "java.net.URISyntaxException"
    })]
    [LineNumberTable(new byte[] {
        159, 122, 162, 103, 131
    })]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string relativize(string @base, string toBeRelativized) {
        return ((@base != null) && (toBeRelativized != null)) ? relativize(new URI(@base), new URI(toBeRelativized)) : null;
    }
}
