// Stand-in for java.net.URI (Java class library): RFC 2396 parsing and quoting as the JDK does it
using System.Text;

namespace java.net
{
    /// <summary>
    /// Null input or reason and an index below -1 are accepted here, while the JDK constructor
    /// throws NullPointerException for a null string and IllegalArgumentException for such an
    /// index.
    /// </summary>
    public class URISyntaxException : java.lang.Exception
    {
        readonly string input, reason;
        readonly int index;
        public URISyntaxException(string input, string reason, int index) : base(reason + (index > -1 ? " at index " + index : "") + ": " + input)
        { this.input = input; this.reason = reason; this.index = index; }
        public URISyntaxException(string input, string reason) : this(input, reason, -1) { }
        public string getInput() => input;
        public string getReason() => reason;
        public int getIndex() => index;
    }

    public sealed class URI : java.lang.Object
    {
        const string Alnum = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", Mark = "-_.!~*'()";
        const string Unreserved = Alnum + Mark, Reserved = ";/?:@&=+$,[]";
        const string PathChars = Unreserved + ":@&=+$,;/", UricChars = Reserved + Unreserved, UserInfoChars = Unreserved + ";:&=+$,";

        string str, scheme, ssp, authority, userInfo, host, path, query, fragment;
        int port = -1;

        URI() { }

        public URI(string s)
        {
            parse(s ?? throw new java.lang.NullPointerException());
        }

        public URI(string scheme, string userInfo, string host, int port, string path, string query, string fragment)
        {
            var sb = new StringBuilder();
            if (scheme != null) sb.Append(scheme).Append(':');
            if (host != null)
            {
                sb.Append("//");
                if (userInfo != null) sb.Append(quote(userInfo, UserInfoChars)).Append('@');
                bool v6 = host.IndexOf(':') >= 0 && !host.StartsWith('[');
                sb.Append(v6 ? "[" + host + "]" : host);
                if (port != -1) sb.Append(':').Append(port);
            }
            if (path != null) sb.Append(quote(path, PathChars));
            if (query != null) sb.Append('?').Append(quote(query, UricChars));
            if (fragment != null) sb.Append('#').Append(quote(fragment, UricChars));
            if (scheme != null && path != null && path.Length > 0 && path[0] != '/') throw new URISyntaxException(sb.ToString(), "Relative path in absolute URI");
            parse(sb.ToString());
        }

        public URI(string scheme, string host, string path, string fragment) : this(scheme, null, host, -1, path, null, fragment) { }

        public static URI create(string str)
        {
            try { return new URI(str); }
            catch (URISyntaxException x) { throw new java.lang.IllegalArgumentException(x.getMessage(), x); }
        }

        static string quote(string s, string allowed)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c < 0x80)
                {
                    if (allowed.IndexOf(c) >= 0) sb.Append(c);
                    else sb.Append('%').Append(((int)c).ToString("X2"));
                }
                else if (char.IsWhiteSpace(c) || char.IsControl(c))
                    foreach (byte b in Encoding.UTF8.GetBytes(c.ToString())) sb.Append('%').Append(b.ToString("X2"));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        void fail(string s, string reason, int i) => throw new URISyntaxException(s, reason, i);

        // checks s[b..e) against allowed chars (plus escapes and non-ASCII "other" chars)
        void check(string s, int b, int e, string allowed, string what)
        {
            for (int i = b; i < e; i++)
            {
                char c = s[i];
                if (c == '%')
                {
                    if (i + 2 >= e || !char.IsAsciiHexDigit(s[i + 1]) || !char.IsAsciiHexDigit(s[i + 2]))
                        fail(s, "Malformed escape pair", i);
                    i += 2;
                }
                else if (c < 0x80 ? allowed.IndexOf(c) < 0 : char.IsWhiteSpace(c) || char.IsControl(c))
                    fail(s, "Illegal character in " + what, i);
            }
        }

        void parse(string s)
        {
            str = s;
            if (s.Length == 0) { path = ""; ssp = ""; return; }
            int i = 0, n = s.Length;
            int colon = s.IndexOfAny(new[] { ':', '/', '?', '#' });
            if (colon > 0 && s[colon] == ':')
            {
                if (!char.IsAsciiLetter(s[0])) fail(s, "Illegal character in scheme name", 0);
                for (int k = 1; k < colon; k++)
                    if (!char.IsAsciiLetterOrDigit(s[k]) && s[k] != '+' && s[k] != '-' && s[k] != '.') fail(s, "Illegal character in scheme name", k);
                scheme = s.Substring(0, colon);
                i = colon + 1;
                if (i == n) fail(s, "Expected scheme-specific part", i);
            }
            else if (colon == 0 && s[0] == ':') fail(s, "Expected scheme name", 0);
            int hash = s.IndexOf('#', i);
            int end = hash < 0 ? n : hash;
            if (hash >= 0) { check(s, hash + 1, n, UricChars, "fragment"); fragment = s.Substring(hash + 1); }
            ssp = s.Substring(i, end - i);
            if (scheme != null && (ssp.Length == 0 || ssp[0] != '/'))
            {
                check(s, i, end, UricChars, "opaque part");
                return;
            }
            if (s.Length - i >= 2 && s[i] == '/' && i + 1 < end && s[i + 1] == '/')
            {
                int a = i + 2, ae = a;
                while (ae < end && s[ae] != '/' && s[ae] != '?') ae++;
                authority = s.Substring(a, ae - a);
                parseAuthority(s, a, ae);
                i = ae;
            }
            int q = s.IndexOf('?', i, end - i);
            int pe = q < 0 ? end : q;
            check(s, i, pe, PathChars, "path");
            path = s.Substring(i, pe - i);
            if (q >= 0) { check(s, q + 1, end, UricChars, "query"); query = s.Substring(q + 1, end - q - 1); }
            if (authority != null && authority.Length == 0 && path.Length == 0 && query == null) fail(s, "Expected authority", i);
            if (authority != null && authority.Length == 0) authority = null;
        }

