// Stand-in for java.lang.Number, Integer, Long, Boolean, Double, Character, Math (Java class library), over .NET primitives
using CI = System.Globalization.CultureInfo;

namespace java.lang
{
    public abstract class Number : Object
    {
        public abstract int intValue();
        public abstract long longValue();
        public abstract double doubleValue();
    }

    public sealed class Integer : Number
    {
        public const int MAX_VALUE = int.MaxValue, MIN_VALUE = int.MinValue;
        static readonly Integer[] cache = new Integer[256];
        readonly int value;
        public Integer(int v) { value = v; }
        public static Integer valueOf(int v)
        {
            if (v < -128 || v > 127) return new Integer(v);
            return cache[v + 128] ??= new Integer(v);
        }
        public static Integer valueOf(string s) => valueOf(parseInt(s));
        public static int parseInt(string s) => parseInt(s, 10);
        public static int parseInt(string s, int radix)
        {
            long v = Long.parse(s, radix, "int");
            if (v < int.MinValue || v > int.MaxValue) throw new NumberFormatException("For input string: \"" + s + "\"");
            return (int)v;
        }
        public static string toString(int i) => String.valueOf(i);
        public override int intValue() => value;
        public override long longValue() => value;
        public override double doubleValue() => value;
        public override bool equals(object o) => o is Integer i && i.value == value;
        public override int hashCode() => value;
        public override string toString() => toString(value);
    }

    public sealed class Long : Number
    {
        public const long MAX_VALUE = long.MaxValue, MIN_VALUE = long.MinValue;
        readonly long value;
        public Long(long v) { value = v; }
        /// <summary>
        /// This always allocates a new Long, unlike Java, whose Long.valueOf returns cached
        /// instances for -128 to 127, so two calls with 5 give the same object there but not here.
        /// </summary>
        public static Long valueOf(long v) => new Long(v);
        public static Long valueOf(string s) => new Long(parseLong(s));
        public static long parseLong(string s) => parse(s, 10, "long");
        public static long parseLong(string s, int radix) => parse(s, radix, "long");

        internal static long parse(string s, int radix, string kind)
        {
            if (s == null) throw new NumberFormatException("Cannot parse null string: null");
            int i = 0;
            bool neg = false;
            if (s.Length > 0 && (s[0] == '-' || s[0] == '+')) { neg = s[0] == '-'; i = 1; }
            if (i == s.Length || radix < 2 || radix > 36) throw new NumberFormatException("For input string: \"" + s + "\"");
            ulong limit = neg ? 9223372036854775808UL : long.MaxValue, v = 0;
            for (; i < s.Length; i++)
            {
                // Only ASCII digits and letters count here, unlike Java, whose parseInt and
                // parseLong use Character.digit and so also accept other Unicode decimal digits,
                // such as Arabic-Indic ones.
                int d = s[i] >= '0' && s[i] <= '9' ? s[i] - '0' : char.IsAsciiLetter(s[i]) ? char.ToLowerInvariant(s[i]) - 'a' + 10 : 99;
                if (d >= radix || v > (limit - (ulong)d) / (ulong)radix) throw new NumberFormatException("For input string: \"" + s + "\"" + (radix != 10 ? " under radix " + radix : ""));
                v = v * (ulong)radix + (ulong)d;
            }
            return neg ? unchecked(-(long)v) : (long)v;
        }

        public static string toString(long l) => String.valueOf(l);
        public override int intValue() => (int)value;
        public override long longValue() => value;
        public override double doubleValue() => value;
        public override bool equals(object o) => o is Long l && l.value == value;
        public override int hashCode() => (int)(value ^ (long)((ulong)value >> 32));
        public override string toString() => toString(value);
    }

    public sealed class Boolean : Object
    {
        public static readonly Boolean TRUE = new Boolean(true), FALSE = new Boolean(false);
        readonly bool value;
        public Boolean(bool v) { value = v; }
        public static Boolean valueOf(bool b) => b ? TRUE : FALSE;
        public static Boolean valueOf(string s) => valueOf(parseBoolean(s));
        public static bool parseBoolean(string s) => s != null && s.Equals("true", global::System.StringComparison.OrdinalIgnoreCase);
        public static string toString(bool b) => b ? "true" : "false";
        public bool booleanValue() => value;
        public override bool equals(object o) => o is Boolean b && b.value == value;
        public override int hashCode() => value ? 1231 : 1237;
        public override string toString() => toString(value);
    }

    public sealed class Double : Number
    {
        readonly double value;
        public Double(double v) { value = v; }
        public static Double valueOf(double d) => new Double(d);
        public override int intValue() => (int)value;
        public override long longValue() => (long)value;
        public override double doubleValue() => value;
        /// <summary>
        /// This compares raw bits, unlike Java, whose equals and hashCode go through
        /// doubleToLongBits and fold every NaN payload into one value; here NaNs with different
        /// payloads are unequal and may hash differently.
        /// </summary>
        public override bool equals(object o) => o is Double d && global::System.BitConverter.DoubleToInt64Bits(d.value) == global::System.BitConverter.DoubleToInt64Bits(value);
        public override int hashCode() { long b = global::System.BitConverter.DoubleToInt64Bits(value); return (int)(b ^ (long)((ulong)b >> 32)); }
        public override string toString() => toString(value);

        public static string toString(double d)
        {
            if (double.IsNaN(d)) return "NaN";
            if (double.IsInfinity(d)) return d > 0 ? "Infinity" : "-Infinity";
            if (d == 0) return global::System.BitConverter.DoubleToInt64Bits(d) < 0 ? "-0.0" : "0.0";
            string r = d.ToString("R", CI.InvariantCulture), sign = d < 0 ? "-" : "";
            double a = global::System.Math.Abs(d);
            if (a >= 1e-3 && a < 1e7)
            {
                r = a.ToString("R", CI.InvariantCulture);
                return sign + (r.Contains('.') ? r : r + ".0");
            }
            r = a.ToString("R", CI.InvariantCulture);
            int exp = 0, e = r.IndexOfAny(new[] { 'E', 'e' });
            if (e >= 0) { exp = int.Parse(r.Substring(e + 1), CI.InvariantCulture); r = r.Substring(0, e); }
            int point = r.IndexOf('.');
            if (point < 0) point = r.Length;
            string digits = r.Replace(".", "");
            int lead = 0;
            while (lead < digits.Length - 1 && digits[lead] == '0') lead++;
            exp += point - 1 - lead;
            digits = digits.Substring(lead).TrimEnd('0');
            if (digits.Length == 0) digits = "0";
            return sign + digits[0] + "." + (digits.Length > 1 ? digits.Substring(1) : "0") + "E" + exp;
        }
    }

    public sealed class Character : Object
    {
        readonly char value;
        public Character(char c) { value = c; }
        /// <summary>
        /// This always allocates, unlike Java, which returns cached instances for chars 0 to 127.
        /// </summary>
        public static Character valueOf(char c) => new Character(c);
        public char charValue() => value;
        public static string toString(char c) => c.ToString();
        public override bool equals(object o) => o is Character c && c.value == value;
        public override int hashCode() => value;
        public override string toString() => value.ToString();
    }

    public sealed class Math
    {
        Math() { }
        public static long abs(long a) => a < 0 ? unchecked(-a) : a;
        public static int abs(int a) => a < 0 ? unchecked(-a) : a;
        public static long max(long a, long b) => a > b ? a : b;
        public static int max(int a, int b) => a > b ? a : b;
        public static int min(int a, int b) => a < b ? a : b;
    }
}
