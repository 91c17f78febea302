// Stand-in for java.nio.charset.Charset, StandardCharsets (Java class library), over System.Text.Encoding
using System.Text;

namespace java.nio.charset
{
    public class UnsupportedCharsetException : java.lang.IllegalArgumentException
    {
        public UnsupportedCharsetException(string name) : base(name) { }
    }

    public abstract class Charset : java.lang.Object
    {
        internal readonly Encoding encoding;
        readonly string canonical;
        internal Charset(Encoding e, string name) { encoding = e; canonical = name; }

        /// <summary>
        /// Always UTF-8, while Java's defaultCharset comes from the platform setting.
        /// </summary>
        static readonly Charset Default = new Impl(new UTF8Encoding(false), "UTF-8");

        public static Charset defaultCharset() => Default;
        public static Charset forName(string name) => lookup(name);
        public string name() => canonical;
        public override string toString() => canonical;
        public override bool equals(object o) => o is Charset c && c.canonical == canonical;
        public override int hashCode() => java.lang.String.instancehelper_hashCode(canonical);

        internal static Charset lookup(string name)
        {
            if (name == null) throw new java.lang.IllegalArgumentException("Null charset name");
            string n = name.ToUpperInvariant();
            if (n == "UTF-8" || n == "UTF8") return Default;
            try
            {
                var e = Encoding.GetEncoding(name);
                // The name is the upper-cased .NET web name, so it can differ from Java's
                // canonical one, which is windows-1252 in lower case for that set.
                return new Impl(e, e.WebName.ToUpperInvariant());
            }
            catch (System.ArgumentException) { throw new UnsupportedCharsetException(name); }
        }

        // for the String / URLEncoder overloads that take a charset name and throw UnsupportedEncodingException
        internal static Encoding forEncodingName(string name)
        {
            try { return lookup(name).encoding; }
            catch (java.lang.IllegalArgumentException) { throw new java.io.UnsupportedEncodingException(name); }
        }

        public CharBuffer decode(ByteBuffer bb)
        {
            string s = encoding.GetString(bb.array, bb.pos, bb.remaining());
            bb.pos = bb.lim;
            return new CharBuffer.Text(s);
        }

        sealed class Impl : Charset { internal Impl(Encoding e, string n) : base(e, n) { } }
    }

    public sealed class StandardCharsets
    {
        StandardCharsets() { }
        public static readonly Charset UTF_8 = Charset.defaultCharset();
        public static readonly Charset ISO_8859_1 = Charset.lookup("ISO-8859-1");
        public static readonly Charset US_ASCII = Charset.lookup("US-ASCII");
    }
}
