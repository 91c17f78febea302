// Stand-in for java.util.regex.Pattern (Java class library), translating Java regex syntax to System.Text.RegularExpressions
using System.Text.RegularExpressions;
using G = System.Collections.Generic;

namespace java.util.regex
{
    public sealed class Pattern : java.lang.Object
    {
        static readonly G.Dictionary<string, Pattern> cache = new();
        readonly string source;
        readonly Regex re;

        /// <summary>
        /// .NET's \d and \w here also match non-ASCII digits and letters, which Java's match only
        /// with UNICODE_CHARACTER_CLASS.
        /// </summary>
        Pattern(string p) { source = p; re = new Regex(toNet(p), RegexOptions.CultureInvariant); }

        /// <summary>
        /// Equal strings reuse one cached instance, for up to 256 patterns, whereas Java's compile
        /// builds a new Pattern on each call.
        /// </summary>
        public static Pattern compile(string regex)
        {
            if (regex == null) throw new java.lang.NullPointerException();
            lock (cache)
            {
                if (!cache.TryGetValue(regex, out var p))
                {
                    try { p = new Pattern(regex); }
                    catch (System.ArgumentException e) { throw new PatternSyntaxException(e.Message, regex, -1); }
                    if (cache.Count < 256) cache[regex] = p;
                }
                return p;
            }
        }

        public static string quote(string s)
        {
            int e = s.IndexOf("\\E", System.StringComparison.Ordinal);
            if (e < 0) return "\\Q" + s + "\\E";
            return "\\Q" + s.Replace("\\E", "\\E\\\\E\\Q") + "\\E";
        }

        public string pattern() => source;
        public override string toString() => source;

        // \Q...\E quoting is Java-only; everything else used here reads the same in .NET
        static string toNet(string p)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < p.Length; i++)
            {
                if (p[i] == '\\' && i + 1 < p.Length)
                {
                    if (p[i + 1] == 'Q')
                    {
                        int e = p.IndexOf("\\E", i + 2, System.StringComparison.Ordinal);
                        if (e < 0) e = p.Length;
                        sb.Append(Regex.Escape(p.Substring(i + 2, e - i - 2)));
                        i = e + 1;
                        continue;
                    }
                    sb.Append(p, i, 2);
                    i++;
                    continue;
                }
                sb.Append(p[i]);
            }
            return sb.ToString();
        }

        public string[] split(string s)
        {
            var list = new G.List<string>();
            int idx = 0;
            foreach (Match m in re.Matches(s))
            {
                if (m.Length == 0 && m.Index == 0) continue;
                if (m.Length == 0 && m.Index == s.Length) break;
                list.Add(s.Substring(idx, m.Index - idx));
                idx = m.Index + m.Length;
            }
            if (list.Count == 0) return new[] { s };
            list.Add(s.Substring(idx));
            int n = list.Count;
            while (n > 0 && list[n - 1].Length == 0) n--;
            return list.GetRange(0, n).ToArray();
        }

        internal string matcherReplaceAll(string s, string replacement)
        {
            if (replacement == null) throw new java.lang.NullPointerException("replacement");
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < replacement.Length; i++)
            {
                char c = replacement[i];
                if (c == '\\')
                {
                    if (++i == replacement.Length) throw new java.lang.IllegalArgumentException("character to be escaped is missing");
                    sb.Append(replacement[i] == '$' ? "$$" : replacement[i].ToString());
                }
                else if (c == '$')
                {
                    if (++i == replacement.Length) throw new java.lang.IllegalArgumentException("Illegal group reference: group index is missing");
                    if (replacement[i] == '{')
                    {
                        int e = replacement.IndexOf('}', i);
                        if (e < 0) throw new java.lang.IllegalArgumentException("named capturing group is missing trailing '}'");
                        sb.Append("${").Append(replacement, i + 1, e - i - 1).Append('}');
                        i = e;
                    }
                    else if (char.IsAsciiDigit(replacement[i])) sb.Append("${").Append(replacement[i]).Append('}');
                    else throw new java.lang.IllegalArgumentException("Illegal group reference");
                }
                else sb.Append(c);
            }
            return re.Replace(s, sb.ToString());
        }
    }

    public class PatternSyntaxException : java.lang.IllegalArgumentException
    {
        public PatternSyntaxException(string desc, string regex, int index) : base(desc + " near index " + index + "\n" + regex) { }
    }
}
