// Stand-in for com.google.gson.Gson and JsonSyntaxException (Gson), over the json-simple stand-in's lenient JSON reader
using System.Collections.Generic;
using System.Globalization;
using org.json.simple.parser;

namespace com.google.gson
{
    public class JsonSyntaxException : java.lang.RuntimeException
    {
        public JsonSyntaxException(string m) : base(m) { }
        public JsonSyntaxException(System.Exception c) : base(c) { }
    }

    public sealed class Gson : java.lang.Object
    {
        public Gson() { }

        public object fromJson(string json, java.lang.Class c) => fromJson(json, "L" + c.getName().Replace('.', '/') + ";");

        public object fromJson(string json, java.lang.reflect.Type t) =>
            fromJson(json, t is reflect.TypeToken.Sig s ? s.sig : t is java.lang.Class c ? "L" + c.getName().Replace('.', '/') + ";" : throw new java.lang.IllegalArgumentException("type"));

        static object fromJson(string json, string sig)
        {
            if (json == null || JsonText.IsBlank(json)) return null;
            try { return conv(JsonText.Parse(json, true), sig); }
            catch (JsonText.Err e) { throw new JsonSyntaxException("com.google.gson.stream.MalformedJsonException: " + e.Message); }
            catch (java.lang.NumberFormatException e) { throw new JsonSyntaxException(e); }
            catch (java.lang.IllegalStateException e) { throw new JsonSyntaxException(e); }
        }

        static string kind(object v) => v switch
        {
            null => "NULL", bool => "BOOLEAN", string => "STRING", JsonText.Num => "NUMBER", List<object> => "BEGIN_ARRAY", _ => "BEGIN_OBJECT"
        };

        static string text(object v, string want) => v is string s ? s : v is JsonText.Num n ? n.text
            : throw new java.lang.IllegalStateException("Expected " + want + " but was " + kind(v));

        // sig: a JVM type signature, e.g. Ljava/util/List<Ljava/lang/Long;>;
        static object conv(object v, string sig)
        {
            int lt = sig.IndexOf('<');
            string raw = lt < 0 ? sig.Substring(1, sig.Length - 2) : sig.Substring(1, lt - 1);
            string[] args = lt < 0 ? new string[0] : split(sig.Substring(lt + 1, sig.LastIndexOf('>') - lt - 1));
            if (v == null) return null;
            switch (raw)
            {
                case "java/lang/Object":
                    return v switch
                    {
                        bool b => java.lang.Boolean.valueOf(b),
                        JsonText.Num n => java.lang.Double.valueOf(double.Parse(n.text, CultureInfo.InvariantCulture)),
                        List<object> a => list(a, sig),
                        List<KeyValuePair<string, object>> o => map(o, sig),
                        _ => v
                    };
                case "java/lang/String":
                    return v is bool bb ? (bb ? "true" : "false") : text(v, "a string");
                case "java/lang/Boolean":
                    return java.lang.Boolean.valueOf(v is bool b2 ? b2 : java.lang.Boolean.parseBoolean(text(v, "a boolean")));
                case "java/lang/Long": case "java/lang/Integer":
                    string t = text(v, "a long");
                    if (!long.TryParse(t, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l))
                    {
                        if (!double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) || d != System.Math.Floor(d) || System.Math.Abs(d) > long.MaxValue)
                            throw new java.lang.NumberFormatException("Expected a long but was " + t);
                        l = (long)d;
                    }
                    if (raw == "java/lang/Long") return java.lang.Long.valueOf(l);
                    return l < int.MinValue || l > int.MaxValue ? throw new java.lang.NumberFormatException("Expected an int but was " + t) : java.lang.Integer.valueOf((int)l);
                // For Number this stub returns a Double, so 7 gives 7.0, where Gson returns a
                // LazilyParsedNumber that keeps the text "7".
                case "java/lang/Double": case "java/lang/Number":
                    string dt = text(v, "a double");
                    return double.TryParse(dt, NumberStyles.Float, CultureInfo.InvariantCulture, out double dd) ? java.lang.Double.valueOf(dd) : throw new java.lang.NumberFormatException("For input string: \"" + dt + "\"");
                case "java/util/List": case "java/util/ArrayList": case "java/util/Collection":
                    return v is List<object> la ? list(la, args.Length > 0 ? args[0] : null) : throw new java.lang.IllegalStateException("Expected BEGIN_ARRAY but was " + kind(v));
                case "java/util/Map": case "java/util/HashMap": case "java/util/LinkedHashMap":
                    // Keys always stay strings here and only the value type argument is used, so
                    // Map<Long, X> gets String keys; Gson converts each key to the declared key
                    // type.
                    return v is List<KeyValuePair<string, object>> mo ? map(mo, args.Length > 1 ? args[1] : null) : throw new java.lang.IllegalStateException("Expected BEGIN_OBJECT but was " + kind(v));
                // Gson maps any other class by reflection on its fields; this stub throws
                // UnsupportedOperationException for every type not listed above.
                default:
                    throw new java.lang.UnsupportedOperationException("no JSON mapping for " + raw.Replace('/', '.'));
            }
        }

        static java.util.ArrayList list(List<object> a, string elem)
        {
            var r = new java.util.ArrayList();
            foreach (var x in a) r.add(conv(x, elem ?? "Ljava/lang/Object;"));
            return r;
        }

        static java.util.LinkedHashMap map(List<KeyValuePair<string, object>> o, string elem)
        {
            var r = new java.util.LinkedHashMap();
            foreach (var kv in o) r.put(kv.Key, conv(kv.Value, elem ?? "Ljava/lang/Object;"));
            return r;
        }

        static string[] split(string args)
        {
            var r = new List<string>();
            for (int i = 0, depth = 0, start = 0; i < args.Length; i++)
            {
                if (args[i] == '<') depth++;
                else if (args[i] == '>') depth--;
                else if (args[i] == ';' && depth == 0) { r.Add(args.Substring(start, i + 1 - start)); start = i + 1; }
            }
            return r.ToArray();
        }
    }
}
