// Test support: APPDATA and TEMP point at fresh folders before the connector's classes are first
// touched; each test starts the server stand-in on 127.0.0.1 at a free port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using ContentServer;

namespace CQConnector.Tests;

public static class TestEnv
{
    public static string Root, AppData, Temp;

    [ModuleInitializer]
    public static void Init()
    {
        Root = Path.Combine(Path.GetTempPath(), "cqtests-" + Guid.NewGuid().ToString("N"));
        AppData = Directory.CreateDirectory(Path.Combine(Root, "appdata")).FullName;
        Temp = Directory.CreateDirectory(Path.Combine(Root, "temp")).FullName;
        Environment.SetEnvironmentVariable("APPDATA", AppData);
        Environment.SetEnvironmentVariable("TEMP", Temp);
    }

    public static Server StartServer(bool plain = false, IDictionary<string, string> tokens = null) =>
        new Server(new Dictionary<string, string> { { "admin", "admin" }, { "other", "other" } }, tokens, plain).Start();

    /// A fresh folder for one test's user area and local files.
    public static string Folder(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
}
