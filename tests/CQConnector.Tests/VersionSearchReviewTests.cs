// Jobs J19 (versions), J21 (search), J22 (advanced search), J23 (add-on search) and J24 (review),
// run through CQConnectorInterface as the host calls it, against the server stand-in.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using com.adobe.eacp.connectors.cqconnector;
using ContentServer;
using Xunit;

namespace CQConnector.Tests;

/// <summary>
/// Drives the version, search, advanced search, add-on search and review calls through a logged-in
/// CQConnectorInterface, with each test on its own server, area, session and DAM folder. Upload
/// sets up the data: it creates the server folder, writes the local files under src/&lt;folder&gt;
/// and uploads them through a newly numbered manifest. Results come back as XML files whose node
/// elements carry serverpath attributes, which Paths reads, or as lists and JSON strings. Server
/// effects are checked in the repository under its lock, or in the request log after clearing it,
/// so only the calls under test are counted.
/// </summary>
public class VersionSearchReviewTests
{
    static CQConnectorInterface Login(Server server, string session, string area)
    {
        var cq = new CQConnectorInterface();
        // Logs in as admin, with level-one resolution off and the fifth-from-last argument set to
        // NO, so local copies go straight under the session folder.
        Assert.True(cq.CreateCRXSession(session, server.BaseUrl + "/crx/server", "admin", "admin", "crx.default", area, "1", "NO", false, false, false, false));
        return cq;
    }

    // The host hands over Windows paths; the connector names nodes after the last backslash.
    static string Win(string path) => path.Replace('/', '\\');

    static string Manifest(string dir, params string[] files)
    {
        // Numbering by the manifests already in the folder keeps an earlier manifest from being
        // overwritten: the first call writes manifest0.xml, the next manifest1.xml.
        string m = Path.Combine(dir, "manifest" + Directory.GetFiles(dir, "manifest*").Length + ".xml");
        File.WriteAllText(m, "<nodes>" + string.Concat(files.Select(f => "<node>" + Win(f) + "</node>")) + "</nodes>");
        return m;
    }

    // Creates <parent>/<folder> and uploads local files made from (name, content) pairs into it.
    static void Upload(CQConnectorInterface cq, string session, string dir, string parent, string folder, params string[] files)
    {
        Assert.Equal(parent + "/" + folder, cq.CRXAddFolder(session, parent, folder, false));
        string local = Directory.CreateDirectory(Path.Combine(dir, "src", folder)).FullName;
        // files alternates names and contents. For ("a.txt","one","b.txt","bee") the paths are
        // a.txt and b.txt, and path i gets content files[2i+1].
        var paths = files.Where((f, i) => i % 2 == 0).Select((f, i) => Path.Combine(local, f)).ToArray();
        for (int i = 0; i < paths.Length; i++) File.WriteAllText(paths[i], files[2 * i + 1]);
        // The upload returns the server path of the first file named.
        Assert.Equal(parent + "/" + folder + "/" + files[0], cq.CRXUploadFile(session, parent + "/" + folder, Manifest(dir, paths)));
    }

    /// <summary>
    /// A node without a serverpath attribute gives null in the array.
    /// </summary>
    static string[] Paths(string xmlFile) => XDocument.Load(xmlFile).Root.Elements("node").Select(n => (string)n.Attribute("serverpath")).ToArray();

    static void Edit(string file, string text)
    {
        // Clears the read-only attribute first, so the write cannot fail on a copy the connector
        // left read-only.
        new FileInfo(file).IsReadOnly = false;
        File.WriteAllText(file, text);
    }

