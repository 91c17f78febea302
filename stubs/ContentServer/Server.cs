// Stand-in for the content repository server: HTTP/1.1 over TcpListener, auth, Sling GET/POST/PUT/DELETE and WebDAV.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace ContentServer;

public sealed class Req
{
    public string Method, Target, Path, Query = "", User;
    public readonly Dictionary<string, string> H = new(StringComparer.OrdinalIgnoreCase);
    public byte[] Body = Array.Empty<byte>();
    public string this[string h] => H.TryGetValue(h, out var v) ? v : null;
}

public sealed class Resp(int status, string text = null, string type = "text/plain;charset=utf-8")
{
    public int Status = status;
    public string Type = text == null ? null : type;
    public byte[] Body = text == null ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(text);
    public readonly List<KeyValuePair<string, string>> H = new();
    public static Resp Json(int status, string json) => new(status, json, "application/json;charset=utf-8");
    public static Resp Xml(int status, string xml) => new(status, xml, "text/xml;charset=utf-8");
}

public sealed partial class Server : IDisposable
{
    readonly Dictionary<string, string> users, tokens;
    readonly bool plain;
    readonly int wantPort;
    readonly Repo repo = new();
    readonly List<string> log = new();
    readonly HashSet<TcpClient> conns = new();
    TcpListener listener;
    static readonly Encoding Utf8 = new UTF8Encoding(false), Latin1 = Encoding.Latin1;

    public int Port { get; private set; }
    public string BaseUrl => "http://127.0.0.1:" + Port;
    public Action<string> OnLog;
    public Repo Repository => repo;
    public string[] Log { get { lock (log) return log.ToArray(); } }
    public void ClearLog() { lock (log) log.Clear(); }

    public Server(IDictionary<string, string> users, IDictionary<string, string> tokens = null, bool plain = false, int port = 0)
    {
        this.users = new(users ?? new Dictionary<string, string>());
        this.tokens = new(tokens ?? new Dictionary<string, string>());
        this.plain = plain;
        wantPort = port;
        var r = repo.Root;
        r.Props["sling:resourceType"] = "sling:redirect";
        repo.Add(repo.Add(r, "content", "sling:OrderedFolder"), "dam", "sling:OrderedFolder");
        var home = repo.Add(r, "home", "rep:AuthorizableFolder");
        var us = repo.Add(home, "users", "rep:AuthorizableFolder");
        var gs = repo.Add(repo.Add(home, "groups", "rep:AuthorizableFolder"), "e", "rep:AuthorizableFolder");
        foreach (var (u, g) in this.users.Keys.Concat(this.tokens.Values).Distinct().Select(u => (u, false)).Append(("everyone", true)))
        {
            var un = repo.Add(g ? gs : repo.Sub(us, u[..1], "rep:AuthorizableFolder"), u, g ? "rep:Group" : "rep:User");
            un.Props["rep:authorizableId"] = un.Props["rep:principalName"] = u;
            repo.Add(un, "preferences", "nt:unstructured");
        }
        repo.Add(repo.Add(r, "jcr:system", "rep:system"), "jcr:versionStorage", "rep:versionStorage");
    }

    public Server Start()
    {
        listener = new TcpListener(IPAddress.Loopback, wantPort);
        listener.Start(200);
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(() =>
        {
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); } catch { return; }
                lock (conns) conns.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
        return this;
    }
    public void Stop()
    {
        try { listener?.Stop(); } catch { }
        lock (conns) { foreach (var c in conns) c.Close(); conns.Clear(); }
    }
    public void Dispose() => Stop();

