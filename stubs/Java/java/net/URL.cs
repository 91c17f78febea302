// Stand-in for java.net.URL, URLEncoder, URLDecoder, MalformedURLException (Java class library)
using System.Text;

namespace java.net
{
    public class MalformedURLException : java.io.IOException
    {
        public MalformedURLException() { }
        public MalformedURLException(string m) : base(m) { }
    }

    public sealed class URL : java.lang.Object
    {
        static readonly string[] Known = { "http", "https", "file", "ftp", "jar", "mailto" };
        string protocol, host = "", authority, userInfo, path = "", query, @ref;
        int port = -1;

        public URL(string spec) : this(null, spec) { }

        public URL(URL context, string spec)
        {
            string original = spec;
            try
            {
                if (spec == null) throw new java.lang.NullPointerException();
                spec = spec.Trim();
                int limit = spec.Length, start = 0;
                if (spec.StartsWith("url:", System.StringComparison.OrdinalIgnoreCase)) start = 4;
                int c = spec.IndexOf(':', start);
                string proto = null;
                if (c > start && char.IsAsciiLetter(spec[start]))
                {
                    proto = spec.Substring(start, c - start).ToLowerInvariant();
                    foreach (char ch in proto) if (!char.IsAsciiLetterOrDigit(ch) && ch != '.' && ch != '+' && ch != '-') proto = null;
                    if (proto != null && proto.Length > 0 && proto.IndexOf('/') < 0) start = c + 1; else proto = null;
                }
                if (context != null && (proto == null || proto == context.protocol))
                {
                    protocol = context.protocol; host = context.host; port = context.port; authority = context.authority;
                    userInfo = context.userInfo; path = context.path; query = context.query;
                }
                else if (proto == null) throw new MalformedURLException("no protocol: " + original);
                if (proto != null) protocol = proto;
                // Only these six names are accepted, while the JDK accepts any protocol that has a
                // stream handler, including ones a registered URLStreamHandlerFactory supplies,
                // and throws this message only when it finds none.
                if (System.Array.IndexOf(Known, protocol) < 0) throw new MalformedURLException("unknown protocol: " + protocol);
                int h = spec.IndexOf('#', start);
                @ref = null;
                if (h >= 0) { @ref = spec.Substring(h + 1); limit = h; }
                parse(spec, start, limit, context != null && proto == null);
            }
            catch (MalformedURLException) { throw; }
            catch (java.lang.Exception e) { throw new MalformedURLException(e.getMessage()); }
        }

        void parse(string spec, int start, int limit, bool relative)
        {
            string rest = spec.Substring(start, limit - start);
            if (rest.Length == 0) return;
            int q = rest.IndexOf('?');
            string newQuery = q >= 0 ? rest.Substring(q + 1) : null;
            string p = q >= 0 ? rest.Substring(0, q) : rest;
            if (p.StartsWith("//"))
            {
                int e = p.IndexOf('/', 2);
                if (e < 0) e = p.Length;
                authority = p.Substring(2, e - 2);
                int at = authority.LastIndexOf('@');
                userInfo = at >= 0 ? authority.Substring(0, at) : null;
                host = at >= 0 ? authority.Substring(at + 1) : authority;
                port = -1;
                int colon = host.StartsWith('[') ? host.IndexOf(':', System.Math.Max(0, host.IndexOf(']'))) : host.IndexOf(':');
                if (colon >= 0)
                {
                    if (colon + 1 < host.Length) port = java.lang.Integer.parseInt(host.Substring(colon + 1));
                    host = host.Substring(0, colon);
                }
                if (port < -1) throw new java.lang.IllegalArgumentException("Invalid port number :" + port);
                path = p.Substring(e);
                query = newQuery;
            }
            else if (p.Length == 0) { if (newQuery != null) query = newQuery; }
            else if (p.StartsWith('/') || !relative) { path = p; query = newQuery; }
            else
            {
                int slash = path.LastIndexOf('/');
                path = (slash >= 0 ? path.Substring(0, slash + 1) : authority != null ? "/" : "") + p;
                query = newQuery;
                path = removeDots(path);
            }
        }

