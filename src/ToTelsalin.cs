using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// The bridge's entry table for the interpreter: native function pointers to the entry functions,
/// in the order of Names, in a block below 2 GiB. A managed parameter or result crosses as the
/// object's handle, and a string parameter as UTF-16 text.
/// </summary>
public static class AppDomainThunks
{
    public static readonly string[] Names =
    {
        "BinAppDomain", "GetAppDomainID", "ExitApplication", "_BridgeStop", "_Compact",
        "_LoadAssemblies", "ResolveAssemblyAlias",
        "_IsType", "_IsNamespace", "_IsTypeOrNamespace", "_GetMyType", "_GetBaseImplementation", "GetTypeFromCurrentDomain",
        "_IsMember", "_IsEvent", "_GetConstructors", "MethodName", "_GetMethodDisplayForm", "_GetMemberFlags", "_ClassImplementsMember",
        "PockToObject", "ObjectToPock", "ObjectToNewPock", "StringToPock", "PockToString",
        "_Load", "_FindBaseConstructorMatch", "_CallBaseConstructor",
        "_FindMethodMatch", "_InvokeMethodMatch",
        "_InvokePropMatch", "_GetDefaultProperty", "_SetDefaultProperty", "_FindNetDefaultProp",
        "_GetField", "_SetField",
        "AddEnum", "RunBinaryOperator", "RunBoolOperator",
        "_EnumeratorCreate", "_EnumeratorGetNext", "_EnumeratorGetAll",
        "_SortRefArray",
        "_CallDispose", "SaveObject", "SaveObjectWeak", "DestroyHandle", "IsAllocated", "_SameReference", "_DumpObjectsToPocket",
        "IsCutbackException", "_DisplayException", "CheckSyserror", "_InSysError", "GenerateStack", "_CreateTelsalinException", "_CreateException", "__ToString",
        "_SetEventHandlerWeak", "_RemoveAllEvents", "_GetEventHandler", "CallEvent",
        "_CreateNetThread", "_AbortNetThread", "SetRequestResult", "GetThreadId",
        "_NewWorkspace", "_NewNamespace", "_EmitFunction", "_EmitField", "_EmitEvent", "_FinalizeNamespace", "_FinalizeWorkspace", "_GetTypeBuilder", "_FindOverrideTargets",
        "_NetControlLoad", "_NetControlGetIUnknown", "WinFormsGetControlHandle", "WinForms_Init", "MBox",
        "AddAPLSupport", "AddAPLSupport64", "GetNetConfigFile",
        "_ListAllMetaData", "_InstallMetaDataForType",
    };

    /// <summary>The entry each slot of the table holds: a name of Names once for each of its forms.</summary>
    public static readonly List<string> Entries = new List<string>();
    static readonly List<Delegate> alive = new List<Delegate>();
    public static readonly int Thunks = Build();

    static bool Native(Type t) =>
        t.IsPointer || t.IsPrimitive || t.IsEnum || t == typeof(void) || t.IsValueType && t.Assembly == typeof(Module1).Assembly;