    [Fact]
    public void J19_ListsDownloadsAndLabelsVersions()
    {
        using var server = TestEnv.StartServer();
        string area = TestEnv.Folder("j19"), node = "/content/dam/v19/a.txt";
        var cq = Login(server, "s19", area);
        Upload(cq, "s19", area, "/content/dam", "v19", "a.txt", "one", "b.txt", "bee");
        // A freshly uploaded node lists a single version entry.
        Assert.Single(Paths(cq.CRXNodeShowVersion("s19", node)));
        // The checked-out copy lives under area/session/server path, and the manifest names it for
        // check-in.
        string local = Path.Combine(area, "s19/content/dam/v19/a.txt"), manifest = Manifest(area, local);
        foreach (var (text, label) in new[] { ("two", "rel1"), ("three", "rel2") })
        {
            Assert.Equal(Win(local), cq.CRXNodeCheckout("s19", node, false, true));
            Edit(local, text);
            // Each check-in makes a version with its label: the first gives 1.0 with rel1, the
            // second 1.1 with rel2.
            cq.CRXNodeCheckin("s19", manifest, label, node);
        }
        var nodes = XDocument.Load(cq.CRXNodeShowVersion("s19", node)).Root.Elements("node").ToArray();
        // The latest entry comes first with no label, then the versions in order. The content
        // check below shows that 1.0 holds "two" and latest holds "three".
        Assert.Equal(new[] { "latest|True|", "1.0|False|rel1", "1.1|False|rel2" },
            nodes.Select(n => $"{n.Attribute("version").Value}|{n.Attribute("isLatestVersion").Value}|{(string)n.Attribute("versionlabel")}"));
        Assert.All(nodes, n => Assert.Equal(node, n.Attribute("serverpath").Value));
        Assert.Equal("two", File.ReadAllText(cq.CRXNodeDownloadVersion("s19", node, "1.0").Replace('\\', '/')));
        Assert.Equal("three", File.ReadAllText(cq.CRXNodeDownloadVersion("s19", node, "latest").Replace('\\', '/')));

        // The label goes to the base version (1.1) under the WebDAV root, as LOCK and UNLOCK do.
        server.ClearLog();
        // After two check-ins the base version is 1.1, so the label goes there.
        cq.addVersionLabel("s19", node, "gold", false);
        string labelLine = Assert.Single(server.Log, l => l.StartsWith("LABEL "));
        Assert.Matches(@"^LABEL /crx/server/crx\.default/jcr:root/jcr:system/jcr:versionStorage/.*/1\.1 200$", labelLine);
        lock (server.Repository)
        {
            // Cutting off the WebDAV root prefix gives the repository path. The label then maps
            // gold to that version's uuid.
            var v = server.Repository.Find(labelLine.Split(' ')[1]["/crx/server/crx.default/jcr:root".Length..]);
            Assert.Equal(v.Str("jcr:uuid"), v.Parent.Child("jcr:versionLabels").Str("gold"));
        }
        // A LABEL answer carries no lock token: success is told by a non-null answer.
        Assert.Equal("", MyHttpClient.SetNodeVersionLabelWebdav("s19", labelLine.Split(' ')[1]["/crx/server/crx.default/jcr:root".Length..], "silver"));
    }

    [Fact]
    public void J19_UnknownVersionOrNodeGivesNullAndPlainServerListsOnlyTheLatest()
    {
        using (var server = TestEnv.StartServer())
        {
            string area = TestEnv.Folder("j19u");
            var cq = Login(server, "s19u", area);
            Upload(cq, "s19u", area, "/content/dam", "v19u", "a.txt", "one");
            // An unknown version gives null, and no local file with the _9.9 suffix is written.
            Assert.Null(cq.CRXNodeDownloadVersion("s19u", "/content/dam/v19u/a.txt", "9.9"));
            Assert.False(File.Exists(Path.Combine(area, "s19u/content/dam/v19u/a.txt_9.9")));
            server.ClearLog();
            Assert.Null(cq.CRXNodeShowVersion("s19u", "/content/dam/v19u/nope.txt"));
            Assert.Null(cq.CRXNodeDownloadVersion("s19u", "/content/dam/v19u/nope.txt", "latest"));
            // For a missing node, neither the version list nor the file itself is requested.
            Assert.DoesNotContain(server.Log, l => l.Contains(".version.json") || l.Contains("nope.txt "));
        }
        using (var plain = TestEnv.StartServer(plain: true))
        {
            string area = TestEnv.Folder("j19p");
            var cq = Login(plain, "s19p", area);
            Upload(cq, "s19p", area, "/content/dam", "v19p", "a.txt", "one");
            var nodes = XDocument.Load(cq.CRXNodeShowVersion("s19p", "/content/dam/v19p/a.txt")).Root.Elements("node");
            // A plain server lists only the latest entry, and adding a label sends no LABEL
            // request.
            Assert.Equal("latest", Assert.Single(nodes).Attribute("version").Value);
            plain.ClearLog();
            cq.addVersionLabel("s19p", "/content/dam/v19p/a.txt", "gold", false);
            Assert.DoesNotContain(plain.Log, l => l.StartsWith("LABEL "));
        }
    }

