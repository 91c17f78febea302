// Stand-in for java.util.Map, AbstractMap, HashMap, LinkedHashMap (Java class library), over System.Collections.Generic.Dictionary plus an insertion-order chain
using G = System.Collections.Generic;

namespace java.util
{
    public interface Map
    {
        int size();
        bool isEmpty();
        bool containsKey(object key);
        bool containsValue(object value);
        object get(object key);
        object put(object key, object value);
        object remove(object key);
        void putAll(Map m);
        void clear();
        Set keySet();
        Collection values();
        Set entrySet();

        public interface Entry
        {
            object getKey();
            object getValue();
            object setValue(object value);
        }
    }

    public abstract class AbstractMap : java.lang.Object, Map
    {
        public abstract Set entrySet();
        public virtual int size() => entrySet().size();
        public virtual bool isEmpty() => size() == 0;
        public virtual object put(object key, object value) => throw new java.lang.UnsupportedOperationException();
        public virtual void clear() => entrySet().clear();

        Map.Entry find(object key)
        {
            for (var it = entrySet().iterator(); it.hasNext();)
            {
                var e = (Map.Entry)it.next();
                if (AbstractCollection.eq(key, e.getKey())) return e;
            }
            return null;
        }

        public virtual bool containsKey(object key) => find(key) != null;
        public virtual object get(object key) => find(key)?.getValue();

        public virtual bool containsValue(object value)
        {
            for (var it = entrySet().iterator(); it.hasNext();) if (AbstractCollection.eq(value, ((Map.Entry)it.next()).getValue())) return true;
            return false;
        }

        public virtual object remove(object key)
        {
            for (var it = entrySet().iterator(); it.hasNext();)
            {
                var e = (Map.Entry)it.next();
                if (AbstractCollection.eq(key, e.getKey())) { object v = e.getValue(); it.remove(); return v; }
            }
            return null;
        }

        public virtual void putAll(Map m)
        {
            for (var it = m.entrySet().iterator(); it.hasNext();)
            {
                var e = (Map.Entry)it.next();
                put(e.getKey(), e.getValue());
            }
        }

        public virtual Set keySet() => new View(this, true);
        /// <summary>
        /// The values view is an AbstractSet here, so it is a Set, unlike Java's values collection,
        /// which may hold duplicates.
        /// </summary>
        public virtual Collection values() => new View(this, false);

        public override string toString()
        {
            var sb = new System.Text.StringBuilder("{");
            for (var it = entrySet().iterator(); it.hasNext();)
            {
                var e = (Map.Entry)it.next();
                sb.Append(ReferenceEquals(e.getKey(), this) ? "(this Map)" : valueOf(e.getKey())).Append('=')
                  .Append(ReferenceEquals(e.getValue(), this) ? "(this Map)" : valueOf(e.getValue()));
                if (it.hasNext()) sb.Append(", ");
            }
            return sb.Append('}').ToString();
        }

        // keySet() / values() views backed by entrySet()
        sealed class View : AbstractSet
        {
            readonly AbstractMap map;
            readonly bool keys;
            internal View(AbstractMap m, bool k) { map = m; keys = k; }
            public override int size() => map.size();
            public override void clear() => map.clear();
            public override bool contains(object o) => keys ? map.containsKey(o) : map.containsValue(o);
            public override Iterator iterator() => new Itr(map.entrySet().iterator(), keys);
            public override bool remove(object o)
            {
                if (!keys || !map.containsKey(o)) return base.remove(o);
                map.remove(o);
                return true;
            }
        }

        sealed class Itr : java.lang.Object, Iterator
        {
            readonly Iterator it;
            readonly bool keys;
            internal Itr(Iterator i, bool k) { it = i; keys = k; }
            public bool hasNext() => it.hasNext();
            public object next() { var e = (Map.Entry)it.next(); return keys ? e.getKey() : e.getValue(); }
            public void remove() => it.remove();
        }

        public class SimpleEntry : java.lang.Object, Map.Entry
        {
            readonly object key;
            object value;
            public SimpleEntry(object key, object value) { this.key = key; this.value = value; }
            public object getKey() => key;
            public object getValue() => value;
            public object setValue(object v) { object old = value; value = v; return old; }
            public override bool equals(object o) => o is Map.Entry e && AbstractCollection.eq(key, e.getKey()) && AbstractCollection.eq(value, e.getValue());
            public override int hashCode() => (key == null ? 0 : key.GetHashCode()) ^ (value == null ? 0 : value.GetHashCode());
            public override string toString() => valueOf(key) + "=" + valueOf(value);
        }
    }

    public class HashMap : AbstractMap
    {
        static readonly object NullKey = new();
        /// <summary>
        /// Besides the dictionary, entries form a chain in insertion order, so iteration follows
        /// insertion order, which Java's HashMap does not promise.
        /// </summary>
        readonly G.Dictionary<object, Node> index = new();
        Node head, tail;

        public HashMap() { }
        /// <summary>
        /// Ignores the capacity, so a negative one does not throw IllegalArgumentException as in
        /// Java.
        /// </summary>
        public HashMap(int initialCapacity) { }
        public HashMap(Map m) { putAll(m); }

        internal sealed class Node : AbstractMap.SimpleEntry
        {
            internal Node prev, next;
            internal bool removed;
            internal Node(object k, object v) : base(k, v) { }
        }

        static object k(object key) => key ?? NullKey;
        public override int size() => index.Count;
        public override bool containsKey(object key) => index.ContainsKey(k(key));
        public override object get(object key) => index.TryGetValue(k(key), out var n) ? n.getValue() : null;

        public override object put(object key, object value)
        {
            if (index.TryGetValue(k(key), out var n)) return n.setValue(value);
            n = new Node(key, value) { prev = tail };
            if (tail == null) head = n; else tail.next = n;
            tail = n;
            index[k(key)] = n;
            return null;
        }

        public override object remove(object key)
        {
            if (!index.Remove(k(key), out var n)) return null;
            n.removed = true;
            if (n.prev == null) head = n.next; else n.prev.next = n.next;
            if (n.next == null) tail = n.prev; else n.next.prev = n.prev;
            return n.getValue();
        }

        public override void clear()
        {
            for (var n = head; n != null; n = n.next) n.removed = true;
            index.Clear();
            head = tail = null;
        }

        public override Set entrySet() => new Entries(this);

        sealed class Entries : AbstractSet
        {
            readonly HashMap map;
            internal Entries(HashMap m) { map = m; }
            public override int size() => map.size();
            public override void clear() => map.clear();
            public override Iterator iterator() => new Itr(map);
        }

        /// <summary>
        /// Skips entries flagged removed instead of checking for changes, so changing the map while
        /// iterating never throws ConcurrentModificationException as in Java.
        /// </summary>
        sealed class Itr : java.lang.Object, Iterator
        {
            readonly HashMap map;
            Node nextNode, last;
            bool started;
            internal Itr(HashMap m) { map = m; }
            public bool hasNext()
            {
                if (!started) { nextNode = map.head; started = true; }
                while (nextNode != null && nextNode.removed) nextNode = nextNode.next;
                return nextNode != null;
            }
            public object next()
            {
                if (!hasNext()) throw new NoSuchElementException();
                last = nextNode;
                nextNode = nextNode.next;
                return last;
            }
            public void remove()
            {
                if (last == null) throw new java.lang.IllegalStateException();
                map.remove(last.getKey());
                last = null;
            }
        }
    }

    public class LinkedHashMap : HashMap
    {
        public LinkedHashMap() { }
    }
}
