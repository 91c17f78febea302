// Stand-in for the content repository server: the in-memory JCR node tree, versions, locks and Sling JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ContentServer;

public sealed record Js(string Text);

public sealed class Node
{
    public string Name;
    public Node Parent;
    public readonly List<Node> Kids = new();
    public readonly OrderedDictionary<string, object> Props = new();
    public string LockToken;

    public Node(string name, string type) { Name = name; Props["jcr:primaryType"] = type; }
    public string Type => Str("jcr:primaryType");
    public string Path => Parent == null ? "/" : (Parent.Parent == null ? "" : Parent.Path) + "/" + Name;
    public Node Child(string n) => Kids.FirstOrDefault(k => k.Name == n);
    public object Get(string n) => Props.TryGetValue(n, out var v) ? v : null;
    public string Str(string n) => Get(n) as string;
    public object[] Mixins => Get("jcr:mixinTypes") as object[] ?? Array.Empty<object>();
    public bool HasMixin(string m) => Mixins.Contains(m);

    static readonly Dictionary<string, string> Super = new()
    {
        ["sling:OrderedFolder"] = "sling:Folder", ["sling:Folder"] = "nt:folder", ["nt:folder"] = "nt:hierarchyNode",
        ["nt:file"] = "nt:hierarchyNode", ["dam:Asset"] = "nt:hierarchyNode", ["rep:User"] = "rep:Authorizable",
        ["rep:Group"] = "rep:Authorizable", ["mix:versionable"] = "mix:referenceable",
    };
    /// <summary>
    /// Supertypes come only from this fixed table, so a type not listed here matches only itself
    /// and nt:base, and mix:versionable leads only to mix:referenceable; a JCR repository takes the
    /// full supertype chain from the registered node type definitions.
    /// </summary>
    public bool Is(string t)
    {
        if (t == "nt:base") return true;
        foreach (var start in Mixins.Prepend(Type))
            for (var x = start as string; x != null; x = Super.GetValueOrDefault(x)) if (x == t) return true;
        return false;
    }
    public bool IsFile => Is("nt:file") || Is("dam:Asset");
}

public sealed class Repo
{
    public readonly Node Root = new("", "rep:root");
    public readonly Dictionary<string, Node> ByUuid = new();
    public string User = "admin";
    public const string VStore = "/jcr:system/jcr:versionStorage";
    static readonly string[] NoCopy = { "jcr:primaryType", "jcr:mixinTypes", "jcr:uuid", "jcr:baseVersion", "jcr:versionHistory",
        "jcr:predecessors", "jcr:isCheckedOut", "jcr:lockOwner", "jcr:lockIsDeep" };

    public static DateTime Now() => new(DateTime.UtcNow.Ticks / 10000 * 10000, DateTimeKind.Utc);
    public static string NewId() => Guid.NewGuid().ToString();
    public static string Ecma(DateTime d) => d.ToUniversalTime().ToString("ddd MMM dd yyyy HH:mm:ss 'GMT+0000'", CultureInfo.InvariantCulture);
    public static string ParentOf(string p) { int i = p.LastIndexOf('/'); return i <= 0 ? "/" : p[..i]; }
    public static string Leaf(string p) => p[(p.LastIndexOf('/') + 1)..];
    public static string Join(string a, string b) => a == "/" ? "/" + b : a + "/" + b;

    public Node Find(string path)
    {
        if (path == null || !path.StartsWith('/')) return null;
        var n = Root;
        foreach (var s in path.Split('/', StringSplitOptions.RemoveEmptyEntries)) if ((n = n.Child(s)) == null) return null;
        return n;
    }
    public bool Attached(Node n) { while (n.Parent != null) n = n.Parent; return n == Root; }
    public Node Uuid(string id) => id != null && ByUuid.TryGetValue(id, out var n) && Attached(n) ? n : null;

