using System.Runtime.InteropServices;

// The interpreter's memory as the bridge reads it. Pointers and handles that cross between the
// interpreter and the bridge are 32-bit slots (the interpreter keeps them below 2 GiB), so a field
// that the code reads by offset is declared with that width.

/// <summary>An APL array: header word at +8 (kind, rank, element type), shape from +12, data after.</summary>
[StructLayout(LayoutKind.Explicit)]
public unsafe struct Pocket
{
    [FieldOffset(0)] public int length;
    [FieldOffset(4)] public int refs;
    [FieldOffset(8)] public uint pData;
    [FieldOffset(8)] public uint b;
    [FieldOffset(8)] public uint vtype;
    [FieldOffset(12)] public fixed int Val[1];

    /// <summary>The data slots, after the shape.</summary>
    public PocketVal val => new PocketVal { ElementVal = (int*)d() };

    /// <summary>The pocket that an indirection pocket (kind 9) stands for.</summary>
    public Pocket* c => (Pocket*)(uint)Val[0];

    /// <summary>The first data element, after the shape.</summary>
    public void* d()
    {
        fixed (int* v = Val)
            return v + ((pData >> 4) & 15);
    }
}

public unsafe struct PocketVal
{
    public int* ElementVal;
}

/// <summary>An interpreter slot that holds a pocket.</summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct LOCALP
{
    private int _p;
    public Pocket* p { get => (Pocket*)(uint)_p; set => _p = (int)value; }
    public static implicit operator Pocket*(LOCALP l) => l.p;
    public static implicit operator LOCALP(Pocket* p) => new LOCALP { p = p };
}

/// <summary>A native block that holds a GCHandle; id/handle and ad_id/did are one slot each.</summary>
[StructLayout(LayoutKind.Explicit)]
public struct tagGCHANDLE
{
    [FieldOffset(0)] public int flags;
    [FieldOffset(4)] public int id;
    [FieldOffset(4)] public int handle;
    [FieldOffset(8)] public int ad_id;
    [FieldOffset(8)] public int did;
    [FieldOffset(12)] public int thunks;
    [FieldOffset(16)] public int hashValue;
}

/// <summary>The arguments and results of a method call.</summary>
[StructLayout(LayoutKind.Explicit, Size = 72)]
public unsafe struct strExecuteMethodArgs
{
    [FieldOffset(0)] public tagGCHANDLE* Arguments;
    [FieldOffset(8)] public tagGCHANDLE* objHandle;
    [FieldOffset(16)] public tagGCHANDLE* OutArguments;
    [FieldOffset(24)] public int baseCallFlags;
    [FieldOffset(32)] public tagGCHANDLE* toHandle;
    [FieldOffset(40)] public tagGCHANDLE* Result;
    [FieldOffset(48)] public tagGCHANDLE* tSavePos;
    [FieldOffset(56)] public tagGCHANDLE* classPos;
    [FieldOffset(64)] public LOCALP largs;
}

/// <summary>
/// The call block the interpreter passes for a method, property or constructor call. The
/// property and base-constructor calls name the slots of a method call otherwise: e, AugFirstPos
/// = ema.Arguments; f, AugLocalPos = ema.OutArguments; p, nobj = ema.objHandle; l = Methods;
/// O, nmethod = M; result_gchandle = ema.Result; tSavePos = ema.toHandle; Results, Flags = h, Ec.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 128)]
public unsafe struct tagNET_FROM_APL
{
    [FieldOffset(0)] public ThreadMap* a;
    [FieldOffset(8)] public int Ec;
    [FieldOffset(8)] public int Flags;
    [FieldOffset(16)] public tagGCHANDLE* h;
    [FieldOffset(16)] public tagGCHANDLE* Results;
    [FieldOffset(24)] public int m;
    [FieldOffset(28)] public int Ar;
    [FieldOffset(32)] public tagGCHANDLE* r;
    [FieldOffset(40)] public tagGCHANDLE* Methods;
    [FieldOffset(40)] public tagGCHANDLE* l;
    [FieldOffset(48)] public int M;
    [FieldOffset(48)] public int O;
    [FieldOffset(48)] public int nmethod;
    [FieldOffset(56)] public strExecuteMethodArgs ema;
    [FieldOffset(56)] public tagGCHANDLE* e;
    [FieldOffset(56)] public tagGCHANDLE* AugFirstPos;
    [FieldOffset(64)] public tagGCHANDLE* p;
    [FieldOffset(64)] public tagGCHANDLE* nobj;
    [FieldOffset(72)] public tagGCHANDLE* f;
    [FieldOffset(72)] public tagGCHANDLE* AugLocalPos;
    [FieldOffset(88)] public tagGCHANDLE* tSavePos;
    [FieldOffset(96)] public tagGCHANDLE* result_gchandle;
}

