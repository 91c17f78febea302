// Stand-in for java.nio.ByteBuffer, MappedByteBuffer, CharBuffer (Java class library), over byte[] / string
namespace java.nio
{
    public abstract class ByteBuffer : java.lang.Object
    {
        internal readonly byte[] array;
        internal int pos, lim;
        internal ByteBuffer(byte[] a) { array = a; lim = a.Length; }
        public static ByteBuffer wrap(byte[] a) => new Heap(a ?? throw new java.lang.NullPointerException());
        public int position() => pos;
        public int limit() => lim;
        public int remaining() => lim - pos;
        public bool hasRemaining() => pos < lim;
        sealed class Heap : ByteBuffer { internal Heap(byte[] a) : base(a) { } }
    }

    public abstract class MappedByteBuffer : ByteBuffer
    {
        internal MappedByteBuffer(byte[] a) : base(a) { }
        /// <summary>
        /// Holds bytes copied at map time, so later writes to the file do not show in it as they
        /// can in a JDK mapped buffer.
        /// </summary>
        internal sealed class Copy : MappedByteBuffer { internal Copy(byte[] a) : base(a) { } }
    }

    public abstract class CharBuffer : java.lang.Object
    {
        internal CharBuffer() { }
        internal sealed class Text : CharBuffer
        {
            readonly string s;
            internal Text(string s) { this.s = s; }
            public override string toString() => s;
        }
    }
}