    // Three DAM files in /content/dam/<folder>, one more in its sub folder.
    static void SearchData(CQConnectorInterface cq, string s, string area, string folder)
    {
        // c.png holds the word alpha too, and t.xml carries the audience attribute that the add-on
        // search matches. The sub folder tests whether a search reaches below its starting folder.
        Upload(cq, s, area, "/content/dam", folder, "a.txt", "alpha report", "b.txt", "beta report R&D", "c.png", "PNGDATA alpha",
            "t.xml", "<topic audience=\"expert\"><title>alpha</title></topic>");
        Upload(cq, s, area, "/content/dam/" + folder, "sub", "d.txt", "alpha delta", "u.xml", "<topic audience=\"novice\"/>");
    }

    [Fact]
    public void J21_FullTextSearchUnderAFolderListsMatchingFiles()
    {
        using var server = TestEnv.StartServer();
        string area = TestEnv.Folder("j21");
        var cq = Login(server, "s21", area);
        SearchData(cq, "s21", area, "f21");
        // sub/d.txt is found, so the search covers descendants. b.txt has no "alpha" and is left
        // out.
        Assert.Equal(new[] { "/content/dam/f21/a.txt", "/content/dam/f21/c.png", "/content/dam/f21/sub/d.txt", "/content/dam/f21/t.xml" },
            Paths(cq.CRXNodeShowResult("s21", "/content/dam/f21", "alpha")));
        // The "&" in the search text is matched literally, not taken as a query separator.
        Assert.Equal(new[] { "/content/dam/f21/b.txt" }, Paths(cq.CRXNodeShowResult("s21", "/content/dam/f21", "R&D")));
    }

    [Fact]
    public void J21_SearchFromAFileUsesItsFolderAndNoHitOrNoTextGivesNull()
    {
        using var server = TestEnv.StartServer();
        string area = TestEnv.Folder("j21r");
        var cq = Login(server, "s21r", area);
        SearchData(cq, "s21r", area, "f21r");
        server.ClearLog();
        // A file path is searched from its folder, as the escaped path parameter in the log shows.
        Assert.Equal(new[] { "/content/dam/f21r/a.txt", "/content/dam/f21r/b.txt" }, Paths(cq.CRXNodeShowResult("s21r", "/content/dam/f21r/b.txt", "report")));
        Assert.Contains(server.Log, l => l.StartsWith("GET /bin/querybuilder.json?") && l.Contains("&path=%2Fcontent%2Fdam%2Ff21r&fulltext=report&"));
        Assert.Null(cq.CRXNodeShowResult("s21r", "/content/dam/f21r", "nothinglikethis"));
        server.ClearLog();
        // With null text, null is returned before any request is sent.
        Assert.Null(cq.CRXNodeShowResult("s21r", "/content/dam/f21r", null));
        Assert.Empty(server.Log);
    }

    const string Pref = "<Preferences><FmDocuments><Type label='Text' mimetypes='text/plain'/></FmDocuments>" +
        "<Images><Type label='PNG' mimetypes='image/png'/><Type label='NoMime'/></Images><Documents/><Multimedia/>" +
        "<Business><Tag label='Finance' mimetypes='biz:finance'/></Business><Industry/><Lifestyle/>" +
        "<Nature><Tag label='Landscape' mimetypes='nature:landscape, nature:sea'/></Nature><Vectors/></Preferences>";

