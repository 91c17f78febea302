// Stand-in for IKVM.Runtime.ByteCodeHelper (IKVM runtime): maps .NET runtime exceptions to their java.lang twins
using System;
using System.Threading;

namespace IKVM.Runtime
{
    public static class ByteCodeHelper
    {
        [Flags]
        public enum MapFlags
        {
            None = 0,
            NoRemapping = 1,
            Unused = 2
        }

        public static T MapException<T>(Exception x, MapFlags mode) where T : Exception
        {
            if (x is java.lang.Throwable || (mode & MapFlags.NoRemapping) != 0) return x as T;
            // Other types return unmapped; IKVM also maps ArrayTypeMismatchException to
            // ArrayStoreException.
            java.lang.Throwable mapped = x switch
            {
                NullReferenceException => new java.lang.NullPointerException(),
                InvalidCastException => new java.lang.ClassCastException(x.Message),
                IndexOutOfRangeException or ArgumentOutOfRangeException => new java.lang.ArrayIndexOutOfBoundsException(x.Message),
                DivideByZeroException => new java.lang.ArithmeticException("/ by zero"),
                ThreadInterruptedException => new java.lang.InterruptedException(),
                _ => null
            };
            if (mapped == null) return x as T;
            mapped.setTraceFrom(x);
            return mapped as T;
        }
    }
}
