// Stand-in for the content repository server: QueryBuilder, authorizables, package manager and the add-on's endpoints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;

namespace ContentServer;

public sealed partial class Server
{
    public const string AddOnVersion = "1.0.0";
    sealed class Pred { public string Type, Value; public readonly OrderedDictionary<string, string> P = new(); public List<Pred> Subs; }
    sealed class Comment { public long Id; public string User, Text, Status = "open"; public DateTime At = Repo.Now(); public readonly List<Comment> Replies = new(); }
    readonly Dictionary<string, List<Comment>> comments = new();
    readonly HashSet<string> reviews = new();
    long lastComment;

    const string Ok = "{\"status\":\"success\"}";
    static Resp Err(int status, string m) => Resp.Json(status, Repo.Obj(("status", "error"), ("message", m)));
    static void Walk(Node n, Action<Node> f) { f(n); foreach (var k in n.Kids) Walk(k, f); }

    // --- QueryBuilder ---
    static readonly string[] Known = { "group", "path", "type", "fulltext", "mainasset", "property", "daterange" };
    static List<Pred> Preds(IEnumerable<KeyValuePair<string, string>> ps)
    {
        var by = new OrderedDictionary<string, Pred>();
        foreach (var (k, v) in ps)
        {
            if (k.StartsWith("p.") || k == "orderby" || k.StartsWith("orderby.")) continue;
            int d = k.IndexOf('.');
            string head = d < 0 ? k : k[..d];
            if (!by.TryGetValue(head, out var pr)) by[head] = pr = new Pred { Type = Regex.Replace(head, @"^\d+_", "") };
            if (!Known.Contains(pr.Type)) throw new ArgumentException("no predicate evaluator found for '" + head + "'");
            if (d < 0) pr.Value ??= v; else pr.P.TryAdd(k[(d + 1)..], v);
        }
        foreach (var pr in by.Values) if (pr.Type == "group") pr.Subs = Preds(pr.P);
        return by.Values.ToList();
    }

