/*
 * Builds .NET types from APL class definitions through the bridge's unmanaged entry points and
 * then uses them as ordinary .NET code. Each export runs in a fixed order: _NewWorkspace, then
 * _NewNamespace for each class, then _EmitFunction, _EmitField or _EmitEvent for each member, then
 * _FinalizeNamespace, and last _FinalizeWorkspace. The APL functions and variables that the
 * generated members reach are lambdas in apl.Functions and values in apl.Variables. A failure
 * shows as a null handle plus text in apl.Session.
 */
using System;
using System.IO;
using System.Reflection;
using TelsalinHost;
using Xunit;
using static TelsalinHost.Interpreter;

// Job 19: APL classes of the stand-in exported as .NET types, in a saved DLL or in the session,
// whose members call the stand-in's APL functions.
public unsafe class ExportTests
{
    readonly Interpreter apl = new Interpreter();
    /// <summary>
    /// Handle to the type cache built from mscorlib. It is passed to every class definition and
    /// every type lookup.
    /// </summary>
    readonly tagGCHANDLE* cache;

    public ExportTests()
    {
        apl.Start();
        cache = apl.Using("mscorlib.dll");
    }

    static Pocket* Int(int i) => Make(4, new int[0], new[] { i });

    /// <summary>
    /// Fills a workspace description and opens it. Version info arrives as name/value pairs and is
    /// laid out as a matrix of n/2 rows by 2 columns of text pockets. A null path leaves the
    /// description without a file, and the tests that pass null get the built assembly back rather
    /// than a DLL on disk.
    /// </summary>
    tagGCHANDLE* NewWorkspace(string name, string path, int ptrs, int isolation, params string[] versionInfo)
    {
        var info = (tagDYALOGWORKSPACEINFO*)Alloc(sizeof(tagDYALOGWORKSPACEINFO));
        info->isolation = isolation;
        info->verInfo = Make(6, new[] { versionInfo.Length / 2, 2 }, Array.ConvertAll(versionInfo, v => (IntPtr)Text(v)));
        info->file = Alloc(2700);
        info->name = (char*)Marshal(name);
        info->path = path == null ? null : (char*)Marshal(path);
        return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagDYALOGWORKSPACEINFO*, int, tagGCHANDLE*>)apl.Entry("_NewWorkspace"))(apl.Interfaces, info, ptrs);
    }

    /// <summary>
    /// Appends a NUL so the character data handed out through d() ends in a terminator.
    /// </summary>
    static IntPtr Marshal(string s) => (IntPtr)Text(s + "\0")->d();

    /// <summary>
    /// Pins the three names so their char pointers stay valid for the native call. When outer is
    /// given, the new class is nested inside that class.
    /// </summary>
    tagGCHANDLE* NewClass(tagGCHANDLE* ws, string name, string @base, LOCALP* cls, string ints = "", tagGCHANDLE* outer = null)
    {
        fixed (char* n = name)
        fixed (char* b = @base)
        fixed (char* i = ints)
        fixed (char* none = "")
            return ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*, LOCALP*, int, char*, char*, char*, char*, tagGCHANDLE*, uint, tagGCHANDLE*>)apl.Entry("_NewNamespace"))(
                ws, outer, cls, 1, n, b, i, none, cache, 0);
    }

    /// <summary>
    /// Fails the test at once if any member declaration is rejected.
    /// </summary>
    void Emit(tagGCHANDLE* ws, tagGCHANDLE* ns, string fn, params string[] declarations) =>
        Assert.Equal(1, ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*, LOCALP*, int>)apl.Entry("_EmitFunction"))(ws, ns, Slots((IntPtr)Function(fn, declarations))));

    /// <summary>
    /// The class is finalized before its workspace. The workspace handle comes back null when
    /// finalizing fails.
    /// </summary>
    tagGCHANDLE* Finish(tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* cls, string wsid)
    {
        Assert.Equal(1, ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, LOCALP*, int>)apl.Entry("_FinalizeNamespace"))(ns, cls));
        fixed (char* id = wsid)
            return ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, char*, char*, char*, tagGCHANDLE*>)apl.Entry("_FinalizeWorkspace"))(ws, null, null, id);
    }

    [Fact]
    public void AnExportedDllCallsTheInterpreter()
    {
        string dir = Path.Combine(Path.GetTempPath(), "telsalin-export-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string dll = Path.Combine(dir, "Greetings.dll"), wsid = Path.Combine(dir, "Greetings.dws");
        // The three bytes written as the workspace file are expected back both as the DLL's
        // BinaryAttribute data and as the length of the recorded workspace.
        File.WriteAllBytes(wsid, new byte[] { 1, 2, 3 });
        // The constructor function stores its argument under the instance's key, and Greet reads
        // it back, so each object keeps its own Who.
        apl.Functions["Make"] = (arg, inst) => { apl.Variables[(inst, "Who")] = arg; return IntPtr.Zero; };
        apl.Functions["Greet"] = (arg, inst) => (IntPtr)Text("Hello " + Read((Pocket*)arg) + " from " + Read((Pocket*)apl.Variables[(inst, "Who")]));
        apl.Functions["Size"] = (arg, inst) => (IntPtr)Int(42);
        // Count is held under key 0 rather than under an instance key, and the exported Count
        // field is expected to read it as 5.
        apl.Variables[(0, "Count")] = (IntPtr)Int(5);

        // Given the DLL path, finalizing writes the assembly there with the version and title
        // passed here.
        tagGCHANDLE* ws = NewWorkspace("Greetings", dll, 0, 0, "AssemblyVersion", "1.2.3.4", "AssemblyTitle", "Greetings");
        LOCALP* cls = Slots((IntPtr)Function("Greeter"));
        tagGCHANDLE* ns = NewClass(ws, "Greeter", "", cls);
        Emit(ws, ns, "Make", ":Access Public", ":Implements Constructor", ":Signature ctor String who");
        Emit(ws, ns, "Greet", ":Access Public", ":Signature String←Greet String whom");
        Emit(ws, ns, "Size", ":Access Public", ":Signature Int32←get_Size");
        var field = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*, LOCALP*, uint, int>)apl.Entry("_EmitField");
        field(ws, ns, Slots((IntPtr)Symbol("Count"), (IntPtr)Text("Int32")), 4);
        field(ws, ns, Slots((IntPtr)Symbol("Mood"), (IntPtr)Text("String")), 2);
        ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*, LOCALP*, int>)apl.Entry("_EmitEvent"))(ws, ns, Slots((IntPtr)Symbol("Greeted"), (IntPtr)Text("EventHandler")));
        Assert.True(Finish(ws, ns, cls, wsid) != null, apl.Session.ToString());

        // Loading from the file shows that the DLL was saved with the requested version, title and
        // workspace bytes.
        Assembly saved = Assembly.LoadFile(dll);
        Assert.Equal(new Version(1, 2, 3, 4), saved.GetName().Version);
        Assert.Equal("Greetings", saved.GetCustomAttribute<AssemblyTitleAttribute>().Title);
        Assert.Equal(new byte[] { 1, 2, 3 }, saved.GetCustomAttribute<TelsalinNet.BinaryAttribute>().Data);

        long created = Telsalin.Diagnostics.CreateCount, disposed = Telsalin.Diagnostics.DisposeCount;
        Type greeter = saved.GetType("Greeter");
        // The String constructor runs the APL Make function with World, which Greet then combines
        // with its own argument.
        dynamic g = Activator.CreateInstance(greeter, "World");
        Assert.Equal("Hello Bob from World", g.Greet("Bob"));
        Assert.Equal(5, g.Count);
        Assert.Equal(42, g.Size);
        g.Mood = "happy";
        Assert.Equal("happy", g.Mood);
        // The APL instance raises the event as it calls a method of its object: the .NET handler runs.
        object[] raised = null;
        greeter.GetEvent("Greeted").AddEventHandler(g, (EventHandler)((sender, e) => raised = new[] { sender, e }));
        tagGCHANDLE* args = apl.New(apl.TypeOf(cache, "System.EventArgs"), null);
        // raise_Greeted is called on the APL instance behind g, with the sender text and a new
        // EventArgs, and the registered .NET handler must receive both.
        apl.Call(Module1.SaveObject(greeter), (tagGCHANDLE*)apl.Instances[1], "raise_Greeted", Nested((IntPtr)Text("me"), (IntPtr)Ref(args)));
        Assert.Equal(new[] { "me", Module1.GetSavedObject(args) }, raised);
        Assert.True(Telsalin.Diagnostics.CreateCount > created); // the counts are the process's
        Assert.Single(apl.Instances);
        ((IDisposable)g).Dispose();
        Assert.True(Telsalin.Diagnostics.DisposeCount > disposed);
        Assert.Empty(apl.Instances);
        // The workspace is recorded under its name, with the three bytes from the wsid file.
        Assert.Equal(("Greetings", 3), (apl.Workspaces[0].Name, apl.Workspaces[0].Bytes.Length));
    }

    [Fact]
    public void AnUnknownTypeInASignatureFailsTheExport()
    {
        string dll = Path.Combine(Path.GetTempPath(), "telsalin-bad-" + Guid.NewGuid().ToString("N") + ".dll");
        tagGCHANDLE* ws = NewWorkspace("Bad", dll, 0, 0);
        LOCALP* cls = Slots((IntPtr)Function("Widgets"));
        tagGCHANDLE* ns = NewClass(ws, "Widgets", "", cls);
        // The return type names a type that no loaded assembly provides, so the export must stop.
        Emit(ws, ns, "Make", ":Access Public", ":Signature Frobnitz.Widget←Make Int32 n");
        // Finishing fails with a null handle, reports the member and the type in the session, and
        // writes no DLL.
        Assert.True(Finish(ws, ns, cls, "") == null);
        Assert.Contains("Make: unknown type Frobnitz.Widget", apl.Session.ToString());
        Assert.False(File.Exists(dll));
    }

    [Fact]
    public void AWorkspaceOfIsolation3IsExported()
    {
        // A null path builds the assembly in the session, and the isolation value 3 is carried
        // into its TelsalinIsolationAttribute.
        tagGCHANDLE* ws = NewWorkspace("Isolated", null, 7, 3);
        Assert.True(ws != null, apl.Session.ToString());
        LOCALP* cls = Slots((IntPtr)Function("Alone"));
        var built = (Assembly)Module1.GetSavedObject(Finish(ws, NewClass(ws, "Alone", "", cls), cls, ""));
        Assert.Equal(3, built.GetCustomAttribute<TelsalinNet.TelsalinIsolationAttribute>().Isolation);
    }

    /// <summary>
    /// Entry point for the separate program that AProgramThatDisposesNothingEndsWell runs. It
    /// exports a class in the session and creates 30 objects that are left alone until the process
    /// shuts down.
    /// </summary>
    public static class Undisposed
    {
        /// <summary>A program's Main: objects of a class exported in the session, never disposed.</summary>
        public static void Main()
        {
            var t = new ExportTests();
            tagGCHANDLE* ws = t.NewWorkspace("Left", null, 7, 0);
            LOCALP* cls = Slots((IntPtr)Function("Left"));
            var built = (Assembly)Module1.GetSavedObject(t.Finish(ws, t.NewClass(ws, "Left", "", cls), cls, ""));
            tagGCHANDLE* left = Module1.SaveObject(built.GetType("Left"));
            for (int i = 0; i < 30; i++)
                t.apl.New(left, null);
        }
    }

    [Fact]
    public void AProgramThatDisposesNothingEndsWell()
    {
        string dir = Path.GetDirectoryName(typeof(ExportTests).Assembly.Location), exe = "leave-" + Guid.NewGuid().ToString("N") + ".exe";
        // The dynamic assembly is saved into the test assembly's directory, so the new program can
        // load this test assembly when its Main calls Undisposed.Main.
        var asm = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(Path.GetFileNameWithoutExtension(exe)), System.Reflection.Emit.AssemblyBuilderAccess.Save, dir);
        var program = asm.DefineDynamicModule(asm.GetName().Name, exe).DefineType("Program");
        var main = program.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
        main.GetILGenerator().Emit(System.Reflection.Emit.OpCodes.Call, typeof(Undisposed).GetMethod(nameof(Undisposed.Main)));
        main.GetILGenerator().Emit(System.Reflection.Emit.OpCodes.Ret);
        program.CreateType();
        asm.SetEntryPoint(main);
        asm.Save(exe);
        try
        {
            // The program runs in its own mono process, so that ending with undisposed exported
            // objects is tested on a real shutdown. Standard error is read to the end before
            // waiting, which keeps a full pipe from blocking the child, and it becomes the failure
            // message.
            var run = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", Path.Combine(dir, exe)) { UseShellExecute = false, RedirectStandardError = true });
            string errors = run.StandardError.ReadToEnd();
            run.WaitForExit();
            Assert.True(run.ExitCode == 0, errors);
        }
        finally
        {
            // The generated program is deleted even when the run fails.
            File.Delete(Path.Combine(dir, exe));
        }
    }

    [Fact]
    public void AnInSessionClassOverridesAndImplementsDotNetMembers()
    {
        // inst is the instance key, so ToString on the first object shows SHOUT 1.
        apl.Functions["Shout"] = (arg, inst) => (IntPtr)Text("SHOUT " + inst);
        apl.Functions["Compare"] = (arg, inst) => (IntPtr)Int(-1);
        apl.Functions["Start"] = (arg, inst) => IntPtr.Zero;
        tagGCHANDLE* ws = NewWorkspace("Session", null, 7, 0, "AssemblyVersion", "1.0");
        LOCALP* cls = Slots((IntPtr)Function("Shouter"));
        // Object is the base class, and System.IComparable is an interface that the class
        // implements.
        tagGCHANDLE* ns = NewClass(ws, "Shouter", "Object", cls, "System.IComparable");
        string[] shout = { ":Access Public Override", ":Signature String←ToString" };
        var overrides = (delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, tagGCHANDLE*, LOCALP*, uint>)apl.Entry("_FindOverrideTargets");
        // _FindOverrideTargets is expected to find exactly one overridable ToString on
        // System.Object for the Override declaration.
        Assert.Equal(1u, overrides(apl.Interfaces, apl.TypeOf(cache, "System.Object"), cache, Slots((IntPtr)Function("Shout", shout))));
        Emit(ws, ns, "Shout", shout);
        Emit(ws, ns, "Compare", ":Access Public", ":Implements Method System.IComparable.CompareTo", ":Signature Int32←CompareTo Object other");
        // The constructor takes an Int32 and carries an Obsolete attribute whose message is the
        // text after the type name.
        Emit(ws, ns, "Start", ":Access Public", ":Implements Constructor", ":Attribute System.Obsolete not yet", ":Signature ctor Int32 size");
        // The same APL function is emitted a second time, as a method Call marked WebMethod.
        Emit(ws, ns, "Shout", ":Access Public WebMethod", ":Signature String←Call");
        LOCALP* inner = Slots((IntPtr)Function("Inner"));
        // Inner is declared with the Shouter handle as its outer class, which makes it a nested
        // type.
        tagGCHANDLE* nested = NewClass(ws, "Inner", "", inner, "", ns);
        // The outer class is finalized here, because Finish only finalizes the class it is given,
        // which is the nested one.
        Assert.Equal(1, ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, LOCALP*, int>)apl.Entry("_FinalizeNamespace"))(ns, cls));
        // Built in the session, the result is the AssemblyBuilder itself.
        var built = (System.Reflection.Emit.AssemblyBuilder)Module1.GetSavedObject(Finish(ws, nested, inner, null));

        Type shouter = built.GetType("Shouter");
        object s = Activator.CreateInstance(shouter, 3);
        Assert.Equal("SHOUT 1", s.ToString());
        // $BASEToString reaches Object.ToString, which returns the type name.
        Assert.Equal("Shouter", shouter.GetMethod("$BASEToString").Invoke(s, null));
        Assert.Equal(-1, ((IComparable)s).CompareTo(null));
        Assert.Equal("not yet", shouter.GetConstructor(new[] { typeof(int) }).GetCustomAttribute<ObsoleteAttribute>().Message);
        Assert.Single(shouter.GetMethod("Call").GetCustomAttributes(true), a => a.GetType().Name == "WebMethodAttribute");
        Assert.NotNull(built.GetType("Shouter+Inner"));
    }
}
