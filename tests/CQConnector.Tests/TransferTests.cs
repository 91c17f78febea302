// Upload, folder upload, download, open read-only, marked download batch and delete (J9-J12, J16, J18),
// through CQConnectorInterface as the host calls it. Local paths go in as the Windows host gives them.
using System.IO;
using System.Linq;
using com.adobe.eacp.connectors.cqconnector;
using ContentServer;
using Xunit;

namespace CQConnector.Tests;

/// <summary>
/// Drives the connector's transfer calls through CQConnectorInterface against a fresh local test
/// server, the way the Windows host would call them. Each test logs in with its own user area,
/// creates a DAM folder and uploads local files listed in a manifest XML, which names each file and
/// the dependents it carries. The helpers must run in order: Login, then Book to write the files,
/// then Uploaded, because an upload needs a session and an existing target folder. Results are
/// checked in three ways: server nodes are read from the repository under its lock, GET lines in
/// the server log are counted to show how often a file was fetched, and local files are checked on
/// disk.
/// </summary>
public class TransferTests
{
    /// <summary>
    /// Turns forward slashes into the backslash form the host passes. Unix does the reverse, so the
    /// test can open the Windows-style paths the connector returns.
    /// </summary>
    static string Win(string p) => p.Replace('/', '\\');
    static string Unix(string p) => p.Replace('\\', '/');

    /// <summary>
    /// The password equals the user name, which matches the two accounts TestEnv.StartServer
    /// creates (admin/admin and other/other). levelOne goes in as the tenth argument; later tests
    /// use it to turn on level-one dependency resolution. Asserting the login here makes a failed
    /// login stop the test at once, instead of surfacing later as a null result.
    /// </summary>
    static CQConnectorInterface Login(Server server, string session, string area, string user = "admin", bool levelOne = false)
    {
        var cq = new CQConnectorInterface();
        Assert.True(cq.CreateCRXSession(session, server.BaseUrl + "/crx/server", user, user, "crx.default", area, "1", "NO", false, levelOne, false, false));
        return cq;
    }

    /// <summary>
    /// The server reads and writes its repository while it handles requests, so the test locks it
    /// while reading. A null result means there is no node at that path.
    /// </summary>
    static Node Find(Server server, string path) { lock (server.Repository) return server.Repository.Find(path); }

    /// <summary>
    /// Counts successful GETs of exactly this path in the server log. For example, two downloads of
    /// the same file that give a count of 1 prove the second one was served from the local copy.
    /// </summary>
    static int Gets(Server server, string path) => server.Log.Count(l => l == "GET " + path + " 200");

    /// book.fm (dependents sub/fig.png and chap.fm, whose dependents are sub/fig2.png and gone.fm), its dependents,
    /// and gone.fm, listed but not on disk.
    static string Book(string dir)
    {
        Directory.CreateDirectory(dir + "/sub");
        File.WriteAllText(dir + "/book.fm", "book");
        File.WriteAllText(dir + "/sub/fig.png", "fig");
        File.WriteAllText(dir + "/sub/fig2.png", "fig2");
        File.WriteAllText(dir + "/chap.fm", "chap");
        // Each node's text is the file's absolute backslash path, while each dep entry is a
        // forward-slash path relative to the node's folder. gone.fm is listed both as a node and
        // as a dependent but is never written, so the upload reports it as missing.
        string d = Win(dir), manifest = dir + "/manifest.xml";
        File.WriteAllText(manifest, $"<nodes><node>{d}\\book.fm<dep>sub/fig.png</dep><dep>chap.fm</dep></node>" +
            $"<node>{d}\\sub\\fig.png</node><node>{d}\\chap.fm<dep>sub/fig2.png</dep><dep>gone.fm</dep></node><node>{d}\\sub\\fig2.png</node><node>{d}\\gone.fm</node></nodes>");
        return manifest;
    }

