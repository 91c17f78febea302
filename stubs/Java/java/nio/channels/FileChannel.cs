// Stand-in for java.nio.channels.FileChannel, FileLock (Java class library), over System.IO.FileStream
using SIO = System.IO;

namespace java.nio.channels
{
    public class ClosedChannelException : java.io.IOException
    {
        public ClosedChannelException() { }
    }

    public class FileChannel : java.lang.Object, java.io.Closeable
    {
        readonly SIO.Stream stream;
        bool closed;
        internal FileChannel(SIO.Stream s) { stream = s; }

        public sealed class MapMode : java.lang.Object
        {
            public static readonly MapMode READ_ONLY = new("READ_ONLY"), READ_WRITE = new("READ_WRITE"), PRIVATE = new("PRIVATE");
            readonly string name;
            MapMode(string n) { name = n; }
            public override string toString() => name;
        }

        SIO.Stream open() => closed ? throw new ClosedChannelException() : stream;
        internal bool isOpen() => !closed;
        public virtual long size() => open().Length;

        public virtual MappedByteBuffer map(MapMode mode, long position, long size)
        {
            // Only READ_ONLY is served here, while the JDK also maps READ_WRITE and PRIVATE on
            // channels that are open for writing.
            if (mode != MapMode.READ_ONLY) throw new java.lang.UnsupportedOperationException();
            var s = open();
            if (position < 0 || size < 0 || size > int.MaxValue) throw new java.lang.IllegalArgumentException();
            var data = new byte[size];
            long saved = s.Position;
            try
            {
                s.Position = position;
                int n = 0, r;
                while (n < data.Length && (r = s.Read(data, n, data.Length - n)) > 0) n += r;
            }
            catch (SIO.IOException e) { throw new java.io.IOException(e.Message, e); }
            finally { s.Position = saved; }
            return new MappedByteBuffer.Copy(data);
        }

        public virtual int write(ByteBuffer src)
        {
            int n = src.remaining();
            try { open().Write(src.array, src.pos, n); }
            catch (SIO.IOException e) { throw new java.io.IOException(e.Message, e); }
            src.pos += n;
            return n;
        }

        public virtual FileChannel truncate(long size)
        {
            if (size < 0) throw new java.lang.IllegalArgumentException("Negative size");
            var s = open();
            try
            {
                if (size < s.Length) s.SetLength(size);
                if (s.Position > size) s.Position = size;
            }
            catch (SIO.IOException e) { throw new java.io.IOException(e.Message, e); }
            return this;
        }

        /// <summary>
        /// On macOS, or where FileStream locking is not supported, this returns a FileLock with no
        /// operating-system lock held, while the JDK takes a real lock in those cases.
        /// </summary>
        public virtual FileLock @lock()
        {
            var fs = System.OperatingSystem.IsMacOS() ? null : open() as SIO.FileStream;
            while (fs != null)
            {
                try { if (!System.OperatingSystem.IsMacOS()) fs.Lock(0, long.MaxValue); break; }
                catch (System.PlatformNotSupportedException) { fs = null; }
                catch (SIO.IOException) { System.Threading.Thread.Sleep(10); }
            }
            return new FileLock(this, fs);
        }

        public virtual void close()
        {
            if (closed) return;
            closed = true;
            stream.Dispose();
        }
    }

    public class FileLock : java.lang.Object
    {
        readonly FileChannel channel;
        readonly SIO.FileStream locked;
        bool valid = true;
        internal FileLock(FileChannel c, SIO.FileStream fs) { channel = c; locked = fs; }
        public bool isValid() => valid && channel.isOpen();

        public virtual void release()
        {
            if (!channel.isOpen()) throw new ClosedChannelException();
            if (!valid) return;
            valid = false;
            try { if (locked != null && !System.OperatingSystem.IsMacOS()) locked.Unlock(0, long.MaxValue); }
            catch (SIO.IOException e) { throw new java.io.IOException(e.Message, e); }
        }
    }
}