    public Node Add(Node parent, string name, string type, bool stamp = true)
    {
        var n = new Node(name, type) { Parent = parent };
        parent.Kids.Add(n);
        if (stamp && n.Is("nt:hierarchyNode")) { n.Props["jcr:created"] = Now(); n.Props["jcr:createdBy"] = User; }
        return n;
    }
    public Node Sub(Node p, string name, string type) => p.Child(name) ?? Add(p, name, type);
    public void Remove(Node n) { n.Parent?.Kids.Remove(n); n.Parent = null; }
    void SetUuid(Node n, string id) { n.Props["jcr:uuid"] = id; ByUuid[id] = n; }

    public void SetMixins(Node n, IEnumerable<string> list)
    {
        var old = n.Mixins;
        var now = list.Where(s => s != "").Distinct().Cast<object>().ToArray();
        if (now.Length == 0) n.Props.Remove("jcr:mixinTypes"); else n.Props["jcr:mixinTypes"] = now;
        if ((n.HasMixin("mix:referenceable") || n.HasMixin("mix:versionable")) && n.Str("jcr:uuid") == null) SetUuid(n, NewId());
        if (n.HasMixin("mix:versionable") && !old.Contains("mix:versionable")) MakeVersionable(n);
        if (!n.HasMixin("mix:versionable") && old.Contains("mix:versionable"))
            foreach (var p in new[] { "jcr:baseVersion", "jcr:versionHistory", "jcr:predecessors", "jcr:isCheckedOut" }) n.Props.Remove(p);
        if (!n.HasMixin("mix:lockable") && n.LockToken != null) Unlock(n);
    }

    void MakeVersionable(Node n)
    {
        string id = NewId();
        var vs = Find(VStore);
        var c = Sub(Sub(Sub(vs, id[..2], "rep:versionStorage"), id[2..4], "rep:versionStorage"), id[4..6], "rep:versionStorage");
        var vh = Add(c, id, "nt:versionHistory");
        SetUuid(vh, id);
        vh.Props["jcr:versionableUuid"] = n.Str("jcr:uuid");
        var rv = Add(vh, "jcr:rootVersion", "nt:version");
        SetUuid(rv, NewId());
        rv.Props["jcr:created"] = Now();
        rv.Props["jcr:predecessors"] = Array.Empty<object>();
        var f = Add(rv, "jcr:frozenNode", "nt:frozenNode");
        f.Props["jcr:frozenPrimaryType"] = n.Type;
        f.Props["jcr:frozenUuid"] = n.Str("jcr:uuid");
        Add(vh, "jcr:versionLabels", "nt:versionLabels");
        n.Props["jcr:versionHistory"] = id;
        n.Props["jcr:baseVersion"] = rv.Str("jcr:uuid");
        n.Props["jcr:predecessors"] = new object[] { rv.Str("jcr:uuid") };
        n.Props["jcr:isCheckedOut"] = true;
    }

