// J13-J17: check out, check in, cancel check-out, marked batches, explicit lock and unlock, on the
// server with the add-on (versioncontrol locks, referencelistener check-in) and plain (WebDAV locks,
// tokens in the user's preferences, PUT check-in).
using System.IO;
using System.Linq;
using System.Text;
using com.adobe.eacp.connectors.cqconnector;
using ContentServer;
using Xunit;

namespace CQConnector.Tests;

/// <summary>
/// Each test starts its own server and session through Start and disposes the server with a using
/// declaration. The theories run once with plain false (the add-on server) and once with plain
/// true. Results are read from the repository (lock owner, content, versions, stored tokens) and
/// from the local working copies.
/// </summary>
public class CheckoutCheckinTests
{
    // Logs in as admin and uploads a.fm (dependent b.png), b.png, c.txt and über.fm to /content/dam/<name>.
    static (Server server, CQConnectorInterface cq, string dir, string work) Start(bool plain, string name, bool checkinWithDep = false)
    {
        // The plain flag picks which kind of server the test runs against, and the caller owns the
        // returned server and disposes it.
        var server = TestEnv.StartServer(plain);
        var cq = new CQConnectorInterface();
        // Files to upload are written to a separate source folder, not to the session area. w is
        // that folder with its slashes turned to backslashes, because manifest paths are given
        // Windows-style as the host writes them; for example /tmp/x-src becomes \tmp\x-src.
        string area = TestEnv.Folder(name), src = TestEnv.Folder(name + "-src"), w = src.Replace('/', '\\');
        // The session name is the key every later call on cq uses. checkinWithDep is passed at
        // login, and the two check-in tests show it decides whether a check-in goes on past the
        // original node to the rest of the manifest.
        Assert.True(cq.CreateCRXSession(name, server.BaseUrl + "/crx/server", "admin", "admin", "crx.default", area, "1", "NO", false, false, checkinWithDep, false));
        // Each file holds its own name plus " v1", for example "b.png v1", which the check-out and
        // cancel tests read back.
        foreach (var f in new[] { "a.fm", "b.png", "c.txt", "über.fm" }) File.WriteAllText(Path.Combine(src, f), f + " v1");
        // The returned repository path of the new folder, for example /content/dam/j13a, becomes
        // dir for all later paths.
        string dir = cq.CRXAddFolder(name, "/content/dam", name, false);
        // The dep element makes b.png a dependent of a.fm, so taking a.fm with its dependents also
        // takes b.png, while c.txt stays independent. über.fm brings a non-ASCII name into every
        // test.
        cq.CRXUploadFile(name, dir, Manifest(src, $"<node>{w}\\a.fm<dep>b.png</dep></node><node>{w}\\b.png</node><node>{w}\\c.txt</node><node>{w}\\über.fm</node>"));
        // Checks the upload reached the server before any test relies on dir.
        Assert.NotNull(Find(server, dir + "/a.fm"));
        cq.ClearRenterantData(); // the host's next operation starts afresh (uploaded paths are kept as processed)
        // work is the session's own folder under the area, and local copies lie at work plus the
        // repository path, for example area/j13a/content/dam/j13a/a.fm.
        return (server, cq, dir, Path.Combine(area, name));
    }

    /// <summary>
    /// Wraps the given node elements in a nodes root and writes them to manifest.xml in the folder,
    /// replacing any earlier manifest there. It returns the file's path for the connector call.
    /// </summary>
    static string Manifest(string folder, string nodes)
    {
        string path = Path.Combine(folder, "manifest.xml");
        File.WriteAllText(path, "<nodes>" + nodes + "</nodes>");
        return path;
    }

    // Uploads map.ditamap, whose content references t1.dita and t2.dita, and both topics to dir.
    static void UploadMap(CQConnectorInterface cq, string s, string dir)
    {
        // The map and topics get their own folder, so this manifest does not overwrite the one
        // Start wrote.
        string src = TestEnv.Folder(s + "-dita"), w = src.Replace('/', '\\');
        // The map names both topics only through its topicref hrefs, and the manifest below has no
        // dep element. Any dependency the check-out finds therefore comes from the map's content.
        File.WriteAllText(Path.Combine(src, "map.ditamap"), "<map><topicref href=\"t1.dita\"/><topicref href=\"t2.dita\"/></map>");
        foreach (var t in new[] { "t1.dita", "t2.dita" }) File.WriteAllText(Path.Combine(src, t), "<topic/>");
        cq.CRXUploadFile(s, dir, Manifest(src, $"<node>{w}\\map.ditamap</node><node>{w}\\t1.dita</node><node>{w}\\t2.dita</node>"));
        // Clears the connector's per-operation data, as Start does, so the next call begins a
        // fresh operation.
        cq.ClearRenterantData();
    }
    /// <summary>
    /// The map followed by its two topics, which the map tests expect to be locked or released
    /// together.
    /// </summary>
    static readonly string[] Dita = { "map.ditamap", "t1.dita", "t2.dita" };

