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

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void OutputFn(int indent, char* text, int kind);

        delegate int InitBridgeFn(int sdyalog, char* name, tagGCHANDLE** idomain);

        /// <summary>The interface block the bridge is handed.</summary>
        public readonly sTelsalinInterfaces* Interfaces;

        /// <summary>What the bridge printed in the session.</summary>
        public readonly StringBuilder Session = new StringBuilder();

        readonly List<Delegate> alive = new List<Delegate>();
        IntPtr* table;

        public Interpreter()
        {
            Interfaces = (sTelsalinInterfaces*)Alloc(sizeof(sTelsalinInterfaces));
            Interfaces->Output = Keep(new OutputFn(
                (indent, text, kind) => Session.Append(' ', indent).Append(new string(text)).Append('\n')));
        }

        void* Keep(Delegate d)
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