    // Checkin then checkout (a checkpoint): a new version freezes the node; the node stays checked out.
    public Node Checkpoint(Node n, string comment)
    {
        if (!n.HasMixin("mix:versionable")) SetMixins(n, n.Mixins.Cast<string>().Append("mix:versionable"));
        var vh = Uuid(n.Str("jcr:versionHistory"));
        var bv = Uuid(n.Str("jcr:baseVersion"));
        string name = "1.0";
        if (bv.Name != "jcr:rootVersion")
        {
            var parts = bv.Name.Split('.');
            parts[^1] = (long.Parse(parts[^1]) + 1).ToString();
            name = string.Join('.', parts);
        }
        for (int i = 0; vh.Child(name) != null; i++) name = bv.Name + "." + i;
        var v = Add(vh, name, "nt:version");
        SetUuid(v, NewId());
        v.Props["jcr:created"] = Now();
        v.Props["jcr:predecessors"] = new object[] { bv.Str("jcr:uuid") };
        if (!string.IsNullOrEmpty(comment)) v.Props["comment"] = comment;
        bv.Props["jcr:successors"] = ((bv.Get("jcr:successors") as object[]) ?? Array.Empty<object>()).Append(v.Str("jcr:uuid")).ToArray();
        Freeze(Add(v, "jcr:frozenNode", "nt:frozenNode"), n);
        n.Props["jcr:baseVersion"] = v.Str("jcr:uuid");
        n.Props["jcr:predecessors"] = new object[] { v.Str("jcr:uuid") };
        n.Props["jcr:isCheckedOut"] = true;
        return v;
    }
    /// <summary>
    /// Every property outside NoCopy and every child is copied into the frozen node; a JCR
    /// repository instead decides item by item from each definition's onParentVersion setting.
    /// </summary>
    void Freeze(Node dst, Node src)
    {
        dst.Props["jcr:frozenPrimaryType"] = src.Type;
        if (src.Mixins.Length > 0) dst.Props["jcr:frozenMixinTypes"] = src.Mixins;
        if (src.Str("jcr:uuid") != null) dst.Props["jcr:frozenUuid"] = src.Str("jcr:uuid");
        foreach (var kv in src.Props) if (!NoCopy.Contains(kv.Key)) dst.Props[kv.Key] = kv.Value;
        foreach (var k in src.Kids) Freeze(Add(dst, k.Name, "nt:frozenNode", false), k);
    }
    public Node History(Node n) => Uuid(n.Str("jcr:versionHistory"));
    public IEnumerable<Node> Versions(Node vh) => vh.Kids.Where(k => k.Type == "nt:version" && k.Name != "jcr:rootVersion");

    // Labels live on <vh>/jcr:versionLabels as label -> version uuid. op: set, add or remove.
    public bool Label(Node v, string op, string label)
    {
        var labels = v.Parent.Child("jcr:versionLabels");
        string id = v.Str("jcr:uuid"), cur = labels.Str(label);
        if (label.StartsWith("jcr:") || op == "add" && cur != null && cur != id || op == "remove" && cur != id) return false;
        if (op == "remove") labels.Props.Remove(label); else labels.Props[label] = id;
        return true;
    }

    public Node LockOf(Node n)
    {
        for (var x = n; x != null; x = x.Parent)
            if (x.LockToken != null && (x == n || x.Get("jcr:lockIsDeep") is true)) return x;
        return null;
    }
    /// <summary>
    /// Lock ownership is decided here by comparing jcr:lockOwner with the current user name, so any
    /// request of the same user may change a locked node; in JCR only a session that holds the lock
    /// token may, and locks carry no timeout or session scope here.
    /// </summary>
    public bool LockedByOther(Node n) { var l = n == null ? null : LockOf(n); return l != null && l.Str("jcr:lockOwner") != User; }
    public bool TreeLockedByOther(Node n) => LockedByOther(n) || n.Kids.Any(TreeLockedByOther);
    public static bool TreeLocked(Node n) => n.LockToken != null || n.Kids.Any(TreeLocked);
    public void Lock(Node n, string token, bool deep) { n.LockToken = token; n.Props["jcr:lockOwner"] = User; n.Props["jcr:lockIsDeep"] = deep; }
    public void Unlock(Node n) { n.LockToken = null; n.Props.Remove("jcr:lockOwner"); n.Props.Remove("jcr:lockIsDeep"); }

    // File content: nt:resource jcr:data, nt:file jcr:content, dam:Asset original rendition (frozen copies too).
    public static Node Resource(Node n)
    {
        if (n.Get("jcr:data") is byte[]) return n;
        var c = n.Child("jcr:content");
        if (c == null) return null;
        if (c.Get("jcr:data") is byte[]) return c;
        var o = c.Child("renditions")?.Child("original");
        return o == null ? null : Resource(o);
    }

