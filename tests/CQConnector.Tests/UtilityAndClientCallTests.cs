// J28 (the utility classes) and J29 (MyHttpClient's public calls the interface does not reach).
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using com.adobe.eacp.connectors.cqconnector;
using Xunit;

namespace CQConnector.Tests;

/// <summary>
/// Checks the connector's standalone helpers directly, outside any transfer: URI and path
/// utilities, a set backed by a map's keys, the static URI cache, and MyHttpClient calls plus its
/// string and OAuth helpers. MyHttpClient calls are addressed by session name, so the tests that
/// use them log in first. The cache test writes CQPreference.xml under the APPDATA folder that
/// TestEnv sets, because capacity and TTLs are read at login. It then restores the static
/// CQConnectorUtil settings in finally, since they are shared by every test in the process.
/// </summary>
public class UtilityAndClientCallTests
{
    [Fact]
    public void J28_UriUtilitiesGiveWhatTheirNamesPromise()
    {
        // The climb starts from the base's parent folder. Base /a/b/c gives folder /a/b and target
        // /a/x/y shares /a, so the result is one "../" followed by x/y.
        Assert.Equal("../x/y", URIParserUtil.relativize("http://h/a/b/c", "http://h/a/x/y"));
        Assert.Equal("bd", URIParserUtil.relativize(new java.net.URI("//h/a/bc"), new java.net.URI("//h/a/bd")));
        // A target with no scheme or host, unlike the base, gives null.
        Assert.Null(URIParserUtil.relativize("http://h/a", "a"));
        // Escaping uses lowercase hex, and é becomes its two UTF-8 bytes.
        Assert.Equal("a%20b%3c%c3%a9", URIParserUtil.escapeChars("a b<é"));
        // Segments that are already escaped stay escaped and are not escaped again.
        Assert.Equal("x%20y", URIParserUtil.relativize("http://h/a%20b/c", "http://h/a%20b/x%20y"));
        // A character outside the basic plane comes out as its four UTF-8 bytes.
        Assert.Equal("a%f0%9f%98%80", URIParserUtil.escapeChars("a\U0001F600"));
        string dir = TestEnv.Folder("j28urls");
        // The empty entry between the two separators is dropped. The existing folder gets a
        // trailing slash, while f.txt, which is not on disk, gets none.
        var urls = URIParserUtil.pathToURLs(dir + Path.PathSeparator + Path.PathSeparator + Path.Combine(dir, "f.txt"));
        Assert.Equal(new[] { "file:" + dir + "/", "file:" + dir + "/f.txt" }, urls.Select(u => u.toString()));
        File.WriteAllText(Path.Combine(dir, "w.txt"), "a longer text");
        // Writing a shorter string replaces the whole file, so no tail of the longer old text is
        // left.
        CQConnectorUtil.WriteStringToFile(Path.Combine(dir, "w.txt"), "short");
        Assert.Equal("short", File.ReadAllText(Path.Combine(dir, "w.txt")));
        // Unlike escapeChars, urlEncode gives "+" for a space and uppercase hex.
        Assert.Equal("a+b%26c%3D%C3%A9", URIUtils.urlEncode("a b&c=é"));
        // Keys are matched without case, so A=1 is replaced by a=2. A key without "=" gets an
        // empty value, and only the first "=" splits a pair, which gives x=p=q.
        Assert.Equal("{a=2, b=, x=p=q}", URIUtils.parseQueryString("A=1&b&x=p=q&a=2").ToString());
        // Drops the last path segment.
        Assert.Equal("a/b", URIUtils.getStem("a/b/c.txt"));
        Assert.Equal("hello é", URIUtils.DecodeBase64EncodedString("aGVsbG8gw6k="));
    }

