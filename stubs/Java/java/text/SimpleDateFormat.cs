// Stand-in for java.text.DateFormat, SimpleDateFormat, ParseException (Java class library): Java pattern letters over System.DateTimeOffset
using System;
using System.Text;
using G = System.Collections.Generic;

namespace java.text
{
    public class ParseException : java.lang.Exception
    {
        readonly int offset;
        public ParseException(string s, int errorOffset) : base(s) { offset = errorOffset; }
        public int getErrorOffset() => offset;
    }

    public abstract class DateFormat : java.lang.Object
    {
        public abstract string format(java.util.Date date);
        public abstract java.util.Date parse(string source);
    }

    public class SimpleDateFormat : DateFormat
    {
        readonly G.List<(char letter, int count, string literal)> tokens = new();
        readonly System.Globalization.DateTimeFormatInfo names;
        readonly string pattern;

        public SimpleDateFormat(string pattern) : this(pattern, java.util.Locale.getDefault()) { }

        public SimpleDateFormat(string pattern, java.util.Locale locale)
        {
            this.pattern = pattern ?? throw new java.lang.NullPointerException();
            names = (locale ?? throw new java.lang.NullPointerException()).culture.DateTimeFormat;
            for (int i = 0; i < pattern.Length;)
            {
                char c = pattern[i];
                if (c == '\'')
                {
                    var lit = new StringBuilder();
                    int j = i + 1;
                    if (j < pattern.Length && pattern[j] == '\'') { tokens.Add(('\0', 0, "'")); i = j + 1; continue; }
                    for (; j < pattern.Length; j++)
                    {
                        if (pattern[j] != '\'') lit.Append(pattern[j]);
                        else if (j + 1 < pattern.Length && pattern[j + 1] == '\'') { lit.Append('\''); j++; }
                        else break;
                    }
                    if (j >= pattern.Length) throw new java.lang.IllegalArgumentException("Unterminated quote");
                    tokens.Add(('\0', 0, lit.ToString()));
                    i = j + 1;
                }
                else if (char.IsAsciiLetter(c))
                {
                    if ("GyYMLwWDdFEuaHkKhmsSzZX".IndexOf(c) < 0) throw new java.lang.IllegalArgumentException("Illegal pattern character '" + c + "'");
                    int j = i;
                    while (j < pattern.Length && pattern[j] == c) j++;
                    tokens.Add((c, j - i, null));
                    i = j;
                }
                else { tokens.Add(('\0', 0, c.ToString())); i++; }
            }
        }

        static string pad(long v, int n) => v.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(n, '0');

        static string zone(TimeSpan off, bool rfc)
        {
            string sign = off < TimeSpan.Zero ? "-" : "+";
            off = off.Duration();
            if (rfc) return sign + pad(off.Hours, 2) + pad(off.Minutes, 2);
            if (off == TimeSpan.Zero && TimeZoneInfo.Local.BaseUtcOffset == TimeSpan.Zero && !TimeZoneInfo.Local.SupportsDaylightSavingTime) return "UTC";
            return "GMT" + sign + pad(off.Hours, 2) + ":" + pad(off.Minutes, 2);
        }

        public override string format(java.util.Date date)
        {
            var t = TimeZoneInfo.ConvertTime(date.utc, TimeZoneInfo.Local);
            var sb = new StringBuilder();
            foreach (var (c, n, lit) in tokens)
            {
                // Y prints the calendar year, not Java's week-based year; z prints GMT+hh:mm or
                // UTC, not a zone name such as PST as Java does; and w, W and F pass the
                // constructor but throw here, where Java prints week and day-in-month numbers.
                sb.Append(c switch
                {
                    '\0' => lit,
                    'y' or 'Y' => n == 2 ? pad(t.Year % 100, 2) : pad(t.Year, n),
                    'M' or 'L' => n >= 4 ? names.GetMonthName(t.Month) : n == 3 ? names.GetAbbreviatedMonthName(t.Month) : pad(t.Month, n),
                    'd' => pad(t.Day, n),
                    'H' => pad(t.Hour, n),
                    'k' => pad(t.Hour == 0 ? 24 : t.Hour, n),
                    'K' => pad(t.Hour % 12, n),
                    'h' => pad(t.Hour % 12 == 0 ? 12 : t.Hour % 12, n),
                    'm' => pad(t.Minute, n),
                    's' => pad(t.Second, n),
                    'S' => pad(t.Millisecond, n),
                    'E' => n >= 4 ? names.GetDayName(t.DayOfWeek) : names.GetAbbreviatedDayName(t.DayOfWeek),
                    'u' => pad(t.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)t.DayOfWeek, n),
                    'a' => t.Hour < 12 ? names.AMDesignator : names.PMDesignator,
                    'D' => pad(t.DayOfYear, n),
                    'z' => zone(t.Offset, false),
                    'Z' => zone(t.Offset, true),
                    'X' => t.Offset == TimeSpan.Zero ? "Z" : n == 1 ? zone(t.Offset, true).Substring(0, 3) : n == 2 ? zone(t.Offset, true) : zone(t.Offset, true).Insert(3, ":"),
                    'G' => t.Year > 0 ? "AD" : "BC",
                    _ => throw new java.lang.IllegalArgumentException("Unsupported pattern letter '" + c + "'")
                });
            }
            return sb.ToString();
        }