    static object Raw(Node n, string rel)
    {
        var segs = rel.TrimStart('@').Split('/');
        for (int i = 0; i < segs.Length - 1 && n != null; i++) n = segs[i] == ".." ? n.Parent : n.Child(segs[i]);
        return n?.Get(segs[^1]);
    }
    static DateTime? ParseDate(object v)
    {
        if (v is DateTime d) return d;
        if (v is not string s || s == "") return null;
        if (long.TryParse(s, out var ms)) return DateTime.UnixEpoch.AddMilliseconds(ms);
        return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d) ? d : null;
    }

    bool Match(Pred p, Node n)
    {
        string v = p.Value ?? "", np = n.Path;
        string O(string k) => p.P.TryGetValue(k, out var x) ? x : null;
        switch (p.Type)
        {
            case "group":
                bool r = O("p.or") == "true" ? p.Subs.Count == 0 || p.Subs.Any(s => Match(s, n)) : p.Subs.All(s => Match(s, n));
                return O("p.not") == "true" ? !r : r;
            case "path":
                string root = v.Length > 1 ? v.TrimEnd('/') : v;
                return v == "" || np == root && O("self") == "true" || np != root && np.StartsWith(root == "/" ? "/" : root + "/");
            case "type": return v == "" || n.Is(v);
            case "fulltext": return v == "" || FullText(n, v);
            case "mainasset": return v != "true" || !np.Contains("/subassets/");
            case "property":
                var want = p.P.Where(kv => Regex.IsMatch(kv.Key, @"^(\d+_)?value$") && kv.Value != "").Select(kv => kv.Value).ToList();
                var have = Raw(n, v) is var o && o is object[] arr ? arr.Select(Repo.Text) : new[] { Repo.Text(o) };
                return v == "" || want.Count == 0 || want.Any(have.Contains);
            case "daterange":
                DateTime? lo = ParseDate(O("lowerBound")), hi = ParseDate(O("upperBound")), d = ParseDate(Raw(n, O("property") ?? ""));
                return string.IsNullOrEmpty(O("property")) || lo == null && hi == null
                    || d != null && (lo == null || (O("lowerOperation") == ">" ? d > lo : d >= lo)) && (hi == null || (O("upperOperation") == "<" ? d < hi : d <= hi));
        }
        return true;
    }

    // Full text over the node's name and text (strings, binaries); a file aggregates its jcr:content subtree.
    static void AddText(StringBuilder sb, Node n, bool deep)
    {
        foreach (var (k, v) in n.Props)
        {
            if (k.StartsWith("jcr:") && k is not ("jcr:data" or "jcr:title" or "jcr:description")) continue;
            foreach (var x in v is object[] a ? a : new[] { v })
                if (x is string or byte[]) sb.Append(' ').Append(Repo.Text(x));
        }
        if (deep) foreach (var k in n.Kids) AddText(sb, k, true);
    }
    static bool FullText(Node n, string q)
    {
        for (var x = n; x != null; x = x.Parent) if (x.Name == "jcr:content") return false;
        var sb = new StringBuilder(n.Name);
        AddText(sb, n, false);
        var c = n.Child("jcr:content");
        if (c != null) AddText(sb, c, true);
        string hay = sb.ToString();
        var words = new HashSet<string>(Regex.Split(hay.ToLowerInvariant(), @"[^\p{L}\p{N}]+"));
        return Regex.Matches(q, "\"[^\"]*\"|\\S+").All(m => m.Value.Length > 1 && m.Value[0] == '"' ? hay.Contains(m.Value.Trim('"'), StringComparison.OrdinalIgnoreCase)
            : m.Value.Contains('*') ? words.Any(new Regex("^" + Regex.Escape(m.Value.ToLowerInvariant()).Replace("\\*", ".*") + "$").IsMatch)
            : m.Value.All(char.IsLetterOrDigit) ? words.Contains(m.Value.ToLowerInvariant()) : hay.Contains(m.Value, StringComparison.OrdinalIgnoreCase));
    }

    static int Cmp(object a, object b) => a == null ? (b == null ? 0 : -1) : b == null ? 1
        : a is DateTime x && b is DateTime y ? x.CompareTo(y) : string.CompareOrdinal(Repo.Text(a), Repo.Text(b));

    Resp QueryBuilder(Req q)
    {
        var ps = new OrderedDictionary<string, string>();
        foreach (var (k, v) in Form(q.Query, Utf8)) ps.TryAdd(k, v);
        string O(string k) => ps.TryGetValue(k, out var x) ? x : null;
        List<Pred> preds;
        try { preds = Preds(ps); } catch (ArgumentException e) { return Resp.Json(400, Repo.Obj(("success", false), ("errorMessage", e.Message))); }
        var hits = new List<Node>();
        if (preds.Count > 0)
        {
            var pp = preds.FirstOrDefault(p => p.Type == "path" && !string.IsNullOrEmpty(p.Value));
            var start = pp == null ? repo.Root : repo.Find(pp.Value.Length > 1 ? pp.Value.TrimEnd('/') : pp.Value);
            if (start != null) Walk(start, n => { if (preds.All(p => Match(p, n))) hits.Add(n); });
        }
        string ob = O("orderby");
        Func<Node, object> key = ob == "path" ? n => n.Path : ob?.StartsWith('@') == true ? n => Raw(n, ob) : null;
        if (key != null)
        {
            hits = hits.OrderBy(key, Comparer<object>.Create(Cmp)).ToList();
            if (O("orderby.sort") == "desc") hits.Reverse();
        }
        long.TryParse(O("p.offset"), out var off);
        if (!long.TryParse(O("p.limit"), out var lim)) lim = 10;
        var page = hits.Skip((int)Math.Max(0, off)).Take(lim < 0 ? int.MaxValue : (int)lim).ToList();
        // Only p.offset, p.limit, p.nodedepth and p.hitwriter=full are honoured here. The real
        // QueryBuilder also supports p.guessTotal and p.hitwriter=selective with p.properties,
        // which this stub ignores, so total is always an exact count.
        int nd = int.TryParse(O("p.nodedepth"), out var z) ? z : 0;
        var items = page.Select(n =>
        {
            if (O("p.hitwriter") == "full") { var sb = new StringBuilder(); Repo.Json(sb, n, nd, n.Path); return new Js(sb.ToString()); }
            return new Js(Repo.Obj(("path", n.Path), ("excerpt", ""), ("name", n.Name),
                ("title", Repo.Text(Raw(n, "jcr:content/jcr:title") ?? n.Get("jcr:title")) ?? n.Name), ("lastModified", Raw(n, "jcr:content/jcr:lastModified"))));
        });
        return Resp.Json(200, Repo.Obj(("success", true), ("results", page.Count), ("total", hits.Count), ("more", off + page.Count < hits.Count),
            ("offset", off), ("hits", items.ToArray<object>())));
    }

    Resp Authorizables(Req q)
    {
        string f = First(Form(q.Query, Utf8), "filter") ?? "";
        var sel = new List<Node>();
        Walk(repo.Find("/home"), n =>
        {
            if (n.Is("rep:Authorizable") && (n.Str("rep:authorizableId").Contains(f, StringComparison.OrdinalIgnoreCase) || n.Str("rep:principalName").Contains(f, StringComparison.OrdinalIgnoreCase)))
                sel.Add(n);
        });
        return Resp.Json(200, Repo.Obj(("authorizables", sel.Select(n => new Js(Repo.Obj(("id", n.Str("rep:authorizableId")), ("principal", n.Str("rep:principalName")), ("type", n.Is("rep:Group") ? "group" : "user"), ("home", n.Path)))).ToArray<object>()), ("total", sel.Count)));
    }

    Resp PackMgr(Req q)
    {
        string cmd = First(Params(q), "cmd");
        string head = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><crx version=\"stand-in\" user=\"{WebUtility.HtmlEncode(q.User)}\" workspace=\"crx.default\"><request>" +
            (cmd == null ? "" : $"<param name=\"cmd\" value=\"{WebUtility.HtmlEncode(cmd)}\"/>") + "</request><response>";
        // Only the ls command is handled, and any other gives status 400. The repository server's
        // real package manager service also accepts commands such as upload, build and install.
        if (cmd != "ls") return Resp.Xml(400, head + "<status code=\"400\">unknown command</status></response></crx>");
        string pkg = plain ? "" : $"<package><group>com.adobe.fmdita</group><name>com.adobe.fmdita</name><version>{AddOnVersion}</version><downloadName>com.adobe.fmdita-{AddOnVersion}.zip</downloadName></package>";
        return Resp.Xml(200, head + "<data><packages>" + pkg + "</packages></data><status code=\"200\">ok</status></response></crx>");
    }

    Resp VersionJson(Node n)
    {
        var vh = repo.History(n);
        var items = (vh == null ? Enumerable.Empty<Node>() : repo.Versions(vh)).Select(v => new Js(Repo.Obj(("version", v.Name), ("id", v.Str("jcr:uuid")),
            ("created", v.Get("jcr:created")), ("comment", v.Str("comment")), ("renditionsPath", v.Child("jcr:frozenNode")?.Child("jcr:content")?.Child("renditions")?.Path))));
        return Resp.Json(200, Repo.Obj(("versions", items.ToArray<object>())));
    }

    // --- the add-on package ---
    Resp AddOn(Req q)
    {
        var ps = Params(q);
        string op = First(ps, "operation") ?? First(ps, ":operation"), src = First(ps, "source");
        bool post = q.Method == "POST", get = q.Method is "GET" or "HEAD";
        if (!post && !get) return E(405);
        if (q.Path == "/bin/referencelistener") return post ? CheckIn(q) : E(405);
        if (q.Path == "/bin/fmdita/versioncontrol") return VersionControl(q, ps, op);
        if (op == null) return ps.Count == 0 ? Resp.Json(200, Ok) : Err(400, "missing operation");
        if (op is "ADDCOMMENT" or "ADDREPLY" or "COMMENTSTATUSCHANGE" && !post) return E(405);
        var file = src == null ? null : repo.Find(src);
        if (op is "COMMENTS" or "REVIEW" or "ADDCOMMENT" or "ADDREPLY" or "COMMENTSTATUSCHANGE" && file == null) return Err(404, "no such file: " + src);
        var list = file == null ? null : comments.TryGetValue(file.Path, out var l) ? l : comments[file.Path] = new List<Comment>();
        long.TryParse(First(ps, "commentId"), out var cid);
        var cm = list?.FirstOrDefault(c => c.Id == cid);
        switch (op)
        {
            case "visit": return Visit(ps);
            case "SEARCH_EX": return SearchEx(ps);
            case "REVIEWSTATUS":
                List<string> topics;
                try { topics = JsonSerializer.Deserialize<List<string>>(First(ps, "topics") ?? ""); }
                catch (JsonException) { return Err(400, "bad topics"); }
                return Resp.Json(200, "[" + string.Join(',', topics.Select(t => reviews.Contains(t) ? 1 : 0)) + "]");
            case "REVIEW":
                reviews.Add(file.Path);
                return Resp.Json(200, Ok);
            case "COMMENTS":
                return Resp.Json(200, Repo.Obj(("source", file.Path), ("underReview", reviews.Contains(file.Path)), ("comments", list.Select(c => new Js(Repo.Obj(
                    ("id", c.Id.ToString()), ("user", c.User), ("comment", c.Text), ("status", c.Status), ("created", c.At), ("replies",
                    c.Replies.Select(r => new Js(Repo.Obj(("user", r.User), ("reply", r.Text), ("created", r.At)))).ToArray<object>())))).ToArray<object>())));
            case "ADDCOMMENT":
                string text = First(ps, "comment");
                if (string.IsNullOrEmpty(text)) return Err(400, "empty comment");
                list.Add(new Comment { Id = ++lastComment, User = repo.User, Text = text });
                return Resp.Json(200, Repo.Obj(("status", "success"), ("id", lastComment.ToString())));
            case "ADDREPLY":
            case "COMMENTSTATUSCHANGE":
                string val = First(ps, op == "ADDREPLY" ? "reply" : "status");
                if (cm == null) return Err(404, "no such comment");
                if (string.IsNullOrEmpty(val)) return Err(400, "empty value");
                if (op == "ADDREPLY") cm.Replies.Add(new Comment { User = repo.User, Text = val }); else cm.Status = val;
                return Resp.Json(200, Ok);
        }
        return Err(400, "unknown operation " + op);
    }

    // A file's own references, as the add-on reads them from its XML content: href and conref values without a
    // scheme, on elements not scoped external, the part before '#'. Content that is not XML has none.
    static List<string> Deps(Node n)
    {
        var x = new XmlDocument();
        try { x.Load(XmlReader.Create(new MemoryStream(Repo.Resource(n)?.Get("jcr:data") as byte[] ?? []), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore })); }
        catch (XmlException) { return new List<string>(); }
        return x.SelectNodes("//*[not(@scope='external')]/@*[name()='href' or name()='conref']").Cast<XmlNode>().Select(a => a.Value.Split('#')[0])
            .Where(s => s != "" && !Regex.IsMatch(s, "^[A-Za-z][A-Za-z0-9+.-]*:")).ToList();
    }

    Resp Visit(List<KeyValuePair<string, string>> ps)
    {
        string root = First(ps, "root"), tr = First(ps, "traverse") ?? "bfs";
        bool bfs = tr.Equals("bfs", StringComparison.OrdinalIgnoreCase);
        if (!bfs && !tr.Equals("DIRECTNONKEYEDREFS", StringComparison.OrdinalIgnoreCase)) return Err(400, "unknown traversal " + tr);
        var paths = new List<string>();
        var missing = new List<string>();
        var queue = new Queue<Node>();
        if (repo.Find(root ?? "") is Node rn) { paths.Add(rn.Path); queue.Enqueue(rn); } else missing.Add(root ?? "");
        while (queue.TryDequeue(out var n))
            foreach (var d in Deps(n))
            {
                string abs = Normalize(d.StartsWith('/') ? d : Repo.Join(Repo.ParentOf(n.Path), d));
                if (paths.Contains(abs) || missing.Contains(abs)) continue;
                var dn = repo.Find(abs);
                if (dn == null) missing.Add(abs);
                else { paths.Add(abs); if (bfs) queue.Enqueue(dn); }
            }
        return Resp.Json(200, Repo.Obj(("paths", paths.ToArray<object>()), ("missing", missing.ToArray<object>())));
    }

    Resp SearchEx(List<KeyValuePair<string, string>> ps)
    {
        string path = First(ps, "path"), text = First(ps, "text"), an = First(ps, "attrname"), av = First(ps, "attrvalue") ?? "";
        var start = repo.Find(string.IsNullOrEmpty(path) ? "/content" : path);
        var found = new List<string>();
        if (start != null && (!string.IsNullOrEmpty(an) || !string.IsNullOrEmpty(text)))
            Walk(start, n =>
            {
                if (!n.IsFile || n.Path.Contains("/jcr:content/")) return;
                if (string.IsNullOrEmpty(an) ? FullText(n, text)
                    : Regex.IsMatch(Repo.Text(Repo.Resource(n)?.Get("jcr:data")) ?? "", @"[\s<]" + Regex.Escape(an) + @"\s*=\s*[""']" + Regex.Escape(av) + @"[""']")) found.Add(n.Path);
            });
        return Resp.Json(200, Repo.Arr(found));
    }

    Resp VersionControl(Req q, List<KeyValuePair<string, string>> ps, string op)
    {
        string fp = First(ps, "filePath") ?? First(ps, "files");
        var n = string.IsNullOrEmpty(fp) ? null : repo.Find(fp);
        if (op != "lockstatus" && q.Method != "POST") return E(405);
        if (op is "lockstatus" or "lockfile" or "unlockfile" or "setVersionLabel" && n == null)
            return Err(op == "lockstatus" ? 200 : 404, "no such file: " + fp);
        var l = n == null ? null : repo.LockOf(n);
        string owner = l?.Str("jcr:lockOwner") ?? "";
        switch (op)
        {
            case "lockstatus":
                return Resp.Json(200, Repo.Obj(("status", l != null ? "locked" : "unlocked"), ("owner", owner), ("currentuser", repo.User), ("isOwner", owner == repo.User ? "true" : "false")));
            case "lockfile":
                if (l != null) return owner == repo.User ? Resp.Json(200, Ok) : Err(409, "locked by " + owner);
                if (!n.HasMixin("mix:lockable")) repo.SetMixins(n, n.Mixins.Cast<string>().Append("mix:lockable"));
                repo.Lock(n, "fmdita:" + Repo.NewId(), false);
                return Resp.Json(200, Ok);
            case "unlockfile":
                if (l != null && owner != repo.User) return Err(409, "locked by " + owner);
                if (l != null) repo.Unlock(l);
                return Resp.Json(200, Ok);
            case "setVersionLabel":
                string label = First(ps, "label");
                if (string.IsNullOrEmpty(label)) return Err(400, "empty label");
                var v = repo.Uuid(n.Str("jcr:baseVersion"));
                if (v == null) return Err(409, "not versionable");
                return repo.Label(v, "set", label) ? Resp.Json(200, Ok) : Err(409, "bad label");
        }
        return Err(400, "unknown operation " + op);
    }

    static Dictionary<string, byte[]> Multipart(Req q)
    {
        var res = new Dictionary<string, byte[]>();
        var m = Regex.Match(q["Content-Type"] ?? "", @"multipart/form-data.*boundary=""?([^"";]+)""?", RegexOptions.IgnoreCase);
        if (!m.Success) return null;
        var d = Encoding.ASCII.GetBytes("--" + m.Groups[1].Value);
        var b = q.Body.AsSpan();
        int i = b.IndexOf(d);
        while (i >= 0)
        {
            int s = i + d.Length;
            if (s + 2 > b.Length || b[s] == '-' && b[s + 1] == '-') break;
            s += 2;
            int he = b[s..].IndexOf("\r\n\r\n"u8);
            if (he < 0) break;
            string heads = Latin1.GetString(b.Slice(s, he));
            int ds = s + he + 4, nx = b[ds..].IndexOf(d);
            if (nx < 0) break;
            var name = Regex.Match(heads, @"\bname=""([^""]*)""");
            if (name.Success) res[name.Groups[1].Value] = b.Slice(ds, Math.Max(0, nx - 2)).ToArray();
            i = ds + nx;
        }
        return res;
    }

    // Check-in: store the file, then (createrev=true) create a version carrying the comment.
    Resp CheckIn(Req q)
    {
        var parts = Multipart(q);
        if (parts == null) return Err(400, "multipart/form-data expected");
        string T(string k) => parts.TryGetValue(k, out var v) ? Utf8.GetString(v) : null;
        string path = T("path");
        if (T("operation") != "postdita") return Err(400, "unknown operation " + T("operation"));
        if (string.IsNullOrEmpty(path) || !path.StartsWith('/') || !parts.TryGetValue("file", out var f)) return Err(400, "path and file expected");
        path = path.Length > 1 ? path.TrimEnd('/') : path;
        var par = repo.Find(Repo.ParentOf(path));
        if (par == null || Protected(path)) return Err(409, "parent does not exist: " + path);
        var n = par.Child(Repo.Leaf(path));
        if (repo.LockedByOther(n ?? par)) return Err(423, "locked");
        if (n != null && !n.IsFile) return Err(409, "not a file: " + path);
        n = repo.StoreFile(par, Repo.Leaf(path), f, Repo.Mime(path));
        string ver = T("createrev") == "true" ? repo.Checkpoint(n, T("comment")).Name : null;
        return Resp.Json(200, Repo.Obj(("status", "success"), ("path", n.Path), ("version", ver)));
    }
}