        static string removeDots(string p)
        {
            var segs = new System.Collections.Generic.List<string>(p.Split('/'));
            for (int i = 0; i < segs.Count;)
            {
                if (segs[i] == "." ) { if (i == segs.Count - 1) segs[i] = ""; else segs.RemoveAt(i); }
                else if (segs[i] == ".." && i > 1 && segs[i - 1] != "..")
                {
                    segs.RemoveAt(i - 1);
                    if (i - 1 == segs.Count - 1) segs[i - 1] = ""; else segs.RemoveAt(i - 1);
                    i--;
                }
                else i++;
            }
            return string.Join("/", segs);
        }

        public string getProtocol() => protocol;
        public string getHost() => host;
        public int getPort() => port;
        public int getDefaultPort() => protocol switch { "http" => 80, "https" => 443, "ftp" => 21, _ => -1 };
        public string getPath() => path;
        public string getQuery() => query;
        public string getRef() => @ref;
        public string getUserInfo() => userInfo;
        public string getAuthority() => authority;
        public string getFile() => query == null ? path : path + "?" + query;
        public URI toURI() => new URI(toString());

        public string toExternalForm()
        {
            var sb = new StringBuilder(protocol).Append(':');
            if (!string.IsNullOrEmpty(authority)) sb.Append("//").Append(authority);
            sb.Append(path);
            if (query != null) sb.Append('?').Append(query);
            if (@ref != null) sb.Append('#').Append(@ref);
            return sb.ToString();
        }

        /// <summary>
        /// Compares external forms as plain strings, while java.net.URL.equals compares host names
        /// without regard to case and may resolve both hosts, treating them as equal when they give
        /// the same IP address, so results can differ.
        /// </summary>
        public override bool equals(object o) => o is URL u && u.toExternalForm() == toExternalForm();
        /// <summary>
        /// Hashes the external form to match this stub's equals, while the JDK's hash can include
        /// the resolved host address.
        /// </summary>
        public override int hashCode() => java.lang.String.instancehelper_hashCode(toExternalForm());
        public override string toString() => toExternalForm();
    }

    public class URLEncoder
    {
        URLEncoder() { }
        const string Safe = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789.-*_";

        public static string encode(string s, string enc)
        {
            Encoding e = java.nio.charset.Charset.forEncodingName(enc);
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length;)
            {
                char c = s[i];
                if (Safe.IndexOf(c) >= 0) { sb.Append(c); i++; }
                else if (c == ' ') { sb.Append('+'); i++; }
                else
                {
                    int j = i;
                    while (j < s.Length && s[j] != ' ' && Safe.IndexOf(s[j]) < 0) j++;
                    foreach (byte b in e.GetBytes(s.Substring(i, j - i))) sb.Append('%').Append(b.ToString("X2"));
                    i = j;
                }
            }
            return sb.ToString();
        }
    }

    public class URLDecoder
    {
        URLDecoder() { }

        public static string decode(string s, string enc)
        {
            if (enc == null || enc.Length == 0) throw new java.io.UnsupportedEncodingException("URLDecoder: empty string enc parameter");
            Encoding e = java.nio.charset.Charset.forEncodingName(enc);
            var sb = new StringBuilder();
            var bytes = new System.Collections.Generic.List<byte>();
            for (int i = 0; i < s.Length;)
            {
                char c = s[i];
                if (c == '+') { sb.Append(' '); i++; }
                else if (c != '%') { sb.Append(c); i++; }
                else
                {
                    bytes.Clear();
                    while (i < s.Length && s[i] == '%')
                    {
                        if (i + 2 >= s.Length) throw new java.lang.IllegalArgumentException("URLDecoder: Incomplete trailing escape (%) pattern");
                        if (!char.IsAsciiHexDigit(s[i + 1]) || !char.IsAsciiHexDigit(s[i + 2]))
                            throw new java.lang.IllegalArgumentException("URLDecoder: Illegal hex characters in escape (%) pattern - For input string: \"" + s.Substring(i + 1, 2) + "\"");
                        bytes.Add(System.Convert.ToByte(s.Substring(i + 1, 2), 16));
                        i += 3;
                    }
                    sb.Append(e.GetString(bytes.ToArray()));
                }
            }
            return sb.ToString();
        }
    }
}
