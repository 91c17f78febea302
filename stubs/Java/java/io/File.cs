// Stand-in for java.io.File (Java class library), over System.IO; '\' and '/' are both separators, kept as '/'
using SIO = System.IO;
using G = System.Collections.Generic;

namespace java.io
{
    public class File : java.lang.Object
    {
        /// <summary>
        /// The separator is always '/' here and a '\' in a path is turned into '/', while Java uses
        /// the platform separator, which is '\' on Windows.
        /// </summary>
        public static readonly string separator = "/", pathSeparator = SIO.Path.PathSeparator.ToString();
        public static readonly char separatorChar = '/', pathSeparatorChar = SIO.Path.PathSeparator;
        static readonly G.List<string> onExit = new();
        readonly string path;

        public File(string pathname) { path = normalize(pathname ?? throw new java.lang.NullPointerException()); }
        public File(string parent, string child) : this(parent == null ? child : parent.Length == 0 ? "/" + child : parent + "/" + (child ?? throw new java.lang.NullPointerException())) { }
        public File(File parent, string child) : this(parent?.path, child) { }

        public File(java.net.URI uri)
        {
            if (!uri.isAbsolute()) throw new java.lang.IllegalArgumentException("URI is not absolute");
            if (uri.isOpaque()) throw new java.lang.IllegalArgumentException("URI is not hierarchical");
            if (!"file".Equals(uri.getScheme(), System.StringComparison.OrdinalIgnoreCase)) throw new java.lang.IllegalArgumentException("URI scheme is not \"file\"");
            if (uri.getRawAuthority() != null) throw new java.lang.IllegalArgumentException("URI has an authority component");
            if (uri.getRawFragment() != null) throw new java.lang.IllegalArgumentException("URI has a fragment component");
            if (uri.getRawQuery() != null) throw new java.lang.IllegalArgumentException("URI has a query component");
            string p = uri.getPath();
            if (p.Length == 0) throw new java.lang.IllegalArgumentException("URI path component is empty");
            path = normalize(p);
        }

        static string normalize(string p)
        {
            var sb = new System.Text.StringBuilder(p.Length);
            foreach (char c0 in p)
            {
                char c = c0 == '\\' ? '/' : c0;
                if (c == '/' && sb.Length > 0 && sb[^1] == '/') continue;
                sb.Append(c);
            }
            if (sb.Length > 1 && sb[^1] == '/') sb.Length--;
            return sb.ToString();
        }

        internal static SIO.FileStream openStream(string name, SIO.FileMode mode, SIO.FileAccess access)
        {
            string p = new File(name).getAbsolutePath();
            try
            {
                if (SIO.Directory.Exists(p)) throw new FileNotFoundException(name + " (Is a directory)");
                return new SIO.FileStream(p, mode, access, SIO.FileShare.ReadWrite | SIO.FileShare.Delete);
            }
            catch (System.Exception e) when (e is SIO.FileNotFoundException or SIO.DirectoryNotFoundException)
            {
                throw new FileNotFoundException(name + " (No such file or directory)");
            }
            catch (System.UnauthorizedAccessException)
            {
                throw new FileNotFoundException(name + " (Permission denied)");
            }
            catch (SIO.IOException e)
            {
                throw new FileNotFoundException(name + " (" + e.Message + ")");
            }
        }

        string full => getAbsolutePath();
        public virtual string getPath() => path;
        public virtual string getName() => path.Substring(path.LastIndexOf('/') + 1);
        public virtual string getParent()
        {
            int i = path.LastIndexOf('/');
            return i < 0 ? null : i == 0 ? (path.Length > 1 ? "/" : null) : path.Substring(0, i);
        }
        public virtual File getParentFile() { string p = getParent(); return p == null ? null : new File(p); }
        /// <summary>
        /// Only a leading '/' counts as absolute, so a Windows path such as C:/tmp is resolved
        /// against the current directory here, unlike Java on Windows.
        /// </summary>
        public virtual bool isAbsolute() => path.StartsWith('/');
        public virtual string getAbsolutePath() => isAbsolute() ? path : normalize(SIO.Directory.GetCurrentDirectory() + "/" + path);
        public virtual File getAbsoluteFile() => new File(getAbsolutePath());
        public virtual string getCanonicalPath()
        {
            // Path.GetFullPath only removes '.' and '..' and does not resolve symbolic links,
            // which Java's getCanonicalPath does.
            try { return normalize(SIO.Path.GetFullPath(full)); }
            catch (System.Exception e) when (e is not java.lang.Throwable) { throw new IOException(e.Message, e); }
        }
        public virtual File getCanonicalFile() => new File(getCanonicalPath());
        public virtual bool exists() => SIO.File.Exists(full) || SIO.Directory.Exists(full);
        public virtual bool isFile() => SIO.File.Exists(full);
        public virtual bool isDirectory() => SIO.Directory.Exists(full);
        /// <summary>
        /// Only the ReadOnly attribute is checked here, while Java checks whether the process may
        /// actually write the file.
        /// </summary>
        public virtual bool canWrite() => exists() && (SIO.File.GetAttributes(full) & SIO.FileAttributes.ReadOnly) == 0;
        public virtual long length() => isFile() ? new SIO.FileInfo(full).Length : 0L;
        public virtual long lastModified() => exists() ? new System.DateTimeOffset(SIO.File.GetLastWriteTimeUtc(full)).ToUnixTimeMilliseconds() : 0L;

