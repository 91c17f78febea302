/*
 * Checks the connector's session life cycle against a local test server: password and single
 * sign-on login, failed logins, acting as the session's user, logout, the server probe, the dated
 * log files, and running through a forward HTTP proxy. The server's request log is the main
 * evidence, showing which requests arrived, in what form and with what status. Relay is a small
 * forward proxy that records the first line of each request and pipes bytes both ways. FreePort
 * gives a port with nothing listening for the failure cases. Settings that live beyond one test,
 * such as the proxy, logging and the preference file, are restored in finally blocks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.adobe.eacp.connectors.cqconnector;
using Xunit;

namespace CQConnector.Tests;

public class SessionTests
{
    /// <summary>
    /// jcr:createdBy shows which user the server ran a request as. It is null when the node is
    /// missing.
    /// </summary>
    static string CreatedBy(ContentServer.Server server, string path)
    {
        lock (server.Repository) return server.Repository.Find(path)?.Str("jcr:createdBy");
    }

    internal static int FreePort()
    {
        // Port 0 lets the system pick a free port. The listener is stopped at once, so the port is
        // expected to have nothing listening.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Fact]
    public void LogsInWithPasswordAndRefusesWrongOne()
    {
        using var server = TestEnv.StartServer();
        var cq = new CQConnectorInterface();
        string url = server.BaseUrl + "/crx/server", area = TestEnv.Folder("j1");
        Assert.True(cq.CreateCRXSession("j1", url, "admin", "admin", "crx.default", area, "1", "NO", false, false, false, false));
        // A wrong password makes the login return false.
        Assert.False(cq.CreateCRXSession("j1bad", url, "admin", "wrong", "crx.default", area, "1", "NO", false, false, false, false));
    }

    [Fact]
    public void SessionRunsAsItsUserUntilLogout()
    {
        using var server = TestEnv.StartServer();
        var cq = new CQConnectorInterface();
        string area = TestEnv.Folder("j1b");
        Assert.True(cq.CreateCRXSession("j1b", server.BaseUrl + "/crx/server", "other", "other", "crx.default", area, "1", "NO", false, false, false, false));
        // The preference lookup reaches the server with its filter as given.
        Assert.Contains("GET /bin/security/authorizables.json?filter=other 200", server.Log);
        Assert.Equal("/content/dam/j1b", cq.CRXAddFolder("j1b", "/content/dam", "j1b", false));
        // The folder was created as other, so the session runs as its own user rather than as
        // admin.
        Assert.Equal("other", CreatedBy(server, "/content/dam/j1b"));
        Assert.True(cq.CRXNodeRefresh("j1b", "/content/dam/j1b"));
        // Refreshing a node that does not exist returns false.
        Assert.False(cq.CRXNodeRefresh("j1b", "/content/dam/nothere"));
        Assert.True(cq.CRXSessionRefresh("j1b"));
        Assert.True(Directory.Exists(Path.Combine(area, "j1b")));
        // An empty view-only folder is created here so that the logout can be seen removing it.
        string viewOnly = Directory.CreateDirectory(Path.Combine(area, "j1b_viewOnly")).FullName;

        // Logout drops the client and the (empty) view-only folder.
        cq.CRXSessionLogout("j1b");
        // A logout that succeeds leaves no error message.
        Assert.Equal("", cq.GetErrorMessage());
        Assert.False(Directory.Exists(viewOnly));
        server.ClearLog();
        // After logout the session name no longer works, and the empty log shows no request
        // reached the server.
        Assert.False(cq.CRXNodeRefresh("j1b", "/content/dam/j1b"));
        Assert.Empty(server.Log);
    }

    // The session's preferences (where a plain server's lock tokens go) are its user's own, also when
    // another user's name contains the user's.
    [Fact]
    public void PreferencesAreTheUsersOwn()
    {
        // The server knows both another and other, and the name another contains other.
        using var server = new ContentServer.Server(new Dictionary<string, string> { { "another", "another" }, { "other", "other" } }, null, true).Start();
        var cq = new CQConnectorInterface();
        Assert.True(cq.CreateCRXSession("j1p", server.BaseUrl + "/crx/server", "other", "other", "crx.default", TestEnv.Folder("j1p"), "1", "NO", false, false, false, false));
        Assert.Equal("/content/dam/j1p", cq.CRXAddFolder("j1p", "/content/dam", "j1p", false));
        Assert.True(cq.LockNode("j1p", "/content/dam/j1p"));
        // The lock token is written to other's own preferences node under /home/users/o/other.
        Assert.Contains("POST /home/users/o/other/preferences 200", server.Log);
    }

    [Fact]
    public void LoginFailuresGiveFalse()
    {
        var cq = new CQConnectorInterface();
        string area = TestEnv.Folder("j1c");
        // Nothing listens: the probe fails and the session is dropped, with no message.
        Assert.False(cq.CreateCRXSession("j1c", "http://127.0.0.1:" + FreePort() + "/crx/server", "admin", "admin", "crx.default", area, "1", "NO", false, false, false, false));
        // A server text that is no URL: the Java exception's message is kept.
        Assert.False(cq.CreateCRXSession("j1c", "no url", "admin", "admin", "crx.default", area, "1", "NO", false, false, false, false));
        // The message kept from the failed login contains "no protocol".
        Assert.Contains("no protocol", cq.GetErrorMessage());
    }

    [Fact]
    public void SingleSignOnSendsTheTokenCookieAndReadsOauthFields()
    {
        // The server accepts the token tok-j2 and maps it to user other.
        using var server = TestEnv.StartServer(tokens: new Dictionary<string, string> { { "tok-j2", "other" } });
        var cq = new CQConnectorInterface();
        string url = server.BaseUrl + "/crx/server", area = TestEnv.Folder("j2");
        // Preferences are read from AppData/Adobe/FrameMaker/16/CQPreference.xml.
        string pref = Path.Combine(TestEnv.AppData, "Adobe", "FrameMaker", "16", "CQPreference.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(pref));
        // The lower-case label clientsecret still lands under ClientSecret, as the assertions
        // below check.
        File.WriteAllText(pref, "<CQPreference><OauthField label=\"ClientId\" values=\"cid\"/><OauthField label=\"clientsecret\" values=\"sec\"/>" +
            "<OauthField label=\"Scope\" values=\"openid\"/></CQPreference>");
        try
        {
            // The last flag turns on single sign-on. The token after code= is unknown to the
            // server, so the login returns false.
            Assert.False(cq.CreateCRXSession("j2bad", url, "admin", "jsonResult=code=nottoken", "crx.default", area, "1", "NO", false, false, false, true));
            // No user name: Basic "":token is refused, so every answer below was earned by the cookie.
            Assert.True(cq.CreateCRXSession("j2", url, null, "a=b;jsonResult=code=tok-j2", "crx.default", area, "1", "NO", false, false, false, true));
            Assert.Equal("/content/dam/j2", cq.CRXAddFolder("j2", "/content/dam", "j2", false));
            Assert.Equal("other", CreatedBy(server, "/content/dam/j2"));
            // The first logged request is left out of this check.
            Assert.DoesNotContain(server.Log.Skip(1), l => l.EndsWith(" 401"));
            var vars = CQConnectorInterface.OauthVariables;
            Assert.Equal("cid", vars.get(CQConnectorUtil.CQPrefOauthKeys.ClientId));
            Assert.Equal("sec", vars.get(CQConnectorUtil.CQPrefOauthKeys.ClientSecret));
            Assert.Equal("openid", vars.get(CQConnectorUtil.CQPrefOauthKeys.Scope));
        }
        finally
        {
            // Deleting the preference file keeps these OAuth fields away from other tests that
            // read the same folder.
            File.Delete(pref);
        }
    }

    /// A forward HTTP proxy: takes absolute-URI requests, forwards them unchanged, pipes the answer back.
    sealed class Relay : IDisposable
    {
        /// <summary>
        /// Port 0 gives the relay a free port, and Port reads it back once the listener has
        /// started.
        /// </summary>
        readonly TcpListener listener = new(IPAddress.Loopback, 0);
        /// <summary>
        /// Holds the first line of every request received, read by the test after the calls.
        /// </summary>
        public readonly ConcurrentQueue<string> Lines = new();
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public Relay()
        {
            listener.Start();
            // The accept loop serves each client on its own background thread. The SocketException
            // raised when the listener stops ends the loop.
            new Thread(() =>
            {
                try { while (true) { var c = listener.AcceptTcpClient(); new Thread(() => Serve(c)) { IsBackground = true }.Start(); } }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient c)
        {
            try
            {
                var s = c.GetStream();
                var head = new List<byte>();
                // Reads one byte at a time until the blank line that ends the headers, so no body
                // bytes are taken before forwarding.
                while (head.Count < 4 || Encoding.ASCII.GetString(head.GetRange(head.Count - 4, 4).ToArray()) != "\r\n\r\n")
                {
                    int b = s.ReadByte();
                    // A client that closes before finishing its headers is closed without
                    // forwarding.
                    if (b < 0) { c.Close(); return; }
                    head.Add((byte)b);
                }
                string first = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n")[0];
                Lines.Enqueue(first);
                // In proxy form the second token is an absolute URI, which gives the host and port
                // to connect to.
                var target = new Uri(first.Split(' ')[1]);
                var up = new TcpClient(target.Host, target.Port);
                var u = up.GetStream();
                // The headers go upstream unchanged, absolute URI included, which is what lets the
                // server's log show that a request came through the relay.
                u.Write(head.ToArray());
                // Upstream-to-client copying runs on its own thread and closes the client when it
                // ends. This thread copies client to upstream.
                new Thread(() => { try { u.CopyTo(s); } catch (Exception) { } c.Close(); }) { IsBackground = true }.Start();
                try { s.CopyTo(u); } catch (Exception) { }
                up.Close();
            }
            catch (Exception) { c.Close(); }
        }

        /// <summary>
        /// Stopping the listener makes the waiting accept throw and ends the accept loop.
        /// </summary>
        public void Dispose() => listener.Stop();
    }

    [Fact]
    public void WorksThroughAForwardProxy()
    {
        using var server = TestEnv.StartServer();
        using var relay = new Relay();
        var cq = new CQConnectorInterface();
        try
        {
            cq.SetupProxySettings("http", "127.0.0.1", relay.Port.ToString());
            Assert.True(cq.CreateCRXSession("j3", server.BaseUrl + "/crx/server", "admin", "admin", "crx.default", TestEnv.Folder("j3"), "1", "NO", false, false, false, false));
            Assert.Equal("/content/dam/j3", cq.CRXAddFolder("j3", "/content/dam", "j3", false));
        }
        finally
        {
            // Clears the proxy on MyHttpClient so later tests connect directly.
            MyHttpClient.SetProxyInfo("", "", "0");
        }
        Assert.NotEmpty(relay.Lines);
        // Every request that reached the relay was addressed to this test's server.
        Assert.All(relay.Lines, l => Assert.Contains(" " + server.BaseUrl + "/", l));
        // Every request the server saw came in proxy form (absolute URI), so none went around the relay.
        Assert.Contains("POST " + server.BaseUrl + "/content/dam/j3 201", server.Log);
        Assert.All(server.Log, l => Assert.StartsWith(server.BaseUrl + "/", l.Split(' ')[1]));
    }

    [Fact]
    public void TellsWhetherTheServerRuns()
    {
        // A plain server answers the probe.
        using var server = TestEnv.StartServer(plain: true);
        var cq = new CQConnectorInterface();
        Assert.True(cq.CheckIfServerIsRunning(server.BaseUrl + "/crx/server"));
        // The probe is a REPORT on /crx/server/. A 401 answer still counts as a running server.
        Assert.Contains("REPORT /crx/server/ 401", server.Log);
        Assert.False(cq.CheckIfServerIsRunning("http://127.0.0.1:" + FreePort() + "/crx/server"));
        // An unreachable port and text that is no URL both give false.
        Assert.False(cq.CheckIfServerIsRunning("no url"));
    }

    [Fact]
    public void WritesTheDatedLogUnderAppData()
    {
        using var server = TestEnv.StartServer();
        var cq = new CQConnectorInterface();
        string url = server.BaseUrl + "/crx/server", area = TestEnv.Folder("j27");
        // The host's installation provides the folder; the connector only writes into it.
        string dir = Directory.CreateDirectory(Path.Combine(TestEnv.AppData, "Adobe", "FrameMaker", "CQ")).FullName;
        // The daily log name is cqconnectorj_ plus the local date in yyyy-MM-dd form.
        string day = DateTime.Now.ToString("yyyy-MM-dd"), log = Path.Combine(dir, "cqconnectorj_" + day + ".log");
        // Returns only the text act appended to the log, measured from the file's length before
        // the call. A log that does not exist yet counts from zero.
        string Appended(Action act)
        {
            long from = File.Exists(log) ? new FileInfo(log).Length : 0;
            act();
            // FileShare.ReadWrite lets the file be read while it may still be open for writing.
            using var f = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            f.Seek(from, SeekOrigin.Begin);
            return new StreamReader(f).ReadToEnd();
        }
        try
        {
            cq.SetLogging(true);
            string on = Appended(() => Assert.True(cq.CreateCRXSession("j27a", url, "admin", "admin", "crx.default", area, "1", "NO", true, false, false, false)));
            Assert.Contains("{CreateSession} Login start = (", on);
            Assert.Contains("{CreateSession} : createCRXApplicationDir " + area + " j27a", on);
            cq.SetLogging(false);
            // With logging off, the Login lines are missing, but the createCRXApplicationDir line
            // is still written.
            string off = Appended(() => Assert.True(cq.CreateCRXSession("j27b", url, "admin", "admin", "crx.default", area, "1", "NO", true, false, false, false)));
            Assert.DoesNotContain("{CreateSession} Login", off);
            Assert.Contains("{CreateSession} : createCRXApplicationDir " + area + " j27b", off);
            // A main-server session writes its own log, named with the process id.
            cq.SetLogging(true);
            Assert.True(cq.CreateCRXSession("j27c", url, "admin", "admin", "crx.default", area, "77", "YES", false, false, false, false));
            // A session logged in with "77" and "YES" writes a separate log whose name ends in
            // _77.
            Assert.Contains("{CreateSession} : server " + server.BaseUrl, File.ReadAllText(Path.Combine(dir, "cqconnectorj_" + day + "_77.log")));
        }
        finally
        {
            // Logging is switched back on, and one more session is created with "1" and "NO", as
            // the first ones were.
            cq.SetLogging(true);
            Assert.True(cq.CreateCRXSession("j27d", url, "admin", "admin", "crx.default", area, "1", "NO", false, false, false, false));
        }
    }

    [Fact]
    public void CallsThatDoWhatTheirCodeSays()
    {
        using var server = TestEnv.StartServer();
        var cq = new CQConnectorInterface();
        Assert.True(cq.CreateCRXSession("j30", server.BaseUrl + "/crx/server", "admin", "admin", "crx.default", TestEnv.Folder("j30"), "1", "NO", false, false, false, false));
        // Clearing the log means any request sent by the calls below would show up in it.
        server.ClearLog();
        // A null session name makes the restore return false.
        Assert.False(cq.CQNodeRestoreVersion(null, "/content/dam", "1.0"));
        Assert.True(cq.CRXCopyNode("j30", "/content/dam", "/content/copy", false));
        Assert.True(cq.CRXCopyNode("j30", "/content/dam", "/content/moved", true));
        // CRXGetNode is static and returns null here even though /content/dam exists.
        Assert.Null(CQConnectorInterface.CRXGetNode("j30", "/content/dam"));
        CQConnectorTest.main(new string[0]);
        // Each call above is checked only for its result. The empty log shows that none of them
        // sent a request to the server.
        Assert.Empty(server.Log);
        Assert.Equal("", cq.GetErrorMessage());
    }
}
