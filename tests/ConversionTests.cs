/*
 * Round-trips values between APL pockets and .NET objects through Module1's conversion entry
 * points. Each test builds pockets with the statically imported Make, Text, Nested and Scalar
 * helpers. It converts them with PockToType toward a named target, or with PockToObject when there
 * is no target, and compares the results with ordinary .NET values. The reverse direction goes
 * through ObjectToPock, and its result is inspected with Read. The later tests feed the same
 * pockets to FindMatch and CoerceParameters to show how a call picks an overload, and one
 * registers a custom converter.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Telsalin;
using TelsalinHost;
using Xunit;
using static TelsalinHost.Interpreter;

// Job 5: APL arrays built by the stand-in to .NET values through PockToType and PockToObject,
// .NET values back to APL through ObjectToPock, and the overload scoring that rests on them.
public unsafe class ConversionTests
{
    /// <summary>
    /// xUnit constructs this class once per test, so every test gets its own Interpreter, started
    /// in the constructor before its Interfaces pointer is kept in s.
    /// </summary>
    readonly Interpreter apl = new Interpreter();
    readonly sTelsalinInterfaces* s;

    public ConversionTests()
    {
        apl.Start();
        s = apl.Interfaces;
    }

    /// <summary>
    /// Converts pocket p to target type t. An el of -1 converts the whole pocket, while a
    /// non-negative el picks one element, as in To(typeof(int), v, 1) giving 2 from the vector 1 2
    /// 3. A conversion with no converter comes back as null, which the Int16 case relies on.
    /// </summary>
    object To(Type t, Pocket* p, int el = -1) => Module1.PockToType(s, p, el, t);
    /// <summary>
    /// An empty shape array makes a rank-0 pocket that holds the one value.
    /// </summary>
    static Pocket* Scalar<T>(uint type, T v) => Make(type, new int[0], new[] { v });

    [Fact]
    public void ScalarsToEachNumericTarget()
    {
        Pocket* b = Scalar(1, true), i8 = Scalar(2, (sbyte)-5), i16 = Scalar(3, (short)300),
                i32 = Scalar(4, 70000), d = Scalar(5, 2.5);
        // The true scalar becomes 1, 1.0, (byte)1 or 1m for each numeric target rather than
        // failing.
        Assert.Equal(new object[] { true, 1, 1.0, (byte)1, 1m }, new[] { typeof(bool), typeof(int), typeof(double), typeof(byte), typeof(decimal) }.Select(t => To(t, b)));
        Assert.Equal(new object[] { -5, -5.0, (sbyte)-5, -5L, -5m }, new[] { typeof(int), typeof(double), typeof(sbyte), typeof(long), typeof(decimal) }.Select(t => To(t, i8)));
        Assert.Equal(new object[] { 300, (ushort)300, 300f }, new[] { typeof(int), typeof(ushort), typeof(float) }.Select(t => To(t, i16)));
        Assert.Equal(new object[] { 70000, 70000u, 70000L, 70000.0 }, new[] { typeof(int), typeof(uint), typeof(long), typeof(double) }.Select(t => To(t, i32)));
        Assert.Equal(new object[] { 2.5, 2.5f, 2.5m }, new[] { typeof(double), typeof(float), typeof(decimal) }.Select(t => To(t, d)));
        // An integer scalar converts to an enum by its underlying value, so 5 becomes
        // DayOfWeek.Friday.
        Assert.Equal(DayOfWeek.Friday, To(typeof(DayOfWeek), Scalar(2, (sbyte)5)));
        Assert.Null(To(typeof(short), i32)); // no 4-byte integer to Int16 converter
    }

    [Fact]
    public void VectorsAndMatricesToArrays()
    {
        Pocket* v = Make(4, new[] { 3 }, new[] { 1, 2, 3 });
        Pocket* m = Make(3, new[] { 2, 3 }, new short[] { 1, 2, 3, 4, 5, 6 });
        Pocket* bits = Make(1, new[] { 2, 2 }, new[] { true, false, false, true });
        Assert.Equal(new[] { 1, 2, 3 }, To(typeof(int[]), v));
        Assert.Equal(new[] { 1.0, 2, 3 }, To(typeof(double[]), v));
        // With no target, the element type and rank come from the pocket itself: the int vector
        // gives int[], the short matrix short[,] and the boolean matrix bool[,], each filled row
        // by row.
        Assert.Equal(new[] { 1, 2, 3 }, Module1.PockToObject(s, v));
        Assert.Equal(new int[,] { { 1, 2, 3 }, { 4, 5, 6 } }, To(typeof(int[,]), m));
        Assert.Equal(new short[,] { { 1, 2, 3 }, { 4, 5, 6 } }, Module1.PockToObject(s, m));
        // A boolean matrix converted to int[,] maps true to 1 and false to 0.
        Assert.Equal(new[,] { { 1, 0 }, { 0, 1 } }, To(typeof(int[,]), bits));
        Assert.Equal(new[,] { { true, false }, { false, true } }, Module1.PockToObject(s, bits));
        Assert.Equal(2, To(typeof(int), v, 1));
    }

    [Fact]
    public void CharactersOfEachWidth()
    {
        Assert.Equal("a⍺b", To(typeof(string), Make(0, new[] { 3 }, "a⍺b".ToCharArray())));
        Assert.Equal('⍵', To(typeof(char), Scalar(0, '⍵')));
        // Without a target a character vector becomes a string, while a character matrix stays a
        // char[,] and an explicit char[] target gives an array.
        Assert.Equal("⍺⍵", Module1.PockToObject(s, Make(0, new[] { 2 }, "⍺⍵".ToCharArray())));
        Assert.Equal("café", To(typeof(string), Make(7, new[] { 4 }, "café".ToCharArray())));
        Assert.Equal("x⍴y", Module1.PockToObject(s, Text("x⍴y")));
        // The item 0x1F600 does not fit in 16 bits, so it becomes a surrogate pair in the
        // resulting string.
        Assert.Equal("a😀", To(typeof(string), Make(9, new[] { 2 }, new[] { 'a', 0x1F600 })));
        Assert.Equal(new[,] { { 'a', 'b' }, { 'c', 'd' } }, Module1.PockToObject(s, Make(8, new[] { 2, 2 }, "abcd".ToCharArray())));
        Assert.Equal(new[] { '⍺', 'b' }, To(typeof(char[]), Make(0, new[] { 2 }, "⍺b".ToCharArray())));
    }

    [Fact]
    public void NestedArrays()
    {
        Pocket* n = Nested((IntPtr)Text("ab"), (IntPtr)Scalar(4, 7), (IntPtr)Make(5, new[] { 2 }, new[] { 1.5, 2.5 }));
        // Each item of a nested pocket is converted on its own, giving an object[] of a string, an
        // int and a double[].
        var o = (object[])Module1.PockToObject(s, n);
        Assert.Equal("ab", o[0]);
        Assert.Equal(7, o[1]);
        Assert.Equal(new[] { 1.5, 2.5 }, o[2]);
        Assert.Equal(new[] { "ab", "cd" }, To(typeof(string[]), Nested((IntPtr)Text("ab"), (IntPtr)Text("cd"))));
    }

    [Fact]
    public void DecimalFloatsBothWays()
    {
        Pocket* v = Make(14, new[] { 2 }, new[] { "1.5", "0.1" });
        // The decimal-float items are given as text. They convert to decimal and double targets
        // and, with no target, to Dec128 values.
        Assert.Equal(new[] { 1.5m, 0.1m }, To(typeof(decimal[]), v));
        Assert.Equal(new[] { 1.5, 0.1 }, To(typeof(double[]), v));
        Assert.Equal(new[] { new Dec128(1.5), new Dec128(0.1) }, Module1.PockToObject(s, v));
        // The exponent form 1E-1 is the same number as 0.1, so it compares equal to Dec128(0.1).
        Assert.Equal(new Dec128(0.1), Module1.PockToObject(s, Make(14, new int[0], new[] { "1E-1" })));

        Value back = Read(Module1.ObjectToPock(s, new[] { 1.25m, -3m }));
        Assert.Equal(14u, back.Type);
        // Going back, each decimal becomes coefficient-and-exponent text: 1.25 is 125 times 10 to
        // the -2, and -3 carries a zero exponent.
        Assert.Equal(new object[] { "+125E-2", "-3E+0" }, back.Items);
        Assert.Equal("+1E-1", Read(Module1.ObjectToPock(s, new Dec128(0.1))).Items[0]);
    }

    [Fact]
    public void DotNetValuesBackToApl()
    {
        // A rectangular int array keeps its shape 2 3 and lays out its items in row-major order.
        Value m = Read(Module1.ObjectToPock(s, new[,] { { 1, 2, 3 }, { 4, 5, 6 } }));
        Assert.Equal(4u, m.Type);
        Assert.Equal(new[] { 2, 3 }, m.Shape);
        Assert.Equal(new object[] { 1, 2, 3, 4, 5, 6 }, m.Items);
        Assert.Equal((8u, "héllo⍺"), (Read(Module1.StringToPock(s, "héllo⍺")).Type, Read(Module1.ObjectToPock(s, "héllo⍺")).ToString()));
        Assert.Equal(new object[] { true, false, true }, Read(Module1.ObjectToPock(s, new[] { true, false, true })).Items);
        // The float 2.5 is exactly representable, so it arrives as 2.5 unchanged.
        Assert.Equal(new object[] { 2.5 }, Read(Module1.ObjectToPock(s, 2.5f)).Items);
        // A single char becomes a rank-0 pocket, not a one-item vector.
        Assert.Equal((0, 'x'), (Read(Module1.ObjectToPock(s, 'x')).Shape.Length, Read(Module1.ObjectToPock(s, 'x')).Items[0]));

        var sb = new StringBuilder("ref");
        // The StringBuilder has no data form, so inside the nested result it becomes a reference
        // pocket whose first item is a GC handle. Both GetSavedObject on that handle and
        // PockToObject on a Ref to it return the very same instance.
        Value nested = Read(Module1.ObjectToPock(s, new object[] { 1, "ab", sb }));
        Assert.Equal(6u, nested.Type);
        Assert.Equal("ab", nested.Items[1].ToString());
        Value r = (Value)nested.Items[2];
        Assert.Equal(5u, r.Type);
        Assert.Same(sb, Module1.GetSavedObject((tagGCHANDLE*)(IntPtr)r.Items[0]));
        Assert.Same(sb, Module1.PockToObject(s, Ref((tagGCHANDLE*)(IntPtr)r.Items[0])));
        // For this call, with 0 as its last argument, ObjectToNewPock keeps even a string as a
        // reference pocket rather than turning it into characters.
        Assert.Equal(5u, Read(Module1.ObjectToNewPock(s, "kept as a reference", 0)).Type);
    }

    /// <summary>
    /// Collects the public methods of t that share one name and have exactly n parameters, to serve
    /// as the candidate set for overload matching.
    /// </summary>
    static MethodBase[] Overloads(Type t, string name, int n) =>
        t.GetMethods().Where(m => m.Name == name && m.GetParameters().Length == n).ToArray<MethodBase>();

    /// <summary>
    /// Wraps the arguments in a LOCALP, lets FindMatch score the candidates and return the chosen
    /// index, then has CoerceParameters turn the pocket into that overload's argument array. A
    /// negative index means no overload fits, and then both chosen and the result are null. Invoke
    /// is given a null target, so only static methods can be called this way.
    /// </summary>
    object Call(MethodBase[] set, Pocket* args, out MethodBase chosen)
    {
        var lp = (LOCALP*)Alloc(8);
        lp->p = args;
        int i = Module1.FindMatch(s, set, lp, 0);
        chosen = i < 0 ? null : set[i];
        return i < 0 ? null : set[i].Invoke(null, Module1.CoerceParameters(s, set[i], lp));
    }

    [Fact]
    public void OverloadScoringChoosesByArgument()
    {
        MethodBase[] max = Overloads(typeof(Math), "Max", 2);
        // Two ints fit Math.Max(int, int), and two doubles pick the double overload.
        Assert.Equal(4, Call(max, Make(4, new[] { 2 }, new[] { 3, 4 }), out MethodBase m));
        Assert.Equal(typeof(int), m.GetParameters()[0].ParameterType);
        Assert.Equal(4.5, Call(max, Make(5, new[] { 2 }, new[] { 3.0, 4.5 }), out m));
        Assert.Equal(typeof(double), m.GetParameters()[0].ParameterType);
        // With a mixed nested argument of an int and 4.5, the result 4.5 comes back as a double.
        Assert.Equal(4.5, Call(max, Nested((IntPtr)Scalar(4, 3), (IntPtr)Scalar(5, 4.5)), out m));

        MethodBase[] toString = Overloads(typeof(Convert), "ToString", 1);
        // For Convert.ToString, an int scalar selects the Int32 overload and text selects the
        // String one.
        Assert.Equal("12", Call(toString, Scalar(4, 12), out m));
        Assert.Equal(typeof(int), m.GetParameters()[0].ParameterType);
        Assert.Equal("text", Call(toString, Text("text"), out m));
        Assert.Equal(typeof(string), m.GetParameters()[0].ParameterType);
    }

    [Fact]
    public void AValueThatCannotConvertIsRefused()
    {
        // Text matches no parameter of Math.Abs, so FindMatch reports no overload and nothing is
        // invoked.
        Assert.Null(Call(Overloads(typeof(Math), "Abs", 1), Text("abc"), out MethodBase m));
        Assert.Null(m);
        // PockToString refuses an integer pocket by throwing rather than returning a value.
        Assert.Throws<TelsalinNoConversionException>(() => Module1.PockToString(Scalar(4, 1)));
    }

    public class Celsius { public double Degrees; }

    [Fact]
    public void RegisteredConvertersComeFirst()
    {
        Telsalin.TypeConverters.Converters.Register(typeof(Celsius), v => new Celsius { Degrees = Convert.ToDouble(v) });
        Assert.Equal(21.5, ((Celsius)To(typeof(Celsius), Scalar(5, 21.5))).Degrees);
    }
}