    /// <summary>
    /// Holds the repository's monitor while reading, so the read cannot interleave with other code
    /// that locks the same object.
    /// </summary>
    static Node Find(Server s, string path) { lock (s.Repository) return s.Repository.Find(path); }
    /// <summary>
    /// Null when the node is absent or has no jcr:lockOwner, which the tests read as "not locked".
    /// </summary>
    static string Owner(Server s, string path) => Find(s, path)?.Str("jcr:lockOwner");
    /// <summary>
    /// Decodes the jcr:data bytes of the node's resource as UTF-8 to compare uploaded content with
    /// what the test wrote.
    /// </summary>
    static string Content(Server s, string path) { lock (s.Repository) return Encoding.UTF8.GetString((byte[])Repo.Resource(s.Repository.Find(path)).Get("jcr:data")); }
    static string Tokens(Server s)
    {
        // A plain server keeps lock tokens in the fmPreference property of admin's preferences
        // node.
        var v = Find(s, "/home/users/a/admin/preferences")?.Get("fmPreference");
        // The property may hold several values (joined with newlines) or a single string. A
        // missing node or property gives "", which is what a full release is checked against.
        return v is object[] a ? string.Join("\n", a) : v as string ?? "";
    }
    /// <summary>
    /// Plain concatenation, since both parts use forward slashes, for example work +
    /// "/content/dam/j13a/a.fm".
    /// </summary>
    static string Local(string work, string path) => work + path;

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CheckoutLocksNodeWithDependentsAndDownloadsWritableCopies(bool plain)
    {
        // The session name differs per variant, so each run gets its own folders on disk.
        var (server, cq, dir, work) = Start(plain, plain ? "j13p" : "j13a");
        using var _ = server;
        // The check-out returns the local path of the node it was given, in backslash form.
        Assert.Equal((work + dir + "/a.fm").Replace('/', '\\'), cq.CRXNodeCheckout(plain ? "j13p" : "j13a", dir + "/a.fm", true, true));
        foreach (var f in new[] { "a.fm", "b.png" })
        {
            Assert.Equal("admin", Owner(server, dir + "/" + f));
            Assert.Equal(f + " v1", File.ReadAllText(Local(work, dir + "/" + f)));
            Assert.False(new FileInfo(Local(work, dir + "/" + f)).IsReadOnly);
            // Only the plain server gets a stored token, in the form path::opaquelocktoken:.
            Assert.Equal(plain, Tokens(server).Contains(dir + "/" + f + "::opaquelocktoken:"));
        }
        // c.txt is no dependent of a.fm, so it must stay unlocked.
        Assert.Null(Owner(server, dir + "/c.txt"));
        // WebDAV LOCK requests are expected exactly when the server is plain, so the add-on run
        // must send none.
        Assert.Equal(plain, server.Log.Any(l => l.StartsWith("LOCK ")));
        // Dependents found from a map's content are checked only with the add-on.
        if (plain) return;
        // A DITA map's dependents come from the add-on's walk as repository paths.
        UploadMap(cq, "j13a", dir);
        Assert.Equal((work + dir + "/map.ditamap").Replace('/', '\\'), cq.CRXNodeCheckout("j13a", dir + "/map.ditamap", true, true));
        Assert.All(Dita, f => Assert.Equal("admin", Owner(server, dir + "/" + f)));
        Assert.All(Dita, f => Assert.False(new FileInfo(Local(work, dir + "/" + f)).IsReadOnly));
    }