    public Node StoreFile(Node par, string name, byte[] data, string mime)
    {
        var n = par.Child(name);
        bool dam = n != null ? n.Is("dam:Asset") : (par.Path + "/").StartsWith("/content/dam/");
        var now = Now();
        n ??= Add(par, name, dam ? "dam:Asset" : "nt:file");
        var c = Sub(n, "jcr:content", dam ? "dam:AssetContent" : "nt:resource");
        var res = c;
        if (dam)
        {
            res = Sub(Sub(Sub(c, "renditions", "nt:folder"), "original", "nt:file"), "jcr:content", "nt:resource");
            Sub(c, "metadata", "nt:unstructured").Props["dc:format"] = mime;
        }
        res.Props["jcr:data"] = data;
        res.Props["jcr:mimeType"] = mime;
        foreach (var x in new[] { res, c }) { x.Props["jcr:lastModified"] = now; x.Props["jcr:lastModifiedBy"] = User; }
        return n;
    }

    public static string Mime(string name)
    {
        string e = name.Contains('.') ? name[(name.LastIndexOf('.') + 1)..].ToLowerInvariant() : "";
        return e switch
        {
            "xml" or "dita" or "ditamap" or "bookmap" or "ditaval" => "application/xml", "txt" => "text/plain", "htm" or "html" => "text/html",
            "pdf" => "application/pdf", "fm" or "book" => "application/vnd.framemaker", "mif" => "application/vnd.mif", "png" => "image/png",
            "jpg" or "jpeg" => "image/jpeg", "gif" => "image/gif", "svg" => "image/svg+xml", _ => "application/octet-stream",
        };
    }

    // Compact Sling JSON: depth 0 = own properties, N = N levels of children, negative = all.
    public static void Json(StringBuilder sb, Node n, int depth, string path = null)
    {
        sb.Append('{');
        bool first = true;
        if (path != null) Prop(sb, "jcr:path", path, ref first);
        foreach (var kv in n.Props) Prop(sb, kv.Key, kv.Value, ref first);
        if (depth != 0)
            foreach (var k in n.Kids) { Key(sb, k.Name, ref first); Json(sb, k, depth - 1); }
        sb.Append('}');
    }
    public static void Prop(StringBuilder sb, string name, object v, ref bool first)
    {
        Key(sb, v is byte[] ? ":" + name : name, ref first);
        Val(sb, v);
    }
    static void Key(StringBuilder sb, string k, ref bool first) { if (!first) sb.Append(','); first = false; Q(sb, k); sb.Append(':'); }
    public static void Val(StringBuilder sb, object v)
    {
        switch (v)
        {
            case null: sb.Append("null"); break;
            case Js j: sb.Append(j.Text); break;
            case string s: Q(sb, s); break;
            case bool b: sb.Append(b ? "true" : "false"); break;
            case long or int: sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); break;
            case DateTime d: Q(sb, Ecma(d)); break;
            case byte[] a: sb.Append(a.Length); break;
            case object[] arr:
                sb.Append('[');
                for (int i = 0; i < arr.Length; i++) { if (i > 0) sb.Append(','); Val(sb, arr[i]); }
                sb.Append(']');
                break;
            default: Q(sb, Convert.ToString(v, CultureInfo.InvariantCulture)); break;
        }
    }
    public static string Obj(params (string, object)[] kv)
    {
        var sb = new StringBuilder("{");
        bool f = true;
        foreach (var (k, v) in kv) if (v != null) Prop(sb, k, v, ref f);
        return sb.Append('}').ToString();
    }
    public static string Arr(IEnumerable<object> xs) { var sb = new StringBuilder(); Val(sb, xs.ToArray()); return sb.ToString(); }
    public static void Q(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
            if (c == '"' || c == '\\') sb.Append('\\').Append(c);
            else if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
            else sb.Append(c);
        sb.Append('"');
    }
    public static string Text(object v) => v switch
    {
        null => null, string s => s, DateTime d => d.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture),
        byte[] b => Encoding.UTF8.GetString(b), bool b => b ? "true" : "false",
        _ => Convert.ToString(v, CultureInfo.InvariantCulture),
    };
}
