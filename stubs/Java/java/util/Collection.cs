// Stand-in for java.util collection interfaces and AbstractCollection/AbstractList/AbstractSet, ArrayList, LinkedList, Vector, Stack, HashSet (Java class library), over System.Collections.Generic
using G = System.Collections.Generic;

namespace java.util
{
    public interface Iterator
    {
        bool hasNext();
        object next();
        void remove();
    }

    public interface Collection : java.lang.Iterable
    {
        int size();
        bool isEmpty();
        bool contains(object o);
        bool add(object o);
        bool remove(object o);
        void clear();
        bool addAll(Collection c);
        object[] toArray();
        object[] toArray(object[] a);
    }

    public interface List : Collection
    {
        object get(int index);
        object set(int index, object element);
        void add(int index, object element);
        object remove(int index);
        int indexOf(object o);
    }

    public interface Set : Collection
    {
    }

    internal sealed class IteratorEnumerator : System.Collections.IEnumerator
    {
        readonly Iterator it;
        object cur;
        internal IteratorEnumerator(Iterator it) { this.it = it; }
        public object Current => cur;
        public bool MoveNext()
        {
            if (!it.hasNext()) return false;
            cur = it.next();
            return true;
        }
        public void Reset() => throw new System.NotSupportedException();
    }

    public abstract class AbstractCollection : java.lang.Object, Collection
    {
        internal static bool eq(object a, object b) => a == null ? b == null : a.Equals(b);

        public abstract Iterator iterator();
        public abstract int size();
        public virtual bool isEmpty() => size() == 0;
        public virtual bool add(object o) => throw new java.lang.UnsupportedOperationException();

        public virtual bool contains(object o)
        {
            for (var it = iterator(); it.hasNext();) if (eq(o, it.next())) return true;
            return false;
        }

        public virtual bool remove(object o)
        {
            for (var it = iterator(); it.hasNext();)
                if (eq(o, it.next())) { it.remove(); return true; }
            return false;
        }

        public virtual void clear()
        {
            for (var it = iterator(); it.hasNext();) { it.next(); it.remove(); }
        }

        public virtual bool addAll(Collection c)
        {
            bool changed = false;
            for (var it = c.iterator(); it.hasNext();) changed |= add(it.next());
            return changed;
        }

        public virtual object[] toArray() => toArray(new object[0]);

        public virtual object[] toArray(object[] a)
        {
            var l = new G.List<object>();
            for (var it = iterator(); it.hasNext();) l.Add(it.next());
            if (a.Length < l.Count) a = (object[])System.Array.CreateInstance(a.GetType().GetElementType(), l.Count);
            for (int i = 0; i < l.Count; i++) a[i] = l[i];
            if (a.Length > l.Count) a[l.Count] = null;
            return a;
        }

        public override string toString()
        {
            var sb = new System.Text.StringBuilder("[");
            for (var it = iterator(); it.hasNext();)
            {
                object o = it.next();
                sb.Append(ReferenceEquals(o, this) ? "(this Collection)" : java.lang.Object.valueOf(o));
                if (it.hasNext()) sb.Append(", ");
            }
            return sb.Append(']').ToString();
        }
    }

    public abstract class AbstractSet : AbstractCollection, Set
    {
    }

    public abstract class AbstractList : AbstractCollection, List
    {
        public abstract object get(int index);
        public virtual object set(int index, object element) => throw new java.lang.UnsupportedOperationException();
        public virtual void add(int index, object element) => throw new java.lang.UnsupportedOperationException();
        public virtual object remove(int index) => throw new java.lang.UnsupportedOperationException();
        public override bool add(object o) { add(size(), o); return true; }

        public virtual int indexOf(object o)
        {
            for (int i = 0, n = size(); i < n; i++) if (eq(o, get(i))) return i;
            return -1;
        }

        public override bool contains(object o) => indexOf(o) >= 0;
        public override Iterator iterator() => new Itr(this);

        internal static java.lang.IndexOutOfBoundsException oob(int i, int n) => new java.lang.IndexOutOfBoundsException("Index: " + i + ", Size: " + n);

