/*
 * Drives .NET objects from the APL side through the bridge's unmanaged entries and Interpreter
 * helpers: constructing, calling members, reading and setting fields, running operators,
 * enumerating, sorting and disposing. Objects travel as GC handles that Module1.GetSavedObject
 * turns back into the .NET instance. Results come back as pockets that are either data or
 * references holding such a handle. Type handles are looked up by name in a cache built from
 * mscorlib and this test assembly, so Counter, Tally and Grid can be reached by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TelsalinHost;
using Xunit;
using static TelsalinHost.Interpreter;

public class Counter
{
    /// <summary>
    /// The parameterless constructor leaves Count at 3, which the field test reads first.
    /// </summary>
    public int Count = 3;
    public Counter() { }
    public Counter(int start) { Count = start; }
}

/// <summary>
/// Tally declares no constructor, so setting Count through it needs a base Counter constructor.
/// </summary>
public class Tally : Counter { }

public static class Grid
{
    /// <summary>
    /// Reads row 1, column 2, which is the last item of a 2-by-3 matrix.
    /// </summary>
    public static int Corner(int[,] m) => m[1, 2];
}

// Jobs 6 to 13, run from the stand-in through the entry table: construct, call, properties and
// indexers, fields, operators, enumerators, sorting, dispose.
public unsafe class ObjectTests
{
    readonly Interpreter apl = new Interpreter();
    readonly tagGCHANDLE* cache;

    public ObjectTests()
    {
        apl.Start();
        cache = apl.Using("mscorlib.dll,TelsalinBridge.Tests.dll");
    }

    tagGCHANDLE* T(string name) => apl.TypeOf(cache, name);
    static object Obj(tagGCHANDLE* h) => Module1.GetSavedObject(h);
    /// <summary>
    /// A reference pocket keeps the object's GC handle in its first slot.
    /// </summary>
    static tagGCHANDLE* Handle(Pocket* reference) => (tagGCHANDLE*)reference->Val[0];
    static Pocket* Int(int i) => Make(4, new int[0], new[] { i });
    static string Show(Pocket* p) => Read(p).ToString();

    [Fact]
    public void StringBuilderIsMadeAppendedAndRead()
    {
        tagGCHANDLE* sb = apl.New(T("System.Text.StringBuilder"), Text("abc"));
        // Append returns the builder itself, so the result is a reference rather than data.
        Assert.Equal(5u, Read(apl.Call(T("System.Text.StringBuilder"), sb, "Append", Text("déf"))).Type);
        Assert.Equal("abcdéf", Show(apl.Call(T("System.Text.StringBuilder"), sb, "ToString", null)));
        // Length is a property but is reached through the same Call. abcdéf is 6 characters long.
        Assert.Equal("6", Show(apl.Call(T("System.Text.StringBuilder"), sb, "Length", null)));

        var slot = (LOCALP*)Alloc(8);
        ((delegate* unmanaged[Cdecl]<void*, void*, void>)apl.Entry("_DumpObjectsToPocket"))(apl.Interfaces, slot);
        Assert.Contains("System.Text.StringBuilder: abcdéf", Array.ConvertAll(Read(slot->p).Items, i => i.ToString()));
    }

    [Fact]
    public void MathMaxPicksItsIntAndDoubleOverloads()
    {
        // An int vector picks Max(int, int), and an int paired with a double picks the double
        // overload, giving 4.5.
        Value i = Read(apl.Call(T("System.Math"), null, "Max", Make(4, new[] { 2 }, new[] { 3, 4 })));
        Assert.Equal((4u, "4"), (i.Type, i.ToString()));
        Value d = Read(apl.Call(T("System.Math"), null, "Max", Nested((IntPtr)Int(3), (IntPtr)Make(5, new int[0], new[] { 4.5 }))));
        Assert.Equal((5u, "4.5"), (d.Type, d.ToString()));
    }

    [Fact]
    public void TryParseFillsItsOutArgument()
    {
        tagGCHANDLE* byRefType = T("Telsalin.ByRef"), int32 = T("System.Int32");
        // The ByRef object carries the out argument. TryParse writes 123 into it on success and 0
        // on failure, and Value reads it back.
        tagGCHANDLE* result = apl.New(byRefType, null);
        Assert.Equal("True", Show(apl.Call(int32, null, "TryParse", Nested((IntPtr)Text("123"), (IntPtr)Ref(result)))));
        Assert.Equal("123", Show(apl.Call(byRefType, result, "Value", null)));
        Assert.Equal("False", Show(apl.Call(int32, null, "TryParse", Nested((IntPtr)Text("1x"), (IntPtr)Ref(result)))));
        Assert.Equal("0", Show(apl.Call(byRefType, result, "Value", null)));

        // Initialised from an sbyte 41, the ByRef passes as a ref int to Interlocked.Increment, so
        // both the result and Value are 42.
        tagGCHANDLE* count = apl.New(byRefType, Make(2, new int[0], new[] { (sbyte)41 }));
        Assert.Equal("42", Show(apl.Call(T("System.Threading.Interlocked"), null, "Increment", Ref(count))));
        Assert.Equal(42, ((Telsalin.ByRef)Obj(count)).Value);
    }

    [Fact]
    public void ObjectAndLongParametersTakeAnyData()
    {
        tagGCHANDLE* listType = T("System.Collections.ArrayList"), list = apl.New(listType, null);
        foreach (IntPtr item in new[] { (IntPtr)Text("six"), (IntPtr)Make(5, new int[0], new[] { 2.5 }), (IntPtr)Make(1, new int[0], new[] { true }), (IntPtr)Nested((IntPtr)Text("ab"), (IntPtr)Int(3)) })
            apl.Call(listType, list, "Add", (Pocket*)item);
        // With an index and a value, Item sets rather than gets: item 2, the boolean true, becomes
        // two, and the nested item arrives as an object[].
        apl.Call(listType, list, "Item", Nested((IntPtr)Int(2), (IntPtr)Text("two")));
        Assert.Equal(new object[] { "six", 2.5, "two", new object[] { "ab", 3 } }, ((System.Collections.ArrayList)Obj(list)).ToArray());
        Assert.Equal("abc|1.5", Show(apl.Call(T("System.String"), null, "Format", Nested((IntPtr)Text("{0}|{1}"), (IntPtr)Text("abc"), (IntPtr)Make(5, new int[0], new[] { 1.5 })))));
        // 600000000 ticks of 100 ns each make 60 seconds, which is one minute.
        Assert.Equal(TimeSpan.FromMinutes(1), Obj(Handle(apl.Call(T("System.TimeSpan"), null, "FromTicks", Int(600000000)))));
    }

    [Fact]
    public void SeveralItemsFitOneParameterOnlyAsAWhole()
    {
        // A two-item vector is not one int, so Abs fails with Error 11 instead of being applied
        // item by item.
        Assert.True(apl.Call(T("System.Math"), null, "Abs", Make(4, new[] { 2 }, new[] { -3, 4 })) == null);
        Assert.Equal(11, apl.Error);
        Assert.True(apl.Call(T("System.String"), null, "IsNullOrEmpty", Nested((IntPtr)Text("ab"), (IntPtr)Text("cd"))) == null);
        Assert.Equal(11, apl.Error);

        Pocket* matrix = Make(4, new[] { 2, 3 }, new[] { 1, 2, 3, 4, 5, 6 });
        // Enclosing the matrix in a nested scalar passes it whole as the single int[,] parameter,
        // where Corner reads 6.
        Assert.Equal("6", Show(apl.Call(T("Grid"), null, "Corner", Make(6, new int[0], new[] { (IntPtr)matrix }))));
        Pocket* names = Nested((IntPtr)Text("a"), (IntPtr)Text("b"), (IntPtr)Text("c"));
        // Enclosing the three names passes them together to the params string[] overload of
        // Path.Combine.
        Assert.Equal(Path.Combine("a", "b", "c"), Show(apl.Call(T("System.IO.Path"), null, "Combine", Make(6, new int[0], new[] { (IntPtr)names }))));
    }

    [Fact]
    public void AnAplFunctionIsTheDelegateParameter()
    {
        var seen = new List<int>();
        // Called once for each list item as the Predicate<int>. It records the item and answers
        // true when the item exceeds 6, so FindAll keeps only 7, and seen shows the order of the
        // calls.
        apl.Functions["Big"] = (arg, inst) => { seen.Add((int)Read((Pocket*)arg).Items[0]); return (IntPtr)Make(1, new int[0], new[] { seen[seen.Count - 1] > 6 }); };
        tagGCHANDLE* list = NewList(out tagGCHANDLE* listType);
        Assert.Equal(new List<int> { 7 }, Obj(Handle(apl.Call(listType, list, "FindAll", Function("Big")))));
        Assert.Equal(new[] { 5, 7 }, seen);
    }

    /// <summary>A List of 5 and 7.</summary>
    tagGCHANDLE* NewList(out tagGCHANDLE* listType)
    {
        // The generic type is named in reflection syntax, with its type argument in brackets.
        listType = T("System.Collections.Generic.List`1[System.Int32]");
        tagGCHANDLE* list = apl.New(listType, null);
        apl.Call(listType, list, "Add", Int(5));
        apl.Call(listType, list, "Add", Int(7));
        return list;
    }

    [Fact]
    public void IndexersAndTheDefaultPropertyOfAListAndAnArray()
    {
        tagGCHANDLE* list = NewList(out tagGCHANDLE* listType);
        // Item with one argument reads index 1. With an index and a value it sets index 0 to 9.
        Assert.Equal("7", Show(apl.Call(listType, list, "Item", Int(1))));
        apl.Call(listType, list, "Item", Nested((IntPtr)Int(0), (IntPtr)Int(9)));
        Assert.Equal(new List<int> { 9, 7 }, Obj(list));

        // The default property as the interpreter reaches it: _FindNetDefaultProp's list (of an
        // indexer object for an array), matched and invoked, each time anew.
        var indexer = (tagGCHANDLE**)Alloc(8);
        var syn = (uint*)Alloc(4);
        var find = (delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, tagGCHANDLE*, tagGCHANDLE**, uint*, tagGCHANDLE*>)apl.Entry("_FindNetDefaultProp");
        Pocket* Default(tagGCHANDLE* obj, tagGCHANDLE* type, Pocket* args)
        {
            // find returns the candidate default members and, when needed, writes an indexer
            // object through indexer. The call then goes to that indexer rather than to obj, and
            // the lookup is made again on every use.
            tagGCHANDLE* items = find(apl.Interfaces, obj, type, indexer, syn);
            return apl.Call(items, true, *indexer != null ? *indexer : obj, args);
        }
        Default(list, listType, Nested((IntPtr)Int(1), (IntPtr)Int(8)));
        // After index 1 is set to 8, the get returns 8, and syn holds the 4 written by the lookup.
        Assert.Equal((4u, "8"), (*syn, Show(Default(list, listType, Int(1)))));

        // Array.CreateInstance(Type, int) receives a reference to the Int32 type and makes a
        // zeroed int[3].
        Pocket* array = apl.Call(T("System.Array"), null, "CreateInstance", Nested((IntPtr)Ref(T("System.Int32")), (IntPtr)Int(3)));
        Assert.Equal(5u, Read(array).Type);
        // For the array, the lookup supplies an indexer object, through which index 2 is set to 42
        // and then read back.
        Default(Handle(array), T("System.Int32[]"), Nested((IntPtr)Int(2), (IntPtr)Int(42)));
        Assert.Equal("42", Show(Default(Handle(array), T("System.Int32[]"), Int(2))));
        Assert.Equal(new[] { 0, 0, 42 }, Obj(Handle(array)));
    }

    /// <summary>
    /// Looks name up with _IsMember, passing a different flag when an object is given than for a
    /// static lookup, then reads the field it found with _GetField into a fresh slot. The member
    /// list is returned as well, so a later _SetField can reuse it.
    /// </summary>
    Pocket* Field(tagGCHANDLE* type, tagGCHANDLE* obj, string name, out tagGCHANDLE* fields)
    {
        int syn;
        var list = (tagGCHANDLE**)Alloc(8);
        fixed (char* n = name)
            Assert.Equal(1, ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*, char*, int*, tagGCHANDLE**, int, int>)apl.Entry("_IsMember"))(type, obj, n, &syn, list, obj != null ? 8 : 0));
        var lp = (LOCALP*)Alloc(8);
        Assert.Equal(0, ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, tagGCHANDLE*, LOCALP*, ThreadMap*, int>)apl.Entry("_GetField"))(apl.Interfaces, obj, *list, lp, null));
        fields = *list;
        return lp->p;
    }

    [Fact]
    public void AFieldIsReadAndSet()
    {
        tagGCHANDLE* type = T("Counter"), counter = apl.New(type, null);
        Assert.Equal("3", Show(Field(type, counter, "Count", out tagGCHANDLE* fields)));
        var lp = (LOCALP*)Alloc(8);
        lp->p = Int(8);
        // Writes 8 into the field that the earlier lookup found.
        Assert.Equal(0, ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, tagGCHANDLE*, LOCALP*, ThreadMap*, int>)apl.Entry("_SetField"))(apl.Interfaces, counter, fields, lp, null));
        Assert.Equal(8, ((Counter)Obj(counter)).Count);
    }

    [Fact]
    public void OperatorsAndEnumOr()
    {
        tagGCHANDLE* dateType = T("System.DateTime");
        tagGCHANDLE* march = apl.New(dateType, Make(4, new[] { 3 }, new[] { 2024, 3, 1 }));
        tagGCHANDLE* january = apl.New(dateType, Make(4, new[] { 3 }, new[] { 2024, 1, 1 }));
        var result = (LOCALP*)Alloc(8);
        fixed (char* op = "op_Subtraction")
            Assert.Equal(0, ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, LOCALP*, tagGCHANDLE*, tagGCHANDLE*, LOCALP*, char*, int, int>)apl.Entry("RunBinaryOperator"))(apl.Interfaces, null, march, january, result, op, 2));
        Assert.Equal(TimeSpan.FromDays(60), Obj(Handle(result->p)));

        tagGCHANDLE* access = T("System.IO.FileAccess");
        // Enum members are read as static fields, which come back as references.
        Pocket* read = Field(access, null, "Read", out tagGCHANDLE* f), write = Field(access, null, "Write", out f);
        // AddEnum combines the two flags, so Read or Write gives ReadWrite.
        Assert.Equal(1, ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, LOCALP*, tagGCHANDLE*, tagGCHANDLE*, LOCALP*, int>)apl.Entry("AddEnum"))(apl.Interfaces, null, Handle(read), Handle(write), result));
        Assert.Equal(FileAccess.ReadWrite, Obj(Handle(result->p)));
    }

    [Fact]
    public void AListIsEnumeratedOneByOneAndAllAtOnce()
    {
        tagGCHANDLE* list = NewList(out tagGCHANDLE* listType);
        var create = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*>)apl.Entry("_EnumeratorCreate");
        var next = (delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, LOCALP*, int>)apl.Entry("_EnumeratorGetNext");
        tagGCHANDLE* e = create(list);
        var lp = (LOCALP*)Alloc(8);
        var items = new List<string>();
        // lp->p is reset before each call, so a stale item cannot look like a new one. The loop
        // ends when next returns non-zero or leaves the slot empty.
        for (lp->p = null; next(apl.Interfaces, e, lp) == 0 && lp->p != null; lp->p = null)
            items.Add(Show(lp->p));
        Assert.Equal(new[] { "5", "7" }, items);

        int err;
        // A fresh enumerator is needed, since the first one is used up. GetAll collects every item
        // under one handle.
        tagGCHANDLE* all = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, int*, tagGCHANDLE*>)apl.Entry("_EnumeratorGetAll"))(apl.Interfaces, create(list), &err);
        Assert.Equal("5 7", Show(apl.Data(all)));
        // A Type object is not enumerable, so no enumerator is created.
        Assert.True(create(T("System.Int32")) == null);

        e = create(Module1.SaveObject(new System.Collections.ArrayList { 5, null, 7 }));
        for (items.Clear(), lp->p = null; next(apl.Interfaces, e, lp) == 0 && lp->p != null; lp->p = null)
            items.Add(lp->p->pData == 0xA005 ? Obj(Handle(lp->p))?.ToString() : Show(lp->p));
        Assert.Equal(new[] { "5", null, "7" }, items);
    }

    [Fact]
    public void VersionsAreSortedUpAndDown()
    {
        tagGCHANDLE* version = T("System.Version");
        string[] texts = { "1.10", "1.2", "0.9" };
        // Room for three 4-byte handles. Each pass makes fresh Version objects in the order 1.10,
        // 1.2, 0.9.
        var handles = (int*)Alloc(12);
        var sort = (delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, int*, uint, int, int>)apl.Entry("_SortRefArray");
        for (int up = 1; up >= 0; up--)
        {
            for (int i = 0; i < 3; i++)
                handles[i] = (int)apl.New(version, Text(texts[i]));
            Assert.Equal(0, sort(apl.Interfaces, handles, 3, up));
            // The sort leaves the original positions in sorted order. Versions compare
            // numerically, so 1.10 is greater than 1.2: ascending gives 2 1 0 and descending gives
            // 0 1 2.
            Assert.Equal(up == 1 ? new[] { 2, 1, 0 } : new[] { 0, 1, 2 }, new[] { handles[0], handles[1], handles[2] });
        }
    }

    [Fact]
    public void BaseConstructorsRunOnTheNewObject()
    {
        tagGCHANDLE* tally = apl.New(T("Tally"), null);
        var call = (tagNET_FROM_APL*)Alloc(sizeof(tagNET_FROM_APL));
        call->tSavePos = T("Tally");
        call->ema.largs.p = Int(8);
        // Finds which base constructor of Tally fits the argument 8.
        int n = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagNET_FROM_APL*, int>)apl.Entry("_FindBaseConstructorMatch"))(apl.Interfaces, call);
        Assert.True(n >= 0);
        call->nobj = tally;
        call->nmethod = n;
        // The constructor found runs on the existing object, and Count changes from its initial 3
        // to 8.
        Assert.Equal(0, ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagNET_FROM_APL*, int>)apl.Entry("_CallBaseConstructor", 1))(apl.Interfaces, call));
        Assert.Equal(8, ((Counter)Obj(tally)).Count);

        var args = (strExecuteMethodArgs*)Alloc(sizeof(strExecuteMethodArgs));
        args->tSavePos = tally;
        args->classPos = T("Tally");
        args->largs.p = Int(11);
        // The other form of _CallBaseConstructor takes the object, the class and the arguments in
        // one structure, and it sets Count to 11.
        Assert.Equal(0, ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, strExecuteMethodArgs*, int>)apl.Entry("_CallBaseConstructor", 0))(apl.Interfaces, args));
        Assert.Equal(11, ((Counter)Obj(tally)).Count);
    }

    [Fact]
    public void ANullResultIsNull()
    {
        Pocket* r = apl.Call(T("System.Environment"), null, "GetEnvironmentVariable", Text("NO_SUCH_VARIABLE_HERE"));
        // A null result comes back as a reference to a Telsalin.Null object rather than as no
        // result.
        Assert.IsType<Telsalin.Null>(Obj(Handle(r)));
    }

    [Fact]
    public void DisposedStreamAndAThrowingMethodGiveError90()
    {
        tagGCHANDLE* streamType = T("System.IO.MemoryStream");
        tagGCHANDLE* stream = apl.New(streamType, null);
        var handles = (tagGCHANDLE**)Alloc(8);
        handles[0] = stream;
        // Disposes the one stream in the handle array. A return of 0 means success.
        Assert.Equal(0, ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE**, uint, int>)apl.Entry("_CallDispose"))(apl.Interfaces, handles, 1));
        // Calling a member on the disposed stream sets Error 90 and keeps the
        // ObjectDisposedException as LastException. Parse on bad text below does the same with a
        // FormatException.
        Assert.True(apl.Call(streamType, stream, "ReadByte", null) == null);
        Assert.Equal(90, apl.Error);
        Assert.IsType<ObjectDisposedException>(Obj(apl.LastException));

        apl.Call(T("System.Int32"), null, "Parse", Text("abc"));
        Assert.Equal(90, apl.Error);
        Assert.IsType<FormatException>(Obj(apl.LastException));
    }
}
