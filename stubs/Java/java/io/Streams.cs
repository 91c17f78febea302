// Stand-in for java.io streams, readers, writers and exceptions (Java class library), over System.IO
using SIO = System.IO;
using SysEx = System.Exception;

namespace java.io
{
    public interface Closeable
    {
        void close();
    }

    public struct Serializable
    {
        public interface __Interface { }
    }

    public class IOException : java.lang.Exception
    {
        public IOException() { }
        public IOException(string m) : base(m) { }
        public IOException(string m, SysEx c) : base(m, c) { }
        public IOException(SysEx c) : base(c) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string m) : base(m) { }
    }

    public class UnsupportedEncodingException : IOException
    {
        public UnsupportedEncodingException() { }
        public UnsupportedEncodingException(string m) : base(m) { }
    }

    public abstract class InputStream : java.lang.Object, Closeable
    {
        public abstract int read();
        public virtual int read(byte[] b) => read(b, 0, b.Length);
        public virtual int read(byte[] b, int off, int len)
        {
            if (len == 0) return 0;
            int c = read();
            if (c < 0) return -1;
            b[off] = (byte)c;
            int i = 1;
            // A failing read() after the first byte passes its IOException on here, while Java's
            // InputStream stops and returns the bytes read so far; Java also checks off and len
            // against the array first.
            for (; i < len && (c = read()) >= 0; i++) b[off + i] = (byte)c;
            return i;
        }
        public virtual int available() => 0;
        public virtual void close() { }
        internal SIO.Stream asStream() => this is StreamInputStream s ? s.stream : new InputStreamAdapter(this);
    }

    public abstract class OutputStream : java.lang.Object, Closeable
    {
        public abstract void write(int b);
        public virtual void write(byte[] b) => write(b, 0, b.Length);
        public virtual void write(byte[] b, int off, int len) { for (int i = 0; i < len; i++) write(b[off + i]); }
        public virtual void flush() { }
        public virtual void close() { }
    }

    // InputStream / OutputStream over a .NET stream (also usable by the other stand-ins of this project)
    public class StreamInputStream : InputStream
    {
        internal readonly SIO.Stream stream;
        bool closed;
        internal StreamInputStream(SIO.Stream s) { stream = s; }
        SIO.Stream open() => closed ? throw new IOException("Stream Closed") : stream;
        public override int read() { try { return open().ReadByte(); } catch (SIO.IOException e) { throw new IOException(e.Message, e); } }
        public override int read(byte[] b, int off, int len)
        {
            if (len == 0) return 0;
            try { int n = open().Read(b, off, len); return n == 0 ? -1 : n; }
            catch (SIO.IOException e) { throw new IOException(e.Message, e); }
        }
        /// <summary>
        /// After close this gives 0, where Java's FileInputStream.available throws IOException.
        /// </summary>
        public override int available() => closed ? 0 : stream.CanSeek ? (int)System.Math.Min(int.MaxValue, System.Math.Max(0, stream.Length - stream.Position)) : 0;
        public override void close() { closed = true; stream.Dispose(); }
    }

    public class StreamOutputStream : OutputStream
    {
        internal readonly SIO.Stream stream;
        bool closed;
        internal StreamOutputStream(SIO.Stream s) { stream = s; }
        SIO.Stream open() => closed ? throw new IOException("Stream Closed") : stream;
        public override void write(int b) { try { open().WriteByte((byte)b); } catch (SIO.IOException e) { throw new IOException(e.Message, e); } }
        public override void write(byte[] b, int off, int len) { try { open().Write(b, off, len); } catch (SIO.IOException e) { throw new IOException(e.Message, e); } }
        public override void flush() { if (!closed) stream.Flush(); }
        public override void close() { if (closed) return; closed = true; stream.Dispose(); }
    }

    internal sealed class InputStreamAdapter : SIO.Stream
    {
        readonly InputStream input;
        internal InputStreamAdapter(InputStream i) { input = i; }
        public override int Read(byte[] buffer, int offset, int count) { int n = input.read(buffer, offset, count); return n < 0 ? 0 : n; }
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new System.NotSupportedException();
        public override long Position { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long o, SIO.SeekOrigin so) => throw new System.NotSupportedException();
        public override void SetLength(long v) => throw new System.NotSupportedException();
        public override void Write(byte[] b, int o, int c) => throw new System.NotSupportedException();
        protected override void Dispose(bool disposing) { if (disposing) input.close(); base.Dispose(disposing); }
    }

    public class FileInputStream : StreamInputStream
    {
        public FileInputStream(string name) : base(File.openStream(name, SIO.FileMode.Open, SIO.FileAccess.Read)) { }
        public FileInputStream(File file) : this(file.getPath()) { }
        public virtual java.nio.channels.FileChannel getChannel() => new java.nio.channels.FileChannel(stream);
    }

    public class FileOutputStream : StreamOutputStream
    {
        public FileOutputStream(string name, bool append) : base(File.openStream(name, append ? SIO.FileMode.Append : SIO.FileMode.Create, SIO.FileAccess.Write)) { }
        public FileOutputStream(string name) : this(name, false) { }
        public FileOutputStream(File file) : this(file.getPath(), false) { }
        public FileOutputStream(File file, bool append) : this(file.getPath(), append) { }
        public virtual java.nio.channels.FileChannel getChannel() => new java.nio.channels.FileChannel(stream);
    }

    public class RandomAccessFile : java.lang.Object, Closeable
    {
        readonly SIO.FileStream stream;
        public RandomAccessFile(string name, string mode)
        {
            if (mode != "r" && mode != "rw" && mode != "rws" && mode != "rwd") throw new java.lang.IllegalArgumentException("Illegal mode \"" + mode + "\" must be one of \"r\", \"rw\", \"rws\", or \"rwd\"");
            // Modes "rws" and "rwd" open the file exactly as "rw" does, without Java's synchronous
            // write-through of content and metadata.
            stream = File.openStream(name, mode == "r" ? SIO.FileMode.Open : SIO.FileMode.OpenOrCreate, mode == "r" ? SIO.FileAccess.Read : SIO.FileAccess.ReadWrite);
        }
        public RandomAccessFile(File file, string mode) : this(file.getPath(), mode) { }
        public virtual java.nio.channels.FileChannel getChannel() => new java.nio.channels.FileChannel(stream);
        public virtual long length() => stream.Length;
        public virtual void close() => stream.Dispose();
    }

    public class PrintStream : OutputStream
    {
        readonly System.Func<SIO.TextWriter> target;
        internal PrintStream(System.Func<SIO.TextWriter> t) { target = t; }
        public virtual void print(string s) => target().Write(s ?? "null");
        public virtual void println(string s) => target().WriteLine(s ?? "null");
        public virtual void println(object o) => println(java.lang.Object.valueOf(o));
        public virtual void println() => target().WriteLine();
        /// <summary>
        /// Each byte becomes one char of the same value on a TextWriter, so the UTF-8 bytes of a
        /// non-ASCII character come out as several Latin-1 characters; Java's PrintStream passes
        /// the bytes through unchanged.
        /// </summary>
        public override void write(int b) => target().Write((char)(b & 0xff));
        public override void flush() => target().Flush();
    }

    public abstract class Reader : java.lang.Object, Closeable
    {
        public abstract int read(char[] buf, int off, int len);
        public virtual int read()
        {
            var c = new char[1];
            return read(c, 0, 1) <= 0 ? -1 : c[0];
        }
        public virtual int read(char[] buf) => read(buf, 0, buf.Length);
        public abstract void close();
    }

    // Reader over a .NET TextReader
    public class TextReaderReader : Reader
    {
        SIO.TextReader reader;
        internal TextReaderReader(SIO.TextReader r) { reader = r; }
        SIO.TextReader open() => reader ?? throw new IOException("Stream closed");
        public override int read(char[] buf, int off, int len)
        {
            if (len == 0) return 0;
            try { int n = open().Read(buf, off, len); return n == 0 ? -1 : n; }
            catch (SIO.IOException e) { throw new IOException(e.Message, e); }
        }
        public override void close() { reader?.Dispose(); reader = null; }
    }

    public class InputStreamReader : TextReaderReader
    {
        public InputStreamReader(InputStream i) : base(new SIO.StreamReader(i.asStream(), java.nio.charset.Charset.defaultCharset().encoding, false)) { }
        public InputStreamReader(InputStream i, string charsetName) : base(new SIO.StreamReader(i.asStream(), enc(charsetName), false)) { }
        static System.Text.Encoding enc(string name)
        {
            try { return java.nio.charset.Charset.lookup(name).encoding; }
            catch (java.lang.IllegalArgumentException) { throw new UnsupportedEncodingException(name); }
        }
    }

    public class StringReader : TextReaderReader
    {
        public StringReader(string s) : base(new SIO.StringReader(s ?? throw new java.lang.NullPointerException())) { }
    }

    public class BufferedReader : Reader
    {
        Reader input;
        readonly char[] buf = new char[8192];
        int pos, count;
        public BufferedReader(Reader r) { input = r ?? throw new java.lang.NullPointerException(); }

        bool fill()
        {
            if (input == null) throw new IOException("Stream closed");
            if (pos < count) return true;
            int n = input.read(buf, 0, buf.Length);
            pos = 0;
            count = n < 0 ? 0 : n;
            return n > 0;
        }

        public override int read() => fill() ? buf[pos++] : -1;

        public override int read(char[] b, int off, int len)
        {
            if (len == 0) return 0;
            if (!fill()) return -1;
            int n = System.Math.Min(len, count - pos);
            System.Array.Copy(buf, pos, b, off, n);
            pos += n;
            return n;
        }

        public virtual string readLine()
        {
            System.Text.StringBuilder sb = null;
            while (fill())
            {
                int s = pos;
                while (pos < count && buf[pos] != '\n' && buf[pos] != '\r') pos++;
                (sb ??= new()).Append(buf, s, pos - s);
                if (pos < count)
                {
                    bool cr = buf[pos++] == '\r';
                    // After a '\r' that ends the buffered text, fill() reads further input at once
                    // to look for '\n', so readLine can block there; Java's BufferedReader returns
                    // the line and skips a following '\n' on the next read.
                    if (cr && fill() && buf[pos] == '\n') pos++;
                    return sb.ToString();
                }
            }
            return sb?.ToString();
        }

        public override void close() { input?.close(); input = null; }
    }

    public abstract class Writer : java.lang.Object, Closeable
    {
        public abstract void write(char[] buf, int off, int len);
        public virtual void write(string s) => write(s, 0, s.Length);
        public virtual void write(string s, int off, int len) => write(s.ToCharArray(off, len), 0, len);
        public virtual void write(int c) => write(new[] { (char)c }, 0, 1);
        public abstract void flush();
        public abstract void close();
    }

    public class StringWriter : Writer
    {
        readonly System.Text.StringBuilder sb = new();
        public StringWriter() { }
        public override void write(char[] buf, int off, int len) => sb.Append(buf, off, len);
        /// <summary>
        /// A null string appends nothing here; Java's StringWriter.write(String) appends "null".
        /// </summary>
        public override void write(string s) => sb.Append(s);
        public override void flush() { }
        public override void close() { }
        public override string toString() => sb.ToString();
    }

    public class FileWriter : Writer
    {
        SIO.StreamWriter w;
        public FileWriter(File f, bool append) { w = new(File.openStream(f.getPath(), append ? SIO.FileMode.Append : SIO.FileMode.Create, SIO.FileAccess.Write), java.nio.charset.Charset.defaultCharset().encoding); }
        public FileWriter(File f) : this(f, false) { }
        public FileWriter(string name, bool append) : this(new File(name), append) { }
        public FileWriter(string name) : this(new File(name), false) { }
        SIO.StreamWriter open() => w ?? throw new IOException("Stream closed");
        public override void write(char[] buf, int off, int len) { try { open().Write(buf, off, len); } catch (SIO.IOException e) { throw new IOException(e.Message, e); } }
        public override void flush() => open().Flush();
        public override void close() { w?.Dispose(); w = null; }
    }

    public class BufferedWriter : Writer
    {
        Writer output;
        readonly System.Text.StringBuilder sb = new();
        public BufferedWriter(Writer w) { output = w ?? throw new java.lang.NullPointerException(); }
        Writer open() => output ?? throw new IOException("Stream closed");
        public override void write(char[] buf, int off, int len) { open(); sb.Append(buf, off, len); if (sb.Length >= 8192) drain(); }
        public virtual void newLine() => write(global::System.Environment.NewLine);
        void drain() { if (sb.Length > 0) { string s = sb.ToString(); sb.Clear(); output.write(s.ToCharArray(), 0, s.Length); } }
        public override void flush() { open(); drain(); output.flush(); }
        public override void close()
        {
            if (output == null) return;
            try { drain(); output.flush(); } finally { output.close(); output = null; }
        }
    }

    public class PrintWriter : Writer
    {
        readonly Writer output;
        public PrintWriter(Writer w) { output = w ?? throw new java.lang.NullPointerException(); }
        public override void write(char[] buf, int off, int len) { try { output.write(buf, off, len); } catch (IOException) { } }
        public virtual void print(string s) => write(s ?? "null");
        public virtual void println(string s) { print(s); write(global::System.Environment.NewLine); }
        public virtual void println(object o) => println(java.lang.Object.valueOf(o));
        public override void flush() { try { output.flush(); } catch (IOException) { } }
        public override void close() { try { output.close(); } catch (IOException) { } }
    }
}
