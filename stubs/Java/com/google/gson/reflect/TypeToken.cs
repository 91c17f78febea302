// Stand-in for com.google.gson.reflect.TypeToken (Gson): the type argument comes from the subclass's IKVM Signature attribute
namespace com.google.gson.reflect
{
    public class TypeToken : java.lang.Object
    {
        readonly Sig type;

        protected TypeToken()
        {
            string s = null;
            foreach (var a in GetType().GetCustomAttributesData())
                if (a.AttributeType.Name == "SignatureAttribute") s = (string)a.ConstructorArguments[0].Value;
            int lt = s == null ? -1 : s.IndexOf('<');
            if (lt < 0) throw new java.lang.RuntimeException("Missing type parameter.");
            type = new Sig(s.Substring(lt + 1, s.LastIndexOf('>') - lt - 1));
        }

        public java.lang.reflect.Type getType() => type;

        internal sealed class Sig : java.lang.Object, java.lang.reflect.Type
        {
            internal readonly string sig;
            internal Sig(string s) { sig = s; }
            public override string toString() => System.Text.RegularExpressions.Regex.Replace(sig, "L([^;<>]+)", m => m.Groups[1].Value.Replace('/', '.'))
                .Replace(";>", ">").TrimEnd(';').Replace(";", ", ");
            public override bool equals(object o) => o is Sig t && t.sig == sig;
            public override int hashCode() => sig.GetHashCode();
        }
    }
}
