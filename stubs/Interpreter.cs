// Stand-in for the Telsalin APL interpreter, the native program that loads the bridge; it is not
// here and is not rebuilt. This does only the interpreter's part of the bridge's jobs: it keeps
// its memory in the arena below 2 GiB (the Windows replacement's heap), fills the interface block
// with what only the interpreter can do, starts the bridge with InitBridge and calls the entry
// functions through the table InitBridge returns. It parses and runs no APL.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace TelsalinHost
{
    public unsafe class Interpreter
    {
        [DllImport("telsalinwin")]
        static extern void* HeapAlloc(void* heap, uint flags, uint size);

        [DllImport("telsalinwin")]
        public static extern void* CreateSemaphoreW(void* sa, int initial, int max, char* name);

        [DllImport("telsalinwin")]
        static extern void* CreateEventW(void* sa, int manual, int initial, char* name);

        [DllImport("telsalinwin")]
        static extern int SetEvent(void* h);

        [DllImport("telsalinwin")]
        public static extern uint WaitForSingleObject(void* h, uint ms);

        [DllImport("bid128", EntryPoint = "__bid128_from_string")]
        static extern BID_UINT128 DecimalFromString(byte[] text);

        [DllImport("bid128", EntryPoint = "__bid128_to_string")]
        static extern void DecimalToString(byte* text, BID_UINT128 x);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void OutputFn(int indent, char* text, int kind);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate Pocket* GetPocketFn(uint header, uint bytes);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate Pocket* ObjectRefFn(tagGCHANDLE* h);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void HandleFn(tagGCHANDLE* h);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void CodeFn(int code);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate Pocket* RunFn(void* space, char* name, int inst, Pocket* arg, int* error);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate ThreadMap* AddRequestFn(int state, ThreadMap* request, int flags);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void MapFn(ThreadMap* map);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void MetadataFn(char* type, char* member, int kind);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void* WorkspaceFn(char* name, byte* ws, int len, char* cmdline, int debug);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int NewInstanceFn(void* space, int classId, char* className, tagGCHANDLE* netObject);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int FreeInstanceFn(void* space, int inst);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void AssignFn(void* space, char* name, int inst, Pocket* value);

        /// <summary>The variables of the APL instances (0: of the classes), by instance and name.</summary>
        public readonly Dictionary<(int, string), IntPtr> Variables = new Dictionary<(int, string), IntPtr>();

        /// <summary>The APL instances and the handle of the .NET object of each.</summary>
        public readonly Dictionary<int, IntPtr> Instances = new Dictionary<int, IntPtr>();

        /// <summary>The workspaces that exported DLLs brought, with their bytes.</summary>
        public readonly List<(string Name, byte[] Bytes)> Workspaces = new List<(string, byte[])>();
        int nextInstance = 1;

        /// <summary>The metadata entries the bridge handed: type, member (null for the type), kind.</summary>
        public readonly List<(string Type, string Member, int Kind)> Metadata = new List<(string, string, int)>();

        /// <summary>
        /// The APL functions of this workspace, each stood for by a C# function of its right
        /// argument (null: none) and the instance it runs in. An APL error is an AplError.
        /// </summary>
        public readonly Dictionary<string, Func<IntPtr, int, IntPtr>> Functions = new Dictionary<string, Func<IntPtr, int, IntPtr>>();

        /// <summary>An APL error, or a failure status of a request from another thread.</summary>
        public class AplError : Exception
        {
            public readonly int Code;
            public AplError(int code) { Code = code; }
        }

        /// <summary>The body of an APL thread: what runs on its .NET thread for its map.</summary>
        public Action<IntPtr> ThreadBody;

        /// <summary>The maps of the APL threads the bridge told of an abort.</summary>
        public readonly List<IntPtr> Aborted = new List<IntPtr>();

        readonly Queue<IntPtr> requests = new Queue<IntPtr>();

        delegate int InitBridgeFn(int sdyalog, char* name, tagGCHANDLE** idomain);

        /// <summary>The interface block the bridge is handed.</summary>
        public readonly sTelsalinInterfaces* Interfaces;

        /// <summary>What the bridge printed in the session.</summary>
        public readonly StringBuilder Session = new StringBuilder();

        /// <summary>The exception of the last .NET error (⎕EXCEPTION).</summary>
        public tagGCHANDLE* LastException;

        /// <summary>The code of the last system error reported while .NET code ran.</summary>
        public int Syserror;

        static readonly List<Delegate> alive = new List<Delegate>();
        IntPtr* table;

        public Interpreter()
        {
            Interfaces = (sTelsalinInterfaces*)Alloc(sizeof(sTelsalinInterfaces));
            Interfaces->Output = Keep(new OutputFn(
                (indent, text, kind) => Session.Append(' ', indent).Append(new string(text)).Append('\n')));
            Interfaces->GetPocket = Keep(new GetPocketFn(GetPocket));
            Interfaces->ObjectRef = Keep(new ObjectRefFn(h => Ref(h)));
            Interfaces->SetException = Keep(new HandleFn(h => LastException = h));
            Interfaces->Syserror = Keep(new CodeFn(code => Syserror = code));
            Interfaces->Run = Keep(new RunFn(Run));
            Interfaces->AddRequest = Keep(new AddRequestFn(AddRequest));
            Interfaces->ThreadLoop = Keep(new MapFn(map => ThreadBody((IntPtr)map)));
            Interfaces->AbortThread = Keep(new MapFn(map => { lock (Aborted) Aborted.Add((IntPtr)map); }));
            Interfaces->Metadata = Keep(new MetadataFn((type, member, kind) => Metadata.Add((new string(type), member == null ? null : new string(member), kind))));
            Interfaces->Workspace = Keep(new WorkspaceFn((name, ws, len, cmdline, debug) =>
            {
                var bytes = new byte[len];
                Marshal.Copy((IntPtr)ws, bytes, 0, len);
                Workspaces.Add((new string(name), bytes));
                return (void*)Workspaces.Count;
            }));
            Interfaces->NewInstance = Keep(new NewInstanceFn((space, id, name, h) => { Instances[nextInstance] = (IntPtr)h; return nextInstance++; }));
            Interfaces->FreeInstance = Keep(new FreeInstanceFn((space, inst) => Instances.Remove(inst) ? 1 : 0));
            Interfaces->Assign = Keep(new AssignFn((space, name, inst, value) => Variables[(inst, new string(name))] = (IntPtr)value));
            Interfaces->AV = (ushort*)Alloc(512);
            for (int i = 0; i < 256; i++)
                Interfaces->AV[i] = AV[i];
        }

        Pocket* Run(void* space, char* name, int inst, Pocket* arg, int* error)
        {
            try
            {
                string n = new string(name);
                if (Functions.TryGetValue(n, out Func<IntPtr, int, IntPtr> f))
                    return (Pocket*)f((IntPtr)arg, inst);
                if (Variables.TryGetValue((inst, n), out IntPtr v) || Variables.TryGetValue((0, n), out v))
                    return (Pocket*)v;
                throw new AplError(6); // VALUE ERROR
            }
            catch (AplError e)
            {
                *error = e.Code;
                return null;
            }
        }

        /// <summary>A symbol: its name at +28.</summary>
        public static Pocket* Symbol(string name)
        {
            Pocket* p = GetPocket(0x58D5, (uint)(30 + 2 * name.Length));
            fixed (char* n = name)
                Buffer.MemoryCopy(n, (byte*)p + 28, 2 * name.Length, 2 * name.Length);
            return p;
        }

        /// <summary>
        /// A function (⎕OR): kind 3, its name at +28; its name table at +12 and its first token
        /// (name 0 of the table) at +16; its declaration lines (:Access, :Signature ...) at +20.
        /// </summary>
        public static Pocket* Function(string name, params string[] declarations)
        {
            Pocket* p = Symbol(name);
            p->pData = 3;
            var names = (int*)Alloc(16);
            names[3] = (int)Symbol(name); // slot 0, at +12
            var tokens = (byte*)Alloc(16);
            tokens[13] = 112; // token 112: name 0
            ((int*)p)[3] = (int)names;
            ((int*)p)[4] = (int)tokens;
            ((int*)p)[5] = (int)Nested(Array.ConvertAll(declarations, d => (IntPtr)Text(d)));
            return p;
        }

        /// <summary>A slot (LOCALP) array holding these pockets.</summary>
        public static LOCALP* Slots(params IntPtr[] pockets)
        {
            var lp = (LOCALP*)Alloc(4 * pockets.Length);
            for (int i = 0; i < pockets.Length; i++)
                lp[i].p = (Pocket*)pockets[i];
            return lp;
        }

        // A request from another thread: the function's name and argument come as handles at
        // +272 and +224, its instance and space at +228 and +232; the reply is the same map, done
        // (+8) and signalled at +172.
        ThreadMap* AddRequest(int state, ThreadMap* request, int flags)
        {
            byte* r = (byte*)request;
            *(int*)(r + 8) = state;
            *(int*)(r + 172) = (int)CreateEventW(null, 1, 0, null);
            lock (requests)
            {
                requests.Enqueue((IntPtr)request);
                System.Threading.Monitor.PulseAll(requests);
            }
            return request;
        }

        /// <summary>
        /// The interpreter thread's part of requests from other threads: runs each queued request
        /// until count of them are done, or until timeout milliseconds pass.
        /// </summary>
        public int Serve(int count, int timeout = 10000)
        {
            int done = 0;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (done < count && clock.ElapsedMilliseconds < timeout)
            {
                IntPtr next;
                lock (requests)
                {
                    if (requests.Count == 0)
                    {
                        System.Threading.Monitor.Wait(requests, 50);
                        continue;
                    }
                    next = requests.Dequeue();
                }
                byte* r = (byte*)next;
                string name = Read(Data((tagGCHANDLE*)*(int*)(r + 272))).ToString();
                var arg = *(int*)(r + 224) == 0 ? null : Data((tagGCHANDLE*)*(int*)(r + 224));
                Pocket* result;
                fixed (char* n = name)
                    result = Run((void*)*(int*)(r + 232), n, *(int*)(r + 228), arg, (int*)(r + 256));
                *(int*)(r + 260) = result != null ? 1 : 0;
                if (result != null)
                {
                    *(int*)(r + 276) = (int)((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, Pocket*, tagGCHANDLE*>)Entry("PockToObject"))(Interfaces, result);
                    *(int*)(r + 280) = 1;
                }
                *(int*)(r + 8) = (int)SyncState.ts_done;
                SetEvent((void*)*(int*)(r + 172));
                done++;
            }
            return done;
        }

        /// <summary>
        /// This interpreter's atomic vector: ASCII, then APL symbols and accented letters.
        /// </summary>
        public static readonly string AV = AtomicVector();

        static string AtomicVector()
        {
            var av = new StringBuilder();
            for (int i = 0; i < 128; i++)
                av.Append((char)i);
            av.Append("⍺⍵⍳⍴∊⍷⍸⌈⌊∣⍟○⍱⍲≠≤≥≡≢∧∨⍋⍒⌽⊖⍉↑↓⊂⊃⊆⌷⍪⍕⍎⊥⊤⍬⊣⊢∇∆⍙⎕⍞⍝⍣⍤⍥⌸⌺⍠⌶×÷←→¯¨");
            for (char c = 'À'; av.Length < 256; c++)
                av.Append(c);
            return av.ToString();
        }

        /// <summary>A zeroed pocket of that many bytes: its size at +0, its header word at +8.</summary>
        public static Pocket* GetPocket(uint header, uint bytes)
        {
            var p = (Pocket*)Alloc((int)bytes);
            p->length = (int)bytes;
            p->pData = header;
            return p;
        }

        /// <summary>A scalar reference to the object that handle h keeps.</summary>
        public static Pocket* Ref(tagGCHANDLE* h)
        {
            Pocket* p = GetPocket(0xA005, 16);
            p->Val[0] = (int)h;
            return p;
        }

        static readonly int[] Bits = { 8, 1, 8, 16, 32, 64, 32, 8, 16, 32, 0, 0, 0, 0, 128 };

        /// <summary>
        /// An APL array of that element type and shape (a scalar when the shape is empty), its
        /// items in row-major order: type 0 chars of the atomic vector, 1 bools, 2 sbytes, 3 shorts,
        /// 4 ints, 5 doubles, 6 pockets (IntPtr), 7 bytes as chars, 8 chars, 9 ints as code points,
        /// 14 decimal floats as text.
        /// </summary>
        public static Pocket* Make(uint type, int[] shape, System.Array items)
        {
            uint bytes = (uint)(12 + 4 * shape.Length + (items.Length * Bits[type] + 7) / 8);
            Pocket* p = GetPocket((type == 6 ? 7u : 15u) | (uint)shape.Length << 4 | type << 8, bytes);
            for (int i = 0; i < shape.Length; i++)
                p->Val[i] = shape[i];
            byte* d = (byte*)p->d();
            for (int i = 0; i < items.Length; i++)
            {
                object v = items.GetValue(i);
                switch (type)
                {
                    case 0: d[i] = (byte)AV.IndexOf((char)v); break;
                    case 1: if ((bool)v) d[i >> 3] |= (byte)(0x80 >> (i & 7)); break;
                    case 2: ((sbyte*)d)[i] = (sbyte)v; break;
                    case 3: ((short*)d)[i] = (short)v; break;
                    case 4: case 9: ((int*)d)[i] = (int)v; break;
                    case 5: ((double*)d)[i] = (double)v; break;
                    case 6: ((int*)d)[i] = (int)(IntPtr)v; break;
                    case 7: d[i] = (byte)(char)v; break;
                    case 8: ((char*)d)[i] = (char)v; break;
                    case 14: ((BID_UINT128*)d)[i] = DecimalFromString(Encoding.ASCII.GetBytes((string)v + "\0")); break;
                }
            }
            return p;
        }

        /// <summary>A character vector of 16-bit characters.</summary>
        public static Pocket* Text(string s) => Make(8, new[] { s.Length }, s.ToCharArray());

        /// <summary>A nested vector of those pockets.</summary>
        public static Pocket* Nested(params IntPtr[] items) => Make(6, new[] { items.Length }, items);

        /// <summary>What a pocket holds, as the interpreter sees it.</summary>
        public class Value
        {
            public uint Type;
            public int[] Shape;
            /// <summary>bool, sbyte, short, int, double, char, decimal float text, Value (nested) or the handle (reference).</summary>
            public object[] Items;
            public override string ToString() => Type == 8 || Type == 7 || Type == 0 ? new string(System.Array.ConvertAll(Items, c => (char)c)) : string.Join(" ", Items);
        }

        /// <summary>Reads a pocket back.</summary>
        public static Value Read(Pocket* p)
        {
            uint h = p->pData;
            if ((h & 15) == 5)
                return new Value { Type = 5, Shape = new int[0], Items = new object[] { (IntPtr)p->Val[0] } };
            uint type = (h >> 8) & 15;
            var v = new Value { Type = type, Shape = new int[(h >> 4) & 15] };
            int n = 1;
            for (int i = 0; i < v.Shape.Length; i++)
                n *= v.Shape[i] = p->Val[i];
            v.Items = new object[n];
            byte* d = (byte*)p->d();
            byte* text = stackalloc byte[64];
            for (int i = 0; i < n; i++)
                switch (type)
                {
                    case 0: v.Items[i] = AV[d[i]]; break;
                    case 1: v.Items[i] = (d[i >> 3] & (0x80 >> (i & 7))) != 0; break;
                    case 2: v.Items[i] = ((sbyte*)d)[i]; break;
                    case 3: v.Items[i] = ((short*)d)[i]; break;
                    case 4: case 9: v.Items[i] = ((int*)d)[i]; break;
                    case 5: v.Items[i] = ((double*)d)[i]; break;
                    case 6: v.Items[i] = Read((Pocket*)((int*)d)[i]); break;
                    case 7: v.Items[i] = (char)d[i]; break;
                    case 8: v.Items[i] = ((char*)d)[i]; break;
                    case 14: DecimalToString(text, ((BID_UINT128*)d)[i]); v.Items[i] = new string((sbyte*)text); break;
                }
            return v;
        }

        static void* Keep(Delegate d)
        {
            alive.Add(d);
            return (void*)Marshal.GetFunctionPointerForDelegate(d);
        }

        /// <summary>Zeroed memory in the arena below 2 GiB.</summary>
        public static void* Alloc(int bytes) => HeapAlloc((void*)1, 8, (uint)bytes);

        /// <summary>
        /// Starts the bridge: in this AppDomain when domain is null, else in a new AppDomain of that
        /// name, whose handle is returned. Returns null in this domain. The entry table is kept.
        /// </summary>
        public tagGCHANDLE* Start(string domain = null)
        {
            MethodInfo m = typeof(AppDomainThunks).Assembly.GetType("Module1")
                .GetMethod("InitBridge", BindingFlags.Static | BindingFlags.NonPublic);
            var init = (InitBridgeFn)Delegate.CreateDelegate(typeof(InitBridgeFn), m);
            var slot = (tagGCHANDLE**)Alloc(sizeof(void*));
            fixed (char* name = domain)
                table = (IntPtr*)init((int)Interfaces, name, slot);
            if (table == null)
                throw new InvalidOperationException("InitBridge failed:\n" + Session);
            return *slot;
        }

        /// <summary>The error number of the last Call or New, 0 when it worked.</summary>
        public int Error;

        /// <summary>
        /// The interpreter's part of ⎕USING: a cache of those assemblies, each name resolved first
        /// (a framework assembly's short name to its path).
        /// </summary>
        public tagGCHANDLE* Using(string names)
        {
            string[] each = names.Split(',');
            for (int i = 0; i < each.Length; i++)
                fixed (char* n = each[i])
                    each[i] = Read(Data(((delegate* unmanaged[Cdecl]<char*, tagGCHANDLE*>)Entry("ResolveAssemblyAlias"))(n))).ToString();
            names = string.Join(",", each);
            fixed (char* n = names)
                return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, tagGCHANDLE*, char*, tagGCHANDLE*>)Entry("_LoadAssemblies"))(Interfaces, null, null, n);
        }

        /// <summary>A type of that name in the cache.</summary>
        public tagGCHANDLE* TypeOf(tagGCHANDLE* cache, string name)
        {
            fixed (char* n = name)
                return ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, char*, tagGCHANDLE*>)Entry("_IsType"))(cache, n);
        }

        /// <summary>⎕NEW: an instance of the type made from the APL argument (null: none).</summary>
        public tagGCHANDLE* New(tagGCHANDLE* type, Pocket* args)
        {
            var lp = (LOCALP*)Alloc(8);
            lp->p = args;
            return ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, char*, tagGCHANDLE*, LOCALP*, ThreadMap*, tagGCHANDLE*>)Entry("_Load"))(Interfaces, null, null, type, lp, null);
        }

        /// <summary>
        /// Calls the method or property of that name of the object (or of the type, when obj is
        /// null) with the APL argument args, as the interpreter does: the member list, the match,
        /// the call. Returns the result as APL data, or as a reference when the bridge keeps it an
        /// object; null when there is none or on an error (its number in Error).
        /// </summary>
        public Pocket* Call(tagGCHANDLE* type, tagGCHANDLE* obj, string name, Pocket* args)
        {
            int syn, kind;
            var list = (tagGCHANDLE**)Alloc(8);
            fixed (char* n = name)
                kind = ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*, char*, int*, tagGCHANDLE**, int, int>)Entry("_IsMember"))(type, obj, n, &syn, list, obj != null ? 8 : 0);
            return Call(*list, kind == 2 || (syn & 4) != 0 && name == "Item", obj, args);
        }

        /// <summary>
        /// Calls the member of the list (a property's as the list of its accessors) that the APL
        /// argument args fits, as Call does after _IsMember (or _FindNetDefaultProp) gave the list.
        /// </summary>
        public Pocket* Call(tagGCHANDLE* members, bool property, tagGCHANDLE* obj, Pocket* args)
        {
            var call = (tagNET_FROM_APL*)Alloc(sizeof(tagNET_FROM_APL));
            call->Methods = members;
            call->ema.objHandle = obj;
            call->ema.largs.p = args;
            call->M = ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagNET_FROM_APL*, int>)Entry("_FindMethodMatch"))(Interfaces, call);
            if (call->M >= 0)
                ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagNET_FROM_APL*, int>)Entry(property ? "_InvokePropMatch" : "_InvokeMethodMatch"))(Interfaces, call);
            Error = call->M < 0 && call->Ec == 0 ? 11 : call->Ec;
            if (Error == 90)
                LastException = call->h;
            if (Error != 0 || call->ema.Result == null)
                return null;
            return call->m != 0 ? Ref(call->ema.Result) : Data(call->ema.Result);
        }

        /// <summary>The object of a handle as APL data where it has that form, else a reference.</summary>
        public Pocket* Data(tagGCHANDLE* h) =>
            ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, Pocket*>)Entry("ObjectToPock"))(Interfaces, h);

        /// <summary>The entry function of that name from the table; form n for a name with several.</summary>
        public void* Entry(string name, int form = 0)
        {
            for (int i = 0; i < AppDomainThunks.Entries.Count; i++)
                if (AppDomainThunks.Entries[i] == name && form-- == 0)
                    return (void*)table[i];
            throw new ArgumentException("No entry " + name);
        }
    }
}