        /// <summary>
        /// Reads by index with no change check, so it never throws ConcurrentModificationException
        /// as Java's list iterators do when the list changes outside them.
        /// </summary>
        sealed class Itr : java.lang.Object, Iterator
        {
            readonly AbstractList list;
            int cursor, last = -1;
            internal Itr(AbstractList l) { list = l; }
            public bool hasNext() => cursor < list.size();
            public object next()
            {
                if (cursor >= list.size()) throw new NoSuchElementException();
                last = cursor;
                return list.get(cursor++);
            }
            public void remove()
            {
                if (last < 0) throw new java.lang.IllegalStateException();
                list.remove(last);
                cursor = last;
                last = -1;
            }
        }
    }

    public class ArrayList : AbstractList
    {
        internal readonly G.List<object> items;
        public ArrayList() { items = new(); }
        public ArrayList(int capacity) { items = capacity >= 0 ? new(capacity) : throw new java.lang.IllegalArgumentException("Illegal Capacity: " + capacity); }
        public ArrayList(Collection c) { items = new(c.toArray()); }

        void check(int i) { if ((uint)i >= (uint)items.Count) throw oob(i, items.Count); }
        public override int size() => items.Count;
        public override object get(int index) { check(index); return items[index]; }
        public override object set(int index, object e) { check(index); object old = items[index]; items[index] = e; return old; }
        public override bool add(object o) { items.Add(o); return true; }
        public override void add(int index, object e) { if ((uint)index > (uint)items.Count) throw oob(index, items.Count); items.Insert(index, e); }
        public override object remove(int index) { check(index); object old = items[index]; items.RemoveAt(index); return old; }
        public override void clear() => items.Clear();
        public override object[] toArray() => items.ToArray();
    }

    /// <summary>
    /// Derives from ArrayList here, so a LinkedList is also an ArrayList, which Java's is not.
    /// </summary>
    public class LinkedList : ArrayList
    {
        public LinkedList() { }
        public virtual object remove() => removeFirst();
        public virtual object removeFirst() => items.Count == 0 ? throw new NoSuchElementException() : remove(0);
        public virtual object getFirst() => items.Count == 0 ? throw new NoSuchElementException() : items[0];
        public virtual void addFirst(object o) => items.Insert(0, o);
        public virtual void addLast(object o) => items.Add(o);
        public virtual object poll() => items.Count == 0 ? null : remove(0);
    }

    public class Vector : AbstractList
    {
        readonly G.List<object> items = new();
        public Vector() { }
        /// <summary>
        /// Locks the inner list, not the Vector itself as Java does, so lock (this) in Stack does
        /// not hold off other Vector calls.
        /// </summary>
        public override int size() { lock (items) return items.Count; }
        public override object get(int index) { lock (items) return (uint)index < (uint)items.Count ? items[index] : throw new java.lang.ArrayIndexOutOfBoundsException(index + " >= " + items.Count); }
        public override object set(int index, object e) { lock (items) { object old = get(index); items[index] = e; return old; } }
        public override void add(int index, object e) { lock (items) { if ((uint)index > (uint)items.Count) throw new java.lang.ArrayIndexOutOfBoundsException(index + " > " + items.Count); items.Insert(index, e); } }
        public override object remove(int index) { lock (items) { object old = get(index); items.RemoveAt(index); return old; } }
        public override void clear() { lock (items) items.Clear(); }
    }

    public class Stack : Vector
    {
        public Stack() { }
        public virtual object push(object item) { add(item); return item; }
        public virtual object peek() { lock (this) { int n = size(); return n == 0 ? throw new EmptyStackException() : get(n - 1); } }
        public virtual object pop() { lock (this) { object o = peek(); remove(size() - 1); return o; } }
        public virtual bool empty() => size() == 0;
    }

    /// <summary>
    /// Iterates in insertion order through the backing HashMap chain; Java's HashSet gives no order
    /// guarantee.
    /// </summary>
    public class HashSet : AbstractSet
    {
        readonly HashMap map = new();
        public HashSet() { }
        public HashSet(Collection c) { addAll(c); }
        public override Iterator iterator() => map.keySet().iterator();
        public override int size() => map.size();
        public override bool contains(object o) => map.containsKey(o);
        public override bool add(object o) => map.put(o, java.lang.Boolean.TRUE) == null;
        public override bool remove(object o) => map.remove(o) != null;
        public override void clear() => map.clear();
    }
}
