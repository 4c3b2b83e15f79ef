/*
 * Drives the bridge's reflection entries the way the interpreter does: each call fetches a native
 * entry by name from apl.Entry, casts it to an unmanaged Cdecl function pointer, passes UTF-16
 * strings pinned with fixed, and turns returned handles back into objects with Obj. The
 * constructor starts an interpreter and loads an assembly cache, which Type, Member and the
 * namespace checks then search. Results are read from returned handles and codes, and from the
 * interpreter's Session text, LastException and Syserror.
 */
using System;
using System.IO;
using TelsalinHost;
using Xunit;
using static TelsalinHost.Interpreter;

/// <summary>
/// Fixture with one public member of each kind the lookups classify, plus an internal field and a
/// protected method that the lookups must not report.
/// </summary>
public class Sample
{
    public int Count;
    public string Name { get; set; }
    public int this[int i] => 2 * i;
    public event EventHandler Changed;
    public int Twice(int x) => 2 * x;
    public int Twice(double x) => (int)(2 * x);
    public virtual void Over() => Changed?.Invoke(this, EventArgs.Empty);
    public static void Stat() { }
    protected void Prot() { }
    internal int Hidden;
    public class Inner { }
}

/// <summary>
/// Sample never names this interface in its declaration, yet the implementation test still expects
/// its Twice to match.
/// </summary>
public interface ITwice { int Twice(int x); int Twice(double x); }

