/*
 * Static helpers for reflection and runtime type tests, most of them a single expression the
 * bridge can call. AV maps an interpreter character index to a UTF-16 char through the host's
 * table.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace TelsalinNet
{
    /// <summary>Small reflection and runtime tests the bridge shares.</summary>
    public static class Utils
    {
        /// <summary>
        /// Shared empty arrays, so calls that take no arguments or types need not allocate new
        /// ones.
        /// </summary>
        public static readonly object[] EmptyObjectArray = new object[0];
        public static readonly Type[] EmptyTypeArray = Type.EmptyTypes;

        public static bool IsTargetInvocationException(Exception e) => e is TargetInvocationException;
        public static bool IsThreadAbortException(Exception e) => e is ThreadAbortException;
        public static bool ObjectIsArray(object o) => o is Array;
        public static bool Type_IsSystemArray(Type t) => t == typeof(Array);
        public static bool Type_IsArray(Type t) => t.IsArray;
        public static bool IsConstructor(MethodBase m) => m is ConstructorInfo;
        public static bool IsVoid(Type t) => t == typeof(void);
        public static Type typeof_Object() => typeof(object);
        public static void CallDispose(IDisposable d) => d.Dispose();

        /// <summary>The name in the type's DefaultMemberAttribute, or null.</summary>
        public static string FindDefaultProperty(Type t)
        {
            // A type without a DefaultMemberAttribute makes the cast yield null, and the method
            // returns null.
            var a = (DefaultMemberAttribute)Attribute.GetCustomAttribute(t, typeof(DefaultMemberAttribute));
            return a?.MemberName;
        }

        /// <summary>The folder the bridge is installed in, with a trailing separator.</summary>
        public static string NetInstallDir() =>
            Path.GetDirectoryName(typeof(Utils).Assembly.Location) + "\\";
    }
}

namespace TelsalinNet
{
    /// <summary>The interpreter's atomic vector.</summary>
    public static class AV
    {
        /// <summary>
        /// Only the low 8 bits of av index the table, so 256 and 0 give the same char. Host must be
        /// set through SetHostSTelsalin before the first call.
        /// </summary>
        public static unsafe char ToUnicode(int av) => (char)ToTelsalin.Host->AV[av & 255];
    }
}
