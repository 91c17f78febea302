// Stand-in for java.lang.Object, Class, Enum, Runnable, Iterable (Java class library), over .NET object and System.Type
using System.Runtime.CompilerServices;
using G = System.Collections.Generic;

namespace java.lang
{
    public class Object
    {
        public virtual bool equals(object o) => ReferenceEquals(this, o);
        public virtual int hashCode() => RuntimeHelpers.GetHashCode(this);
        public virtual string toString() => Class.of(GetType()).getName() + "@" + hashCode().ToString("x");
        public virtual Class getClass() => Class.of(GetType());
        public override bool Equals(object o) => equals(o);
        public override int GetHashCode() => hashCode();
        public override string ToString() => toString();

        public static bool instancehelper_equals(object o, object other)
        {
            if (o == null) throw new NullPointerException();
            return o is Object jo ? jo.equals(other) : o.Equals(other);
        }

        public static int instancehelper_hashCode(object o) => o switch
        {
            null => throw new NullPointerException(),
            string s => String.instancehelper_hashCode(s),
            _ => o.GetHashCode()
        };

        public static Class instancehelper_getClass(object o) => o == null ? throw new NullPointerException() : Class.of(o.GetType());

        public static string instancehelper_toString(object o) => o switch
        {
            null => throw new NullPointerException(),
            string s => s,
            bool b => b ? "true" : "false",
            double d => Double.toString(d),
            global::System.Exception x and not Throwable => x.GetType().FullName + ": " + x.Message,
            global::System.Array => Class.of(o.GetType()).getName() + "@" + RuntimeHelpers.GetHashCode(o).ToString("x"),
            _ => o.ToString()
        };

        // String.valueOf(Object) semantics
        internal static string valueOf(object o) => o == null ? "null" : instancehelper_toString(o);
    }

    public sealed class Class : Object, reflect.Type
    {
        static readonly G.Dictionary<global::System.Type, Class> cache = new();
        internal readonly global::System.Type type;
        Class(global::System.Type t) { type = t; }

        internal static Class of(global::System.Type t)
        {
            if (t == typeof(string)) t = typeof(String);
            else if (t == typeof(object)) t = typeof(Object);
            lock (cache)
            {
                if (!cache.TryGetValue(t, out var c)) cache[t] = c = new Class(t);
                return c;
            }
        }

        public string getName()
        {
            var t = type;
            if (t.IsArray)
            {
                var e = t.GetElementType();
                // Only int, long, byte, char and bool elements get Java type codes; a double[],
                // float[] or short[] falls to the L form with the .NET type name, where Java gives
                // "[D", "[F" and "[S".
                string n = e == typeof(int) ? "I" : e == typeof(long) ? "J" : e == typeof(byte) ? "B" : e == typeof(char) ? "C"
                    : e == typeof(bool) ? "Z" : e.IsArray ? of(e).getName() : "L" + of(e).getName() + ";";
                return "[" + n;
            }
            // For a primitive type such as int this gives the .NET name System.Int32, where Java's
            // int.class.getName() gives "int".
            return (t.FullName ?? t.Name).Replace('+', '$');
        }

        public override string toString() => (type.IsInterface ? "interface " : "class ") + getName();
    }

    public abstract class Enum : Object
    {
        static readonly G.Dictionary<global::System.Type, G.List<Enum>> constants = new();
        readonly string _name;
        readonly int _ordinal;

        protected Enum(string name, int ordinal)
        {
            _name = name;
            _ordinal = ordinal;
            lock (constants)
            {
                if (!constants.TryGetValue(GetType(), out var l)) constants[GetType()] = l = new();
                l.Add(this);
            }
        }

        public string name() => _name;
        public int ordinal() => _ordinal;
        public override string toString() => _name;
        public sealed override bool equals(object o) => ReferenceEquals(this, o);
        public sealed override int hashCode() => base.hashCode();

        public static Enum valueOf(Class c, string name)
        {
            if (name == null) throw new NullPointerException("Name is null");
            RuntimeHelpers.RunClassConstructor(c.type.TypeHandle);
            lock (constants)
            {
                if (constants.TryGetValue(c.type, out var l))
                    foreach (var e in l) if (e._name == name) return e;
            }
            throw new IllegalArgumentException("No enum constant " + c.getName() + "." + name);
        }
    }

    public interface Runnable
    {
        void run();
    }

    public interface Iterable : global::System.Collections.IEnumerable
    {
        java.util.Iterator iterator();
        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => new java.util.IteratorEnumerator(iterator());
    }
}
