// Stand-in for ikvm.internal.ClassLiteral<T> and Serialization (IKVM runtime)
using System.Reflection;
using System.Runtime.Serialization;

namespace ikvm.@internal
{
    public static class ClassLiteral<T>
    {
        public static java.lang.Class Value { get; } = java.lang.Class.of(typeof(T));
    }

    // Java default serialization in .NET terms: every instance field, keyed by declaring type and name
    public static class Serialization
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static System.Collections.Generic.IEnumerable<FieldInfo> fields(object obj)
        {
            for (var t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    yield return f;
        }

        public static void writeObject(object obj, SerializationInfo info)
        {
            foreach (var f in fields(obj)) info.AddValue(f.DeclaringType.FullName + "." + f.Name, f.GetValue(obj));
        }

        public static void readObject(object obj, SerializationInfo info)
        {
            foreach (var f in fields(obj)) f.SetValue(obj, info.GetValue(f.DeclaringType.FullName + "." + f.Name, f.FieldType));
        }
    }
}
