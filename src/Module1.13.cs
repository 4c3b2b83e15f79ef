using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Telsalin;
using Telsalin.APL;

/// <summary>
/// The members of Module1 that the other parts call and that no file held: decimal float state
/// and conversions, pocket accessors, and the services that reach the interpreter.
/// </summary>
internal unsafe partial class Module1
{
    // STA for the interpreter's threads: -1 until ThreadSync reads TELSALIN_DOTNET_STA.
    internal static int global_sta = -1;

    // The BID library keeps the rounding mode and the status flags per thread; these reach them.
    [System.Runtime.InteropServices.DllImport("bid128", EntryPoint = "__bid_getDecimalRoundingDirection")]
    static extern int bid_getDecimalRoundingDirection();
    [System.Runtime.InteropServices.DllImport("bid128", EntryPoint = "__bid_setDecimalRoundingDirection")]
    static extern void bid_setDecimalRoundingDirection(int mode);
    [System.Runtime.InteropServices.DllImport("bid128", EntryPoint = "__bid_testFlags")]
    static extern int bid_testFlags(int mask);
    [System.Runtime.InteropServices.DllImport("bid128", EntryPoint = "__bid_restoreFlags")]
    static extern void bid_restoreFlags(int values, int mask);

    internal static uint _IDEC_glbround
    {
        get => (uint)bid_getDecimalRoundingDirection();
        set => bid_setDecimalRoundingDirection((int)value);
    }

    internal static uint _IDEC_glbflags
    {
        get => (uint)bid_testFlags(0x3f);
        set => bid_restoreFlags((int)value, 0x3f);
    }

    // Decimal float zero and one.
    static BID_UINT128 qz => bid128_from_int32(0);
    static BID_UINT128 ra => bid128_from_int32(1);

    internal static double DecfToDouble(bool b) => b ? 1.0 : 0.0;
    internal static float DecfToSingle(BID_UINT128 x) => (float)decf_to_double(x);
    internal static float DecfToSingle(bool b) => b ? 1f : 0f;
    internal static decimal DecfToDecimal(bool b) => b ? 1m : 0m;

    [System.Runtime.InteropServices.DllImport("bid128", EntryPoint = "__bid128_to_string")]
    static extern void bid128_to_string(byte* str, BID_UINT128 x);

    /// <summary>The library's text form of x, such as "+1234E-3".</summary>
    internal static string DecfToString(BID_UINT128 x)
    {
        byte* buf = stackalloc byte[64];
        bid128_to_string(buf, x);
        return new string((sbyte*)buf);
    }

