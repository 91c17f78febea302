// Stand-in for org.apache.http request entities (entity.AbstractHttpEntity, StringEntity, FileEntity, client.entity.UrlEncodedFormEntity, entity.mime.MultipartEntity with content.StringBody (text in a charset, US-ASCII unless given) / FileBody), client.utils.URLEncodedUtils and util.EntityUtils (Apache HttpClient 4.5), each entity turned into a System.Net.Http.HttpContent when sent
using System.Net.Http;
using System.Text;
using org.apache.http.message;

namespace org.apache.http.entity
{
    /// <summary>
    /// Mirrors the HttpClient 4.5 request entities, form and multipart encoding and EntityUtils;
    /// instead of writing themselves to an output stream as in the library, entities are converted
    /// by toContent into System.Net.Http content when a request is sent.
    /// </summary>
    public abstract class AbstractHttpEntity : java.lang.Object, HttpEntity
    {
        protected Header contentType;
        public virtual Header getContentType() => contentType;
        public virtual void setContentType(string ctString) => contentType = ctString == null ? null : new BufferedHeader("Content-Type", ctString);
        public abstract java.io.InputStream getContent();
        public abstract long getContentLength();
        internal abstract HttpContent toContent();
        internal static Encoding charset(string name) => org.apache.commons.io.Charsets.get(name ?? "ISO-8859-1");
        internal static string canonical(Encoding e) => e.WebName.ToUpperInvariant();
    }

    public class StringEntity : AbstractHttpEntity
    {
        protected byte[] content;
        /// <summary>
        /// The charset in the content type is .NET's web name upper-cased, so it can differ from
        /// the Java canonical name the library writes: windows-1252 becomes WINDOWS-1252.
        /// </summary>
        public StringEntity(string s, string charsetName) : this(s, charset(charsetName), "text/plain; charset=" + canonical(charset(charsetName))) { }
        public StringEntity(string s) : this(s, charset(null), "text/plain; charset=ISO-8859-1") { }
        internal StringEntity(string s, Encoding enc, string type)
        {
            content = enc.GetBytes(s ?? throw new java.lang.IllegalArgumentException("Source string may not be null"));
            setContentType(type);
        }
        public override java.io.InputStream getContent() => new java.io.StreamInputStream(new System.IO.MemoryStream(content, false));
        public override long getContentLength() => content.Length;
        internal override HttpContent toContent() => new ByteArrayContent(content);
    }

    public class FileEntity : AbstractHttpEntity
    {
        protected readonly java.io.File file;
        public FileEntity(java.io.File file) { this.file = file ?? throw new java.lang.IllegalArgumentException("File may not be null"); }
        System.IO.FileStream open() => java.io.File.openStream(file.getPath(), System.IO.FileMode.Open, System.IO.FileAccess.Read);
        public override java.io.InputStream getContent() => new java.io.StreamInputStream(open());
        public override long getContentLength() => file.length();
        internal override HttpContent toContent() => new StreamContent(open());
    }
}

namespace org.apache.http.client.entity
{
    public class UrlEncodedFormEntity : org.apache.http.entity.StringEntity
    {
        public UrlEncodedFormEntity(java.util.List parameters, string charset)
            : base(org.apache.http.client.utils.URLEncodedUtils.format(parameters, charset), org.apache.http.entity.AbstractHttpEntity.charset(charset),
                "application/x-www-form-urlencoded" + (charset == null ? "" : "; charset=" + org.apache.http.entity.AbstractHttpEntity.canonical(org.apache.http.entity.AbstractHttpEntity.charset(charset)))) { }
        public UrlEncodedFormEntity(java.util.List parameters) : this(parameters, null) { }
    }
}

namespace org.apache.http.client.utils
{
    public class URLEncodedUtils : java.lang.Object
    {
        public static string format(java.util.List parameters, string charset)
        {
            // With a null charset this falls back to ISO-8859-1, while the library's format falls
            // back to UTF-8; UrlEncodedFormEntity's output matches either way, since the library's
            // entity itself passes ISO-8859-1 when given none.
            var enc = org.apache.http.entity.AbstractHttpEntity.charset(charset);
            var sb = new StringBuilder();
            for (var it = parameters.iterator(); it.hasNext();)
            {
                var p = (NameValuePair)it.next();
                if (sb.Length > 0) sb.Append('&');
                sb.Append(encode(p.getName(), enc));
                if (p.getValue() != null) sb.Append('=').Append(encode(p.getValue(), enc));
            }
            return sb.ToString();
        }

