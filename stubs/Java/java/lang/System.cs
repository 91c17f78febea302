// Stand-in for java.lang.System and Thread (Java class library), over System.Environment, System.Console and System.Threading
using G = System.Collections.Generic;

namespace java.lang
{
    public sealed class System
    {
        System() { }
        static readonly G.Dictionary<string, string> props = new();
        public static readonly java.io.PrintStream @out = new(() => global::System.Console.Out);
        public static readonly java.io.PrintStream err = new(() => global::System.Console.Error);

        public static long currentTimeMillis() => global::System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public static long nanoTime() => global::System.Diagnostics.Stopwatch.GetTimestamp() * 1_000_000_000L / global::System.Diagnostics.Stopwatch.Frequency;
        public static string getenv(string name) => global::System.Environment.GetEnvironmentVariable(name ?? throw new NullPointerException());

        public static string getProperty(string key)
        {
            // Only these five keys have defaults; others such as os.name or java.version give null
            // unless set, unlike Java, which defines them at startup, and a null key throws
            // ArgumentNullException instead of Java's NullPointerException.
            lock (props) return props.TryGetValue(key, out var v) ? v : key switch
            {
                "line.separator" => global::System.Environment.NewLine,
                "file.separator" => java.io.File.separator,
                "path.separator" => java.io.File.pathSeparator,
                "user.dir" => global::System.IO.Directory.GetCurrentDirectory(),
                "java.io.tmpdir" => global::System.IO.Path.GetTempPath(),
                _ => null
            };
        }

        public static string setProperty(string key, string value)
        {
            if (key == null || value == null) throw new NullPointerException();
            lock (props)
            {
                string old = getProperty(key);
                props[key] = value;
                return old;
            }
        }
    }

    public class Thread : Object
    {
        [global::System.ThreadStatic] static Thread current;
        readonly global::System.Threading.Thread thread;
        Thread(global::System.Threading.Thread t) { thread = t; }

        public static Thread currentThread() => current ??= new Thread(global::System.Threading.Thread.CurrentThread);
        public long getId() => thread.ManagedThreadId;
        public string getName() => thread.Name ?? "Thread-" + thread.ManagedThreadId;

        public static void sleep(long millis)
        {
            if (millis < 0) throw new IllegalArgumentException("timeout value is negative");
            try { global::System.Threading.Thread.Sleep(global::System.TimeSpan.FromMilliseconds(millis)); }
            catch (global::System.Threading.ThreadInterruptedException) { throw new InterruptedException("sleep interrupted"); }
        }
    }
}
