// Stand-in for java.util.Arrays, Collections, StringTokenizer, Date, Calendar, Locale and java.util exceptions (Java class library), over .NET
using CI = System.Globalization.CultureInfo;

namespace java.util
{
    public class NoSuchElementException : java.lang.RuntimeException
    {
        public NoSuchElementException() { }
        public NoSuchElementException(string m) : base(m) { }
    }

    public class EmptyStackException : java.lang.RuntimeException
    {
        public EmptyStackException() { }
    }

    public class Arrays
    {
        Arrays() { }
        public static List asList(params object[] a) => new ArrayView(a ?? throw new java.lang.NullPointerException());

        public static string toString(object[] a)
        {
            if (a == null) return "null";
            var sb = new System.Text.StringBuilder("[");
            for (int i = 0; i < a.Length; i++) sb.Append(i > 0 ? ", " : "").Append(java.lang.Object.valueOf(a[i]));
            return sb.Append(']').ToString();
        }

        sealed class ArrayView : AbstractList
        {
            readonly object[] a;
            internal ArrayView(object[] a) { this.a = a; }
            public override int size() => a.Length;
            public override object get(int i) => (uint)i < (uint)a.Length ? a[i] : throw new java.lang.ArrayIndexOutOfBoundsException(i.ToString());
            public override object set(int i, object e) { object old = get(i); a[i] = e; return old; }
            public override object[] toArray() => (object[])a.Clone();
        }
    }

    public class Collections
    {
        Collections() { }
        public static Map synchronizedMap(Map m) => new SyncMap(m ?? throw new java.lang.NullPointerException());

        sealed class SyncMap : java.lang.Object, Map
        {
            readonly Map m;
            internal SyncMap(Map m) { this.m = m; }
            public int size() { lock (this) return m.size(); }
            public bool isEmpty() { lock (this) return m.isEmpty(); }
            public bool containsKey(object k) { lock (this) return m.containsKey(k); }
            public bool containsValue(object v) { lock (this) return m.containsValue(v); }
            public object get(object k) { lock (this) return m.get(k); }
            public object put(object k, object v) { lock (this) return m.put(k, v); }
            public object remove(object k) { lock (this) return m.remove(k); }
            public void putAll(Map o) { lock (this) m.putAll(o); }
            public void clear() { lock (this) m.clear(); }
            /// <summary>
            /// Returns the inner map's view unwrapped, so its use is not under the lock, unlike
            /// Java, which wraps keySet, values and entrySet in synchronized views.
            /// </summary>
            public Set keySet() { lock (this) return m.keySet(); }
            public Collection values() { lock (this) return m.values(); }
            public Set entrySet() { lock (this) return m.entrySet(); }
            public override bool equals(object o) { lock (this) return ReferenceEquals(o, this) || m.Equals(o); }
            public override int hashCode() { lock (this) return m.GetHashCode(); }
            public override string toString() { lock (this) return m.ToString(); }
        }
    }

    public class StringTokenizer : java.lang.Object
    {
        readonly string str, delims;
        int pos;
        public StringTokenizer(string str, string delim) { this.str = str ?? throw new java.lang.NullPointerException(); delims = delim; }
        public StringTokenizer(string str) : this(str, " \t\n\r\f") { }

        int skip(int p)
        {
            while (p < str.Length && delims.IndexOf(str[p]) >= 0) p++;
            return p;
        }

        public bool hasMoreTokens() => skip(pos) < str.Length;
        public string nextToken()
        {
            int b = skip(pos);
            if (b >= str.Length) throw new NoSuchElementException();
            int e = b;
            while (e < str.Length && delims.IndexOf(str[e]) < 0) e++;
            pos = e;
            return str.Substring(b, e - b);
        }
        public int countTokens()
        {
            int n = 0, p = pos;
            while ((p = skip(p)) < str.Length) { n++; while (p < str.Length && delims.IndexOf(str[p]) < 0) p++; }
            return n;
        }
    }

    public class Date : java.lang.Object
    {
        long time;
        public Date() : this(java.lang.System.currentTimeMillis()) { }
        public Date(long time) { this.time = time; }
        public virtual long getTime() => time;
        public virtual void setTime(long t) => time = t;
        internal System.DateTimeOffset utc => System.DateTimeOffset.FromUnixTimeMilliseconds(time);
        public virtual string toGMTString() => utc.ToString("d MMM yyyy HH:mm:ss 'GMT'", CI.InvariantCulture);
        public override bool equals(object o) => o is Date d && d.getTime() == time;
        public override int hashCode() => (int)(time ^ (long)((ulong)time >> 32));
        /// <summary>
        /// The zzz field comes out as GMT+hh:mm or UTC here, where Java prints a zone name such as
        /// PST.
        /// </summary>
        public override string toString() => new java.text.SimpleDateFormat("EEE MMM dd HH:mm:ss zzz yyyy", Locale.US).format(this);
    }

    public abstract class Calendar : java.lang.Object
    {
        protected long time;
        public static Calendar getInstance() => new Gregorian();
        public virtual Date getTime() => new Date(time);
        public virtual long getTimeInMillis() => time;
        sealed class Gregorian : Calendar { internal Gregorian() { time = java.lang.System.currentTimeMillis(); } }
    }

    public sealed class Locale : java.lang.Object
    {
        public static readonly Locale US = new("en", "US");
        static Locale dflt;
        readonly string language, country;
        internal readonly CI culture;

        public Locale(string language, string country)
        {
            this.language = language.ToLowerInvariant();
            this.country = country.ToUpperInvariant();
            try { culture = CI.GetCultureInfo(country.Length > 0 ? this.language + "-" + this.country : this.language); }
            catch (System.Globalization.CultureNotFoundException) { culture = CI.InvariantCulture; }
        }

        Locale(CI c) { culture = c; var p = c.Name.Split('-'); language = p[0]; country = p.Length > 1 ? p[^1] : ""; }

        public static Locale getDefault()
        {
            lock (US) return dflt ??= CI.CurrentCulture.Name.Length == 0 ? US : new Locale(CI.CurrentCulture);
        }

        public static void setDefault(Locale l) { lock (US) dflt = l ?? throw new java.lang.NullPointerException("Can't set default locale to NULL"); }
        public string getLanguage() => language;
        public string getCountry() => country;
        public override bool equals(object o) => o is Locale l && l.language == language && l.country == country;
        public override int hashCode() => java.lang.String.instancehelper_hashCode(toString());
        public override string toString() => country.Length > 0 ? language + "_" + country : language;
    }
}