    static unsafe int Build()
    {
        var forms = new List<MethodInfo>();
        MethodInfo[] all = typeof(Module1).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        foreach (string name in Names)
        {
            // The forms the interpreter can call as they are, else the first form.
            var named = all.Where(m => m.Name == name && !m.GetParameters().Any(p => p.ParameterType.IsByRef)).ToList();
            var native = named.Where(m => m.GetParameters().All(p => Native(p.ParameterType))).ToList();
            forms.AddRange(native.Count > 0 ? native : named.Take(1));
        }
        var module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("TelsalinThunks"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("TelsalinThunks");
        IntPtr* table = (IntPtr*)Module1.HeapAlloc(Module1.GetProcessHeap(), 8, (uint)(forms.Count * sizeof(IntPtr)));
        for (int i = 0; i < forms.Count; i++)
        {
            Entries.Add(forms[i].Name);
            Delegate d = Thunk(module, forms[i], i);
            alive.Add(d);
            table[i] = Marshal.GetFunctionPointerForDelegate(d);
        }
        return (int)table;
    }

    static Type Crossing(Type t) =>
        Native(t) ? t : t == typeof(string) ? typeof(char*) : typeof(tagGCHANDLE*);

    /// <summary>A delegate that the interpreter calls for m, turning handles and text into m's arguments.</summary>
    static Delegate Thunk(ModuleBuilder module, MethodInfo m, int i)
    {
        Type[] ps = m.GetParameters().Select(p => p.ParameterType).ToArray();
        Type[] cps = ps.Select(Crossing).ToArray();
        Type ret = m.ReturnType == typeof(void) ? typeof(void) : Crossing(m.ReturnType);

        TypeBuilder tb = module.DefineType("Thunk" + i + m.Name, TypeAttributes.Public | TypeAttributes.Sealed, typeof(MulticastDelegate));
        tb.SetCustomAttribute(new CustomAttributeBuilder(typeof(UnmanagedFunctionPointerAttribute).GetConstructor(new[] { typeof(CallingConvention) }), new object[] { CallingConvention.Cdecl }));
        tb.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.RTSpecialName | MethodAttributes.SpecialName,
            CallingConventions.Standard, new[] { typeof(object), typeof(IntPtr) }).SetImplementationFlags(MethodImplAttributes.Runtime);
        MethodBuilder invoke = tb.DefineMethod("Invoke", MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual, ret, cps);
        invoke.SetImplementationFlags(MethodImplAttributes.Runtime);
        var u1 = new CustomAttributeBuilder(typeof(MarshalAsAttribute).GetConstructor(new[] { typeof(UnmanagedType) }), new object[] { UnmanagedType.U1 });
        if (ret == typeof(bool))
            invoke.DefineParameter(0, ParameterAttributes.Retval, null).SetCustomAttribute(u1);
        for (int k = 0; k < cps.Length; k++)
            if (cps[k] == typeof(bool))
                invoke.DefineParameter(k + 1, ParameterAttributes.None, null).SetCustomAttribute(u1);
        Type type = tb.CreateType();

        var dm = new DynamicMethod(m.Name, ret, cps, typeof(Module1), true);
        ILGenerator il = dm.GetILGenerator();
        for (int k = 0; k < ps.Length; k++)
        {
            il.Emit(OpCodes.Ldarg, k);
            if (ps[k] == typeof(string))
                il.Emit(OpCodes.Newobj, typeof(string).GetConstructor(new[] { typeof(char*) }));
            else if (!Native(ps[k]))
            {
                il.Emit(OpCodes.Call, typeof(Module1).GetMethod("GetSavedObject", BindingFlags.Static | BindingFlags.NonPublic));
                il.Emit(OpCodes.Unbox_Any, ps[k]);
            }
        }
        il.Emit(OpCodes.Call, m);
        if (ret != m.ReturnType)
        {
            if (m.ReturnType.IsValueType)
                il.Emit(OpCodes.Box, m.ReturnType);
            il.Emit(OpCodes.Call, typeof(Module1).GetMethod("SaveObject", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(object) }, null));
        }
        il.Emit(OpCodes.Ret);
        return dm.CreateDelegate(type);
    }
}

/// <summary>Made in a named AppDomain by InitBridge, to start the bridge there.</summary>
public class ToTelsalinDelegatesWrapper : MarshalByRefObject
{
    /// <summary>This domain's entry table.</summary>
    public int GetThunksAndStick() => AppDomainThunks.Thunks;

    /// <summary>The interpreter's interface block, for the code that runs in this domain.</summary>
    public unsafe void SetHostSTelsalin(IntPtr sdyalog) => ToTelsalin.Host = (sTelsalinInterfaces*)sdyalog;
}

/// <summary>What exported classes and delegates call to run APL code in the interpreter.</summary>
public class ToTelsalin
{
    public static long CreateCount;
    public static long DisposeCount;

    /// <summary>The interface block of the interpreter that this domain runs in.</summary>
    internal static unsafe sTelsalinInterfaces* Host;

    /// <summary>The interface block of the interpreter that this instance calls.</summary>
    internal unsafe sTelsalinInterfaces* sdyalog;

    // The APL space whose functions run, the class, and the interpreter's thread (the one that
    // made this instance).
    readonly IntPtr space;
    readonly int classdef;
    readonly string className;
    readonly object weaks;
    readonly uint thread = Module1.GetCurrentThreadId();
    int lastInstance;

    /// <summary>The link of a delegate or event handler to its APL function.</summary>
    public unsafe ToTelsalin(IntPtr sdyalog, IntPtr space, int classdef, int cls, object weaks)
    {
        this.sdyalog = (sTelsalinInterfaces*)sdyalog;
        this.space = space;
        this.classdef = classdef;
        this.weaks = weaks;
    }

    /// <summary>The link of a class exported in the session: the interpreter, its space, the class id.</summary>
    public unsafe ToTelsalin(IntPtr sdyalog, IntPtr ptrs, int idxTemplate, int debug)
        : this(sdyalog, ptrs, idxTemplate, 0, null)
    {
    }