    static string Query(string dir, string name, string body)
    {
        string f = Path.Combine(dir, name);
        File.WriteAllText(f, "<Query>" + body + "</Query>");
        return f;
    }

    [Fact]
    public void J22_AdvancedSearchByTextPathDateTypesAndTags()
    {
        using var server = TestEnv.StartServer();
        string area = TestEnv.Folder("j22"), pref = Path.Combine(area, "pref.xml"), outFile = Path.Combine(area, "searchpref.xml");
        var cq = Login(server, "s22", area);
        SearchData(cq, "s22", area, "f22");
        // Tags c.png with one of the two values of the Landscape tag, so a tag search can match
        // it.
        lock (server.Repository) server.Repository.Find("/content/dam/f22/c.png/jcr:content/metadata").Props["cq:tags"] = new object[] { "nature:sea" };
        File.WriteAllText(pref, Pref);
        Assert.True(cq.CQReadPreference(pref, outFile));
        // Entries come only from types and tags that have mimetypes. NoMime and the empty
        // categories add nothing.
        Assert.Equal(new[] { "Text", "PNG", "Finance", "Landscape" }, XDocument.Load(outFile).Descendants("Entry").Select(e => e.Attribute("label").Value));
        string q = Query(area, "q1.xml", "<FullText label='alpha'/><Path path='/content/dam/f22'/><DateModified from='2000-01-01' to='2999-01-01'/>" +
            "<FmDocuments><Type label='Text'/></FmDocuments><Images><Type label='PNG'/></Images>");
        // t.xml contains alpha but is neither of the selected types, so it is left out.
        Assert.Equal(new[] { "/content/dam/f22/a.txt", "/content/dam/f22/c.png", "/content/dam/f22/sub/d.txt" }, Paths(cq.CQAdvanceSearchQueryExec("s22", q)));
        q = Query(area, "q2.xml", "<FullText label=''/><Path path='/content/dam/f22'/><Nature><Tag label='Landscape'/></Nature>");
        // An empty full-text label leaves only the path and tag conditions, which match just
        // c.png.
        Assert.Equal(new[] { "/content/dam/f22/c.png" }, Paths(cq.CQAdvanceSearchQueryExec("s22", q)));
    }

    [Fact]
    public void J22_DateRangeOutsideOrMissingFilesGiveNoResult()
    {
        using var server = TestEnv.StartServer();
        string area = TestEnv.Folder("j22r");
        var cq = Login(server, "s22r", area);
        SearchData(cq, "s22r", area, "f22r");
        // Every file was just uploaded, so a range ending in 2000 matches none of them and the
        // result is null.
        string q = Query(area, "q3.xml", "<FullText label='alpha'/><Path path='/content/dam/f22r'/><DateModified from='2000-01-01' to='2000-12-31'/>");
        Assert.Null(cq.CQAdvanceSearchQueryExec("s22r", q));
        server.ClearLog();
        // A missing query file gives null and a missing preference file gives false with no output
        // file, and neither sends a request.
        Assert.Null(cq.CQAdvanceSearchQueryExec("s22r", Path.Combine(area, "none.xml")));
        Assert.False(cq.CQReadPreference(Path.Combine(area, "nopref.xml"), Path.Combine(area, "out.xml")));
        Assert.False(File.Exists(Path.Combine(area, "out.xml")));
        Assert.Empty(server.Log);
    }

    [Fact]
    public void J23_AddOnSearchByTextAndByAttribute()
    {
        using var server = TestEnv.StartServer();
        string area = TestEnv.Folder("j23");
        var cq = Login(server, "s23", area);
        SearchData(cq, "s23", area, "f23");
        Assert.Equal(new[] { "/content/dam/f23/sub/d.txt" }, cq.CQGetSearchResults("s23", "/content/dam/f23/sub", "alpha").Cast<string>());
        // The text splits at FM_SEP into attribute name and value, which go out as attrname and
        // attrvalue with operation SEARCH_EX, as the log line shows.
        Assert.Equal(new[] { "/content/dam/f23/t.xml" }, cq.CQGetSearchResults("s23", "/content/dam/f23", "audienceFM_SEPexpert").Cast<string>());
        Assert.Contains("GET /bin/publishlistener?path=%2Fcontent%2Fdam%2Ff23&attrname=audience&attrvalue=expert&operation=SEARCH_EX 200", server.Log);
    }

