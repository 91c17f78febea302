// Jobs J5 (browse), J6 (node facts), J7 (properties and metadata), J8 (new folder) and J20
// (dependents report), run through CQConnectorInterface against the server stand-in.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using com.adobe.eacp.connectors.cqconnector;
using ContentServer;
using Xunit;

namespace CQConnector.Tests;

public class BrowseFactsTests
{
    // Logs in as admin on session s, with a fresh user area.
    static CQConnectorInterface Login(Server server, string s, string user = "admin")
    {
        var cq = new CQConnectorInterface();
        Assert.True(cq.CreateCRXSession(s, server.BaseUrl + "/crx/server", user, user, "crx.default", TestEnv.Folder(s + "-ua"), "1", "NO", false, false, false, false));
        return cq;
    }

    // Uploads into /content/dam/<folder>: book.fm (dependents img/fig1.png, chap.fm and
    // img/gone.png, which is never uploaded), chap.fm (dependent img/fig2.png), the two images.
    static void Upload(CQConnectorInterface cq, string s, string folder)
    {
        string dir = TestEnv.Folder(s + "-local");
        Directory.CreateDirectory(Path.Combine(dir, "img"));
        foreach (var f in new[] { "book.fm", "chap.fm", "img/fig1.png", "img/fig2.png" }) File.WriteAllText(Path.Combine(dir, f), f);
        string W(string f) => Path.Combine(dir, f).Replace('/', '\\');
        File.WriteAllText(Path.Combine(dir, "m.xml"), $"<nodes><node>{W("book.fm")}<dep>img/fig1.png</dep><dep>chap.fm</dep><dep>img/gone.png</dep></node>"
            + $"<node>{W("img/fig1.png")}</node><node>{W("chap.fm")}<dep>img/fig2.png</dep></node><node>{W("img/fig2.png")}</node></nodes>");
        Assert.Equal("/content/dam/" + folder, cq.CRXAddFolder(s, "/content/dam", folder, false));
        Assert.Equal($"/content/dam/{folder}/book.fm", cq.CRXUploadFile(s, "/content/dam/" + folder, Path.Combine(dir, "m.xml")));
    }

    static XElement[] Nodes(string xmlFile) => XDocument.Load(xmlFile).Root.Elements("node").ToArray();
    static string[] Names(string xmlFile) => Nodes(xmlFile).Select(e => (string)e.Attribute("name")).ToArray();

