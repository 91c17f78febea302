// Stand-in for org.apache.jackrabbit.util.Base64 (Jackrabbit), over System.Convert
namespace org.apache.jackrabbit.util
{
    public class Base64 : java.lang.Object
    {
        public static string decode(string data)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char c in data ?? throw new java.lang.NullPointerException()) if (!char.IsWhiteSpace(c)) sb.Append(c);
            try { return new System.Text.UTF8Encoding(false).GetString(System.Convert.FromBase64String(sb.ToString())); }
            catch (System.FormatException e) { throw new java.lang.IllegalArgumentException(e.Message); }
        }
    }
}
