using System;
using System.Collections;
using System.IO;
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

    internal static double DecfToDouble(BID_UINT128 x) => decf_to_double(x);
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

    // Pocket accessors.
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

    // Later steps: the jobs these belong to are not joined up yet.
    static Exception Pending([System.Runtime.CompilerServices.CallerMemberName] string name = null) =>
        new NotImplementedException(name);

    internal static object PockToType(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object PockToObject(sTelsalinInterfaces* sdyalog, Pocket* p) => throw Pending();
    static Pocket* ConvertObjectToPock(sTelsalinInterfaces* sdyalog, object o, int save, uint gchandle_flags) => throw Pending();
    internal static Pocket* StringToPock(sTelsalinInterfaces* sdyalog, string s) => throw Pending();
    static object NSRtoObject(sTelsalinInterfaces* sdyalog, Pocket* p) => throw Pending();
    static int CallCanCoerce(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode) => throw Pending();
    static int CallCanCoerceCXX(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, TypeCode tcode) => throw Pending();
    static Pocket* Data(Pocket* p) => throw Pending();
    internal static object APLBOOLToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object APLBOOLToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object APLBOOLToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object APLBOOLToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object APLBOOLToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object APLBOOLToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object APLBOOLToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object APLBOOLToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object APLBOOLToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object APLBOOLToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object APLBOOLToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();
    internal static object APLBOOLToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => throw Pending();

    // DateTime is offered by no element type, as for the other APL*ToDateTime.
    internal static object APLBOOLToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLNCHARToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLSINTToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLINTGToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLLONGToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLWCHAR8ToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLWCHAR16ToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;
    internal static object APLWCHAR32ToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) => null;

    static int ReturnException(sTelsalinInterfaces* sdyalog, Exception e) => throw Pending();
    static void SyncAbortThread(ThreadMap* map) => throw Pending();
    static ThreadMap* AddRequest(sTelsalinInterfaces* sdyalog, SyncState state, ThreadMap* request, int wait) => throw Pending();
    static void InterpreterHadSyserror(sTelsalinInterfaces* sdyalog, int code) => throw Pending();
    static void CreateDumpObjectsPocket(void* vdyalog, void* lp, int flags) => throw Pending();
    static object InvokeOperator(sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, char* name, int fn) => throw Pending();
    static int AddEventHandler(sTelsalinInterfaces* sdyalog, Type t, object o, int idx, Hashtable d, WEAK_REFERENCE space, WEAK_REFERENCE classdef, string iname, string fname) => throw Pending();
    static string ExeFilePath() => throw Pending();
    static DirectoryInfo GetNetInstallDir(int is64bit) => throw Pending();
    static int xr(string s, char* buf, int len) => throw Pending();
    internal static void vl(int bits, int isolated, int flags) => throw Pending();
    internal static char* vm(int bits, int isolated, int flags) => throw Pending();
    internal static void xh(sTelsalinInterfaces* sdyalog, ThreadMap* map, object a, object b) => throw Pending();
    internal static int FindMatch(sTelsalinInterfaces* sdyalog, MethodBase[] info, LOCALP* Args, Type[] types, Type[] casts, int verbose, int ctors) => throw Pending();
    internal static object[] CoerceParameters(sTelsalinInterfaces* sdyalog, MethodBase method, Type[] casts, LOCALP* Args) => throw Pending();
    static int _FindMethodMatch(sTelsalinInterfaces* sdyalog, tagNET_FROM_APL* from_apl, MethodBase[] methods) => throw Pending();
    internal static Delegate CreateDelegate(sTelsalinInterfaces* sdyalog, Type t, LOCALP* p, int flags) => throw Pending();
    internal static object CreateDelegate(sTelsalinInterfaces* sdyalog, Type t, object[] args) => throw Pending();
    internal static void* AllocAndInitSTelsalinForDLL(HINSTANCE__* hDll, object unused) => throw Pending();
}
