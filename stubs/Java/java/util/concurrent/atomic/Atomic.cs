// Stand-in for java.util.concurrent.atomic.AtomicInteger, AtomicBoolean (Java class library), over System.Threading.Interlocked
using System.Threading;

namespace java.util.concurrent.atomic
{
    public class AtomicInteger : java.lang.Number
    {
        int value;
        public AtomicInteger() { }
        public AtomicInteger(int initialValue) { value = initialValue; }
        public int get() => Volatile.Read(ref value);
        public void set(int v) => Volatile.Write(ref value, v);
        public int incrementAndGet() => Interlocked.Increment(ref value);
        public int decrementAndGet() => Interlocked.Decrement(ref value);
        public int getAndIncrement() => Interlocked.Increment(ref value) - 1;
        public int getAndDecrement() => Interlocked.Decrement(ref value) + 1;
        public override int intValue() => get();
        public override long longValue() => get();
        public override double doubleValue() => get();
        public override string toString() => java.lang.Integer.toString(get());
    }

    public class AtomicBoolean : java.lang.Object
    {
        int value;
        public AtomicBoolean() { }
        public AtomicBoolean(bool initialValue) { value = initialValue ? 1 : 0; }
        public bool get() => Volatile.Read(ref value) != 0;
        public void set(bool v) => Volatile.Write(ref value, v ? 1 : 0);
        public bool compareAndSet(bool expect, bool update) => Interlocked.CompareExchange(ref value, update ? 1 : 0, expect ? 1 : 0) == (expect ? 1 : 0);
        public override string toString() => get() ? "true" : "false";
    }
}
