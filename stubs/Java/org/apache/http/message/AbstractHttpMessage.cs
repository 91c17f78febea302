// Stand-in for org.apache.http.message AbstractHttpMessage, BasicNameValuePair, BufferedHeader, BasicStatusLine (Apache HttpCore 4.4)
using System.Collections.Generic;

namespace org.apache.http.message
{
    public abstract class AbstractHttpMessage : java.lang.Object, HttpMessage
    {
        internal readonly List<Header> headers = new();
        public virtual void addHeader(string name, string value) { lock (headers) headers.Add(new BufferedHeader(name ?? throw new java.lang.IllegalArgumentException("Header name may not be null"), value)); }
        public virtual Header getFirstHeader(string name) { lock (headers) return headers.Find(h => h.getName().Equals(name, System.StringComparison.OrdinalIgnoreCase)); }
        public virtual bool containsHeader(string name) => getFirstHeader(name) != null;
        public virtual Header[] getAllHeaders() { lock (headers) return headers.ToArray(); }
    }

    public class BasicNameValuePair : java.lang.Object, NameValuePair
    {
        readonly string name, value;
        public BasicNameValuePair(string name, string value) { this.name = name ?? throw new java.lang.IllegalArgumentException("Name may not be null"); this.value = value; }
        public virtual string getName() => name;
        public virtual string getValue() => value;
        public override string toString() => value == null ? name : name + "=" + value;
        public override bool equals(object o) => o is BasicNameValuePair p && p.name == name && p.value == value;
        public override int hashCode() => name.GetHashCode() ^ (value ?? "").GetHashCode();
    }

    public class BufferedHeader : java.lang.Object, Header
    {
        readonly string name, value;
        internal BufferedHeader(string name, string value) { this.name = name; this.value = value; }
        public virtual string getName() => name;
        public virtual string getValue() => value;
        public override string toString() => name + ": " + (value ?? "");
    }

    public class BasicStatusLine : java.lang.Object, StatusLine
    {
        readonly string protocol, reason;
        readonly int code;
        public BasicStatusLine(string protocol, int statusCode, string reasonPhrase) { this.protocol = protocol; code = statusCode; reason = reasonPhrase; }
        public virtual int getStatusCode() => code;
        public virtual string getReasonPhrase() => reason;
        public override string toString() => protocol + " " + code + (reason == null ? "" : " " + reason);
    }
}