    static CQConnectorInterface Uploaded(Server server, string session, string name)
    {
        // TestEnv.Folder returns the same directory when it is called again with the same name.
        // Later tests rely on this to find the session's download area from the name alone.
        string local = TestEnv.Folder(name);
        var cq = Login(server, session, local);
        // CRXUploadFile returns the server path of the manifest's first node, which is book.fm.
        Assert.Equal("/content/dam/" + name, cq.CRXAddFolder(session, "/content/dam", name, false));
        Assert.Equal("/content/dam/" + name + "/book.fm", cq.CRXUploadFile(session, "/content/dam/" + name, Book(local + "/src")));
        return cq;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void UploadFilePutsFilesWithDependentsAndProperties(bool plain)
    {
        using var server = TestEnv.StartServer(plain);
        // The session name and the folder name are both s, so the server folder, the local area
        // and the download folder can all be derived from one string.
        string s = plain ? "j9p" : "j9a", root = "/content/dam/" + s;
        var cq = Uploaded(server, s, s);
        // The missing-file alert names gone.fm, which the manifest lists but which is not on disk.
        Assert.Contains("gone.fm", cq.GetMissingFileAlert());
        Assert.NotNull(Find(server, root + "/chap.fm"));
        Assert.NotNull(Find(server, root + "/sub/fig.png"));
        var book = Find(server, root + "/book.fm");
        // The main file gets both mixins. Its jcr:content keeps its dependents, in manifest order,
        // as an fmDependents array of the relative paths.
        Assert.True(book.HasMixin("mix:versionable") && book.HasMixin("mix:lockable"));
        Assert.Equal(new object[] { "sub/fig.png", "chap.fm" }, book.Child("jcr:content").Get("fmDependents"));
        // '%' and '+' in local folder and file names are kept: the node's name, the dependent's folder.
        string odd = TestEnv.Folder(s + "-50%+1");
        Directory.CreateDirectory(odd + "/sub");
        File.WriteAllText(odd + "/r+d%.fm", "x");
        File.WriteAllText(odd + "/sub/f.png", "f");
        File.WriteAllText(odd + "/m.xml", $"<nodes><node>{Win(odd)}\\r+d%.fm<dep>sub/f.png</dep></node><node>{Win(odd)}\\sub\\f.png</node></nodes>");
        Assert.Equal(root + "/r+d%.fm", cq.CRXUploadFile(s, root, odd + "/m.xml"));
        Assert.NotNull(Find(server, root + "/sub/f.png"));
        // Uploading into a server folder that was never created returns null. The manifest reused
        // here is the one Uploaded already wrote under the src folder.
        Assert.Null(cq.CRXUploadFile(s, root + "/nofolder", TestEnv.Folder(s) + "/src/manifest.xml"));
    }

    [Fact]
    public void UploadFolderFillsEachTarget()
    {
        using var server = TestEnv.StartServer();
        string local = TestEnv.Folder("j10"), d = Win(local);
        Directory.CreateDirectory(local + "/sub");
        foreach (var f in new[] { "a.fm", "b.fm", "sub/c.fm" }) File.WriteAllText(local + "/" + f, f);
        // A node with a target attribute starts a new target, and the nodes after it without one
        // belong to that same target, so b.fm goes under /content/dam/j10. sub\lost.fm is not on
        // disk. The third target names a folder that is never created.
        File.WriteAllText(local + "/t.xml", $"<nodes><node target=\"/content/dam/j10\">{d}\\a.fm<dep>b.fm</dep></node><node>{d}\\b.fm</node>" +
            $"<node target=\"/content/dam/j10/sub\">{d}\\sub\\c.fm</node><node>{d}\\sub\\lost.fm</node>" +
            $"<node target=\"/content/dam/j10none\">{d}\\b.fm</node></nodes>");
        var cq = Login(server, "j10", local);
        cq.CRXAddFolder("j10", "/content/dam", "j10", false);
        cq.CRXAddFolder("j10", "/content/dam/j10", "sub", false);
        // The test accepts either target's first file as the return value.
        Assert.Contains(cq.CRXUploadFolder("j10", local + "/t.xml"), new[] { "/content/dam/j10/a.fm", "/content/dam/j10/sub/c.fm" });
        Assert.NotNull(Find(server, "/content/dam/j10/b.fm"));
        Assert.NotNull(Find(server, "/content/dam/j10/sub/c.fm"));
        // With a single dependent, fmDependents comes back as one string rather than an array.
        Assert.Equal("b.fm", Find(server, "/content/dam/j10/a.fm").Child("jcr:content").Get("fmDependents"));
        // A missing file is listed under the first file of its target; a missing target is skipped.
        Assert.Contains("lost.fm", cq.GetMissingFileAlert(d + "\\sub\\c.fm"));
        Assert.Null(Find(server, "/content/dam/j10none"));
    }

    [Fact]
    public void DownloadLandsInWorkingFolderOnce()
    {
        using var server = TestEnv.StartServer();
        var cq = Uploaded(server, "j11", "j11");
        // The copy lands at the user area, then the session name, then the server path, and the
        // path comes back in backslash form.
        string path = cq.CRXNodeDownload("j11", "/content/dam/j11/book.fm");
        Assert.Equal(Win(TestEnv.Folder("j11") + "/j11/content/dam/j11/book.fm"), path);
        Assert.Equal("book", File.ReadAllText(Unix(path)));
        // The local copy is not older than the node, so the second call returns the same path
        // without sending a request. The GET count of 1 on the next line proves this.
        Assert.Equal(path, cq.CRXNodeDownload("j11", "/content/dam/j11/book.fm"));
        Assert.Equal(1, Gets(server, "/content/dam/j11/book.fm"));
        // A node that does not exist gives null.
        Assert.Null(cq.CRXNodeDownload("j11", "/content/dam/j11/none.fm"));
    }

    [Fact]
    public void DownloadFetchesAgainWhenLocalCopyIsOlder()
    {
        using var server = TestEnv.StartServer();
        var cq = Uploaded(server, "j11b", "j11b");
        string path = Unix(cq.CRXNodeDownload("j11b", "/content/dam/j11b/chap.fm"));
        // Dating the local copy an hour back makes it older than the server node, so the next
        // download fetches it again and the GET count becomes 2.
        File.SetLastWriteTimeUtc(path, System.DateTime.UtcNow.AddHours(-1));
        cq.CRXNodeDownload("j11b", "/content/dam/j11b/chap.fm");
        Assert.Equal(2, Gets(server, "/content/dam/j11b/chap.fm"));
    }

    [Fact]
    public void OpenReadOnlyAndDownloadDependents()
    {
        using var server = TestEnv.StartServer();
        var cq = Uploaded(server, "j12", "j12");
        string area = TestEnv.Folder("j12");
        // With true, the copy goes under a folder named after the session plus _viewOnly. Its
        // dependents are placed beside it and marked read-only.
        string view = cq.CRXNodeOpenReadOnly("j12", "/content/dam/j12/book.fm", true);
        Assert.Equal(Win(area + "/j12_viewOnly/content/dam/j12/book.fm"), view);
        string fig = area + "/j12_viewOnly/content/dam/j12/sub/fig.png";
        Assert.True(File.Exists(fig));
        Assert.True((File.GetAttributes(fig) & FileAttributes.ReadOnly) != 0);
        // chap.fm's own dependent comes too, once; its dependent not on the server is named.
        Assert.Equal(1, Gets(server, "/content/dam/j12/sub/fig2.png"));
        Assert.Contains("/content/dam/j12/gone.fm", cq.GetMissingFileAlert());
        // A server path given with backslashes is accepted. With false, the copy goes to the
        // session's normal folder instead of the view-only one.
        Assert.Equal(Win(area + "/j12/content/dam/j12/book.fm"), cq.CRXNodeOpenReadOnly("j12", "\\content\\dam\\j12\\book.fm", false));
        Assert.Null(cq.CRXNodeOpenReadOnly("j12", "/content/dam/j12/none.fm", false));
        // Returns the main file's local path and fetches the whole dependency tree into the
        // session folder, so chap.fm appears too.
        Assert.Equal(Win(area + "/j12/content/dam/j12/book.fm"), cq.CRXNodeDownloadDependents("j12", "/content/dam/j12/book.fm"));
        Assert.True(File.Exists(area + "/j12/content/dam/j12/chap.fm"));
        // With level-one resolution (login flag) only book.fm's own dependents come.
        string one = TestEnv.Folder("j12l");
        // Records fig2.png's GET count before the level-one session runs. An unchanged count
        // afterwards proves that chap.fm's own dependent was not fetched.
        int fig2 = Gets(server, "/content/dam/j12/sub/fig2.png");
        Login(server, "j12l", one, levelOne: true).CRXNodeDownloadDependents("j12l", "/content/dam/j12/book.fm");
        Assert.True(File.Exists(one + "/j12l/content/dam/j12/chap.fm"));
        Assert.Equal(fig2, Gets(server, "/content/dam/j12/sub/fig2.png"));
    }

    [Fact]
    public void DownloadDependentsOfDitaMapComesFromAddOnWalk()
    {
        using var server = TestEnv.StartServer();
        string local = TestEnv.Folder("j12d"), d = Win(local);
        Directory.CreateDirectory(local + "/topics");
        // The map refers to gone.dita, which the manifest never lists, so it is never uploaded and
        // is reported as missing later.
        File.WriteAllText(local + "/map.ditamap", "<map><topicref href=\"topics/t.dita\"/><topicref href=\"gone.dita\"/></map>");
        File.WriteAllText(local + "/topics/t.dita", "<topic/>");
        File.WriteAllText(local + "/m.xml", $"<nodes><node>{d}\\map.ditamap<dep>topics/t.dita</dep></node><node>{d}\\topics\\t.dita</node></nodes>");
        var cq = Login(server, "j12d", local);
        cq.CRXAddFolder("j12d", "/content/dam", "j12d", false);
        cq.CRXUploadFile("j12d", "/content/dam/j12d", local + "/m.xml");
        cq.CRXNodeDownloadDependents("j12d", "/content/dam/j12d/map.ditamap");
        // For a ditamap, the dependents come from a visit request to the publish listener.
        Assert.Contains(server.Log, l => l.StartsWith("GET /bin/publishlistener?operation=visit"));
        Assert.True(File.Exists(local + "/j12d/content/dam/j12d/topics/t.dita"));
        Assert.Equal("/content/dam/j12d/gone.dita\n", cq.GetMissingFileAlert()); // named once
    }

    [Fact]
    public void MarkedNodesDownloadOnce()
    {
        using var server = TestEnv.StartServer();
        var cq = Uploaded(server, "j16", "j16");
        string root = "/content/dam/j16";
        // Only book.fm is marked with the fourth argument true. Even though chap.fm and fig.png
        // are also reachable as book.fm's dependents, each file must be fetched exactly once.
        cq.CQMarkNodeForOperation("j16", root + "/chap.fm", true, false);
        cq.CQMarkNodeForOperation("j16", root + "/book.fm", true, true);
        cq.CQMarkNodeForOperation("j16", root + "/sub/fig.png", true, false);
        cq.ClearProcessedCacheForConnector(); // the upload's processed paths would be skipped
        Assert.True(cq.CQDownloadAllNodes("j16"));
        // fig2.png is included: it is only reachable as chap.fm's dependent, yet it is downloaded
        // once and lands under the session folder.
        foreach (var f in new[] { "/book.fm", "/chap.fm", "/sub/fig.png", "/sub/fig2.png" })
        {
            Assert.Equal(1, Gets(server, root + f));
            Assert.True(File.Exists(TestEnv.Folder("j16") + "/j16" + root + f));
        }
        // Clearing the log lets the second batch prove that it sends no request under root at all.
        server.ClearLog();
        cq.CQMarkNodeForOperation("j16", root + "/book.fm", false, true);
        cq.CQMarkNodeForOperation("j16", "/content/dam/none16.fm", true, false);
        Assert.False(cq.CQDownloadAllNodes("j16")); // book.fm is already visited, none16.fm is missing
        Assert.DoesNotContain(server.Log, l => l.Contains(root));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DeleteRemovesNodesAndRefusesFolderLockedByOther(bool plain)
    {
        using var server = TestEnv.StartServer(plain);
        // The locked folder is a sibling of root, named root plus "l", with its own copy of the
        // book.
        string s = plain ? "j18p" : "j18a", root = "/content/dam/" + s, locked = root + "l";
        var cq = Uploaded(server, s, s);
        cq.CRXAddFolder(s, "/content/dam", s + "l", false);
        cq.CRXUploadFile(s, locked, Book(TestEnv.Folder(s + "l")));
        // A second session, logged in as "other", takes the lock so that the admin session is
        // refused.
        var other = Login(server, s + "o", TestEnv.Folder(s + "o"), "other");
        Assert.True(other.LockNode(s + "o", locked + "/chap.fm"));
        // Deleting a folder that holds a node locked by another user fails and sets the folder
        // message.
        Assert.False(cq.CRXNodeDelete(s, locked, false));
        Assert.Equal("Check permissions, and lock status.", cq.GetErrorMessage());
        // Deleting the locked file itself, with the flag set, fails and sets a file-specific
        // message. The node stays, as the next line checks.
        Assert.False(cq.CRXNodeDelete(s, locked + "/chap.fm", true));
        Assert.Equal("Check file permissions, and lock status.", cq.GetErrorMessage());
        Assert.NotNull(Find(server, locked + "/chap.fm"));
        // Deleting a dependent on its own leaves the file that lists it.
        Assert.True(cq.CRXNodeDelete(s, root + "/sub/fig.png", false));
        Assert.Null(Find(server, root + "/sub/fig.png"));
        Assert.NotNull(Find(server, root + "/book.fm"));
        // With the flag true, deleting book.fm also removes chap.fm, one of its listed dependents.
        Assert.True(cq.CRXNodeDelete(s, root + "/book.fm", true));
        Assert.Null(Find(server, root + "/book.fm"));
        Assert.Null(Find(server, root + "/chap.fm"));
    }

    [Fact]
    public void DeleteLocalFileRemovesIt()
    {
        string file = TestEnv.Folder("j18l") + "/x.fm";
        File.WriteAllText(file, "x");
        // A static call: it takes the host's backslash path and a session name, and needs no
        // login.
        CQConnectorInterface.DeleteLocalFile(Win(file), "j18l");
        Assert.False(File.Exists(file));
    }
}