        public virtual bool createNewFile()
        {
            try { using (new SIO.FileStream(full, SIO.FileMode.CreateNew, SIO.FileAccess.Write)) { } return true; }
            catch (SIO.DirectoryNotFoundException) { throw new IOException("No such file or directory"); }
            catch (SIO.IOException) when (exists()) { return false; }
            catch (System.Exception e) when (e is SIO.IOException or System.UnauthorizedAccessException) { throw new IOException(e.Message, e); }
        }

        static bool attempt(System.Action a)
        {
            try { a(); return true; }
            catch (System.Exception e) when (e is SIO.IOException or System.UnauthorizedAccessException or System.ArgumentException) { return false; }
        }

        public virtual bool delete() => isDirectory() ? attempt(() => SIO.Directory.Delete(full, false)) : isFile() && attempt(() => SIO.File.Delete(full));

        public virtual void deleteOnExit()
        {
            lock (onExit)
            {
                if (onExit.Count == 0)
                    System.AppDomain.CurrentDomain.ProcessExit += (s, e) => { lock (onExit) for (int i = onExit.Count - 1; i >= 0; i--) new File(onExit[i]).delete(); };
                onExit.Add(full);
            }
        }

        public virtual bool mkdir() => !exists() && getParentFile()?.getAbsoluteFile().isDirectory() != false && attempt(() => SIO.Directory.CreateDirectory(full));
        public virtual bool mkdirs() => !exists() && attempt(() => SIO.Directory.CreateDirectory(full));

        public virtual bool renameTo(File dest)
        {
            if (dest == null) throw new java.lang.NullPointerException();
            string to = dest.getAbsolutePath();
            if (to == full) return exists();
            return isDirectory() ? attempt(() => SIO.Directory.Move(full, to)) : isFile() && attempt(() => SIO.File.Move(full, to, true));
        }

        bool setAttr(bool readOnly) => exists() && attempt(() =>
        {
            var a = SIO.File.GetAttributes(full);
            SIO.File.SetAttributes(full, readOnly ? a | SIO.FileAttributes.ReadOnly : a & ~SIO.FileAttributes.ReadOnly);
        });
        public virtual bool setReadOnly() => setAttr(true);
        public virtual bool setWritable(bool writable) => setAttr(!writable);

        public virtual string[] list()
        {
            if (!isDirectory()) return null;
            try
            {
                var l = new G.List<string>();
                foreach (var e in SIO.Directory.EnumerateFileSystemEntries(full)) l.Add(SIO.Path.GetFileName(e));
                return l.ToArray();
            }
            catch (System.Exception e) when (e is SIO.IOException or System.UnauthorizedAccessException) { return null; }
        }

        public virtual File[] listFiles()
        {
            var names = list();
            if (names == null) return null;
            var r = new File[names.Length];
            for (int i = 0; i < r.Length; i++) r[i] = new File(this, names[i]);
            return r;
        }

        public virtual java.net.URI toURI()
        {
            string p = getAbsolutePath();
            if (!p.EndsWith('/') && isDirectory()) p += "/";
            return new java.net.URI("file", null, p, null);
        }

        /// <summary>
        /// Paths compare case-sensitively on every platform here, matching Java on Unix; Java on
        /// Windows ignores case in equals and hashCode.
        /// </summary>
        public override bool equals(object o) => o is File f && f.path == path;
        public override int hashCode() => java.lang.String.instancehelper_hashCode(path) ^ 1234321;
        public override string toString() => path;
    }
}
