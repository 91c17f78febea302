/*
 * Checks how the connector reports failures and maps paths. Failed uploads go into a missing-file
 * alert, either overall or filed under a path, alongside an internal-error status and an error
 * message that the host's custom texts change. A second test checks how a session's name and area
 * decide its local folders and how local and server paths convert each way. Both tests start their
 * own server, log in once and then call the connector directly. ReportsFailuresOverallAndPerPath
 * depends on its order: the allowed-character rule is set before the uploads, then reset, and a
 * lock by a second user must exist before the last upload.
 */
using System.IO;
using com.adobe.eacp.connectors.cqconnector;
using Xunit;

namespace CQConnector.Tests;

public class ErrorsAndPathsTests
{
    /// Local files as the host names them in a manifest: Windows-style, with backslashes.
    static string Local(string dir, string name, bool create = true)
    {
        string path = Path.Combine(dir, name);
        // With create false only the path is returned, which gives a file missing from disk, or
        // keeps content written earlier.
        if (create) File.WriteAllText(path, name);
        return path.Replace('/', '\\');
    }

    /// <summary>
    /// Each manifest gets its own name, so several can sit in the same folder. The returned path is
    /// left with its slashes as they are.
    /// </summary>
    static string Manifest(string dir, string name, string body)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, "<files>" + body + "</files>");
        return path;
    }

    [Fact]
    public void ReportsFailuresOverallAndPerPath()
    {
        using var server = TestEnv.StartServer();
        var cq = new CQConnectorInterface();
        // Both sessions share one area. The files to upload live in their own folder.
        string url = server.BaseUrl + "/crx/server", area = TestEnv.Folder("j25"), dir = TestEnv.Folder("j25files");
        Assert.True(cq.CreateCRXSession("j25", url, "admin", "admin", "crx.default", area, "1", "NO", false, false, false, false));
        Assert.True(cq.CreateCRXSession("j25o", url, "other", "other", "crx.default", area, "1", "NO", false, false, false, false));
        // bad contains a space, which the SetAllowedChar rule below refuses. gone is never written
        // to disk.
        string a = Local(dir, "a.fm"), bad = Local(dir, "b c.fm"), gone = Local(dir, "gone.fm", false);
        // The map refers to t.dita and to gone.dita, and gone.dita is never uploaded.
        File.WriteAllText(Path.Combine(dir, "m.ditamap"), "<map><topicref href=\"t.dita\"/><topicref href=\"gone.dita\"/></map>");
        // The map is passed with create false, so the map content just written is kept.
        string map = Local(dir, "m.ditamap", false), topic = Local(dir, "t.dita");
        try
        {
            // Overall: a file not on disk and a name SetAllowedChar refuses.
            cq.SetAllowedChar(2, "_-");
            cq.SetNodeNameHasInvalidCharsMsg("bad name");
            // The upload returns the server path of the first file it placed.
            Assert.Equal("/content/dam/a.fm", cq.CRXUploadFile("j25", "/content/dam",
                Manifest(dir, "up.xml", $"<node>{a}</node><node>{bad}</node><node>{gone}</node><node>{map}</node><node>{topic}</node>")));
            // Each alert entry ends with a newline. A missing file appears under its local path,
            // and a refused name appears under its server path with the host's message appended.
            Assert.Contains(gone + "\n", cq.GetMissingFileAlert());
            Assert.Contains("/content/dam/b c.fm (bad name)\n", cq.GetMissingFileAlert());
            Assert.False(cq.IsMissingFileListEmpty());
            Assert.False(cq.GetNodeInternalErrorStatus());
            // The overall alert holds everything, and nothing is filed under a's own path.
            Assert.Equal("", cq.GetMissingFileAlert(a));

            // Per path: a folder upload files its failures under its first file.
            Assert.Equal("/content/dam/j25f", cq.CRXAddFolder("j25", "/content/dam", "j25f", false));
            // The target attribute on the first node gives the folder on the server. Every failure
            // of this upload is then filed under that first file, a.
            cq.CRXUploadFolder("j25", Manifest(dir, "fold.xml", $"<node target=\"/content/dam/j25f\">{a}</node><node>{bad}</node><node>{gone}</node>"));
            Assert.Equal("", cq.GetMissingFileAlert());
            // After the folder upload the overall alert is empty and the overall status reads
            // true, while a's own status reads false.
            Assert.True(cq.GetNodeInternalErrorStatus());
            Assert.Contains(gone + "\n", cq.GetMissingFileAlert(a));
            Assert.Contains("/content/dam/j25f/b c.fm (bad name)\n", cq.GetMissingFileAlert(a));
            Assert.False(cq.IsMissingFileListEmpty(a));
            Assert.False(cq.GetNodeInternalErrorStatus(a));
            // A path with no entries has an empty list and a true status.
            Assert.True(cq.IsMissingFileListEmpty(topic));
            Assert.True(cq.GetNodeInternalErrorStatus(topic));
            Assert.Equal("", cq.GetErrorMessage(a));
        }
        finally
        {
            // Resets the allowed-character rule even when an assertion fails, so the later uploads
            // here are not refused for their names.
            cq.SetAllowedChar(1, "");
        }

        // A file checked out by another user is reported with the host's message.
        Assert.True(cq.LockNode("j25o", "/content/dam/a.fm"));
        cq.SetNodeIsLockedMsg(" (locked by someone else)");
        cq.CRXUploadFile("j25", "/content/dam", Manifest(dir, "again.xml", $"<node>{a}</node>"));
        // The alert is exactly the server path followed by the message set just above.
        Assert.Equal("/content/dam/a.fm (locked by someone else)\n", cq.GetMissingFileAlert());

        // A dependent that is not on the server is named with the host's message.
        cq.SetMissingFileMessage("(not on server)");
        // The call returns the path of a report file, read here as text.
        string report = File.ReadAllText(cq.CRXNodeShowDependents("j25", "/content/dam/m.ditamap", true));
        // A dependent missing on the server gets the host's message in place of its server path.
        Assert.Contains("<node name=\"gone.dita\" serverpath=\"(not on server)\"", report);
        Assert.Contains("<node name=\"t.dita\" serverpath=\"/content/dam/t.dita\"", report);

        // A check-out fills the new-node set; a missing node sets the error message.
        cq.CRXNodeCheckout("j25", "/content/dam/t.dita", false, false);
        // The new-node set is static on the connector class and holds the node just checked out.
        Assert.Equal(new[] { "/content/dam/t.dita" }, CQConnectorInterface.GetNewNodeSetAsStringList());
        Assert.Null(cq.GetChildrenNode("j25", "/content/nothere"));
        // A node that does not exist gives null and leaves a non-empty error message.
        Assert.NotEqual("", cq.GetErrorMessage());
    }

    [Fact]
    public void GivesLocalPathsUnderTheSessionArea()
    {
        using var server = TestEnv.StartServer();
        var cq = new CQConnectorInterface();
        string area = TestEnv.Folder("j26");
        Assert.True(cq.CreateCRXSession("J26", server.BaseUrl + "/crx/server", "admin", "admin", "crx.default", area, "1", "NO", false, false, false, false));
        // With no session name, the application data folder is a fixed path under the app data
        // folder.
        Assert.Equal(TestEnv.AppData + "\\Adobe\\FrameMaker\\CQ", cq.GetCQApplicationDataDir());
        // The session's folder is named by the lower-cased session name.
        string work = area + "/j26", win = work.Replace('/', '\\');
        // "J26" maps to the folder j26 under the area, and that folder exists after login.
        Assert.Equal(work, cq.GetCQApplicationDataDir("J26"));
        Assert.True(Directory.Exists(work));
        Assert.Equal(win + "\\content\\dam\\a.fm", cq.CQNodeGetLocalFilePath("J26", "/content/dam/a.fm"));
        Assert.Equal(win + "\\content\\dam\\a.fm", cq.CQNodeGetCheckedOutFilePath("J26", "/content/dam/a.fm"));
        // View-only copies go to a sibling folder named with _viewOnly added to the session
        // folder.
        Assert.Equal(win + "_viewOnly\\content\\dam\\a.fm", cq.CQNodeGetLocalFilePathViewOnly("J26", "/content/dam/a.fm"));
        Assert.Equal("/content/dam/a.fm", cq.CQNodeGetServerPathFromLocalPath("J26", cq.CQNodeGetLocalFilePath("J26", "/content/dam/a.fm")));
        // The server path is found from local paths with either backslashes or forward slashes.
        Assert.Equal("/content/dam/a.fm", cq.CQNodeGetServerPathFromLocalPath("J26", work + "/content/dam/a.fm"));
        // A path outside the session's folder comes back with only its separators turned.
        Assert.Equal("/elsewhere/a.fm", cq.CQNodeGetServerPathFromLocalPath("J26", "\\elsewhere\\a.fm"));
        // For a node that exists, the local path comes back in backslash form. For a missing node
        // the result is null.
        Assert.Equal(win + "\\content\\dam", cq.CMSNodeCheckinGetNode("J26", "/content/dam"));
        Assert.Null(cq.CMSNodeCheckinGetNode("J26", "/content/dam/none.fm"));
        // The server URL is the base URL, without the /crx/server part given at login.
        Assert.Equal(server.BaseUrl, cq.CQGetServerURL("J26"));
    }
}