    static readonly System.Collections.Generic.Dictionary<Assembly, IntPtr> workspaces = new System.Collections.Generic.Dictionary<Assembly, IntPtr>();

    /// <summary>
    /// The link of a class of an exported DLL: the interpreter of this process takes the
    /// workspace the DLL carries (once per DLL), with the DLL's command line and debug setting.
    /// </summary>
    public unsafe ToTelsalin(Assembly asm, string assemblyName, string className, int debug, Type type, string s1, string s2, Telsalin.TelsalinInterpreter interp)
    {
        sdyalog = (sTelsalinInterfaces*)Module1.AllocAndInitSTelsalinForDLL(null);
        this.className = className;
        lock (workspaces)
            if (!workspaces.TryGetValue(asm, out space))
            {
                byte[] ws = ((TelsalinNet.BinaryAttribute)Attribute.GetCustomAttribute(asm, typeof(TelsalinNet.BinaryAttribute)))?.Data ?? new byte[0];
                string cmdline = ((TelsalinNet.TelsalinCommandLineAttribute)Attribute.GetCustomAttribute(asm, typeof(TelsalinNet.TelsalinCommandLineAttribute)))?.CommandLine;
                debug |= ((TelsalinNet.TelsalinDebugAttribute)Attribute.GetCustomAttribute(asm, typeof(TelsalinNet.TelsalinDebugAttribute)))?.Debug ?? 0;
                fixed (char* n = assemblyName)
                fixed (byte* w = ws)
                fixed (char* c = cmdline)
                    space = (IntPtr)((delegate* unmanaged[Cdecl]<char*, byte*, int, char*, int, void*>)sdyalog->Workspace)(n, w, ws.Length, c, debug);
                workspaces[asm] = space;
            }
    }

    /// <summary>Makes the APL instance of the class for the .NET object; its index.</summary>
    public unsafe int InstanceCreate(object netObject, object unused)
    {
        fixed (char* n = className)
            lastInstance = ((delegate* unmanaged[Cdecl]<void*, int, char*, tagGCHANDLE*, int>)sdyalog->NewInstance)((void*)space, classdef, n, Module1.SaveObjectWeak(netObject));
        Interlocked.Increment(ref CreateCount);
        return lastInstance;
    }

    /// <summary>
    /// Releases the APL instance idx unless it is disposed already, or the process is ending (its
    /// finalizers do not call the interpreter); 1 when it was released.
    /// </summary>
    public unsafe int InstanceDispose(int idx, int mode, int disposed)
    {
        if (disposed != 0 || Environment.HasShutdownStarted)
            return 0;
        Interlocked.Increment(ref DisposeCount);
        return ((delegate* unmanaged[Cdecl]<void*, int, int>)sdyalog->FreeInstance)((void*)space, idx);
    }

    /// <summary>Releases the last APL instance this link made (when an object is finalized).</summary>
    public void InstanceDestroy() => InstanceDispose(lastInstance, 1, 0);

    /// <summary>Gives a field of a new object the initial value that its APL class declares.</summary>
    public void InitializeInstanceField(object obj, Type type, string fieldName)
    {
        FieldInfo f = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        f.SetValue(obj, Call(fieldName, null, 0, 0, null, f.FieldType, 0));
    }

    /// <summary>Gives a shared field of the class its initial value from the APL class.</summary>
    public void InitializeSharedField(Type type, string fieldName)
    {
        FieldInfo f = type.GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        f.SetValue(null, Call(fieldName, null, 0, 0, null, f.FieldType, 0));
    }

    /// <summary>The value of a triggered field of instance idx (0: the class).</summary>
    public object GetTriggeredField(int idx, string name, Type type) => Call(name, null, idx, 0, null, type, 0);

    /// <summary>Assigns a triggered field, which runs its trigger in the interpreter.</summary>
    public unsafe void SetTriggeredField(ToTelsalin shared, int idx, string name, object value, Type type)
    {
        fixed (char* n = name)
            ((delegate* unmanaged[Cdecl]<void*, char*, int, Pocket*, void>)sdyalog->Assign)((void*)space, n, idx, Module1.ObjectToPock(sdyalog, value));
    }