    void Serve(TcpClient c)
    {
        try
        {
            using var s = c.GetStream();
            var rd = new BufferedStream(s, 65536);
            string Line(Encoding e)
            {
                var ms = new MemoryStream();
                for (int x; (x = rd.ReadByte()) != '\n'; ms.WriteByte((byte)x)) if (x < 0) return ms.Length > 0 ? e.GetString(ms.ToArray()) : null;
                return e.GetString(ms.ToArray()).TrimEnd('\r');
            }
            byte[] Bytes(int len) { var b = new byte[len]; rd.ReadExactly(b); return b; }
            while (true)
            {
                var first = Line(Utf8);
                if (first == null) break;
                if (first.Length == 0) continue;
                var parts = first.Split(' ');
                if (parts.Length != 3) { Write(s, new Resp(400, "bad request line"), false, false); break; }
                var q = new Req { Method = parts[0], Target = parts[1] };
                string h;
                while (!string.IsNullOrEmpty(h = Line(Latin1)))
                {
                    int i = h.IndexOf(':');
                    if (i <= 0) continue;
                    string k = h[..i].Trim(), v = h[(i + 1)..].Trim();
                    q.H[k] = q.H.TryGetValue(k, out var old) ? old + (k.Equals("Cookie", StringComparison.OrdinalIgnoreCase) ? "; " : ", ") + v : v;
                }
                if (h == null) break;
                if (q["Expect"]?.ToLowerInvariant() == "100-continue") s.Write("HTTP/1.1 100 Continue\r\n\r\n"u8);
                if (q["Transfer-Encoding"]?.ToLowerInvariant().Contains("chunked") == true)
                {
                    var ms = new MemoryStream();
                    for (int len; (len = Convert.ToInt32(Line(Latin1).Split(';')[0].Trim(), 16)) > 0; Line(Latin1)) ms.Write(Bytes(len));
                    while (!string.IsNullOrEmpty(Line(Latin1))) { }
                    q.Body = ms.ToArray();
                }
                else if (int.TryParse(q["Content-Length"], out var cl) && cl > 0) q.Body = Bytes(cl);
                string conn = q["Connection"]?.ToLowerInvariant() ?? "";
                bool keep = parts[2] == "HTTP/1.1" ? !conn.Contains("close") : conn.Contains("keep-alive");
                Resp r;
                try { r = Handle(q); }
                catch (Exception e) { r = new Resp(500, e.GetType().Name + ": " + e.Message); }
                string line = q.Method + " " + q.Target + " " + r.Status;
                lock (log) log.Add(line);
                OnLog?.Invoke(line);
                Write(s, r, q.Method == "HEAD", keep);
                if (!keep) break;
            }
        }
        catch (Exception) { }
        finally { lock (conns) conns.Remove(c); c.Close(); }
    }

    static readonly Dictionary<int, string> Reasons = new()
    {
        [200] = "OK", [201] = "Created", [204] = "No Content", [400] = "Bad Request", [401] = "Unauthorized", [403] = "Forbidden",
        [404] = "Not Found", [405] = "Method Not Allowed", [409] = "Conflict", [412] = "Precondition Failed", [423] = "Locked", [500] = "Internal Server Error",
    };
    static Resp E(int s) => new(s, s + " " + Reasons[s]);
    static void Write(Stream s, Resp r, bool head, bool keep)
    {
        var sb = new StringBuilder($"HTTP/1.1 {r.Status} {Reasons.GetValueOrDefault(r.Status, "Error")}\r\n");
        foreach (var kv in r.H) sb.Append($"{kv.Key}: {kv.Value}\r\n");
        if (r.Status != 204) sb.Append(r.Type == null ? "" : $"Content-Type: {r.Type}\r\n").Append($"Content-Length: {r.Body.Length}\r\n");
        sb.Append("Connection: ").Append(keep ? "keep-alive" : "close").Append("\r\n\r\n");
        s.Write(Utf8.GetBytes(sb.ToString()));
        if (!head && r.Status != 204) s.Write(r.Body);
    }