    /// <summary>Rounded to the 28 digits that System.Decimal holds; OverflowException outside its range.</summary>
    internal static decimal DecfToDecimal(BID_UINT128 x)
    {
        if (decf_isfinite(x) == 0)
            throw new OverflowException();
        return decimal.Parse(DecfToString(x), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
    }

    // Pocket accessors. A pocket whose kind (low nibble) is 5 holds a .NET object: its data word is
    // the object's handle.
    const uint ObjectRefHeader = 0xA005;
    static Vtype APLvtype(Pocket* p) =>
        (p->pData & 15) == 15 ? Vtype.Simple : (p->pData & 15) == 7 ? Vtype.ElementValPocket : Vtype.Other;
    static int APLntype(Pocket* p) => (int)((PockFlags(p) >> 8) & 15);
    static bool iswcuc1(Pocket* p) => PockRank(p) == 1;
    static short* Data16(Pocket* p) => (short*)p->d();
    static int* ArrayIndex(Pocket* p, int index) => (int*)p->d() + index;
    static Pocket* PocketAt(int* slot) => (Pocket*)(uint)*slot;

    /// <summary>Prints text in the interpreter's session; kind 2 marks an error.</summary>
    internal static void OutputStatusString(sTelsalinInterfaces* sdyalog, int indent, string text, int kind)
    {
        fixed (char* t = text)
            ((delegate* unmanaged[Cdecl]<int, char*, int, void>)sdyalog->Output)(indent, t, kind);
    }

    /// <summary>A handle of this domain that has not been destroyed.</summary>
    static bool IsLiveHandle(tagGCHANDLE* h) => IsHandleInCurrentDomain(h) && (h->flags & 4) == 0;

    /// <summary>
    /// The APL error number for an exception: its own for an interpreter error, else 90, with the
    /// exception handed to the interpreter (⎕EXCEPTION).
    /// </summary>
    internal static int ReturnException(sTelsalinInterfaces* sdyalog, Exception e)
    {
        int err = MapExceptionToError(e);
        if (err != 0)
            return err;
        ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, void>)sdyalog->SetException)(SaveObject(e));
        return 90;
    }

    /// <summary>Tells the interpreter of a system error while .NET code ran.</summary>
    static void InterpreterHadSyserror(sTelsalinInterfaces* sdyalog, int code) =>
        ((delegate* unmanaged[Cdecl]<int, void>)sdyalog->Syserror)(code);

    /// <summary>The folder of the program the bridge runs in.</summary>
    static string ExeFilePath() => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');

    /// <summary>
    /// The members _IsMember found, as the calls that take them cast them: methods as a MethodBase[],
    /// fields as a FieldInfo[], properties as the MethodInfo[] of their accessors, getter first.
    /// </summary>
    static object MemberList(MemberInfo[] found, int kind)
    {
        var members = found.Where(m => m != null);
        switch (kind)
        {
            case 1: return members.OfType<FieldInfo>().ToArray();
            case 2: return members.OfType<PropertyInfo>().SelectMany(pi => pi.GetAccessors(true).OrderBy(a => a.ReturnType == typeof(void))).ToArray();
            case 3: return members.OfType<MethodBase>().ToArray();
            default: return found;
        }
    }

    /// <summary>
    /// Finds the method that the arguments in ema.largs fit best and keeps their converted values
    /// in ema.Arguments, and the ByRef arguments in ema.OutArguments; returns its index, or -1.
    /// </summary>
    static int _FindMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl, MethodBase[] methods)
    {
        try
        {
            LOCALP* args = &from_apl->ema.largs;
            int n = FindMatch(sdyalog, methods, args, 0);
            if (n >= 0)
            {
                var byrefs = new ByRef[methods[n].GetParameters().Length];
                from_apl->ema.Arguments = SaveObject(CoerceParameters(sdyalog, methods[n], byrefs, args));
                if (Array.Exists(byrefs, b => b != null))
                    from_apl->ema.OutArguments = SaveObject(byrefs);
            }
            return n;
        }
        catch (Exception e)
        {
            un(e, from_apl);
            return -1;
        }
    }

    /// <summary>
    /// Applies the .NET operator of that method name (op_Addition ...) to fn operands: an object
    /// operand comes as its handle (hl, hr), a data operand as the APL argument. Null when no
    /// operator of that name takes them.
    /// </summary>
    static object InvokeOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, char* name, int fn)
    {
        string op = new string(name);
        object[] objects = fn == 1 ? new[] { GetSavedObject(hl != null ? hl : hr) } : new[] { GetSavedObject(hl), GetSavedObject(hr) };
        foreach (object o in objects)
            foreach (MethodInfo m in o?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static) ?? new MethodInfo[0])
            {
                ParameterInfo[] ps = m.GetParameters();
                if (m.Name != op || ps.Length != objects.Length)
                    continue;
                object[] values = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++)
                    values[i] = objects[i] ?? PockToType(sdyalog, args->p, -1, ps[i].ParameterType);
                if (Array.TrueForAll(ps, pi => pi.ParameterType.IsInstanceOfType(values[pi.Position])))
                    return m.Invoke(null, values);
            }
        return null;
    }

    /// <summary>The handles SaveObject made and DestroyHandle has not freed.</summary>
    static readonly System.Collections.Generic.HashSet<IntPtr> SavedHandles = new System.Collections.Generic.HashSet<IntPtr>();

    /// <summary>Puts in the slot lp a vector with the type and text of each object that a handle keeps.</summary>
    static void CreateDumpObjectsPocket(void* vdyalog, void* lp, int flags)
    {
        var lines = new System.Collections.Generic.List<string>();
        lock (SavedHandles)
            foreach (IntPtr h in SavedHandles)
            {
                object o = GetSavedObject((tagGCHANDLE*)h);
                if (o != null)
                    lines.Add(o.GetType() + ": " + o);
            }
        *(Pocket**)lp = ObjectToPock((sTelsalinInterfaces*)vdyalog, lines.ToArray());
    }

    /// <summary>Tells the interpreter that the APL thread of the map is being aborted.</summary>
    static void SyncAbortThread(ThreadMap* map) =>
        ((delegate* unmanaged[Cdecl]<ThreadMap*, void>)ToTelsalin.Host->AbortThread)(map);

    static ThreadMap* AddRequest(sTelsalinInterfaces* sdyalog, SyncState state, ThreadMap* request, int flags) =>
        ((delegate* unmanaged[Cdecl]<int, ThreadMap*, int, ThreadMap*>)sdyalog->AddRequest)((int)state, request, flags);

    /// <summary>Runs the interpreter's loop for the APL thread of the map.</summary>
    internal static void xh(sTelsalinInterfaces* sdyalog, ThreadMap* map, object a, object b) =>
        ((delegate* unmanaged[Cdecl]<ThreadMap*, void>)sdyalog->ThreadLoop)(map);

    /// <summary>A delegate of type t that runs the APL function of the function pocket in p.</summary>
    internal static Delegate CreateDelegate(sTelsalinInterfaces* sdyalog, Type t, LOCALP* p, int flags)
    {
        Pocket* fn = _IsFunction(p->p);
        return AplDelegate(sdyalog, t, (IntPtr)fn, 0, 0, SymToString(fn), null, null);
    }

    /// <summary>A delegate of type t made from a delegate, or from the name of an APL function.</summary>
    internal static object CreateDelegate(sTelsalinInterfaces* sdyalog, Type t, object[] args) =>
        args[0] is Delegate d ? Delegate.CreateDelegate(t, d.Target, d.Method)
                              : AplDelegate(sdyalog, t, IntPtr.Zero, 0, 0, args[0].ToString(), null, null);

    /// <summary>
    /// A delegate of type t whose calls run the APL function fn (of the APL space, and instance
    /// inst) through a proxy made by CreateDelegateType.
    /// </summary>
    static Delegate AplDelegate(sTelsalinInterfaces* sdyalog, Type t, IntPtr space, int classdef, int inst, string fn, object owner, object weaks)
    {
        string name = "Proxy_" + System.Text.RegularExpressions.Regex.Replace(t.FullName, "[^A-Za-z0-9]", "_");
        Type proxy = CreateDelegateType(name, fn, t.GetMethod("Invoke"));
        object target = Activator.CreateInstance(proxy, (IntPtr)sdyalog, space, classdef, inst, fn, owner, weaks);
        return Delegate.CreateDelegate(t, target, "Invoke");
    }

    /// <summary>
    /// Handles the event iname of o with the APL function fname of the space, for the instance
    /// idx, in place of the handler d held for it; the handler is kept in d under the event's
    /// name, for _RemoveAllEvents. 0 when done.
    /// </summary>
    static int AddEventHandler(sTelsalinInterfaces* sdyalog, Type t, object o, int idx, Hashtable d, WEAK_REFERENCE space, WEAK_REFERENCE classdef, string iname, string fname)
    {
        try
        {
            EventInfo ei = t.GetEvent(iname, BindingFlags.Public | BindingFlags.Instance);
            Delegate handler = AplDelegate(sdyalog, ei.EventHandlerType, (IntPtr)space.value, classdef.value, idx, fname, o, d);
            if (d[iname] is Delegate old) // the handler set before is replaced
                ei.RemoveEventHandler(o, old);
            ei.AddEventHandler(o, handler);
            d[iname] = handler;
            return 0;
        }
        catch (Exception e)
        {
            return ReturnException(sdyalog, GetInnerException(e));
        }
    }

    /// <summary>
    /// The folder the .NET Framework is installed in (Framework or Framework64), from the
    /// InstallRoot value of the registry.
    /// </summary>
    static DirectoryInfo GetNetInstallDir(int is64bit)
    {
        HKEY__* key;
        char* root = stackalloc char[520];
        uint size = 1040, type;
        int found;
        fixed (char* sub = "SOFTWARE\\Microsoft\\.NETFramework")
            found = RegOpenKeyExW((HKEY__*)unchecked((int)0x80000002), sub, 0, 0x20019u | (is64bit != 0 ? 0x100u : 0x200u), &key);
        if (found != 0)
            throw new DirectoryNotFoundException("No .NET Framework install folder");
        fixed (char* name = "InstallRoot")
            found = RegQueryValueExW(key, name, null, &type, (byte*)root, &size);
        RegCloseKey(key);
        if (found != 0)
            throw new DirectoryNotFoundException("No .NET Framework install folder");
        return new DirectoryInfo(new string(root));
    }

    /// <summary>Copies s with its terminator into buf of len characters: its length, 0 when it does not fit.</summary>
    static int xr(string s, char* buf, int len)
    {
        if (s.Length >= len)
            return 0;
        fixed (char* c = s)
            Buffer.MemoryCopy(c, buf, 2 * len, 2 * s.Length);
        buf[s.Length] = '\0';
        return s.Length;
    }

    /// <summary>The path of the bridge DLL that an exported DLL of that bitness and isolation loads.</summary>
    internal static string vl(int bits, int isolated, int flags) => typeof(Module1).Assembly.Location;

    /// <summary>The file name of that bridge DLL, as text the caller keeps.</summary>
    internal static char* vm(int bits, int isolated, int flags) => StringToHGlobal(Path.GetFileName(vl(bits, isolated, flags)));

    /// <summary>
    /// The interface block for the classes of an exported DLL: that of the interpreter running in
    /// this process (no interpreter is started here for a DLL).
    /// </summary>
    internal static void* AllocAndInitSTelsalinForDLL(HINSTANCE__* hDll, object unused)
    {
        if (ToTelsalin.Host == null)
            throw new InvalidOperationException("No Telsalin interpreter runs in this process");
        return ToTelsalin.Host;
    }

    // DateTime is offered by no element type, as for the other APL*ToDateTime.
    internal static object APLBOOLToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLNCHARToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLSINTToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLINTGToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLLONGToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLWCHAR8ToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLWCHAR16ToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLWCHAR32ToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;


    // APL to .NET.

    /// <summary>
    /// The APL value p, or its element el (-1: the whole value), as a value of type t: an object
    /// reference gives its object, any other pocket goes to the converter for its element type
    /// and t (t's element type for an array target).
    /// </summary>
    internal static object PockToType(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
        if (p == null)
            return null;
        if ((p->pData & 15) == 5)
            return NSRtoObject(sdyalog, p);
        if (_IsFunction(p) != null && IsDelegate(t) != 0)
        {
            LOCALP fn = p;
            return CreateDelegate(sdyalog, t, &fn, 0);
        }
        Type et = t.IsArray ? t.GetElementType() : t;
        return PockToSimpleValueType(sdyalog, p, el, t, TypeIndex(et));
    }

    /// <summary>The target index of PockToSimpleValueType for type t.</summary>
    static int TypeIndex(Type t)
    {
        if (t.IsEnum)
            return 12;
        if (t == typeof(Dec128))
            return 14;
        switch (Type.GetTypeCode(t))
        {
            case TypeCode.Char: return 0;
            case TypeCode.SByte: return 1;
            case TypeCode.Byte: return 2;
            case TypeCode.Boolean: return 3;
            case TypeCode.Int16: return 4;
            case TypeCode.UInt16: return 5;
            case TypeCode.Int32: return 6;
            case TypeCode.UInt32: return 7;
            case TypeCode.Single: return 8;
            case TypeCode.Double: return 9;
            case TypeCode.String: return 10;
            case TypeCode.Decimal: return 13;
            case TypeCode.Int64: return 15;
            case TypeCode.UInt64: return 16;
            case TypeCode.DateTime: return 17;
            default: return 11;
        }
    }

    /// <summary>
    /// The natural .NET value of p: a scalar as a boxed value, an array as a typed array of its
    /// rank, a character vector as a string, a nested array as an object array, decimal floats as
    /// Dec128, an object reference as its object.
    /// </summary>
    internal static object PockToObject(sTelsalinInterfaces* sdyalog, Pocket* p)
    {
        if (p == null)
            return null;
        uint h = PockFlags(p);
        if ((h & 15) == 5)
            return NSRtoObject(sdyalog, p);
        uint rank = (h >> 4) & 15;
        switch ((h >> 8) & 15)
        {
            case 0: case 7: case 8: case 9:
                return APLCHARToObject(sdyalog, p, -1, typeof(object));
            case 6:
                if (rank == 0)
                    return PockToObject(sdyalog, (Pocket*)p->Val[0]);
                var items = (Array)PockToType(sdyalog, p, -1, typeof(object[]));
                if (!items.Cast<object>().All(o => o is string))
                    return items;
                Array texts = Array.CreateInstance(typeof(string), Enumerable.Range(0, items.Rank).Select(items.GetLength).ToArray());
                Array.Copy(items, texts, items.Length);
                return texts; // a nested array of strings is a string array
            case 14:
                return rank == 0 ? new Dec128(*(BID_UINT128*)p->d()) : PockToType(sdyalog, p, -1, typeof(Dec128[]));
            default:
                return rank == 0 ? PockToType(sdyalog, p, 0, typeof(object))
                                 : PockToType(sdyalog, p, -1, GetArrayElementType(typeof(Array), p).MakeArrayType());
        }
    }

    /// <summary>The object that a reference pocket holds; null for any other pocket.</summary>
    static object NSRtoObject(sTelsalinInterfaces* sdyalog, Pocket* p) =>
        p != null && (p->pData & 15) == 5 ? GetSavedObject((tagGCHANDLE*)(uint)p->Val[0]) : null;

    // The Boolean converters: each element is 0 or 1 of the target type.
    static object APLBOOLTo(Pocket* p, int el, Type t, Type to)
    {
        Func<int, object> value = b => to == typeof(bool) ? (object)(b != 0) : Convert.ChangeType(b, to);
        if (!t.IsArray)
            return value(IsInBounds(p, (uint)Math.Max(el, 0)) ? nthint_val(p, (uint)Math.Max(el, 0)) : 0);
        Array a = CreateSimpleArray(p, t);
        int[] index = new int[a.Rank];
        for (uint i = 0; i < Bound(p); i++)
        {
            a.SetValue(value(nthint_val(p, i)), index);
            for (int k = index.Length - 1; k >= 0 && ++index[k] == a.GetLength(k) && k > 0; k--)
                index[k] = 0;
        }
        return a;
    }

    internal static object APLBOOLToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(sbyte));
    internal static object APLBOOLToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(byte));
    internal static object APLBOOLToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(bool));
    internal static object APLBOOLToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(short));
    internal static object APLBOOLToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(ushort));
    internal static object APLBOOLToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(int));
    internal static object APLBOOLToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(uint));
    internal static object APLBOOLToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(float));
    internal static object APLBOOLToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(double));
    internal static object APLBOOLToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(decimal));
    internal static object APLBOOLToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(long));
    internal static object APLBOOLToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => APLBOOLTo(p, el, t, typeof(ulong));

    // Overload scoring.

    /// <summary>How well p fits a parameter of type t (0: not at all), by p's element type.</summary>
    static int CallCanCoerce(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode)
    {
        if (p == null)
            return 0;
        if (_IsFunction(p) != null)
            return MatchDelegate(p, t, tcode);
        if ((p->pData & 15) == 5)
            return MatchObject(sdyalog, p, t, tcode);
        if (t.IsArray)
            tcode = Type.GetTypeCode(t.GetElementType());
        uint type = (p->pData >> 8) & 15;
        int cost;
        switch (type)
        {
            case 0: case 7: case 8: case 9: // several characters are never one Char
                cost = tcode == TypeCode.Char && !t.IsArray && Bound(p) != 1 ? 0 : MatchChar(p, t, tcode); break;
            case 1: cost = MatchBoolean(p, t, tcode); break;
            case 2: cost = MatchInt8(p, t, tcode); break;
            case 3: cost = MatchInt16(p, t, tcode); break;
            case 4: cost = MatchInt32(p, t, tcode); break;
            case 5: cost = MatchDouble(p, t, tcode); break;
            case 6: cost = MatchNested(sdyalog, p, t, tcode); break;
            case 14: cost = MatchDecimal(p, t, tcode); break;
            default: return 0;
        }
        // Where the matchers give 0: any data fits an object, and integers (booleans too) fit
        // Int64 and UInt64, each below the matchers' scores, so that what they choose stands.
        if (cost == 0 && t == typeof(object))
            return 1;
        if (cost == 0 && type >= 1 && type <= 4 && (tcode == TypeCode.Int64 || tcode == TypeCode.UInt64))
            return 40;
        return cost;
    }

    /// <summary>1 when t has an implicit conversion from the type of the object p refers to.</summary>
    static int CallCanCoerceCXX(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode)
    {
        object o = NSRtoObject(sdyalog, p);
        if (o != null)
            foreach (MethodInfo m in GetOpImplicits(t))
                if (m.GetParameters()[0].ParameterType.IsInstanceOfType(o))
                    return 1;
        return 0;
    }

    /// <summary>The item of an enclosed scalar; any other pocket itself.</summary>
    static Pocket* Data(Pocket* p) =>
        (p->pData & 0xff) == 7 ? (Pocket*)p->Val[0] : p;

    /// <summary>A simple array of characters.</summary>
    static bool IsCharacters(Pocket* p) => (p->pData & 15) == 15 && Array.IndexOf(new uint[] { 0, 7, 8, 9 }, (p->pData >> 8) & 15) >= 0;

    /// <summary>
    /// The number of arguments in p: none for null, the items of a vector, else one.
    /// </summary>
    static int ArgumentCount(Pocket* p) =>
        p == null ? 0 : (p->pData & 0xf0) == 0x10 && (p->pData & 15) != 5 ? p->Val[0] : 1;

    /// <summary>
    /// The index of the method whose parameters the arguments fit best (the highest total of
    /// ParameterMatchCost), -1 when none fits. Types, when given, are the exact parameter types
    /// asked for. With ctors set, the form of the chosen constructor that also takes the
    /// interpreter wins.
    /// </summary>
    internal static int FindMatch(sTelsalinInterfaces* sdyalog, MethodBase[] info, LOCALP* Args, Type[] types, Type[] casts, int verbose, int ctors)
    {
        Pocket* p = Args == null ? null : Args->p;
        int n = ArgumentCount(p), best = -1, bestCost = 0;
        for (int i = 0; i < info.Length; i++)
        {
            ParameterInfo[] ps = info[i].GetParameters();
            if (types != null && !GetParameterTypes(ps).SequenceEqual(types))
                continue;
            if (ps.Length != n && (ps.Length != 1 || n == 0))
                continue;
            // Several items go to one parameter as a whole: text to any, else only to an array or object.
            Type one = ps.Length == 1 && n > 1 ? ps[0].ParameterType : null;
            if (one != null && !one.IsArray && one != typeof(object) && !IsCharacters(p))
                continue;
            int cost = ps.Length == 0 ? 1 : one != null ? CallCanCoerce(sdyalog, p, one, Type.GetTypeCode(one)) : ParameterMatchCost(sdyalog, p, ps);
            if (cost > bestCost)
            {
                best = i;
                bestCost = cost;
            }
        }
        return best >= 0 && ctors != 0 ? FindConstructorMatch(info, best) : best;
    }

    /// <summary>
    /// The arguments converted to the method's parameter types: one parameter takes the whole
    /// value (the item of an enclosed one), several take the items of a vector, as FindMatch
    /// scored them. A ByRef given for a ByRef parameter passes its Value, converted to the
    /// parameter's type, and is kept in byrefs, to be filled from the arguments after the call.
    /// </summary>
    internal static object[] CoerceParameters(sTelsalinInterfaces* sdyalog, MethodBase method, ByRef[] byrefs, LOCALP* Args)
    {
        ParameterInfo[] ps = method.GetParameters();
        Type[] types = GetParameterTypes(ps).Select(t => t.IsByRef ? t.GetElementType() : t).ToArray();
        Pocket* p = Args == null || Args->p == null ? null : Data(Args->p);
        bool nested = p != null && (p->pData & 0xff0) == 0x610 && (ps.Length != 1 || p->Val[0] == 1);
        object[] args = nested ? PockToTypes(sdyalog, p, types) : new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            if (!nested)
                args[i] = PockToType(sdyalog, p, ps.Length == 1 ? -1 : i, types[i]);
            if (ps[i].ParameterType.IsByRef && args[i] is ByRef byref)
            {
                if (byrefs != null)
                    byrefs[i] = byref;
                args[i] = byref.Value is IConvertible && !types[i].IsInstanceOfType(byref.Value)
                    ? Convert.ChangeType(byref.Value, types[i]) : byref.Value;
            }
        }
        return args;
    }

    // .NET to APL.

    /// <summary>
    /// The APL form of obj. With convert set, numbers, characters, strings, decimals and arrays of
    /// any rank become APL arrays (other elements nested); anything else, or everything without
    /// convert, becomes a reference that the interpreter keeps through the object's handle.
    /// </summary>
    static Pocket* ConvertObjectToPock(sTelsalinInterfaces* sdyalog, object obj, int convert, uint gchandle_flags)
    {
        if (obj == null)
            return null;
        if (convert != 0)
        {
            if (obj is string s)
                return StringToPock(sdyalog, s);
            if (obj is Array a)
                return ArrayToPock(sdyalog, a, ElementType(a.GetType().GetElementType()));
            uint type = ElementType(obj.GetType());
            if (type != 6)
                return ArrayToPock(sdyalog, new[] { obj }, type, true);
        }
        return ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, Pocket*>)sdyalog->ObjectRef)(SaveObject(obj, gchandle_flags));
    }

    /// <summary>The APL element type for .NET values of type t; 6 (nested) for any other type.</summary>
    static uint ElementType(Type t)
    {
        if (t == typeof(Dec128))
            return 14;
        if (t.IsEnum)
            return 6;
        switch (Type.GetTypeCode(t))
        {
            case TypeCode.Boolean: return 1;
            case TypeCode.SByte: return 2;
            case TypeCode.Byte: case TypeCode.Int16: return 3;
            case TypeCode.UInt16: case TypeCode.Int32: return 4;
            case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64: case TypeCode.Single: case TypeCode.Double: return 5;
            case TypeCode.Char: return 8;
            case TypeCode.Decimal: return 14;
            default: return 6;
        }
    }

    static readonly int[] ElementBits = { 8, 1, 8, 16, 32, 64, 32, 8, 16, 32, 0, 0, 0, 0, 128 };

    /// <summary>A new pocket from the interpreter, with its header and shape written.</summary>
    static Pocket* NewPocket(sTelsalinInterfaces* sdyalog, uint type, int[] shape)
    {
        long n = 1;
        foreach (int d in shape)
            n *= d;
        uint bytes = (uint)(12 + 4 * shape.Length + (n * ElementBits[type] + 7) / 8);
        uint header = (type == 6 ? 7u : 15u) | (uint)shape.Length << 4 | type << 8;
        Pocket* p = ((delegate* unmanaged[Cdecl]<uint, uint, Pocket*>)sdyalog->GetPocket)(header, bytes);
        for (int i = 0; i < shape.Length; i++)
            p->Val[i] = shape[i];
        return p;
    }

    /// <summary>An array, or with scalar set the one value in it, as an APL array of that element type.</summary>
    static Pocket* ArrayToPock(sTelsalinInterfaces* sdyalog, Array a, uint type, bool scalar = false)
    {
        int[] shape = new int[scalar ? 0 : a.Rank];
        for (int k = 0; k < shape.Length; k++)
            shape[k] = a.GetLength(k);
        Pocket* p = NewPocket(sdyalog, type, shape);
        byte* d = (byte*)p->d();
        int i = 0;
        foreach (object v in a)
        {
            switch (type)
            {
                case 1: if ((bool)v) d[i >> 3] |= (byte)(0x80 >> (i & 7)); break;
                case 2: ((sbyte*)d)[i] = (sbyte)v; break;
                case 3: ((short*)d)[i] = Convert.ToInt16(v); break;
                case 4: ((int*)d)[i] = Convert.ToInt32(v); break;
                case 5: ((double*)d)[i] = Convert.ToDouble(v); break;
                case 8: ((char*)d)[i] = (char)v; break;
                case 14: ((BID_UINT128*)d)[i] = v is Dec128 x ? x.Value : Dec128.Parse(((decimal)v).ToString(System.Globalization.CultureInfo.InvariantCulture)); break;
                default:
                    ((int*)d)[i] = (int)(v == null ? ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, Pocket*>)sdyalog->ObjectRef)(null)
                                                   : ConvertObjectToPock(sdyalog, v, 1, 0));
                    break;
            }
            i++;
        }
        return p;
    }

    /// <summary>A character vector of the text.</summary>
    internal static Pocket* StringToPock(sTelsalinInterfaces* sdyalog, string s)
    {
        if (s == null)
            return null;
        Pocket* p = NewPocket(sdyalog, 8, new[] { s.Length });
        fixed (char* c = s)
            Buffer.MemoryCopy(c, p->d(), 2 * s.Length, 2 * s.Length);
        return p;
    }
}