    // A file base climbs one level less than a folder base; a base that is not on disk is a folder
    // only when it ends in the separator; no common first segment gives null.
    [Theory]
    [InlineData(@"C:\w\a\d\e.txt", @"C:\w\a\b\c.txt", "\\", @"..\d\e.txt")]
    [InlineData(@"C:\w\a\d\e.txt", @"C:\w\a\b\", "\\", @"..\d\e.txt")]
    [InlineData(@"C:\w\a\b\d\e.txt", @"c:\W\A\b", "\\", @"\d\e.txt")]
    [InlineData("C:/w/x.txt", "C:/w/a/b/", "/", "../../x.txt")]
    [InlineData(@"D:\x\y.txt", @"C:\w\a", "\\", null)]
    [InlineData(@"C:\w\a\y.txt", @"C:\w\a", ":", null)]
    public void RelativePathFromFileOrFolderBase(string target, string basePath, string separator, string expected)
    {
        // The third row shows that drive and folder case are ignored when segments are compared.
        Assert.Equal(expected, CQConnectorUtil.getRelativePath(target, basePath, separator));
    }

    [Fact]
    public void RelativePathUsesTheDiskToTellAFolderBase()
    {
        // sub exists on disk without a trailing separator, so it counts as a folder and the climb
        // is two levels, a/b up to dir. The file base c.txt climbs from b as well, so both give
        // the same result.
        string dir = TestEnv.Folder("j28rel"), sub = Directory.CreateDirectory(Path.Combine(dir, "a", "b")).FullName;
        File.WriteAllText(Path.Combine(sub, "c.txt"), "x");
        Assert.Equal("../../x.txt", CQConnectorUtil.getRelativePath(dir + "/x.txt", sub, "/"));
        Assert.Equal("../../x.txt", CQConnectorUtil.getRelativePath(dir + "/x.txt", sub + "/c.txt", "/"));
    }

    [Fact]
    public void RelativizeWithEmptyBaseGivesTheTarget()
    {
        // An empty base returns the target unchanged.
        Assert.Equal("x/y", URIParserUtil.relativize("", "x/y"));
        // Base a/b/c/d climbs from a/b/c, up two levels to a, and then goes down into b.
        Assert.Equal("../../b", URIParserUtil.relativize("a/b/c/d", "a/b"));
    }

    [Fact]
    public void MapBackedSetIsTheKeysOfItsMap()
    {
        var map = new java.util.HashMap();
        map.put("old", java.lang.Boolean.TRUE);
        // The list items are added as keys next to the existing "old", so the size is 3.
        var set = new MapBackedSet(map, java.util.Arrays.asList(new object[] { "a", "b" }));
        Assert.Equal(3, set.size());
        // Adding a key that is already present returns false. Removing goes through to the backing
        // map, so a second remove returns false.
        Assert.False(set.add("a"));
        Assert.True(set.remove("old"));
        Assert.False(set.remove("old"));
        Assert.False(map.containsKey("old"));
        Assert.True(set.contains("b"));
    }

    // Capacity and TTLs come from CQPreference.xml at login; the single-level TTL applies while
    // ResolveOneLevelDepOn is set, the multi-level one otherwise.
    [Fact]
    public void CacheHitsExpiresByTtlAndEvictsTheEldest()
    {
        string pref = Path.Combine(TestEnv.AppData, "Adobe", "FrameMaker", "16", "CQPreference.xml");
        // Saves the shared static settings so the finally block can put them back.
        var saved = (CQConnectorUtil.MaxCacheCapacity, CQConnectorUtil.SingleLevelTTL, CQConnectorUtil.MultiLevelTTL, CQConnectorUtil.ResolveOneLevelDepOn);
        Directory.CreateDirectory(Path.GetDirectoryName(pref));
        // Capacity is 2 entries. The single-level TTL of 600000 cannot expire during the test,
        // while the multi-level TTL of 50 is passed well within the 150 ms sleep.
        File.WriteAllText(pref, "<p><MaxCapacityOfUriCache value=\"2\"/><SingleLevelTTL value=\"600000\"/><MultiLevelTTL value=\"50\"/></p>");
        try
        {
            using var server = TestEnv.StartServer();
            var cq = new CQConnectorInterface();
            // The tenth argument is true, so the single-level TTL applies at first.
            Assert.True(cq.CreateCRXSession("j28c", server.BaseUrl + "/crx/server", "admin", "admin", "crx.default", TestEnv.Folder("j28c"), "1", "NO", false, true, false, false));
            // The cache is static and shared by all sessions, so it is emptied before counting
            // hits.
            CQConnectorInterface.inmemCache.clearCache();
            // The first add of a key is a miss: it returns null and records the entry.
            Assert.Null(CQConnectorInterface.addToCache("/a", "u"));
            Assert.Null(CQConnectorInterface.addToCache("/b", "u"));
            // Stores a response for /a. The next add of /a then returns the entry, whose key field
            // holds the stored true.
            CQConnectorInterface.updateWithResponse("/a", "u", true, null);
            Assert.True(CQConnectorInterface.addToCache("/a", "u").key);
            Assert.Null(CQConnectorInterface.addToCache("/c", "u")); // full: /a, the eldest, goes
            // Eviction follows insertion order: /a went first even though it had just been hit,
            // and /b survives. Re-adding /a on the next line evicts /b in turn.
            Assert.NotNull(CQConnectorInterface.addToCache("/b", "u"));
            Assert.Null(CQConnectorInterface.addToCache("/a", "u"));
            // Switching resolution off makes the multi-level TTL apply, so /a expires after the
            // sleep.
            cq.setResolveLevelOneDep(false);
            Thread.Sleep(150);
            Assert.Null(CQConnectorInterface.addToCache("/a", "u")); // expired after 50 ms
            Assert.NotNull(CQConnectorInterface.addToCache("/a", "u"));
        }
        finally
        {
            // Removing the file and restoring the statics keeps later logins from using this
            // test's capacity and TTLs.
            File.Delete(pref);
            (CQConnectorUtil.MaxCacheCapacity, CQConnectorUtil.SingleLevelTTL, CQConnectorUtil.MultiLevelTTL, CQConnectorUtil.ResolveOneLevelDepOn) = saved;
        }
    }

    [Fact]
    public void J29_ClientCallsReachTheServer()
    {
        using var server = TestEnv.StartServer();
        var cq = new CQConnectorInterface();
        // MyHttpClient's static calls find the session by name, so it must exist first.
        Assert.True(cq.CreateCRXSession("j29", server.BaseUrl + "/crx/server", "admin", "admin", "crx.default", TestEnv.Folder("j29"), "1", "NO", false, false, false, false));
        Assert.True(MyHttpClient.CreateFolder("j29", "/content/dam", "j29", true));
        string json = Path.Combine(TestEnv.Folder("j29files"), "m.json");
        File.WriteAllText(json, "{\"dc:title\":\"T\"}");
        // Clearing the log makes the expected list below exactly the five requests of these calls.
        server.ClearLog();
        // The request path escapes "+" as %2b, a space as %20 and é as uppercase UTF-8 hex, while
        // the repository node keeps the literal name. The JSON is stored as the original
        // rendition's data.
        Assert.True(MyHttpClient.PutMetadataInfo("j29", "/content/dam/j29/a+b é.json", json));
        // The label value 1.0 ends up as property rel on the folder, as checked below. The call
        // with a single label also succeeds with one POST.
        Assert.True(MyHttpClient.SetNodeVersionLabels("j29", "/content/dam/j29", "1.0", "./rel"));
        Assert.True(MyHttpClient.SetNodeVersionLabels("j29", "/content/dam/j29", "x"));
        Assert.True(MyHttpClient.SetFMDependencyProperty("j29", "/content/dam/j29", new[] { "a.dita", "b/c.dita" }));
        // Reads the installed version from the package manager's list.
        Assert.Equal("1.0.0", MyHttpClient.GetCustomPackageInstalledVersion("j29"));
        Assert.Equal(new[] { "PUT /content/dam/j29/a%2bb%20%C3%A9.json 201", "POST /content/dam/j29 200", "POST /content/dam/j29 200",
            "POST /content/dam/j29 200", "GET /crx/packmgr/service.jsp?cmd=ls 200" }, server.Log);
        lock (server.Repository)
        {
            var folder = server.Repository.Find("/content/dam/j29");
            Assert.Equal("1.0", folder.Str("rel"));
            Assert.Equal(new object[] { "a.dita", "b/c.dita" }, folder.Get("fmDependents"));
            var data = (byte[])server.Repository.Find("/content/dam/j29/a+b é.json/jcr:content/renditions/original/jcr:content").Get("jcr:data");
            Assert.Equal("{\"dc:title\":\"T\"}", Encoding.UTF8.GetString(data));
        }
    }

    [Fact]
    public void J29_FailuresGiveFalseOrNull()
    {
        using var server = TestEnv.StartServer(plain: true);
        var cq = new CQConnectorInterface();
        Assert.True(cq.CreateCRXSession("j29p", server.BaseUrl + "/crx/server", "admin", "admin", "crx.default", TestEnv.Folder("j29p"), "1", "NO", false, false, false, false));
        // The plain server has no such package, so the result is null.
        Assert.Null(MyHttpClient.GetCustomPackageInstalledVersion("j29p"));
        // A missing local file gives false. The next case has the file but a missing server
        // folder, which also gives false.
        Assert.False(MyHttpClient.PutMetadataInfo("j29p", "/content/dam/none/m.json", Path.Combine(TestEnv.Root, "m.json")));
        File.WriteAllText(Path.Combine(TestEnv.Root, "m29.json"), "{}");
        Assert.False(MyHttpClient.PutMetadataInfo("j29p", "/content/dam/none/m.json", Path.Combine(TestEnv.Root, "m29.json")));
        // An unknown session gives false rather than throwing.
        Assert.False(MyHttpClient.SetNodeVersionLabels("nosuchsession", "/content/dam", "1.0", "l"));
        // Only a package in group com.adobe.fmdita counts. Any other group gives null even when it
        // has a version.
        Assert.Null(CQXmlParser.GetVersionFromCQPackageList("<crx><package><group>other</group><version>9</version></package></crx>"));
        Assert.Equal("4.2", CQXmlParser.GetVersionFromCQPackageList("<r><package><group>x</group><version>9</version></package><package><group>com.adobe.fmdita</group><version>4.2</version></package></r>"));
    }

    [Fact]
    public void J29_StringAndOauthHelpers()
    {
        // Only a complete, well-formed JSON value counts. A bare word, a cut-off object and an
        // empty string all give false.
        Assert.True(MyHttpClient.isJson("{\"a\":[1]}"));
        Assert.False(MyHttpClient.isJson("word"));
        Assert.False(MyHttpClient.isJson("{\"a\":"));
        Assert.False(MyHttpClient.isJson(""));
        // The prefix is removed only when it is at the start, and the suffix only once, so
        // a.json.json keeps one .json.
        Assert.Equal("/dam/x", MyHttpClient.removePrefix("/content/dam/x", "/content"));
        Assert.Equal("/content/x", MyHttpClient.removePrefix("/content/x", "/dam"));
        Assert.Equal("a.json", MyHttpClient.removeSuffix("a.json.json", ".json"));
        // Empty input gives null. Pairs are split at ";", and only the exact key login-token gives
        // the token, so token=xyz yields an empty token.
        Assert.Null(MyHttpClient.parseTokenForOauth(""));
        Assert.Equal("", MyHttpClient.parseTokenForOauth("token=xyz").token);
        Assert.Equal("xyz", MyHttpClient.parseTokenForOauth("a=1;b=;login-token=xyz;c=2").token);
        var cp = new CustomPair { protocol = "https", host = "h", port = "443" };
        // Port 443 is left out for https and any other port is kept. For ftp the port 8443 is left
        // out as well.
        Assert.Equal("https://h", MyHttpClient.createURLOauth(cp));
        cp.port = "8443";
        Assert.Equal("https://h:8443", MyHttpClient.createURLOauth(cp));
        cp.protocol = "ftp";
        Assert.Equal("ftp://h", MyHttpClient.createURLOauth(cp));
    }
}