    public static string Unescape(string s, bool plus, Encoding enc)
    {
        var ms = new MemoryStream();
        for (int i = 0; i < s.Length; i++)
            if (s[i] == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2])) { ms.WriteByte(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
            else ms.Write(Utf8.GetBytes(plus && s[i] == '+' ? " " : s[i].ToString()));
        return enc.GetString(ms.ToArray());
    }
    public static List<KeyValuePair<string, string>> Form(string s, Encoding enc) => (s ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries)
        .Select(p => new KeyValuePair<string, string>(Unescape(p.Split('=')[0], true, enc), p.Contains('=') ? Unescape(p[(p.IndexOf('=') + 1)..], true, enc) : "")).ToList();
    // Query (UTF-8, decoded once) plus an urlencoded body (charset from Content-Type, else _charset_, else ISO-8859-1).
    static List<KeyValuePair<string, string>> Params(Req q)
    {
        var r = Form(q.Query, Utf8);
        string ct = q["Content-Type"] ?? "", raw = Latin1.GetString(q.Body);
        if (!ct.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase)) return r;
        var cs = ct.Split(';').Select(x => x.Trim()).FirstOrDefault(x => x.StartsWith("charset=", StringComparison.OrdinalIgnoreCase))?[8..] ?? First(Form(raw, Latin1), "_charset_");
        Encoding enc = Latin1;
        try { if (!string.IsNullOrEmpty(cs)) enc = Encoding.GetEncoding(cs.Trim('"')); } catch (ArgumentException) { }
        r.AddRange(Form(raw, enc));
        return r;
    }
    static string First(List<KeyValuePair<string, string>> ps, string name) => ps.FirstOrDefault(kv => kv.Key == name).Value;

    /// <summary>
    /// A login-token cookie is accepted only if its value, raw or percent-decoded, is a key of the
    /// token table fixed at start; no request here issues or expires a token.
    /// </summary>
    string Auth(Req q)
    {
        foreach (var kv in (q["Cookie"] ?? "").Split(';').Select(x => x.Trim()))
            if (kv.StartsWith("login-token=") && (tokens.TryGetValue(kv[12..], out var u) || tokens.TryGetValue(Unescape(kv[12..], false, Utf8), out u))) return u;
        var a = q["Authorization"];
        if (a == null || !a.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
        try
        {
            var s = Utf8.GetString(Convert.FromBase64String(a[6..].Trim()));
            int i = s.IndexOf(':');
            return i >= 0 && users.TryGetValue(s[..i], out var pw) && pw == s[(i + 1)..] ? s[..i] : null;
        }
        catch (FormatException) { return null; }
    }

    Resp Handle(Req q)
    {
        string t = q.Target;
        if (t.StartsWith("http://") || t.StartsWith("https://")) { int s = t.IndexOf('/', t.IndexOf("//") + 2); t = s < 0 ? "/" : t[s..]; }
        int qi = t.IndexOf('?');
        if (qi >= 0) { q.Query = t[(qi + 1)..]; t = t[..qi]; }
        q.Path = Unescape(t, false, Utf8);
        if (q.Path.Length > 1) q.Path = q.Path.TrimEnd('/');
        if (!q.Path.StartsWith('/')) return new Resp(400, "bad target");
        if ((q.User = Auth(q)) == null) return new Resp(401, "Unauthorized") { H = { new("WWW-Authenticate", "Basic realm=\"Sling (Development)\"") } };
        lock (repo)
        {
            repo.User = q.User;
            string p = q.Path, m = q.Method;
            if (p == "/crx/server" || p.StartsWith("/crx/server/")) return Dav(q, p[11..]);
            if (p is "/bin/querybuilder.json" or "/bin/security/authorizables.json" && m is not ("GET" or "HEAD")) return E(405);
            if (p == "/bin/querybuilder.json") return QueryBuilder(q);
            if (p == "/bin/security/authorizables.json") return Authorizables(q);
            if (p is "/bin/publishlistener" or "/bin/fmdita/versioncontrol" or "/bin/referencelistener") return plain ? E(404) : AddOn(q);
            if (p == "/crx/packmgr/service.jsp") return PackMgr(q);
            return m switch { "GET" or "HEAD" => Get(q), "POST" => Post(q), "PUT" => Put(q), "DELETE" => Delete(q), _ => E(405) };
        }
    }

    // Sling resource resolution: the longest existing node (or property) before the selectors and extension.
    (Node n, string prop, string sel, string ext) Resolve(string path)
    {
        var n = repo.Find(path);
        if (n != null) return (n, null, null, null);
        string last = Repo.Leaf(path);
        var par = repo.Find(Repo.ParentOf(path));
        if (par == null) return default;
        if (par.Props.ContainsKey(last)) return (par, last, null, null);
        for (int i = last.LastIndexOf('.'); i >= 0; i = i == 0 ? -1 : last.LastIndexOf('.', i - 1))
        {
            string name = last[..i], rest = last[(i + 1)..];
            int j = rest.LastIndexOf('.');
            string sel = j < 0 ? "" : rest[..j], ext = rest[(j + 1)..];
            var c = name == "" ? par : par.Child(name);
            if (c != null) return (c, null, sel, ext);
            if (name != "" && par.Props.ContainsKey(name)) return (par, name, sel, ext);
        }
        return default;
    }

    Resp Get(Req q)
    {
        var (n, prop, sel, ext) = Resolve(q.Path);
        if (n == null) return E(404);
        if (ext == null)
        {
            var res = prop == null ? Repo.Resource(n) : null;
            if (prop != null) return n.Get(prop) is byte[] b ? new Resp(200) { Body = b } : new Resp(200, Repo.Text(n.Get(prop)));
            return res == null ? E(403) : new Resp(200) { Body = (byte[])res.Get("jcr:data"), Type = res.Str("jcr:mimeType") };
        }
        // Only the json extension is rendered and every other extension gets 404, whereas Sling's
        // default GET servlet also renders .html, .txt and .xml.
        if (ext != "json") return E(404);
        if (sel == "version") return plain ? E(404) : VersionJson(n);
        int depth = 0;
        // Infinity has no result limit here, while Sling's JSON renderer can answer an oversized
        // infinity request with 300; a selector such as tidy, which Sling accepts, falls to the
        // 400 branch because it is not a number.
        if (sel == "infinity") depth = -1;
        else if (sel != "" && (!int.TryParse(sel, out depth) || depth < 0)) return new Resp(400, "Invalid recursion selector value '" + sel + "'");
        var sb = new StringBuilder();
        if (prop != null) sb.Append(Repo.Obj((prop, n.Get(prop))));
        else Repo.Json(sb, n, depth);
        return Resp.Json(200, sb.ToString());
    }

    static bool Protected(string path) => path == "/" || path == "/jcr:system" || path.StartsWith(Repo.VStore);
    static readonly string[] ProtectedProps = { "jcr:uuid", "jcr:created", "jcr:createdBy", "jcr:baseVersion", "jcr:versionHistory",
        "jcr:predecessors", "jcr:isCheckedOut", "jcr:lockOwner", "jcr:lockIsDeep" };

    static Resp SlingHtml(int status, string msg, string path)
    {
        var r = new Resp(status, $"<html><body><h1>{WebUtility.HtmlEncode(msg)}</h1><div id=\"Status\">{status}</div><div id=\"Path\">{WebUtility.HtmlEncode(path)}</div></body></html>", "text/html;charset=utf-8");
        if (status == 201) r.H.Add(new("Location", path));
        return r;
    }

    static string Normalize(string p)
    {
        var st = new List<string>();
        foreach (var s in p.Split('/', StringSplitOptions.RemoveEmptyEntries))
            if (s == "..") { if (st.Count > 0) st.RemoveAt(st.Count - 1); }
            else if (s != ".") st.Add(s);
        return "/" + string.Join('/', st);
    }

    // Sling POST servlet (modify operation): ./relative and /absolute names, repeated = multi-valued, empty = remove.
    Resp Post(Req q)
    {
        var ps = Params(q);
        string target = q.Path, op = First(ps, ":operation");
        if (op == "delete") return Delete(q) is var d && d.Status == 204 ? SlingHtml(200, "Content removed", target) : d;
        // Only modify (also the default when no :operation is given) and delete are carried out;
        // Sling's POST servlet also offers operations such as copy, move, import, checkin and
        // checkout, which get 500 here.
        if (op != null && op != "modify") return SlingHtml(500, "Invalid operation specified for POST request", target);
        // Parameters whose names contain @, such as @TypeHint, @Delete or @DefaultValue suffixes,
        // are dropped without effect, and every value is stored as a string; Sling's POST servlet
        // reads those suffixes and converts types.
        var items = ps.Where(kv => !kv.Key.StartsWith(':') && kv.Key != "_charset_" && !kv.Key.Contains('@')).ToList();
        static bool Pre(string k) => k.StartsWith("./") || k.StartsWith("../") || k.StartsWith('/');
        if (items.Any(kv => Pre(kv.Key))) items = items.Where(kv => Pre(kv.Key)).ToList();
        var props = new OrderedDictionary<string, List<string>>();
        foreach (var (k, v) in items)
        {
            string abs = Normalize(k.StartsWith('/') ? k : Repo.Join(target, k));
            if (!props.TryGetValue(abs, out var l)) props[abs] = l = new List<string>();
            l.Add(v);
        }
        foreach (var np in props.Keys.Select(Repo.ParentOf).Append(target).Distinct())
        {
            if (Protected(np) && np != "/") return SlingHtml(500, "javax.jcr.nodetype.ConstraintViolationException: protected item " + np, target);
            var x = np;
            while (repo.Find(x) == null) x = Repo.ParentOf(x);
            if (repo.LockedByOther(repo.Find(x))) return SlingHtml(500, "javax.jcr.lock.LockException: node " + x + " is locked", target);
        }
        if (props.Keys.FirstOrDefault(pp => ProtectedProps.Contains(Repo.Leaf(pp))) is string bad)
            return SlingHtml(500, "javax.jcr.nodetype.ConstraintViolationException: protected property " + bad, target);
        string TypeFor(string np) => props.TryGetValue(np + "/jcr:primaryType", out var v) && v[0] != "" ? v[0] : null;
        Node Ensure(string np) => repo.Find(np) ?? repo.Add(Ensure(Repo.ParentOf(np)), Repo.Leaf(np), TypeFor(np) ?? "nt:unstructured");
        bool created = repo.Find(target) == null;
        Ensure(target);
        foreach (var (pp, vals) in props.OrderBy(kv => Repo.Leaf(kv.Key) switch { "jcr:primaryType" => 0, "jcr:mixinTypes" => 1, _ => 2 }))
        {
            var node = Ensure(Repo.ParentOf(pp));
            string pn = Repo.Leaf(pp);
            if (pn == "jcr:primaryType") { if (vals[0] != "") node.Props[pn] = vals[0]; }
            else if (pn == "jcr:mixinTypes") repo.SetMixins(node, vals);
            else if (vals.Count == 1 && vals[0] == "") node.Props.Remove(pn);
            else node.Props[pn] = vals.Count == 1 && node.Get(pn) is not object[] ? vals[0] : vals.Cast<object>().ToArray();
        }
        return SlingHtml(created ? 201 : 200, (created ? "Content created " : "Content modified ") + target, target);
    }

    Resp Put(Req q)
    {
        string path = q.Path, ct = q["Content-Type"]?.Split(';')[0].Trim();
        var par = repo.Find(Repo.ParentOf(path));
        if (Protected(path)) return E(405);
        if (par == null) return new Resp(409, "Conflict: parent does not exist");
        var n = par.Child(Repo.Leaf(path));
        if (repo.LockedByOther(n ?? par)) return E(423);
        if (n != null && !n.IsFile) return new Resp(409, "Conflict: not a file");
        repo.StoreFile(par, Repo.Leaf(path), q.Body, string.IsNullOrEmpty(ct) || ct == "application/octet-stream" ? Repo.Mime(path) : ct);
        return n == null ? SlingHtml(201, "Content created " + path, path) : new Resp(204);
    }

    Resp Delete(Req q)
    {
        var n = repo.Find(q.Path);
        if (n == null) return E(404);
        if (Protected(q.Path)) return E(403);
        if (repo.TreeLockedByOther(n) || repo.LockedByOther(n.Parent)) return E(423);
        repo.Remove(n);
        return new Resp(204);
    }

    // WebDAV under /crx/server/<workspace>/jcr:root: LOCK, UNLOCK (RFC 4918), LABEL (RFC 3253), the descriptors REPORT.
    Resp Dav(Req q, string rest)
    {
        string body = Utf8.GetString(q.Body).Trim();
        if (q.Method == "REPORT")
            return !body.Contains("repositorydescriptors") ? new Resp(403, "unsupported report") : Resp.Xml(200, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><dcr:repository-descriptors xmlns:dcr=\"http://www.day.com/jcr/webdav/1.0\">" +
                string.Concat(new[] { ("jcr.specification.version", "2.0"), ("jcr.repository.name", "ContentServer stand-in") }
                .Select(x => $"<dcr:descriptor><dcr:descriptorkey>{x.Item1}</dcr:descriptorkey><dcr:descriptorvalue>{x.Item2}</dcr:descriptorvalue></dcr:descriptor>")) + "</dcr:repository-descriptors>");
        int i = rest.IndexOf('/', 1);
        string ws = rest.Length < 2 ? "" : i < 0 ? rest[1..] : rest[1..i], after = i < 0 ? "" : rest[i..];
        if (ws != "crx.default" || !(after == "/jcr:root" || after.StartsWith("/jcr:root/"))) return E(404);
        string path = after.Length > 9 ? after[9..] : "/";
        var n = repo.Find(path);
        var x = new XmlDocument();
        if (q.Method is "LOCK" or "LABEL")
            try { x.LoadXml(body); } catch (XmlException) { return new Resp(400, "Bad Request: XML body expected"); }
        bool Has(string local) => x.GetElementsByTagName(local, "DAV:").Count > 0;
        switch (q.Method)
        {
            case "LOCK":
                string depth = q["Depth"] ?? "infinity";
                if (!Has("lockinfo") || !Has("write") || depth is not ("0" or "infinity")) return E(400);
                if (!Has("exclusive")) return new Resp(412, "Precondition Failed: only exclusive locks");
                int status = 200;
                if (n == null)
                {
                    var par = repo.Find(Repo.ParentOf(path));
                    if (par == null || Protected(path)) return new Resp(409, "Conflict");
                    if (repo.LockOf(par) != null) return E(423);
                    n = repo.StoreFile(par, Repo.Leaf(path), Array.Empty<byte>(), Repo.Mime(path));
                    status = 201;
                }
                if (repo.LockOf(n) != null || depth != "0" && Repo.TreeLocked(n)) return E(423);
                if (!n.HasMixin("mix:lockable")) repo.SetMixins(n, n.Mixins.Cast<string>().Append("mix:lockable"));
                string tok = "opaquelocktoken:" + Repo.NewId();
                repo.Lock(n, tok, depth != "0");
                return new Resp(status, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><D:prop xmlns:D=\"DAV:\"><D:lockdiscovery><D:activelock><D:locktype><D:write/></D:locktype>" +
                    $"<D:lockscope><D:exclusive/></D:lockscope><D:depth>{depth}</D:depth><D:owner>{WebUtility.HtmlEncode(repo.User)}</D:owner><D:timeout>Infinite</D:timeout>" +
                    $"<D:locktoken><D:href>{tok}</D:href></D:locktoken></D:activelock></D:lockdiscovery></D:prop>", "text/xml;charset=utf-8") { H = { new("Lock-Token", "<" + tok + ">") } };
            case "UNLOCK":
                string h = q["Lock-Token"]?.Trim();
                if (h == null || h.Length < 3 || h[0] != '<' || h[^1] != '>') return new Resp(400, "Bad Request: Lock-Token must be a Coded-URL");
                var l = n == null ? null : repo.LockOf(n);
                if (n == null) return E(404);
                if (l?.LockToken != h[1..^1]) return Resp.Xml(409, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><D:error xmlns:D=\"DAV:\"><D:lock-token-matches-request-uri/></D:error>");
                repo.Unlock(l);
                return new Resp(204);
            case "LABEL":
                if (n == null) return E(404);
                string lop = Has("set") ? "set" : Has("add") ? "add" : Has("remove") ? "remove" : null;
                string name = x.GetElementsByTagName("label-name", "DAV:").Cast<XmlNode>().FirstOrDefault()?.InnerText.Trim();
                if (lop == null || string.IsNullOrEmpty(name)) return E(400);
                var v = n.Type == "nt:version" ? n : n.HasMixin("mix:versionable") ? repo.Uuid(n.Str("jcr:baseVersion")) : null;
                if (v == null) return new Resp(409, "Conflict: not a version");
                return repo.Label(v, lop, name) ? new Resp(200) : new Resp(409, "Conflict: label");
        }
        // Every other method under /crx/server, such as PROPFIND, GET, PUT or MKCOL, gets 405
        // here, though a JCR WebDAV server answers them.
        return E(405);
    }
}