    [Fact]
    public void CheckoutRefusesNodeLockedByOtherUserAndTakesNoLockWithExplicitLockMenus()
    {
        var (server, cq, dir, _) = Start(true, "j13x");
        using var _s = server;
        // admin takes the lock first, with the second argument false, so only a.fm is involved.
        Assert.NotNull(cq.CRXNodeCheckout("j13x", dir + "/a.fm", false, true));
        // A second session as user other on the same connector object, with its own area.
        Assert.True(cq.CreateCRXSession("j13o", server.BaseUrl + "/crx/server", "other", "other", "crx.default", TestEnv.Folder("j13o"), "1", "NO", false, false, false, false));
        // A node locked by someone else gives null and leaves admin's lock in place.
        Assert.Null(cq.CRXNodeCheckout("j13o", dir + "/a.fm", false, true));
        Assert.Contains("File is already checked out by other user: " + dir + "/a.fm", cq.GetMissingFileAlert());
        Assert.Equal("admin", Owner(server, dir + "/a.fm"));
        // With explicit lock and unlock menus switched on, a check-out downloads the file but
        // takes no lock.
        cq.SetExplicitLockUnlockMenus(true);
        try
        {
            // Clearing the log leaves only this check-out's requests to inspect.
            server.ClearLog();
            Assert.NotNull(cq.CRXNodeCheckout("j13o", dir + "/c.txt", false, true));
            Assert.Null(Owner(server, dir + "/c.txt"));
            Assert.DoesNotContain(server.Log, l => l.StartsWith("LOCK "));
        }
        finally { cq.SetExplicitLockUnlockMenus(false); }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CheckinUploadsEditsUnlocksAndUploadsNewFileOfTheManifest(bool plain)
    {
        string s = plain ? "j14p" : "j14a";
        // checkinWithDep is true here, so the check-in goes on past the original node to new.txt.
        var (server, cq, dir, work) = Start(plain, s, true);
        using var _ = server;
        cq.CRXNodeCheckout(s, dir + "/a.fm", true, true);
        // über.fm is checked out on its own, without its dependents.
        cq.CRXNodeCheckout(s, dir + "/über.fm", false, true);
        File.WriteAllText(Local(work, dir + "/a.fm"), "a.fm v2");
        File.WriteAllText(Local(work, dir + "/über.fm"), "über.fm v2");
        // new.txt exists only locally, and the check-in must create it on the server.
        File.WriteAllText(Local(work, dir + "/new.txt"), "new");
        string w = work.Replace('/', '\\') + dir.Replace('/', '\\');
        // A file outside the session folder has no repository path. It is the one expected to
        // produce the "Cannot resolve node" alert.
        string outside = TestEnv.Folder(s + "-out").Replace('/', '\\') + "\\x.txt";
        // The last argument names the original node, a.fm. The comment "révision" is stored as
        // version text only with the add-on, as checked below.
        cq.CRXNodeCheckin(s, Manifest(TestEnv.Folder(s + "-m"), $"<node>{w}\\a.fm<dep>b.png</dep></node><node>{w}\\b.png</node><node>{w}\\new.txt</node><node>{w}\\über.fm</node><node>{outside}</node>"), "révision", dir + "/a.fm");
        Assert.Equal("a.fm v2", Content(server, dir + "/a.fm"));
        Assert.Equal("über.fm v2", Content(server, dir + "/über.fm"));
        Assert.Equal("new", Content(server, dir + "/new.txt"));
        Assert.Null(Owner(server, dir + "/a.fm"));
        Assert.Null(Owner(server, dir + "/b.png"));
        // After check-in the local copy is made read-only again.
        Assert.True(new FileInfo(Local(work, dir + "/a.fm")).IsReadOnly);
        Assert.Contains("Checkin failed (Cannot resolve node)", cq.GetMissingFileAlert());
        // The alert holds only the failed path, with no entry for a.fm, which checked in fine.
        Assert.DoesNotContain(dir + "/a.fm", cq.GetMissingFileAlert());
        Assert.Equal("", Tokens(server));
        lock (server.Repository)
        {
            var versions = server.Repository.Versions(server.Repository.History(server.Repository.Find(dir + "/a.fm"))).ToList();
            // Counts the versions in a.fm's history that carry the check-in comment: one with the
            // add-on and none on a plain server.
            Assert.Equal(plain ? 0 : 1, versions.Count(v => v.Str("comment") == "révision"));
        }
    }

    [Fact]
    public void CheckinWithoutDependentsStopsAfterTheOriginalNode()
    {
        // The default checkinWithDep of false makes check-in stop after the original node.
        var (server, cq, dir, work) = Start(true, "j14s");
        using var _ = server;
        cq.CRXNodeCheckout("j14s", dir + "/a.fm", false, true);
        File.WriteAllText(Local(work, dir + "/a.fm"), "a.fm v2");
        File.WriteAllText(Local(work, dir + "/new.txt"), "new");
        string w = work.Replace('/', '\\') + dir.Replace('/', '\\');
        cq.CRXNodeCheckin("j14s", Manifest(TestEnv.Folder("j14s-m"), $"<node>{w}\\a.fm</node><node>{w}\\new.txt</node>"), "rel1", dir + "/a.fm");
        Assert.Equal("a.fm v2", Content(server, dir + "/a.fm"));
        // new.txt follows the original node in the manifest, so it never reaches the server.
        Assert.Null(Find(server, dir + "/new.txt"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CancelCheckoutReleasesLocksAndRestoresServerCopies(bool plain)
    {
        string s = plain ? "j15p" : "j15a";
        var (server, cq, dir, work) = Start(plain, s);
        using var _ = server;
        cq.CRXNodeCheckout(s, dir + "/a.fm", true, true);
        // A local edit that cancelling must throw away.
        File.WriteAllText(Local(work, dir + "/a.fm"), "local edit");
        Assert.True(cq.CRXNodeCancelCheckout(s, dir + "/a.fm", true, false));
        Assert.False(cq.CRXNodeCancelCheckout(s + "none", dir + "/a.fm", true, false)); // a session not logged in
        // Both a.fm and its dependent b.png are released.
        Assert.Null(Owner(server, dir + "/a.fm"));
        Assert.Null(Owner(server, dir + "/b.png"));
        // The local copy is back to the server's v1 content and is read-only again.
        Assert.Equal("a.fm v1", File.ReadAllText(Local(work, dir + "/a.fm")));
        Assert.True(new FileInfo(Local(work, dir + "/a.fm")).IsReadOnly);
        Assert.Equal("", Tokens(server));
        if (plain) return;
        UploadMap(cq, s, dir);
        cq.CRXNodeCheckout(s, dir + "/map.ditamap", true, true);
        // Cancelling the map releases the map and both topics together.
        Assert.True(cq.CRXNodeCancelCheckout(s, dir + "/map.ditamap", true, false));
        Assert.All(Dita, f => Assert.Null(Owner(server, dir + "/" + f)));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MarkedNodesAreCheckedOutAndCancelledTogether(bool plain)
    {
        string s = plain ? "j16p" : "j16a";
        var (server, cq, dir, work) = Start(plain, s);
        using var _ = server;
        // The last argument is true for a.fm and false for c.txt. Both are then locked in one
        // batch, together with a.fm's dependent b.png.
        cq.CQMarkNodeForOperation(s, dir + "/a.fm", false, true);
        cq.CQMarkNodeForOperation(s, dir + "/c.txt", false, false);
        Assert.True(cq.CQCheckoutAndDownloadAllNodes(s, true));
        Assert.All(new[] { "a.fm", "b.png", "c.txt" }, f => Assert.Equal("admin", Owner(server, dir + "/" + f)));
        cq.ClearRenterantData(); // a new batch: mark the nodes to cancel
        cq.CQMarkNodeForOperation(s, dir + "/a.fm", false, true);
        cq.CQMarkNodeForOperation(s, dir + "/c.txt", false, false);
        // Cancel runs on the freshly marked batch and releases all three nodes.
        Assert.True(cq.CQCancelCheckoutAllNodes(s, true, false));
        Assert.All(new[] { "a.fm", "b.png", "c.txt" }, f => Assert.Null(Owner(server, dir + "/" + f)));
        // c.txt was checked out only through the batch, and its local copy is read-only again
        // after the cancel.
        Assert.True(new FileInfo(Local(work, dir + "/c.txt")).IsReadOnly);
        Assert.Equal("", Tokens(server));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LockNodeAndUnlockNodeOnlyByTheLockOwner(bool plain)
    {
        string s = plain ? "j17p" : "j17a";
        var (server, cq, dir, work) = Start(plain, s);
        using var _s = server;
        // An explicit lock on a node that was never checked out.
        Assert.True(cq.LockNode(s, dir + "/c.txt"));
        Assert.Equal("admin", Owner(server, dir + "/c.txt"));
        // A plain server stores the token under the entry path:: in admin's preferences.
        Assert.Equal(plain, Tokens(server).Contains(dir + "/c.txt::"));
        Assert.True(cq.CreateCRXSession(s + "o", server.BaseUrl + "/crx/server", "other", "other", "crx.default", TestEnv.Folder(s + "o"), "1", "NO", false, false, false, false));
        // User other cannot release admin's lock, and the owner stays admin.
        Assert.False(cq.UnlockNode(s + "o", dir + "/c.txt"));
        Assert.Equal("admin", Owner(server, dir + "/c.txt"));
        Assert.True(cq.UnlockNode(s, dir + "/c.txt"));
        Assert.Null(Owner(server, dir + "/c.txt"));
        Assert.Equal("", Tokens(server));
        // The host's next run logs in and unlocks a file checked out before: its local copy is read-only again.
        Assert.NotNull(cq.CRXNodeCheckout(s, dir + "/c.txt", false, true));
        // A fresh connector object stands for the host's next run.
        var next = new CQConnectorInterface();
        // It logs in with the same session name, user and area, so its session folder is the same
        // as the first run's.
        Assert.True(next.CreateCRXSession(s, server.BaseUrl + "/crx/server", "admin", "admin", "crx.default", TestEnv.Folder(s), "1", "NO", false, false, false, false));
        Assert.True(next.UnlockNode(s, dir + "/c.txt"));
        Assert.True(new FileInfo(Local(work, dir + "/c.txt")).IsReadOnly);
    }
}