    [Fact]
    public void J23_WithoutTheAddOnSearchGivesAnEmptyList()
    {
        using var server = TestEnv.StartServer(plain: true);
        var cq = Login(server, "s23p", TestEnv.Folder("j23p"));
        // Without the add-on the result is an empty list, not null.
        Assert.Equal(0, cq.CQGetSearchResults("s23p", "/content/dam", "alpha").size());
    }

    [Fact]
    public void J24_ReviewCommentsRepliesAndStatus()
    {
        using var server = TestEnv.StartServer();
        string area = TestEnv.Folder("j24");
        var cq = Login(server, "s24", area);
        Upload(cq, "s24", area, "/content/dam", "r24", "a.txt", "text", "b.txt", "more");
        // Review calls take the local copy's path, and the connector maps it back to the server
        // path by dropping the area and session folders.
        string file = Path.Combine(area, "s24/content/dam/r24/a.txt");
        // Review status is an int: 0 for not under review, 1 once a review has been started.
        Assert.Equal(0, cq.CQIsUnderReview("s24", file));
        Assert.True(cq.CQStartReviewComments("s24", file));
        Assert.Equal(1, cq.CQIsUnderReview("s24", file));
        Assert.Equal(0, cq.CQIsUnderReview("s24", Path.Combine(area, "s24/content/dam/r24/b.txt")));
        Assert.True(cq.CQAddReviewComment("s24", file, "check & fix"));
        // The comment id "1" refers to the comment just added. An unknown id such as 99 gives
        // false.
        Assert.True(cq.CQAddReviewReply("s24", file, "1", "fixed"));
        Assert.True(cq.CQCommentStatusChange("s24", file, "1", "resolved"));
        Assert.False(cq.CQAddReviewReply("s24", file, "99", "no such comment"));
        string json = cq.CQGetReviewComments("s24", file);
        // The JSON names the server path as source, and shows that the status change and the reply
        // were kept.
        Assert.Contains("\"source\":\"/content/dam/r24/a.txt\"", json);
        Assert.Contains("\"comment\":\"check & fix\",\"status\":\"resolved\"", json);
        Assert.Contains("\"reply\":\"fixed\"", json);
        // With mainIsServer YES the local copies sit in a process folder under the session's.
        Assert.True(cq.CreateCRXSession("s24y", server.BaseUrl + "/crx/server", "admin", "admin", "crx.default", area, "7", "YES", false, false, false, false));
        Assert.Equal(1, cq.CQIsUnderReview("s24y", Path.Combine(area, "s24y/7/content/dam/r24/a.txt")));
    }

    [Fact]
    public void J24_FileOutsideTheUserAreaSendsNothing()
    {
        using var server = TestEnv.StartServer();
        var cq = Login(server, "s24o", TestEnv.Folder("j24o"));
        // This path is not under the session's user area, so every call below fails locally and
        // the log stays empty.
        string file = Path.Combine(TestEnv.Folder("j24elsewhere"), "s24o/content/dam/a.txt");
        server.ClearLog();
        Assert.Equal("", cq.CQGetReviewComments("s24o", file));
        Assert.False(cq.CQStartReviewComments("s24o", file));
        Assert.False(cq.CQAddReviewComment("s24o", file, "c"));
        Assert.False(cq.CQAddReviewReply("s24o", file, "1", "r"));
        Assert.False(cq.CQCommentStatusChange("s24o", file, "1", "resolved"));
        Assert.Equal(0, cq.CQIsUnderReview("s24o", file));
        Assert.Empty(server.Log);
    }
}