        public override java.util.Date parse(string source)
        {
            if (source == null) throw new java.lang.NullPointerException();
            int pos = 0, year = 1970, month = 1, day = 1, hour = 0, minute = 0, second = 0, ms = 0, pm = -1;
            TimeSpan? offset = null;
            ParseException fail() => new ParseException("Unparseable date: \"" + source + "\"", pos);
            int number(int max)
            {
                while (pos < source.Length && source[pos] == ' ') pos++;
                int s = pos;
                bool neg = pos < source.Length && source[pos] == '-';
                if (neg) pos++;
                while (pos < source.Length && char.IsAsciiDigit(source[pos]) && pos - s < max) pos++;
                if (pos == s + (neg ? 1 : 0)) throw fail();
                return int.Parse(source.AsSpan(s, pos - s), System.Globalization.CultureInfo.InvariantCulture);
            }
            int name(string[] full, string[] abbr)
            {
                foreach (var list in new[] { full, abbr })
                    for (int i = 0; i < list.Length; i++)
                        if (list[i].Length > 0 && string.Compare(source, pos, list[i], 0, list[i].Length, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            pos += list[i].Length;
                            return i;
                        }
                throw fail();
            }
            for (int k = 0; k < tokens.Count; k++)
            {
                var (c, n, lit) = tokens[k];
                bool nextNumeric = k + 1 < tokens.Count && tokens[k + 1].letter != '\0' && "yMdHhkKmsS".IndexOf(tokens[k + 1].letter) >= 0 && tokens[k + 1].count < 3;
                int width = nextNumeric ? n : 10;
                switch (c)
                {
                    case '\0':
                        if (string.Compare(source, pos, lit, 0, lit.Length, StringComparison.Ordinal) != 0)
                        {
                            if (lit.Trim().Length == 0 && pos < source.Length && char.IsWhiteSpace(source[pos])) { while (pos < source.Length && char.IsWhiteSpace(source[pos])) pos++; break; }
                            throw fail();
                        }
                        pos += lit.Length;
                        break;
                    case 'y': case 'Y':
                        int p0 = pos;
                        year = number(width);
                        if (n <= 2 && pos - p0 == 2) year += year + 2000 > DateTime.Now.Year + 20 ? 1900 : 2000;
                        break;
                    case 'M': case 'L': month = n >= 3 ? name(names.MonthNames, names.AbbreviatedMonthNames) + 1 : number(width); break;
                    case 'd': day = number(width); break;
                    case 'H': case 'k': hour = number(width); break;
                    case 'h': case 'K': hour = number(width) % 12; break;
                    case 'm': minute = number(width); break;
                    case 's': second = number(width); break;
                    case 'S': ms = number(width); break;
                    case 'E': name(names.DayNames, names.AbbreviatedDayNames); break;
                    // D, u, F, w and W are read and dropped, so they never move the date, while
                    // Java would use D alone to pick the day of the year.
                    case 'D': case 'u': case 'F': case 'w': case 'W': number(width); break;
                    case 'a': pm = name(new[] { names.AMDesignator, names.PMDesignator }, new string[0]); break;
                    case 'z': case 'Z': case 'X':
                        // Only Z for X, the GMT, UTC and UT prefixes and numeric offsets are read;
                        // Java's z also accepts zone names such as PST, which fail here.
                        if (pos < source.Length && (source[pos] == 'Z' && c == 'X')) { pos++; offset = TimeSpan.Zero; break; }
                        foreach (var pre in new[] { "GMT", "UTC", "UT" })
                            if (string.Compare(source, pos, pre, 0, pre.Length, StringComparison.OrdinalIgnoreCase) == 0) { pos += pre.Length; offset = TimeSpan.Zero; break; }
                        if (pos < source.Length && (source[pos] == '+' || source[pos] == '-'))
                        {
                            int sign = source[pos++] == '-' ? -1 : 1, st = pos;
                            while (pos < source.Length && char.IsAsciiDigit(source[pos]) && pos - st < 4) { pos++; if (pos - st == 2 && pos < source.Length && source[pos] == ':') { pos++; st++; } }
                            string digits = source.Substring(st, pos - st).Replace(":", "");
                            if (digits.Length == 0) throw fail();
                            int hh = digits.Length <= 2 ? int.Parse(digits) : int.Parse(digits.Substring(0, digits.Length - 2)), mm = digits.Length <= 2 ? 0 : int.Parse(digits.Substring(digits.Length - 2));
                            offset = TimeSpan.FromMinutes(sign * (hh * 60 + mm));
                        }
                        else if (offset == null) throw fail();
                        break;
                    default: throw fail();
                }
            }
            if (pm == 1) hour += 12;
            try
            {
                var local = new DateTime(year, 1, 1).AddMonths(month - 1).AddDays(day - 1).AddHours(hour).AddMinutes(minute).AddSeconds(second).AddMilliseconds(ms);
                var off = offset ?? TimeZoneInfo.Local.GetUtcOffset(local);
                return new java.util.Date(new DateTimeOffset(local, off).ToUnixTimeMilliseconds());
            }
            catch (ArgumentException) { throw fail(); }
        }

        public string toPattern() => pattern;
    }
}