        // form encoding: [A-Za-z0-9_.*-] kept, space -> '+', other bytes of the charset -> %XX
        static string encode(string s, Encoding enc)
        {
            var sb = new StringBuilder();
            foreach (byte b in enc.GetBytes(s))
            {
                char c = (char)b;
                if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' || c == '_' || c == '-' || c == '.' || c == '*') sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}

namespace org.apache.http.entity.mime.content
{
    public interface ContentBody
    {
        string getMimeType();
        string getCharset();
        string getTransferEncoding();
        string getFilename();
    }

    public class StringBody : java.lang.Object, ContentBody
    {
        internal readonly byte[] content;
        readonly java.nio.charset.Charset charset;
        public StringBody(string text) : this(text, null) { }
        public StringBody(string text, java.nio.charset.Charset charset)
        {
            this.charset = charset ?? java.nio.charset.Charset.forName("US-ASCII");
            content = this.charset.encoding.GetBytes(text ?? throw new java.lang.IllegalArgumentException("Text may not be null"));
        }
        public virtual string getMimeType() => "text/plain";
        public virtual string getCharset() => charset.name();
        public virtual string getTransferEncoding() => "8bit";
        public virtual string getFilename() => null;
    }

    public class FileBody : java.lang.Object, ContentBody
    {
        internal readonly java.io.File file;
        public FileBody(java.io.File file) { this.file = file ?? throw new java.lang.IllegalArgumentException("File may not be null"); }
        public virtual java.io.File getFile() => file;
        public virtual string getMimeType() => "application/octet-stream";
        public virtual string getCharset() => null;
        public virtual string getTransferEncoding() => "binary";
        public virtual string getFilename() => file.getName();
    }
}

namespace org.apache.http.entity.mime
{
    using org.apache.http.entity.mime.content;

    public class MultipartEntity : org.apache.http.entity.AbstractHttpEntity
    {
        const string chars = "-_1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        readonly string boundary;
        readonly System.Collections.Generic.List<(string name, ContentBody body)> parts = new();

        public MultipartEntity()
        {
            var sb = new StringBuilder();
            for (int i = System.Random.Shared.Next(30, 41); i > 0; i--) sb.Append(chars[System.Random.Shared.Next(chars.Length)]);
            boundary = sb.ToString();
            setContentType("multipart/form-data; boundary=" + boundary);
        }

        public virtual void addPart(string name, ContentBody body) => parts.Add((name ?? throw new java.lang.IllegalArgumentException("Name may not be null"), body));
        public override java.io.InputStream getContent() => throw new java.lang.UnsupportedOperationException("Multipart form entity does not implement #getContent()");
        /// <summary>
        /// Always -1 in this stub, whereas the library's multipart entity reports the summed length
        /// whenever every part's length is known, as it is for string and file bodies.
        /// </summary>
        public override long getContentLength() => -1;

        internal override HttpContent toContent()
        {
            var mc = new MultipartContent("form-data", boundary);
            foreach (var (name, body) in parts)
            {
                HttpContent c = body is FileBody f ? new StreamContent(java.io.File.openStream(f.file.getPath(), System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    : new ByteArrayContent(((StringBody)body).content);
                c.Headers.TryAddWithoutValidation("Content-Disposition", "form-data; name=\"" + name + "\"" + (body.getFilename() == null ? "" : "; filename=\"" + body.getFilename() + "\""));
                c.Headers.TryAddWithoutValidation("Content-Type", body.getMimeType() + (body.getCharset() == null ? "" : "; charset=" + body.getCharset()));
                c.Headers.TryAddWithoutValidation("Content-Transfer-Encoding", body.getTransferEncoding());
                mc.Add(c);
            }
            return mc;
        }
    }
}

namespace org.apache.http.util
{
    public sealed class EntityUtils : java.lang.Object
    {
        public static void consume(HttpEntity entity)
        {
            if (entity is org.apache.http.impl.client.ResponseEntity r) r.consume();
        }

        public static string toString(HttpEntity entity, string defaultCharset)
        {
            if (entity == null) throw new java.lang.IllegalArgumentException("HTTP entity may not be null");
            var input = entity.getContent();
            if (input == null) return null;
            try
            {
                string cs = null;
                foreach (var p in (entity.getContentType()?.getValue() ?? "").Split(';'))
                {
                    var kv = p.Trim();
                    if (kv.StartsWith("charset=", System.StringComparison.OrdinalIgnoreCase)) cs = kv.Substring(8).Trim('"');
                }
                var ms = new System.IO.MemoryStream();
                var buf = new byte[4096];
                for (int n; (n = input.read(buf, 0, buf.Length)) != -1;) ms.Write(buf, 0, n);
                return org.apache.http.entity.AbstractHttpEntity.charset(string.IsNullOrEmpty(cs) ? defaultCharset : cs).GetString(ms.GetBuffer(), 0, (int)ms.Length);
            }
            finally { input.close(); }
        }
    }
}