    /// <summary>
    /// Runs the APL function fn of instance inst with the argc arguments in args (one value, or
    /// an object[]) and returns its result as a resultType, null without one. On the
    /// interpreter's thread the function runs at once; from any other thread the call is queued
    /// for it (CallApl). An APL error comes back as a TelsalinErrorException.
    /// </summary>
    public unsafe object Call(string fn, object unused, int inst, int argc, object args, Type resultType, int flags)
    {
        if (Module1.GetCurrentThreadId() != thread)
        {
            var request = (ThreadMap*)Module1.ProcessAlloc((uint)sizeof(ThreadMap));
            *(int*)((byte*)request + 224) = (int)Module1.SaveObject(argc == 0 ? null : args);
            *(int*)((byte*)request + 272) = (int)Module1.SaveObject(fn);
            *(int*)((byte*)request + 228) = inst;
            *(int*)((byte*)request + 232) = (int)space;
            object value = null;
            try
            {
                Module1.CallApl(sdyalog, request, ref value);
            }
            finally
            {
                Module1.ProcessFree(request);
            }
            return resultType == null || value == null || resultType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, resultType);
        }
        int error = 0;
        Pocket* arg = argc == 0 ? null : Module1.ObjectToPock(sdyalog, args);
        Pocket* result;
        fixed (char* name = fn)
            result = ((delegate* unmanaged[Cdecl]<void*, char*, int, Pocket*, int*, Pocket*>)sdyalog->Run)((void*)space, name, inst, arg, &error);
        if (error != 0)
            throw new TelsalinErrorException(error, "APL error " + error + " in " + fn);
        return resultType == null || result == null ? null : Module1.PockToType(sdyalog, result, -1, resultType);
    }

    /// <summary>
    /// The interface block of the interpreter that an object of an exported class calls (through
    /// its ToTelsalin field); null for any other object.
    /// </summary>
    internal static unsafe sTelsalinInterfaces* InterfacesFromObject(object obj)
    {
        for (Type t = obj?.GetType(); t != null; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (f.FieldType == typeof(ToTelsalin) && f.GetValue(f.IsStatic ? null : obj) is ToTelsalin to)
                    return to.sdyalog;
        return null;
    }
}

/// <summary>Reads an assembly's metadata into the interpreter.</summary>
internal unsafe class MetadataReader
{
    readonly sTelsalinInterfaces* sdyalog;
    public MetadataReader(sTelsalinInterfaces* sdyalog) { this.sdyalog = sdyalog; }

    /// <summary>
    /// Hands the interpreter each public type of the assembly and each of its public members (a
    /// type's own entry has no member and kind 0); returns how many entries it handed. A dynamic
    /// assembly (the entry thunks, a class exported in the session) has none to hand.
    /// </summary>
    public int ReadAssembly(Assembly a)
    {
        int count = 0;
        if (a.IsDynamic)
            return count;
        Type[] types;
        try
        {
            types = a.GetExportedTypes();
        }
        catch (ReflectionTypeLoadException e) // the types whose dependencies are missing are left out
        {
            types = Array.FindAll(e.Types, t => t != null);
        }
        foreach (Type t in types)
        {
            Entry(t.FullName, null, 0);
            count++;
            foreach (MemberInfo m in t.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
            {
                Entry(t.FullName, m.Name, (int)m.MemberType);
                count++;
            }
        }
        return count;
    }

    void Entry(string type, string member, int kind)
    {
        fixed (char* t = type)
        fixed (char* m = member)
            ((delegate* unmanaged[Cdecl]<char*, char*, int, void>)sdyalog->Metadata)(t, m, kind);
    }
}

/// <summary>The control that an APL form hosts: it holds the .NET control, filling it.</summary>
internal class TelsalinControlContainer : System.Windows.Forms.UserControl
{
    public TelsalinControlContainer(System.Windows.Forms.Control control)
    {
        if (control == null)
            return;
        control.Dock = System.Windows.Forms.DockStyle.Fill;
        Controls.Add(control);
    }
}

/// <summary>Short names that a ⎕USING may give for an assembly of the framework.</summary>
internal static class AssemblyAlias
{
    /// <summary>
    /// The path of the framework assembly that name ("System.Xml" or "System.Xml.dll") stands
    /// for, with backslashes as _LoadAssemblies takes a path; any other name comes back as it is.
    /// </summary>
    public static string ResolveAssemmblyAlias(string name)
    {
        string simple = name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;
        try
        {
#pragma warning disable 618 // the partial name is what an alias is
            string location = Assembly.LoadWithPartialName(simple)?.Location;
#pragma warning restore 618
            if (string.IsNullOrEmpty(location))
                return name;
            return location.Replace('/', '\\');
        }
        catch (Exception)
        {
            return name;
        }
    }
}