    [Fact]
    public void J5_BrowsesChildrenWithAttributesSortedAndFiltered()
    {
        using var server = TestEnv.StartServer();
        var cq = Login(server, "j5");
        Upload(cq, "j5", "j5");
        Assert.Equal("/:/", cq.GetRootNode("j5"));
        var book = Nodes(cq.GetChildrenNode("j5", "/content/dam/j5")).Single(e => (string)e.Attribute("name") == "book.fm");
        Assert.Equal("/content/dam/j5/book.fm", (string)book.Attribute("serverpath"));
        Assert.Equal(("File", "False", "fm", "Latest", "False", "False", "False"), ((string)book.Attribute("type"), (string)book.Attribute("iscontainer"),
            (string)book.Attribute("filetype"), (string)book.Attribute("version"), (string)book.Attribute("ischeckedout"),
            (string)book.Attribute("isCheckedOutByCurrentUser"), (string)book.Attribute("showDownloadDepMenu")));
        cq.SetSortChildren(true);
        Assert.Equal(new[] { "book.fm", "chap.fm", "img", "jcr:content" }, Names(cq.GetChildrenNode("j5", "/content/dam/j5")));
        cq.SetShowDamFilesOnly(true, "/content/dam/j5/img");
        try { Assert.Equal(new[] { "img" }, Names(cq.GetChildrenNode("j5", "/content/dam/j5"))); }
        finally { cq.SetShowDamFilesOnly(false, null); }
        Assert.Null(cq.GetChildrenNode("j5", "/content/dam/j5/nosuch"));
        Assert.NotEmpty(cq.GetErrorMessage());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J6_TellsNodeFactsBeforeAndAfterAnotherUserLocks(bool plain)
    {
        using var server = TestEnv.StartServer(plain);
        string s = plain ? "j6p" : "j6", d = "/content/dam/" + s;
        var cq = Login(server, s);
        Upload(cq, s, s);
        Assert.True(cq.CRXIsNode(s, d + "/book.fm"));
        Assert.False(cq.CRXIsNode(s, d + "/nosuch.fm"));
        Assert.True(cq.PathExist(s, d + "/img"));
        Assert.False(cq.PathExist(s, d + "/nosuch"));
        Assert.True(cq.CQNodeSupportsDamAsset(s, d));
        Assert.True(cq.CRXIsNodeDamAsset(s, d + "/book.fm"));
        Assert.Equal(d + "/img", cq.CQGetParentNode(s, d + "/img/fig1.png"));
        Assert.True(cq.CRXNodeContainsFMDependents(s, d + "/book.fm"));
        Assert.False(cq.CRXNodeContainsFMDependents(s, d + "/img/fig1.png"));
        Assert.Equal(d + "/img/gone.png", cq.CQGetMissingNodePath(s, d + "/book.fm", "gone"));
        Assert.Null(cq.CQGetMissingNodePath(s, d + "/book.fm", "fig1"));
        Assert.False(cq.IsNodeIsCheckedOut(s, d + "/chap.fm"));
        Assert.False(cq.IsNodeIsCheckedOutByCurrentUser(s, d + "/chap.fm"));
        Assert.False(cq.CutIsNotAllowedOnNode(s, d));

        var other = Login(server, s + "o", "other");
        Assert.True(other.LockNode(s + "o", d + "/chap.fm"));
        Assert.True(cq.IsNodeIsCheckedOut(s, d + "/chap.fm"));
        Assert.False(cq.IsNodeIsCheckedOutByCurrentUser(s, d + "/chap.fm"));
        Assert.True(other.IsNodeIsCheckedOutByCurrentUser(s + "o", d + "/chap.fm"));
        Assert.True(cq.CutIsNotAllowedOnNode(s, d));
        Assert.False(cq.CutIsNotAllowedOnNode(s, d + "/img"));
    }

    [Fact]
    public void J7_WritesPropertiesAndMetadataToTempFiles()
    {
        using var server = TestEnv.StartServer();
        var cq = Login(server, "j7");
        Upload(cq, "j7", "j7");
        // The connector joins TEMP and the file name with a backslash, as on the host's platform.
        string props = cq.CRXNodeShowProperties("j7", "/content/dam/j7/book.fm").Replace('\\', '/');
        Assert.Equal(Path.Combine(TestEnv.Temp, "nodeProperties.json"), props);
        Assert.Contains("\"jcr:primaryType\":\"dam:Asset\"", File.ReadAllText(props));
        string meta = cq.CRXNodeShowMetadata("j7", "/content/dam/j7/book.fm").Replace('\\', '/');
        Assert.Equal(Path.Combine(TestEnv.Temp, "metadata.json"), meta);
        Assert.Contains("\"dc:format\":\"application/vnd.framemaker\"", File.ReadAllText(meta));
        Assert.Null(cq.CRXNodeShowMetadata("j7", "/content/dam/j7/nosuch.fm"));
        Assert.Null(cq.CRXNodeShowProperties("j7", "/content/dam/j7/nosuch.fm"));
        // A file that cannot be written (a folder holding files has its name) gives no path.
        File.Delete(props);
        Directory.CreateDirectory(Path.Combine(props, "keep"));
        try { Assert.Null(cq.CRXNodeShowProperties("j7", "/content/dam/j7/book.fm")); }
        finally { Directory.Delete(props, true); }
    }

    [Fact]
    public void J8_AddsFoldersAndRefusesExistingOrInvalidNames()
    {
        using var server = TestEnv.StartServer();
        var cq = Login(server, "j8");
        Assert.Equal("/content/dam/j8", cq.CRXAddFolder("j8", "/content/dam", "j8", false));
        Assert.Equal("//j8plain", cq.CRXAddFolder("j8", "/", "j8plain", false));
        lock (server.Repository)
        {
            Assert.Equal("sling:OrderedFolder", server.Repository.Find("/content/dam/j8").Type);
            Assert.Equal("nt:folder", server.Repository.Find("/j8plain").Type);
        }
        Assert.Equal("/content/dam/j8", cq.CRXAddFolder("j8", "/content/dam", "j8", false));
        Assert.Null(cq.CRXAddFolder("j8", "/content/dam", "j8", true));
        Assert.Equal("Folder already exists", cq.GetErrorMessage());
        Assert.Null(cq.CRXAddFolder("j8", "/content/dam/nosuch", "x", false));
        cq.SetAllowedChar(2, "_-");
        try
        {
            Assert.Null(cq.CRXAddFolder("j8", "/content/dam", "bad*name", false));
            Assert.False(cq.GetNodeInternalErrorStatus());
            Assert.Equal("/content/dam/j8/ok_name-1", cq.CRXAddFolder("j8", "/content/dam/j8", "ok_name-1", false));
            Assert.True(cq.GetNodeInternalErrorStatus());
            cq.SetAllowedChar(2, null);
            Assert.Null(cq.CRXAddFolder("j8", "/content/dam", "bad name", false));
            Assert.False(cq.GetNodeInternalErrorStatus());
        }
        finally { cq.SetAllowedChar(0, null); }
        lock (server.Repository) Assert.Null(server.Repository.Find("/content/dam/bad*name"));
    }

    [Fact]
    public void J20_ReportsDirectAndAllDependentsWithMissingOnes()
    {
        using var server = TestEnv.StartServer();
        var cq = Login(server, "j20");
        Upload(cq, "j20", "j20");
        cq.SetMissingFileMessage("(missing)");
        var direct = Nodes(cq.CRXNodeShowDependents("j20", "/content/dam/j20/book.fm", false));
        Assert.Equal(new[] { "chap.fm", "fig1.png", "gone.png" }, direct.Select(e => (string)e.Attribute("name")).Order());
        Assert.Equal("/content/dam/j20/img/fig1.png", (string)direct.Single(e => (string)e.Attribute("name") == "fig1.png").Attribute("serverpath"));
        Assert.Equal("(missing)", (string)direct.Single(e => (string)e.Attribute("name") == "gone.png").Attribute("serverpath"));
        var all = Names(cq.CRXNodeShowDependents("j20", "/content/dam/j20/book.fm", true));
        Assert.Equal(new[] { "chap.fm", "fig1.png", "fig2.png", "gone.png" }, all.Order());

        // A DITA map's dependents come from the add-on's walk of its content, which lists the map first.
        string dir = TestEnv.Folder("j20-dita"), w = dir.Replace('/', '\\');
        File.WriteAllText(Path.Combine(dir, "map.ditamap"), "<map><topicref href=\"t1.dita\"/><topicref href=\"t2.dita\"/><topicref href=\"gone.dita\"/></map>");
        foreach (var t in new[] { "t1.dita", "t2.dita" }) File.WriteAllText(Path.Combine(dir, t), "<topic/>");
        File.WriteAllText(Path.Combine(dir, "m.xml"), $"<nodes><node>{w}\\map.ditamap</node><node>{w}\\t1.dita</node><node>{w}\\t2.dita</node></nodes>");
        cq.CRXUploadFile("j20", "/content/dam/j20", Path.Combine(dir, "m.xml"));
        var dita = Nodes(cq.CRXNodeShowDependents("j20", "/content/dam/j20/map.ditamap", true));
        Assert.Equal(new[] { "gone.dita", "t1.dita", "t2.dita" }, dita.Select(e => (string)e.Attribute("name")).Order());
        Assert.Equal("(missing)", (string)dita.Single(e => (string)e.Attribute("name") == "gone.dita").Attribute("serverpath"));
        cq.SetMissingFileMessage("");
    }

    // A dependents lookup that failed (the server could not be reached) is asked again, also while
    // lookups are kept (MultiLevelTTL in CQPreference.xml).
    [Fact]
    public void FailedDependentsLookupIsAskedAgain()
    {
        string pref = Path.Combine(TestEnv.AppData, "Adobe", "FrameMaker", "16", "CQPreference.xml");
        var saved = CQConnectorUtil.MultiLevelTTL;
        Directory.CreateDirectory(Path.GetDirectoryName(pref));
        File.WriteAllText(pref, "<p><MultiLevelTTL value=\"600000\"/></p>");
        try
        {
            using var server = new Server(new Dictionary<string, string> { { "admin", "admin" } }, null, false, SessionTests.FreePort()).Start();
            var cq = Login(server, "ttl");
            string dir = TestEnv.Folder("ttl-local"), w = dir.Replace('/', '\\');
            File.WriteAllText(Path.Combine(dir, "map.ditamap"), "<map><topicref href=\"t.dita\"/></map>");
            File.WriteAllText(Path.Combine(dir, "t.dita"), "<topic/>");
            File.WriteAllText(Path.Combine(dir, "m.xml"), $"<nodes><node>{w}\\map.ditamap</node><node>{w}\\t.dita</node></nodes>");
            cq.CRXUploadFile("ttl", "/content/dam", Path.Combine(dir, "m.xml"));
            server.Stop();
            Assert.False(cq.CRXNodeContainsFMDependents("ttl", "/content/dam/map.ditamap"));
            server.Start();
            Assert.True(cq.CRXNodeContainsFMDependents("ttl", "/content/dam/map.ditamap"));
        }
        finally
        {
            File.Delete(pref);
            CQConnectorUtil.MultiLevelTTL = saved;
        }
    }

    // The listing's dependents menu rests on reading the node's fmDependents: shown only for a
    // file locked by the current user that has dependents.
    [Fact]
    public void ListingShowsDependentsMenuOnlyForOwnLockedFileWithDependents()
    {
        using var server = TestEnv.StartServer(plain: true);
        var cq = Login(server, "menu");
        Upload(cq, "menu", "menu");
        Assert.True(cq.LockNode("menu", "/content/dam/menu/book.fm"));
        Assert.True(cq.LockNode("menu", "/content/dam/menu/img/fig1.png"));
        string Menu(string folder, string name) => (string)Nodes(cq.GetChildrenNode("menu", folder)).Single(e => (string)e.Attribute("name") == name).Attribute("showDownloadDepMenu");
        Assert.Equal("True", Menu("/content/dam/menu", "book.fm"));
        Assert.Equal("False", Menu("/content/dam/menu", "chap.fm"));
        Assert.Equal("False", Menu("/content/dam/menu/img", "fig1.png"));
    }
}
