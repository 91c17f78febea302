// Stand-in for java.lang.Throwable, StackTraceElement and the java.lang exceptions (Java class library), over System.Exception
using System.Runtime.CompilerServices;
using D = System.Diagnostics;
using SysEx = System.Exception;

namespace java.lang
{
    public class Throwable : SysEx
    {
        readonly string detailMessage;
        D.StackTrace captured;
        StackTraceElement[] trace;

        [MethodImpl(MethodImplOptions.NoInlining)] public Throwable() : base() { captured = new D.StackTrace(0, true); }
        [MethodImpl(MethodImplOptions.NoInlining)] public Throwable(string message) : base(message) { detailMessage = message; captured = new D.StackTrace(0, true); }
        [MethodImpl(MethodImplOptions.NoInlining)] public Throwable(string message, SysEx cause) : base(message, cause) { detailMessage = message; captured = new D.StackTrace(0, true); }
        [MethodImpl(MethodImplOptions.NoInlining)] public Throwable(SysEx cause) : base(cause == null ? null : Object.instancehelper_toString(cause), cause) { detailMessage = cause == null ? null : Object.instancehelper_toString(cause); captured = new D.StackTrace(0, true); }

        public virtual string getMessage() => detailMessage;
        public virtual string getLocalizedMessage() => getMessage();
        public virtual SysEx getCause() => InnerException;
        public virtual string toString()
        {
            string m = getLocalizedMessage();
            return Class.of(GetType()).getName() + (m != null ? ": " + m : "");
        }
        public override string ToString() => toString();

        public virtual StackTraceElement[] getStackTrace()
        {
            if (trace == null) trace = frames(captured);
            return (StackTraceElement[])trace.Clone();
        }

        internal void setTraceFrom(SysEx x) => trace = frames(new D.StackTrace(x, true));

        static StackTraceElement[] frames(D.StackTrace st)
        {
            var list = new global::System.Collections.Generic.List<StackTraceElement>();
            bool skip = true;
            foreach (var f in st.GetFrames())
            {
                var m = f.GetMethod();
                if (m == null) continue;
                var dt = m.DeclaringType;
                if (skip && dt != null && typeof(Throwable).IsAssignableFrom(dt)) continue;
                skip = false;
                string name = m.Name == ".ctor" ? "<init>" : m.Name == ".cctor" ? "<clinit>" : m.Name;
                string file = f.GetFileName();
                list.Add(new StackTraceElement(dt == null ? "" : (dt.FullName ?? dt.Name).Replace('+', '$'), name,
                    file == null ? null : global::System.IO.Path.GetFileName(file), file == null ? -1 : f.GetFileLineNumber()));
            }
            return list.ToArray();
        }

        public virtual void printStackTrace() => instancehelper_printStackTrace(this);
        public virtual void printStackTrace(java.io.PrintWriter s) => instancehelper_printStackTrace(this, s);

        static string traceText(SysEx e)
        {
            var sb = new global::System.Text.StringBuilder();
            // Every cause in the chain is printed with all its frames, unlike Java, which shortens
            // frames shared with the enclosing trace to "... n more" and also prints suppressed
            // exceptions.
            for (SysEx c = e; c != null; c = c.InnerException)
            {
                if (c != e) sb.Append("Caused by: ");
                sb.Append(Object.instancehelper_toString(c)).Append('\n');
                foreach (var f in instancehelper_getStackTrace(c)) sb.Append("\tat ").Append(f.toString()).Append('\n');
            }
            return sb.ToString();
        }

        public static string instancehelper_getMessage(SysEx e) => e is Throwable t ? t.getMessage() : e.Message;
        public static string instancehelper_toString(SysEx e) => Object.instancehelper_toString(e);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StackTraceElement[] instancehelper_getStackTrace(SysEx e)
        {
            if (e is Throwable t) return t.getStackTrace();
            var fs = frames(new D.StackTrace(e, true));
            return fs.Length > 0 ? fs : frames(new D.StackTrace(0, true));
        }

        public static void instancehelper_printStackTrace(SysEx e) => global::System.Console.Error.Write(traceText(e));
        public static void instancehelper_printStackTrace(SysEx e, java.io.PrintWriter s) { s.write(traceText(e)); s.flush(); }
    }

    public sealed class StackTraceElement : Object
    {
        readonly string cls, method, file;
        readonly int line;
        public StackTraceElement(string declaringClass, string methodName, string fileName, int lineNumber) { cls = declaringClass; method = methodName; file = fileName; line = lineNumber; }
        public string getClassName() => cls;
        public string getMethodName() => method;
        public string getFileName() => file;
        public int getLineNumber() => line;
        public override string toString() => cls + "." + method + "(" + (file == null ? "Unknown Source" : line >= 0 ? file + ":" + line : file) + ")";
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string m) : base(m) { }
        public Exception(string m, SysEx c) : base(m, c) { }
        public Exception(SysEx c) : base(c) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string m) : base(m) { }
        public RuntimeException(string m, SysEx c) : base(m, c) { }
        public RuntimeException(SysEx c) : base(c) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException() { }
        public IllegalArgumentException(string m) : base(m) { }
        public IllegalArgumentException(string m, SysEx c) : base(m, c) { }
        public IllegalArgumentException(SysEx c) : base(c) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException() { }
        public IllegalStateException(string m) : base(m) { }
    }

    public class NumberFormatException : IllegalArgumentException
    {
        public NumberFormatException() { }
        public NumberFormatException(string m) : base(m) { }
    }

    public class UnsupportedOperationException : RuntimeException
    {
        public UnsupportedOperationException() { }
        public UnsupportedOperationException(string m) : base(m) { }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException() { }
        public NullPointerException(string m) : base(m) { }
    }

    public class ClassCastException : RuntimeException
    {
        public ClassCastException() { }
        public ClassCastException(string m) : base(m) { }
    }

    public class ArithmeticException : RuntimeException
    {
        public ArithmeticException() { }
        public ArithmeticException(string m) : base(m) { }
    }

    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException() { }
        public IndexOutOfBoundsException(string m) : base(m) { }
    }

    public class ArrayIndexOutOfBoundsException : IndexOutOfBoundsException
    {
        public ArrayIndexOutOfBoundsException() { }
        public ArrayIndexOutOfBoundsException(string m) : base(m) { }
    }

    public class StringIndexOutOfBoundsException : IndexOutOfBoundsException
    {
        public StringIndexOutOfBoundsException() { }
        public StringIndexOutOfBoundsException(string m) : base(m) { }
        public StringIndexOutOfBoundsException(int index) : base("String index out of range: " + index) { }
    }

    public class InterruptedException : Exception
    {
        public InterruptedException() { }
        public InterruptedException(string m) : base(m) { }
    }
}
