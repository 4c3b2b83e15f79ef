using System;

namespace Telsalin
{
    /// <summary>Only named by an alias in Module1.4.cs.</summary>
    public static class StackTraceUtility { }

    /// <summary>The interpreter that an exported class runs in, handed to its constructors.</summary>
    public class TelsalinInterpreter { }

    /// <summary>A value passed by reference: the callee's new value is read back from Value.</summary>
    public class ByRef
    {
        public object Value { get; set; }
        public ByRef() { }
        public ByRef(object value) { Value = value; }
        public static ByRef Convert(object o) => o as ByRef;

        /// <summary>The value as a vector of strings: each item's text, or the one value's.</summary>
        public string[] ToStringVector() =>
            Value is System.Collections.IEnumerable items && !(Value is string)
                ? System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Cast<object>(items), o => o?.ToString()))
                : new[] { Value?.ToString() };
    }
}

namespace Telsalin.APL
{
    /// <summary>How a pocket holds its values: a simple array, or pointers to element pockets.</summary>
    public enum Vtype { Simple, ElementValPocket, Other }
}

namespace Telsalin.Tokens
{
    /// <summary>The kind of a pocket, from the low nibble of its header word.</summary>
    public enum PocketKind { Function = 3, Nested = 7, Indirect = 9, Simple = 15 }
}

namespace Telsalin.TypeConverters
{
    /// <summary>Conversions from APL values that a program registers ahead of the built-in ones.</summary>
    public static class Converters
    {
        static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, Func<object, object>> registered =
            new System.Collections.Concurrent.ConcurrentDictionary<Type, Func<object, object>>();

        /// <summary>From now on an APL value for a t is convert applied to the value's natural .NET form.</summary>
        public static void Register(Type t, Func<object, object> convert) => registered[t] = convert;

        internal static unsafe bool RunCustomConvertFromPocket(sTelsalinInterfaces* sdyalog, Type t, ref object value, Pocket* p)
        {
            if (!registered.TryGetValue(t, out Func<object, object> convert))
                return false;
            value = convert(Module1.PockToObject(sdyalog, p));
            return true;
        }
    }
}
