// Stand-in for java.util.concurrent.ConcurrentHashMap, TimeUnit (Java class library): a locked HashMap with snapshot iteration
using G = System.Collections.Generic;

namespace java.util.concurrent
{
    public class ConcurrentHashMap : AbstractMap
    {
        readonly HashMap map = new();
        public ConcurrentHashMap() { }

        static object nn(object o) => o ?? throw new java.lang.NullPointerException();
        public override int size() { lock (map) return map.size(); }
        public override bool containsKey(object key) { nn(key); lock (map) return map.containsKey(key); }
        public override bool containsValue(object value) { nn(value); lock (map) return map.containsValue(value); }
        public override object get(object key) { nn(key); lock (map) return map.get(key); }
        public override object put(object key, object value) { nn(key); nn(value); lock (map) return map.put(key, value); }
        public virtual object putIfAbsent(object key, object value) { nn(key); nn(value); lock (map) return map.get(key) ?? map.put(key, value); }
        public override object remove(object key) { nn(key); lock (map) return map.remove(key); }
        public override void clear() { lock (map) map.clear(); }
        public override Set entrySet() => new Snapshot(this);

        // weakly consistent: iterates over the entries present when iteration starts
        sealed class Snapshot : AbstractSet
        {
            readonly ConcurrentHashMap owner;
            internal Snapshot(ConcurrentHashMap o) { owner = o; }
            public override int size() => owner.size();
            public override void clear() => owner.clear();
            /// <summary>
            /// Java's weakly consistent iterator may show puts and removes made while it runs. This
            /// one copies the entries once, so it never sees later changes and still returns keys
            /// removed in the meantime.
            /// </summary>
            public override Iterator iterator()
            {
                object[] entries;
                lock (owner.map) entries = owner.map.entrySet().toArray();
                return new Itr(owner, entries);
            }
        }

        sealed class Itr : java.lang.Object, Iterator
        {
            readonly ConcurrentHashMap owner;
            readonly object[] entries;
            int i;
            Map.Entry last;
            internal Itr(ConcurrentHashMap o, object[] e) { owner = o; entries = e; }
            public bool hasNext() => i < entries.Length;
            public object next() => i < entries.Length ? last = (Map.Entry)entries[i++] : throw new NoSuchElementException();
            public void remove()
            {
                if (last == null) throw new java.lang.IllegalStateException();
                owner.remove(last.getKey());
                last = null;
            }
        }
    }

    public sealed class TimeUnit : java.lang.Enum
    {
        readonly long nanos;
        TimeUnit(string name, int ordinal, long nanos) : base(name, ordinal) { this.nanos = nanos; }
        public static readonly TimeUnit NANOSECONDS = new("NANOSECONDS", 0, 1L), MICROSECONDS = new("MICROSECONDS", 1, 1000L),
            MILLISECONDS = new("MILLISECONDS", 2, 1000_000L), SECONDS = new("SECONDS", 3, 1000_000_000L),
            MINUTES = new("MINUTES", 4, 60_000_000_000L), HOURS = new("HOURS", 5, 3600_000_000_000L), DAYS = new("DAYS", 6, 86400_000_000_000L);
        public static TimeUnit[] values() => new[] { NANOSECONDS, MICROSECONDS, MILLISECONDS, SECONDS, MINUTES, HOURS, DAYS };

        public long toMillis(long d)
        {
            if (nanos <= 1000_000L) return d / (1000_000L / nanos);
            long f = nanos / 1000_000L;
            return d > long.MaxValue / f ? long.MaxValue : d < long.MinValue / f ? long.MinValue : d * f;
        }
    }
}
