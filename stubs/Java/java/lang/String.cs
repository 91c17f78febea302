// Stand-in for java.lang.String (static helpers over System.String), StringBuilder, StringBuffer (Java class library)
using java.util.regex;

namespace java.lang
{
    public sealed class String
    {
        String() { }
        static string nn(string s) => s ?? throw new NullPointerException();

        public static char instancehelper_charAt(string s, int i) => (uint)i < (uint)nn(s).Length ? s[i] : throw new StringIndexOutOfBoundsException(i);
        public static int instancehelper_length(string s) => nn(s).Length;
        public static bool instancehelper_isEmpty(string s) => nn(s).Length == 0;
        public static bool instancehelper_equals(string s, object o) => nn(s).Equals(o as string);
        public static bool instancehelper_equalsIgnoreCase(string s, string o) => o != null && nn(s).Length == o.Length && string.Compare(s, o, global::System.StringComparison.OrdinalIgnoreCase) == 0;
        public static bool instancehelper_startsWith(string s, string p) => nn(s).StartsWith(nn(p), global::System.StringComparison.Ordinal);
        public static bool instancehelper_endsWith(string s, string p) => nn(s).EndsWith(nn(p), global::System.StringComparison.Ordinal);
        public static bool instancehelper_contains(string s, string p) => nn(s).Contains(nn(p), global::System.StringComparison.Ordinal);
        public static int instancehelper_indexOf(string s, string p) => nn(s).IndexOf(nn(p), global::System.StringComparison.Ordinal);
        /// <summary>
        /// The cast to char truncates a supplementary code point above 0xFFFF instead of searching
        /// for its surrogate pair as Java's indexOf(int) does, and lastIndexOf below does the same.
        /// </summary>
        public static int instancehelper_indexOf(string s, int ch) => nn(s).IndexOf((char)ch);
        public static int instancehelper_lastIndexOf(string s, string p) => nn(s).LastIndexOf(nn(p), global::System.StringComparison.Ordinal);
        public static int instancehelper_lastIndexOf(string s, int ch) => nn(s).LastIndexOf((char)ch);
        public static string instancehelper_toString(string s) => nn(s);
        public static string instancehelper_toLowerCase(string s) => nn(s).ToLower(java.util.Locale.getDefault().culture);
        public static string instancehelper_toUpperCase(string s) => nn(s).ToUpper(java.util.Locale.getDefault().culture);
        public static string instancehelper_replace(string s, char a, char b) => nn(s).Replace(a, b);
        public static string instancehelper_replace(string s, string a, string b) => nn(s).Replace(nn(a), nn(b), global::System.StringComparison.Ordinal);
        public static string instancehelper_replaceAll(string s, string regex, string replacement) => Pattern.compile(regex).matcherReplaceAll(nn(s), replacement);
        public static string[] instancehelper_split(string s, string regex) => Pattern.compile(regex).split(nn(s));
        public static byte[] instancehelper_getBytes(string s) => java.nio.charset.Charset.defaultCharset().encoding.GetBytes(nn(s));
        public static byte[] instancehelper_getBytes(string s, java.nio.charset.Charset cs) => cs.encoding.GetBytes(nn(s));
        public static byte[] instancehelper_getBytes(string s, string charsetName) => java.nio.charset.Charset.lookup(charsetName).encoding.GetBytes(nn(s));

        public static int instancehelper_hashCode(string s)
        {
            int h = 0;
            foreach (char c in nn(s)) h = unchecked(31 * h + c);
            return h;
        }

        public static string instancehelper_substring(string s, int begin) => instancehelper_substring(s, begin, nn(s).Length);
        public static string instancehelper_substring(string s, int begin, int end)
        {
            if (begin < 0 || end > nn(s).Length || begin > end)
                throw new StringIndexOutOfBoundsException("begin " + begin + ", end " + end + ", length " + s.Length);
            return s.Substring(begin, end - begin);
        }

        public static string instancehelper_trim(string s)
        {
            int b = 0, e = nn(s).Length;
            while (b < e && s[b] <= ' ') b++;
            while (e > b && s[e - 1] <= ' ') e--;
            return s.Substring(b, e - b);
        }

        public static string valueOf(bool b) => b ? "true" : "false";
        public static string valueOf(char c) => c.ToString();
        public static string valueOf(int i) => i.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
        public static string valueOf(long l) => l.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
        public static string valueOf(object o) => Object.valueOf(o);
    }

    public sealed class StringBuilder : Object
    {
        internal readonly global::System.Text.StringBuilder sb;
        public StringBuilder() { sb = new(); }
        /// <summary>
        /// A negative capacity throws ArgumentOutOfRangeException from .NET here, where Java throws
        /// NegativeArraySizeException.
        /// </summary>
        public StringBuilder(int capacity) { sb = new(capacity); }
        public StringBuilder(string s) { sb = new(String.instancehelper_toString(s)); }
        public StringBuilder append(string s) { sb.Append(s ?? "null"); return this; }
        public StringBuilder append(object o) { sb.Append(Object.valueOf(o)); return this; }
        public StringBuilder append(bool b) { sb.Append(b ? "true" : "false"); return this; }
        public StringBuilder append(char c) { sb.Append(c); return this; }
        public StringBuilder append(int i) { sb.Append(String.valueOf(i)); return this; }
        public StringBuilder append(long l) { sb.Append(String.valueOf(l)); return this; }
        public StringBuilder append(double d) { sb.Append(Double.toString(d)); return this; }
        public StringBuilder deleteCharAt(int i)
        {
            if ((uint)i >= (uint)sb.Length) throw new StringIndexOutOfBoundsException(i);
            sb.Remove(i, 1);
            return this;
        }
        /// <summary>
        /// A null argument makes .NET throw ArgumentNullException here, where Java's
        /// StringBuilder.lastIndexOf throws NullPointerException.
        /// </summary>
        public int lastIndexOf(string s) => sb.ToString().LastIndexOf(s, global::System.StringComparison.Ordinal);
        public int length() => sb.Length;
        public override string toString() => sb.ToString();
    }

    public sealed class StringBuffer : Object
    {
        readonly global::System.Text.StringBuilder sb = new();
        public StringBuffer() { }
        public StringBuffer append(string s) { lock (sb) sb.Append(s ?? "null"); return this; }
        public StringBuffer append(object o) { lock (sb) sb.Append(Object.valueOf(o)); return this; }
        public int length() { lock (sb) return sb.Length; }
        public override string toString() { lock (sb) return sb.ToString(); }
    }
}