// Jobs 2, 3, 4 and 14 through the entry table: assemblies, types and namespaces, members,
// exceptions and display.
public unsafe class ReflectionTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own started interpreter
    /// and cache.
    /// </summary>
    readonly Interpreter apl = new Interpreter();
    /// <summary>
    /// Handle to the assembly cache returned by Load; Type and the namespace checks search it.
    /// </summary>
    readonly tagGCHANDLE* cache;

    public ReflectionTests()
    {
        apl.Start();
        cache = Load("mscorlib.dll,TelsalinBridge.Tests.dll");
    }

    /// <summary>
    /// Calls _LoadAssemblies with a comma-separated list of file names or paths and returns the
    /// cache handle; the two middle handles are passed as null.
    /// </summary>
    tagGCHANDLE* Load(string names)
    {
        var load = (delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, tagGCHANDLE*, char*, tagGCHANDLE*>)apl.Entry("_LoadAssemblies");
        fixed (char* n = names)
            return load(apl.Interfaces, null, null, n);
    }

    tagGCHANDLE* Type(string name)
    {
        fixed (char* n = name)
            return ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, char*, tagGCHANDLE*>)apl.Entry("_IsType"))(cache, n);
    }

    static object Obj(tagGCHANDLE* h) => Module1.GetSavedObject(h);

    [Fact]
    public void AssembliesAreLoadedByNamePathOrMatch()
    {
        // The list mixes a bare file name, a full path built from the TelsalinHost assembly's
        // folder with slashes turned to backslashes, and a framework name; the three GetType
        // checks show each one was loaded.
        string here = Path.GetDirectoryName(typeof(Interpreter).Assembly.Location);
        // Not beside the test host: found in the bridge's folder.
        tagGCHANDLE* c = Load("Microsoft.VisualStudio.CodeCoverage.Shim.dll," + Path.Combine(here, "TelsalinHost.dll").Replace('/', '\\') + ",mscorlib.dll");
        var ac = (AssemblyCache)Obj(c);
        Assert.NotNull(ac.GetType("Microsoft.VisualStudio.CodeCoverage.Shim"));
        Assert.NotNull(ac.GetType("TelsalinHost.Interpreter"));
        Assert.NotNull(ac.GetType("System.Text.StringBuilder"));

        // A missing assembly does not throw: the failure and the name are written to the
        // interpreter's session text instead.
        Load("NoSuchAssembly.dll");
        Assert.Contains("Assembly load failed:", apl.Session.ToString());
        Assert.Contains("NoSuchAssembly.dll", apl.Session.ToString());

        // ⎕USING of a framework assembly that nothing loaded yet: the interpreter resolves its name.
        Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "System.Runtime.Caching");
        Assert.True(apl.TypeOf(apl.Using("System.Runtime.Caching.dll,mscorlib.dll"), "System.Runtime.Caching.MemoryCache") != null, apl.Session.ToString());
    }

    [Fact]
    public void TypesAndNamespacesAreFound()
    {
        Assert.Equal(typeof(Sample), Obj(Type("Sample")));
        Assert.Equal(typeof(System.Text.StringBuilder), Obj(Type("System.Text.StringBuilder")));
        Assert.True(Type("Nothing.Here") == null);
        // _GetMyType resolves a bare name relative to an enclosing type, here the nested Inner
        // inside Sample.
        fixed (char* inner = "Inner")
            Assert.Equal(typeof(Sample.Inner), Obj(((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, tagGCHANDLE*, char*, tagGCHANDLE*>)apl.Entry("_GetMyType"))(apl.Interfaces, Type("Sample"), cache, inner)));

        var isNamespace = (delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, char*, byte>)apl.Entry("_IsNamespace");
        // Only whole namespace names count: the prefix System.Coll gives 0.
        fixed (char* ns = "System.Collections") Assert.Equal(1, isNamespace(apl.Interfaces, cache, ns));
        fixed (char* ns = "System.Coll") Assert.Equal(0, isNamespace(apl.Interfaces, cache, ns));

        // This entry takes no cache and searches a comma list; with one type or namespace in the
        // list it gives 1, and with none it gives -1.
        var either = (delegate* unmanaged[Cdecl]<char*, int>)apl.Entry("_IsTypeOrNamespace");
        fixed (char* l = "Nothing.Here,System.Text.StringBuilder") Assert.Equal(1, either(l));
        fixed (char* l = "Nothing.Here,System.Collections.Generic") Assert.Equal(1, either(l));
        fixed (char* l = "Nothing.Here,Sys") Assert.Equal(-1, either(l));
    }

    /// <summary>
    /// Wraps _IsMember on Sample: returns the kind code, passes back the syntax code, and reads the
    /// object whose handle the entry writes into an eight-byte slot from Alloc.
    /// </summary>
    int Member(string name, int flags, out int syn, out object list)
    {
        var isMember = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*, char*, int*, tagGCHANDLE**, int, int>)apl.Entry("_IsMember");
        int s;
        var lst = (tagGCHANDLE**)Alloc(8);
        int kind;
        fixed (char* n = name)
            kind = isMember(Type("Sample"), null, n, &s, lst, flags);
        syn = s;
        list = Obj(*lst);
        return kind;
    }

    [Fact]
    public void MembersAreClassified()
    {
        // Kind codes as the tests expect them: 1 for the field Count, 2 for the property Name, 3
        // for methods with both Twice overloads in one array, 10 for the nested class.
        Assert.Equal(1, Member("Count", 8, out int syn, out object list));
        Assert.Equal(2, Member("Name", 8, out syn, out list));
        Assert.Equal(3, Member("Twice", 8, out syn, out list));
        Assert.Equal(4 | 32, syn);
        Assert.Equal(2, ((Array)list).Length);
        Assert.Equal(3, Member("Item", 8, out syn, out list)); // an indexer becomes its getter
        Assert.Equal("get_Item", ((System.Reflection.MemberInfo[])list)[0].Name);
        // For a nested type the list is the Type itself, not an array.
        Assert.Equal(10, Member("Inner", 8, out syn, out list));
        Assert.Equal(typeof(Sample.Inner), list);
        // The internal field and the protected method are not found, so non-public members give
        // kind 0.
        Assert.Equal(0, Member("Hidden", 8, out syn, out list));
        Assert.Equal(0, Member("Prot", 8, out syn, out list));

        fixed (char* ev = "Changed")
        fixed (char* no = "Count")
        {
            var isEvent = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, char*, int>)apl.Entry("_IsEvent");
            Assert.Equal(1, isEvent(Type("Sample"), ev));
            Assert.Equal(0, isEvent(Type("Sample"), no));
        }
    }

    [Fact]
    public void MemberFlagsAndInterfaceImplementation()
    {
        var flags = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, char*, uint, uint>)apl.Entry("_GetMemberFlags");
        // The public virtual Over gives 0x8001 with the flag argument 4, while the protected Prot
        // gives 0 as if absent.
        fixed (char* n = "Over") Assert.Equal(0x8001u, flags(Type("Sample"), n, 4));
        fixed (char* n = "Prot") Assert.Equal(0u, flags(Type("Sample"), n, 4));
        var implements = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*, char*, uint, uint>)apl.Entry("_ClassImplementsMember");
        fixed (char* n = "Twice") Assert.Equal(1u, implements(Type("Sample"), Type("ITwice"), n, 5));
    }

    [Fact]
    public void OverloadsAreShown()
    {
        Member("Twice", 8, out int syn, out object list);
        // The entry reads a MethodBase array through methodHandle, so the MemberInfo array from
        // Member is converted element by element first.
        var args = (GetMethodDisplayFormArgs*)Alloc(sizeof(GetMethodDisplayFormArgs));
        args->methodHandle = Module1.SaveObject(Array.ConvertAll((Array)list as System.Reflection.MemberInfo[], m => (System.Reflection.MethodBase)m));
        Assert.Equal(1, ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, GetMethodDisplayFormArgs*, int>)apl.Entry("_GetMethodDisplayForm"))(apl.Interfaces, args));
        Value shown = Read(args->result);
        // Each overload is shown with short type names, and the test expects the int overload
        // before the double one.
        Assert.Equal(new[] { "Int32 Twice(Int32)", "Int32 Twice(Double)" }, Array.ConvertAll(shown.Items, i => i.ToString()));
        Assert.Equal("Twice", Obj(((delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*>)apl.Entry("MethodName"))(args->methodHandle)));
        var cons = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, int*, tagGCHANDLE*>)apl.Entry("_GetConstructors");
        int f;
        // Sample declares no constructor, so only the default one comes back; the value written to
        // f is not checked.
        Assert.Single((Array)Obj(cons(Type("Sample"), &f)));
    }

    [Fact]
    public void ExceptionsBecomeAplErrors()
    {
        var e = new InvalidOperationException("bad state");
        // A plain .NET exception gives 90 and is kept as LastException.
        Assert.Equal(90, Module1.ReturnException(apl.Interfaces, e));
        Assert.Same(e, Obj(apl.LastException));
        // When the inner exception is a TelsalinErrorException, its own error number, 11, is
        // returned instead.
        Assert.Equal(11, Module1.ReturnException(apl.Interfaces, new Exception("outer", new TelsalinErrorException(11, "DOMAIN ERROR"))));

        var make = (delegate* unmanaged[Cdecl]<LOCALP*, tagGCHANDLE*>)apl.Entry("_CreateException");
        var cutback = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, int>)apl.Entry("IsCutbackException");
        // The message travels as text in a LOCALP; one starting DEBUG CUTSTACK makes
        // IsCutbackException report 1, plain text 0.
        var lp = (LOCALP*)Alloc(8);
        lp->p = Text("DEBUG CUTSTACK here");
        Assert.Equal(1, cutback(make(lp)));
        lp->p = Text("plain");
        Assert.Equal(0, cutback(make(lp)));

        fixed (char* msg = "VALUE ERROR")
        fixed (char* stack = "f[1]")
        fixed (char* src = "ws")
        {
            // The four arguments land in order in Error, Message, StackTrace and Source; the final
            // handle is passed as null.
            var t = (Telsalin.TelsalinException)Obj(((delegate* unmanaged[Cdecl]<int, char*, char*, char*, tagGCHANDLE*, tagGCHANDLE*>)apl.Entry("_CreateTelsalinException"))(6, msg, stack, src, null));
            Assert.Equal((6, "VALUE ERROR", "f[1]", "ws"), (t.Error, t.Message, t.StackTrace, t.Source));
        }

        ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, int, void>)apl.Entry("_DisplayException"))(apl.Interfaces, Module1.SaveObject(new Exception("outer", e)), 0);
        // The display writes the outer exception first and each inner one on the next line,
        // indented by one space.
        Assert.Contains("System.Exception: outer\n System.InvalidOperationException: bad state", apl.Session.ToString());

        // _InSysError both throws and records its code in Syserror.
        Assert.Throws<Telsalin.TelsalinSyserrorException>(() => Module1._InSysError(apl.Interfaces, 999));
        Assert.Equal(999, apl.Syserror);
    }

    [Fact]
    public void ObjectsAreShownByToString()
    {
        var lp = (LOCALP*)Alloc(8);
        var toString = (delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, tagGCHANDLE*, LOCALP*, int>)apl.Entry("__ToString");
        // __ToString writes the object's ToString text into lp->p, so Version 1.2.3 reads back as
        // 1.2.3; the second handle is passed as null.
        toString(apl.Interfaces, Module1.SaveObject(new Version(1, 2, 3)), null, lp);
        Assert.Equal("1.2.3", Read(lp->p).ToString());
    }
}