/// <summary>A thread's request block; module1.12.cs reads the other slots by offset.</summary>
[StructLayout(LayoutKind.Explicit, Size = 288)]
public unsafe struct ThreadMap
{
    [FieldOffset(0)] public int id;
    [FieldOffset(4)] public int pt;
    [FieldOffset(152)] public int fnc;
    [FieldOffset(176)] public void* postsem;
}

public unsafe struct GetMethodDisplayFormArgs
{
    public tagGCHANDLE* methodHandle;
    public Pocket* result;
}

/// <summary>What the interpreter tells of a workspace to export.</summary>
public unsafe struct tagDYALOGWORKSPACEINFO
{
    /// <summary>The version information: a matrix of attribute names and values.</summary>
    public Pocket* verInfo;
    /// <summary>The export settings block; the strong-name key file's path is at +2600.</summary>
    public void* file;
    /// <summary>The assembly's name, and the DLL's path (null: kept in the session, not saved).</summary>
    public char* name;
    public char* path;
    /// <summary>8 isolated, 0x100000 strong name, 0x200000 delay sign.</summary>
    public int flags;
    public int isolation;
    public int debug;
    /// <summary>The interpreter's command line when the DLL runs.</summary>
    public char* cmdline;
}

/// <summary>A 128-bit decimal float in the BID encoding.</summary>
public struct BID_UINT128
{
    public ulong w0;
    public ulong w1;
}

public struct WEAK_REFERENCE
{
    public int value;
}

public struct HINSTANCE__ { }
public struct HKEY__ { }
public struct _GUID { }
public struct _SECURITY_ATTRIBUTES { }
public struct _RTL_CRITICAL_SECTION { }
public struct _EXCEPTION_POINTERS { }
public struct IUnknown { }

namespace h
{
    internal struct Progress { }
}

public enum QUALIFIER { UNDEFINED, OTHER, ALPHA_RESERVED }

/// <summary>The state word of a request, as the interpreter writes it.</summary>
public enum SyncState { ts_calling = 1, ts_done = 2 }

public enum Msg { kHalt = -1 }

/// <summary>
/// The interface block: what only the interpreter can do, filled by the interpreter. Each member is
/// a native function; its signature is given beside it (a field of function pointer type is not
/// loaded by Mono).
/// </summary>
public unsafe struct sTelsalinInterfaces
{
    /// <summary>Prints text in the session: indent, UTF-16 text, kind (2 an error).</summary>
    public void* Output; // void (int indent, char* text, int kind)
    /// <summary>A new pocket of that many bytes with its header word set.</summary>
    public void* GetPocket; // Pocket* (uint header, uint bytes)
    /// <summary>A reference to a .NET object, kept through its handle (null for a null reference).</summary>
    public void* ObjectRef; // Pocket* (tagGCHANDLE* h)
    /// <summary>Keeps the .NET exception of the last error (⎕EXCEPTION).</summary>
    public void* SetException; // void (tagGCHANDLE* h)
    /// <summary>Records a system error that happened while .NET code ran.</summary>
    public void* Syserror; // void (int code)
    /// <summary>Runs an APL function on the interpreter thread; a nonzero *error is an APL error.</summary>
    public void* Run; // Pocket* (void* space, char* name, int inst, Pocket* arg, int* error)
    /// <summary>Queues a request for the interpreter thread; the reply is signalled at +172.</summary>
    public void* AddRequest; // ThreadMap* (int state, ThreadMap* request, int flags)
    /// <summary>The interpreter's loop for an APL thread, run on that thread's .NET thread.</summary>
    public void* ThreadLoop; // void (ThreadMap* map)
    /// <summary>Tells the interpreter that the APL thread of the map is being aborted.</summary>
    public void* AbortThread; // void (ThreadMap* map)
    /// <summary>Takes one metadata entry: a type's full name, one of its members and the member's kind.</summary>
    public void* Metadata; // void (char* type, char* member, int kind)
    /// <summary>Loads the workspace of an exported assembly; the space its classes live in.</summary>
    public void* Workspace; // void* (char* name, byte* ws, int len, char* cmdline, int debug)
    /// <summary>A new instance of an APL class (by id, or by name in the space) for a .NET object; its index.</summary>
    public void* NewInstance; // int (void* space, int classId, char* className, tagGCHANDLE* netObject)
    /// <summary>Releases an APL instance; nonzero when it was there.</summary>
    public void* FreeInstance; // int (void* space, int inst)
    /// <summary>Assigns a name (a field) in an instance, or in the class when inst is 0.</summary>
    public void* Assign; // void (void* space, char* name, int inst, Pocket* value)
    /// <summary>The atomic vector: the 256 characters of ⎕AV.</summary>
    public ushort* AV;
}
