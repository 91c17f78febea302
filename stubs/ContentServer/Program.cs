// Stand-in for the content repository server: console entry point.
// dotnet run --project stubs/ContentServer -- --port 4502 --user admin:admin [--user u2:p2] [--plain] [--token VALUE=user]
using System;
using System.Collections.Generic;
using System.Threading;

namespace ContentServer;

public static class Program
{
    public static int Main(string[] args)
    {
        var users = new Dictionary<string, string>();
        var tokens = new Dictionary<string, string>();
        int port = 4502;
        bool plain = false;
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i], v = i + 1 < args.Length ? args[i + 1] : null;
            int c = v?.IndexOf(a == "--token" ? '=' : ':') ?? -1;
            if (a == "--plain") { plain = true; continue; }
            if (a == "--port" && int.TryParse(v, out port)) { i++; continue; }
            if (a is "--user" or "--token" && c > 0)
            {
                (a == "--user" ? users : tokens)[v[..c]] = v[(c + 1)..];
                i++;
                continue;
            }
            Console.Error.WriteLine("usage: ContentServer --port N --user name:password [--user ...] [--plain] [--token VALUE=user]");
            return 2;
        }
        if (users.Count == 0 && tokens.Count == 0) users["admin"] = "admin";
        using var s = new Server(users, tokens, plain, port) { OnLog = Console.WriteLine };
        s.Start();
        Console.WriteLine($"ContentServer listening on {s.BaseUrl} ({(plain ? "plain, no add-on" : "with add-on")})");
        var done = new ManualResetEvent(false);
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
        done.WaitOne();
        return 0;
    }
}
