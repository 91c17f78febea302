// Stand-in for org.apache.jackrabbit.jcr2dav.Jcr2davRepositoryFactory (Jackrabbit spi2dav), over System.Net.Http: asks the server for its repository descriptors (a WebDAV REPORT) and returns a Repository when it answers.
using System.Net.Http;
using System.Xml;

namespace org.apache.jackrabbit.jcr2dav
{
    public class Jcr2davRepositoryFactory : java.lang.Object
    {
        public const string REPOSITORY_URI = "org.apache.jackrabbit.repository.uri";
        static readonly HttpMessageInvoker http = new(new SocketsHttpHandler { UseProxy = false, UseCookies = false, AllowAutoRedirect = false });

        public Jcr2davRepositoryFactory() { }

        public virtual javax.jcr.Repository getRepository(java.util.Map parameters)
        {
            if (parameters == null || !parameters.containsKey(REPOSITORY_URI)) return null;
            string uri = java.lang.Object.valueOf(parameters.get(REPOSITORY_URI));
            if (!uri.EndsWith('/')) uri += "/";
            try
            {
                var req = new HttpRequestMessage(new HttpMethod("REPORT"), new System.Uri(uri, System.UriKind.Absolute))
                {
                    Content = new StringContent("<?xml version=\"1.0\" encoding=\"UTF-8\"?><dcr:repositorydescriptors xmlns:dcr=\"http://www.day.com/jcr/webdav/1.0\"/>",
                        new System.Text.UTF8Encoding(false), "text/xml")
                };
                req.Headers.TryAddWithoutValidation("Depth", "0");
                using var resp = http.Send(req, System.Threading.CancellationToken.None);
                int status = (int)resp.StatusCode;
                if (status == 401 || status == 407) return new Repo(uri);
                if (status / 100 == 2)
                {
                    var doc = new XmlDocument { XmlResolver = null };
                    doc.Load(resp.Content.ReadAsStream());
                    var root = doc.DocumentElement;
                    if (root.LocalName == "repository-descriptors" && root.NamespaceURI == "http://www.day.com/jcr/webdav/1.0") return new Repo(uri);
                }
                throw new javax.jcr.RepositoryException("Unable to retrieve repository descriptors from " + uri + ": " + status + " " + resp.ReasonPhrase);
            }
            catch (javax.jcr.RepositoryException) { throw; }
            catch (System.Exception e) when (e is HttpRequestException or XmlException or System.UriFormatException or System.IO.IOException)
            {
                throw new javax.jcr.RepositoryException(e.Message, e);
            }
        }

        sealed class Repo : java.lang.Object, javax.jcr.Repository
        {
            readonly string uri;
            internal Repo(string uri) { this.uri = uri; }
            public override string toString() => "Repository " + uri;
        }
    }
}
