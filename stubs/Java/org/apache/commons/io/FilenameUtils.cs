// Stand-in for org.apache.commons.io.FilenameUtils, FileUtils, IOUtils (Apache Commons IO), over java.io and System.IO
using System.Text;

namespace org.apache.commons.io
{
    public class FilenameUtils : java.lang.Object
    {
        static readonly char SYSTEM_SEPARATOR = System.IO.Path.DirectorySeparatorChar;
        static bool isSep(char c) => c == '/' || c == '\\';

        /// <summary>
        /// A colon after the last separator goes through here on every platform; Commons IO on
        /// Windows rejects such a name with IllegalArgumentException.
        /// </summary>
        public static string getExtension(string name)
        {
            if (name == null) return null;
            int dot = name.LastIndexOf('.');
            return dot < 0 || System.Math.Max(name.LastIndexOf('/'), name.LastIndexOf('\\')) > dot ? "" : name.Substring(dot + 1);
        }

        public static string separatorsToUnix(string path) => path?.Replace('\\', '/');
        public static string separatorsToWindows(string path) => path?.Replace('/', '\\');
        public static string normalize(string name) => doNormalize(name, SYSTEM_SEPARATOR, true);
        public static string normalizeNoEndSeparator(string name) => doNormalize(name, SYSTEM_SEPARATOR, false);

        public static int getPrefixLength(string f)
        {
            if (f == null) return -1;
            int len = f.Length;
            if (len == 0) return 0;
            char c0 = f[0];
            if (c0 == ':') return -1;
            if (len == 1) return c0 == '~' ? 2 : isSep(c0) ? 1 : 0;
            if (c0 == '~')
            {
                int u = f.IndexOf('/', 1), w = f.IndexOf('\\', 1);
                if (u < 0 && w < 0) return len + 1;
                return System.Math.Min(u < 0 ? w : u, w < 0 ? u : w) + 1;
            }
            char c1 = f[1];
            if (c1 == ':')
            {
                c0 = char.ToUpperInvariant(c0);
                if (c0 >= 'A' && c0 <= 'Z') return len == 2 || !isSep(f[2]) ? 2 : 3;
                return c0 == '/' ? 1 : -1;
            }
            if (isSep(c0) && isSep(c1))
            {
                int u = f.IndexOf('/', 2), w = f.IndexOf('\\', 2);
                if (u < 0 && w < 0 || u == 2 || w == 2) return -1;
                return System.Math.Min(u < 0 ? w : u, w < 0 ? u : w) + 1;
            }
            return isSep(c0) ? 1 : 0;
        }

        static string doNormalize(string f, char sep, bool keepSep)
        {
            if (f == null) return null;
            if (f.IndexOf('\0') >= 0) throw new java.lang.IllegalArgumentException("Null byte present in file/path name.");
            int size = f.Length;
            if (size == 0) return f;
            int prefix = getPrefixLength(f);
            if (prefix < 0) return null;
            var a = new StringBuilder(f.Replace(sep == '/' ? '\\' : '/', sep));
            bool lastIsDir = true;
            if (a[size - 1] != sep) { a.Append(sep); size++; lastIsDir = false; }
            for (int i = prefix + 1; i < size; i++)
                if (a[i] == sep && a[i - 1] == sep) { a.Remove(i, 1); size--; i--; }
            for (int i = prefix + 1; i < size; i++)
                if (a[i] == sep && a[i - 1] == '.' && (i == prefix + 1 || a[i - 2] == sep))
                {
                    if (i == size - 1) lastIsDir = true;
                    a.Remove(i - 1, 2); size -= 2; i--;
                }
            for (int i = prefix + 2; i < size; i++)
            {
                if (!(a[i] == sep && a[i - 1] == '.' && a[i - 2] == '.' && (i == prefix + 2 || a[i - 3] == sep))) continue;
                if (i == prefix + 2) return null;
                if (i == size - 1) lastIsDir = true;
                int j = i - 4;
                while (j >= prefix && a[j] != sep) j--;
                if (j >= prefix) { a.Remove(j + 1, i - j); size -= i - j; i = j + 1; }
                else { a.Remove(prefix, i + 1 - prefix); size -= i + 1 - prefix; i = prefix + 1; }
            }
            if (size <= 0) return "";
            if (size <= prefix || lastIsDir && keepSep) return a.ToString(0, size);
            return a.ToString(0, size - 1);
        }
    }

    public class FileUtils : java.lang.Object
    {
        public static void forceDelete(java.io.File file)
        {
            if (file.isDirectory())
            {
                foreach (var f in file.listFiles() ?? throw new java.io.IOException("Failed to list contents of " + file)) forceDelete(f);
                if (!file.delete()) throw new java.io.IOException("Unable to delete directory " + file + ".");
            }
            else if (!file.exists()) throw new java.io.FileNotFoundException("File does not exist: " + file);
            else if (!file.delete()) throw new java.io.IOException("Unable to delete file: " + file);
        }
    }

    public class IOUtils : java.lang.Object
    {
        public static int copy(java.io.Reader input, java.io.Writer output)
        {
            long n = 0;
            var buf = new char[4096];
            for (int r; (r = input.read(buf, 0, buf.Length)) != -1;) { output.write(buf, 0, r); n += r; }
            return n > int.MaxValue ? -1 : (int)n;
        }

        public static long copyLarge(java.io.InputStream input, java.io.OutputStream output)
        {
            long n = 0;
            var buf = new byte[4096];
            for (int r; (r = input.read(buf, 0, buf.Length)) != -1;) { output.write(buf, 0, r); n += r; }
            return n;
        }

        public static string toString(java.io.InputStream input, string encoding)
        {
            var ms = new System.IO.MemoryStream();
            var buf = new byte[4096];
            for (int r; (r = input.read(buf, 0, buf.Length)) != -1;) ms.Write(buf, 0, r);
            return Charsets.get(encoding).GetString(ms.GetBuffer(), 0, (int)ms.Length);
        }
    }

    // charset name -> .NET encoding (replacement on bad bytes, like Java decoders); null = platform default (UTF-8)
    internal static class Charsets
    {
        internal static Encoding get(string name)
        {
            if (name == null) return new UTF8Encoding(false);
            try { return Encoding.GetEncoding(name); }
            catch (System.ArgumentException) { throw new java.lang.IllegalArgumentException("Unsupported charset: " + name); }
        }
    }
}