        void parseAuthority(string s, int b, int e)
        {
            string auth = s.Substring(b, e - b);
            int at = auth.LastIndexOf('@');
            string ui = at >= 0 ? auth.Substring(0, at) : null, hp = auth.Substring(at + 1);
            string h = hp;
            int p = -1;
            bool serverOk = true;
            int c = hp.StartsWith('[') ? hp.IndexOf(':', System.Math.Max(0, hp.IndexOf(']'))) : hp.LastIndexOf(':');
            if (c >= 0)
            {
                h = hp.Substring(0, c);
                string ps = hp.Substring(c + 1);
                if (ps.Length > 0)
                {
                    foreach (char ch in ps) if (!char.IsAsciiDigit(ch)) serverOk = false;
                    if (serverOk && !int.TryParse(ps, out p)) serverOk = false;
                }
            }
            foreach (char ch in h) if (!(char.IsAsciiLetterOrDigit(ch) || ch == '-' || ch == '.' || ch == '[' || ch == ']' || ch == ':' || ch == '%' || ch > 0x7f)) serverOk = false;
            check(s, b, e, Unreserved + ";:&=+$,@[]", "authority");
            if (ui != null) check(s, b, b + at, UserInfoChars, "user info");
            if (serverOk && h.Length > 0) { userInfo = ui; host = h; port = p; }
        }

        static string decode(string s)
        {
            if (s == null || s.IndexOf('%') < 0) return s;
            var sb = new StringBuilder();
            var bytes = new System.Collections.Generic.List<byte>();
            for (int i = 0; i < s.Length;)
            {
                if (s[i] == '%' && i + 2 < s.Length)
                {
                    bytes.Clear();
                    while (i + 2 < s.Length && s[i] == '%')
                    {
                        bytes.Add(System.Convert.ToByte(s.Substring(i + 1, 2), 16));
                        i += 3;
                    }
                    sb.Append(Encoding.UTF8.GetString(bytes.ToArray()));
                }
                else sb.Append(s[i++]);
            }
            return sb.ToString();
        }

        public string getScheme() => scheme;
        public bool isAbsolute() => scheme != null;
        public bool isOpaque() => path == null;
        public string getRawSchemeSpecificPart() => ssp;
        public string getSchemeSpecificPart() => decode(ssp);
        public string getRawAuthority() => authority;
        public string getAuthority() => decode(authority);
        public string getRawUserInfo() => userInfo;
        public string getUserInfo() => decode(userInfo);
        public string getHost() => host;
        public int getPort() => port;
        public string getRawPath() => path;
        public string getPath() => decode(path);
        public string getRawQuery() => query;
        public string getQuery() => decode(query);
        public string getRawFragment() => fragment;
        public string getFragment() => decode(fragment);

        /// <summary>
        /// Paths are compared as they are written, while the JDK first normalizes both paths,
        /// removing "." and ".." segments, before checking the prefix.
        /// </summary>
        public URI relativize(URI child)
        {
            if (child.isOpaque() || isOpaque()) return child;
            if (!string.Equals(scheme, child.scheme, System.StringComparison.OrdinalIgnoreCase) || authority != child.authority) return child;
            string bp = path, cp = child.path;
            if (bp != cp)
            {
                if (!bp.EndsWith('/')) bp += "/";
                if (!cp.StartsWith(bp, System.StringComparison.Ordinal)) return child;
            }
            var sb = new StringBuilder(cp.Substring(System.Math.Min(bp.Length, cp.Length)));
            if (child.query != null) sb.Append('?').Append(child.query);
            if (child.fragment != null) sb.Append('#').Append(child.fragment);
            var u = new URI();
            u.parse(sb.ToString());
            return u;
        }

        public URL toURL()
        {
            if (!isAbsolute()) throw new java.lang.IllegalArgumentException("URI is not absolute");
            return new URL(toString());
        }

        public string toASCIIString()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] < 0x80) { sb.Append(str[i]); continue; }
                int len = char.IsHighSurrogate(str[i]) && i + 1 < str.Length ? 2 : 1;
                foreach (byte b in Encoding.UTF8.GetBytes(str.Substring(i, len))) sb.Append('%').Append(b.ToString("X2"));
                i += len - 1;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Compares the whole string exactly, while Java's URI.equals compares components and
        /// ignores case in the scheme, the host and the hex digits of escapes, so URIs the JDK
        /// calls equal can be unequal here.
        /// </summary>
        public override bool equals(object o) => o is URI u && u.str == str;
        /// <summary>
        /// Hashes the whole string to match this stub's equals, while the JDK hashes the components
        /// with the same case rules its equals uses.
        /// </summary>
        public override int hashCode() => java.lang.String.instancehelper_hashCode(str);
        public override string toString() => str;
    }
}
