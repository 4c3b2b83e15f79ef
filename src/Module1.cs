internal partial class Module1
{
    /// <summary>
    /// Wraps the KERNEL32 export that reverses EncodePointer. The value passed in must come from
    /// EncodePointer in this same process, because the encoding uses a secret held per process. The
    /// ReliabilityContract lets the call appear inside a constrained execution region.
    /// SuppressUnmanagedCodeSecurity skips the code-access stack walk on each call.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "DecodePointer", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    [global::System.Runtime.ConstrainedExecution.ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
    [global::System.Security.SecurityCritical]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    public static unsafe extern void* DecodePointer(void* _Ptr);


    /// <summary>
    /// Obscures a raw pointer using a per-process secret, so the stored value cannot be used as an
    /// address until it goes through DecodePointer. A round trip gives back the same pointer:
    /// DecodePointer(EncodePointer(p)) == p. The stdcall convention matches the KERNEL32 export,
    /// where the callee pops the arguments.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "EncodePointer", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall)]
    [global::System.Runtime.ConstrainedExecution.ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
    [global::System.Security.SecurityCritical]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    public static unsafe extern void* EncodePointer(void* _Ptr);


    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static h.Progress ti;


    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int tk;


    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static h.Progress tm;


    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int ts;


    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static h.Progress tt;


    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool tv;


    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static h.Progress tw;


    /// <summary>
    /// FixedAddressValueType keeps this static at one address for the life of the app domain, so
    /// unmanaged code can hold a pointer to the field itself and the garbage collector will not
    /// relocate it. The type is a pointer to a block of parameterless function pointers, and it is
    /// declared next to a begin pointer and a size of the same kind.
    /// </summary>
    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;


    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* uj;


    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int uk;


    /// <summary>
    /// An unsigned count, pinned in place like the two pointer fields beside it. Being uint, it
    /// cannot go negative; a decrement below zero wraps to 4294967295.
    /// </summary>
    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;


    /// <summary>
    /// The start of the same kind of function-pointer block that __onexitend_app_domain points
    /// into. Any walk from this pointer to the end pointer relies on both fields pointing into one
    /// block.
    /// </summary>
    [global::System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;


    /// <summary>
    /// Writes the full path of module p0 into buffer p1, which holds p2 chars. A null p0 means the
    /// process's executable. The call returns the number of chars copied, not counting the
    /// terminator, and returns 0 on failure. When the path does not fit, the result equals p2 and
    /// the path is cut short. With p2 = 260 and a 300-char path, the call returns 260. SetLastError
    /// = true makes the marshaler record the Win32 error right after the call.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "GetModuleFileNameW", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetModuleFileNameW(HINSTANCE__* p0, char* p1, uint p2);


    /// <summary>
    /// Classifies the double that p0 points to, using the CRT's class codes: a separate code for
    /// finite, infinite, NaN and denormal values, and 0 for zero. The value is passed by pointer,
    /// so the caller must give the address of an actual double and not a temporary.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "_dtest", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe short _dtest(double* p0);


    /// <summary>
    /// Returns a handle to the default heap of the process. That handle is the first argument
    /// HeapAlloc and HeapFree expect. Do not close the handle.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "GetProcessHeap", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* GetProcessHeap();


    /// <summary>
    /// Allocates p2 bytes from heap p0, with flags p1. Unless a flag requests exceptions, failure
    /// comes back as a null pointer, so the caller must check the result. A block from here must be
    /// released with HeapFree on the same heap, never with the CRT free.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "HeapAlloc", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* HeapAlloc(void* p0, uint p1, uint p2);


    /// <summary>
    /// Frees block p2, which was allocated from heap p0 with flags p1. The result is nonzero on
    /// success. Passing a block from malloc, or freeing the same block twice, corrupts the heap.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "HeapFree", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int HeapFree(void* p0, uint p1, void* p2);


    /// <summary>
    /// Lowers the reference count of a module handle taken by LoadLibraryW, or by
    /// GetModuleHandleExW when that call added a reference. The module is unmapped only when the
    /// count reaches zero. Each successful load needs exactly one matching call here. The result is
    /// nonzero on success.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "FreeLibrary", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int FreeLibrary(HINSTANCE__* p0);


    /// <summary>
    /// Looks up a loaded module using the flags in p0 and stores its handle in p2. p1 is read as a
    /// name, or as an address inside the module when the right flag is set. Unless the flag to
    /// leave the count unchanged is given, the call adds a reference that FreeLibrary must later
    /// balance. The result is nonzero on success.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "GetModuleHandleExW", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetModuleHandleExW(uint p0, char* p1, HINSTANCE__** p2);


    /// <summary>
    /// Formats into buffer p0, which holds p1 chars, using format p2 and the argument block at p3.
    /// On success it returns the number of chars written, not counting the terminator. On error the
    /// result is negative. Because p1 is a char count and not a byte count, a 64-char buffer needs
    /// p1 = 64.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int vswprintf_s(char* p0, uint p1, char* p2, byte* p3);


    /// <summary>
    /// Returns the length of the leading run of p0 that has none of the chars in p1. For example,
    /// wcscspn("key=val", "=") is 3. When no char of p1 appears, the result is the full length of
    /// p0.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcscspn", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint wcscspn(char* p0, char* p1);


    /// <summary>
    /// CRT allocation of p0 bytes, which returns null when memory runs out. The block is owned by
    /// the CRT heap, so it must go back through free below and not through HeapFree. A request of 0
    /// bytes may return null or a unique pointer, so null alone does not mean failure in that case.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "malloc", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* malloc(uint p0);


    /// <summary>
    /// Returns a malloc block to the CRT. A null pointer is ignored. Freeing a block twice, or
    /// freeing memory from HeapAlloc or a managed source, corrupts the heap.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "free", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void free(void* p0);


    /// <summary>
    /// Compares at most p2 chars of the two strings and returns a value below, equal to or above
    /// zero. The comparison stops early at a terminator. wcsncmp("abcX", "abcY", 3) is 0, because
    /// the fourth char is never reached. A count of 0 always gives 0.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcsncmp", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcsncmp(char* p0, char* p1, uint p2);


    /// <summary>
    /// Maps a wide char to upper case under the current CRT locale. Chars that have no upper-case
    /// form come back unchanged. The value travels as ushort, so a char must be cast both in and
    /// out.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "towupper", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern ushort towupper(ushort p0);


    /// <summary>
    /// Returns a pointer to the last occurrence of p1 in p0, or null if there is none. Searching
    /// for the terminator char returns a pointer to the terminator itself. MarshalAs U2 sends the
    /// char as a 16-bit value, which matches wchar_t.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcsrchr", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcsrchr(char* p0, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U2)] char p1);


    /// <summary>
    /// Writes the text of p0 in radix p2 into p1 and returns p1. The buffer must hold the longest
    /// case: 32 binary digits plus a terminator, and a sign for negative values in radix 10.
    /// _ltow(-255, buf, 10) gives "-255", while in radix 16 the same bits give "ffffff01", because
    /// only radix 10 prints a minus sign.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "_ltow", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* _ltow(int p0, char* p1, int p2);


    /// <summary>
    /// Returns the length of the leading run of p0 made only of chars in p1. wcsspn("   x", " ") is
    /// 3. A result equal to the length of p0 means the whole string matched.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcsspn", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint wcsspn(char* p0, char* p1);


    /// <summary>
    /// Returns a pointer to the first place p1 occurs inside p0, or null. An empty p1 matches at
    /// the start and returns p0 itself.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcsstr", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcsstr(char* p0, char* p1);


    /// <summary>
    /// Parses a double from p0. The position where parsing stopped is stored in p1. If nothing
    /// could be parsed, the result is 0 and p1 is set back to p0, so comparing p1 with p0 tells a
    /// real zero from a failure. On overflow the result is plus or minus HUGE_VAL and errno becomes
    /// ERANGE; read it through _errno.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcstod", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe double wcstod(char* p0, char** p1);


    /// <summary>
    /// Same conversion as _ltow, for int. _itow(255, buf, 16) writes "ff" and returns buf. The
    /// caller owns buf and must size it for the radix used: 33 chars covers radix 2.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "_itow", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* _itow(int p0, char* p1, int p2);


    /// <summary>
    /// Returns a pointer to the first occurrence of p1 in p0, or null. Searching for the terminator
    /// char finds the end of the string, which is a quick way to reach the end for appending.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcschr", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcschr(char* p0, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U2)] char p1);


    /// <summary>
    /// Returns nonzero when the char is alphabetic under the current CRT locale. Digits, spaces and
    /// punctuation give zero.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "iswalpha", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int iswalpha(ushort p0);


    /// <summary>
    /// Splits p0 into tokens at any char in p1. It writes a terminator over each delimiter it
    /// finds, so p0 must be writable and is changed in place. The position between calls is kept in
    /// p2. Later calls pass null for p0 and the same p2. With "a,,b" and ",", the two tokens are
    /// "a" and "b", because runs of delimiters are skipped. The result is null when no tokens
    /// remain.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcstok", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcstok(char* p0, char* p1, char** p2);


    /// <summary>
    /// Returns a pointer to the first char of p0 that appears anywhere in p1, or null.
    /// wcspbrk("a+b-c", "-+") points at '+'.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcspbrk", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcspbrk(char* p0, char* p1);


    /// <summary>
    /// Copies at most p2 chars from p1 into p0. If p1 is shorter, the rest of the p2 slots are
    /// filled with terminators. If p1 has p2 or more chars, no terminator is written, so the caller
    /// must add one. Copying "hello" with p2 = 3 leaves "hel" with no end mark.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcsncpy", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcsncpy(char* p0, char* p1, uint p2);


    /// <summary>
    /// Builds a message string from a message table or from format text, chosen by flags p0. The
    /// output goes to p4, limited by p5, and the inserts are read from p6. The result is the number
    /// of chars written, not counting the terminator, and 0 on failure, with the reason in the last
    /// error. When the flag that asks the system to allocate the buffer is set, p4 is really the
    /// address of a pointer, and the caller must free the text it receives with LocalFree.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "FormatMessageW", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint FormatMessageW(uint p0, void* p1, uint p2, uint p3, char* p4, uint p5, byte** p6);


    /// <summary>
    /// Parses an unsigned long in base p2; base 0 picks the base from a 0x or 0 prefix. A leading
    /// minus is accepted and the value is negated in unsigned arithmetic, so "-1" gives 4294967295.
    /// On overflow the result is ULONG_MAX and errno becomes ERANGE. p1 receives the position where
    /// parsing stopped.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcstoul", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint wcstoul(char* p0, char** p1, int p2);


    /// <summary>
    /// Parses a signed long in base p2. wcstol("0x1A", &amp;end, 0) gives 26 and leaves end at the
    /// terminator. Values out of range clamp to LONG_MAX or LONG_MIN and set errno to ERANGE, so a
    /// clamped result and a real extreme value are told apart only through _errno.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcstol", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcstol(char* p0, char** p1, int p2);


    /// <summary>
    /// Lower-case counterpart of towupper: a locale-based mapping in which chars without a
    /// lower-case form come back unchanged.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "towlower", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern ushort towlower(ushort p0);


    /// <summary>
    /// Compares at most p2 chars while ignoring case. "ABCd" and "abcD" compare equal for any count
    /// up to 4. The result follows the same sign rule as wcsncmp.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcsnicmp", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcsnicmp(char* p0, char* p1, uint p2);


    /// <summary>
    /// Appends at most p2 chars of p1 to the end of p0 and then always writes a terminator. p0
    /// therefore needs room for its current length, plus p2, plus 1. Appending "world" with p2 = 3
    /// to "hi " gives "hi wor".
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "wcsncat", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcsncat(char* p0, char* p1, uint p2);


    /// <summary>
    /// Blocks the calling thread for p0 milliseconds. Sleep(0) gives up the rest of the time slice
    /// to ready threads and returns at once if there are none.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "Sleep", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);


    /// <summary>
    /// Returns the system-wide id of the calling thread. This id, not a handle, is the first
    /// argument PostThreadMessageW expects.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "GetCurrentThreadId", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern uint GetCurrentThreadId();


    /// <summary>
    /// Waits on handle p0 for up to p1 milliseconds; 0xFFFFFFFF waits without limit. The result is
    /// 0 when the object is signaled, 0x102 on timeout, and 0xFFFFFFFF on failure, so a caller that
    /// tests only for 0 treats a timeout as an error.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "WaitForSingleObject", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint WaitForSingleObject(void* p0, uint p1);


    /// <summary>
    /// Posts message p1 with parameters p2 and p3 to the queue of the thread whose id is p0, and
    /// returns without waiting. It fails, with a zero result, when that thread has not yet created
    /// a message queue. A poster that starts before the target thread is ready must retry or wait.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("USER32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "PostThreadMessageW", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int PostThreadMessageW(uint p0, uint p1, uint p2, int p3);


    /// <summary>
    /// Adds p1 to the count of semaphore p0. p1 must be above zero, and the new count may not pass
    /// the semaphore's maximum, or the call fails and the count is unchanged. When p2 is not null,
    /// it receives the count as it was before the call.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "ReleaseSemaphore", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ReleaseSemaphore(void* p0, int p1, int* p2);


    /// <summary>
    /// Closes a key opened by RegOpenKeyExW. Like the other registry calls, it returns its status
    /// directly, 0 for success, and not through the last error.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("ADVAPI32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "RegCloseKey", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegCloseKey(HKEY__* p0);


    /// <summary>
    /// Opens subkey p1 under p0, with options p2 and access rights p3, and stores the new key in
    /// p4. The result is 0 on success or an error code. The key must be closed with RegCloseKey
    /// even if later queries on it fail.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("ADVAPI32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "RegOpenKeyExW", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegOpenKeyExW(HKEY__* p0, char* p1, uint p2, uint p3, HKEY__** p4);


    /// <summary>
    /// Reads value p1 from key p0. p2 must be null. p3 receives the type and p4 the data, while p5
    /// holds the buffer size in bytes on the way in and the data size on the way out. If the buffer
    /// is too small, the call returns the more-data error and p5 holds the size needed. A null p4
    /// asks only for the size. String data is not always terminated, so the caller should add an
    /// end mark.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("ADVAPI32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "RegQueryValueExW", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegQueryValueExW(HKEY__* p0, char* p1, uint* p2, uint* p3, byte* p4, uint* p5);


    /// <summary>
    /// Gets the class factory for class id p0 in the server contexts p1, with optional server info
    /// p2, as interface p3, and stores it in p4. The result is an HRESULT, and PreserveSig keeps
    /// failures as return values instead of exceptions. COM must already be set up on the calling
    /// thread. The interface received must be released.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("ole32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "CoGetClassObject", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CoGetClassObject(_GUID* p0, uint p1, void* p2, _GUID* p3, void** p4);


    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(uint p0);


    /// <summary>
    /// Everything from here on with the bid128 library name works on 128-bit IEEE 754 decimal
    /// values in binary-integer-decimal encoding, passed by value as BID_UINT128. This entry
    /// returns nonzero when p0 is neither infinite nor NaN. The cdecl convention matches the
    /// library, where the caller pops the arguments.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_isFinite")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_isFinite(BID_UINT128 p0);


    /// <summary>
    /// Rounds p0 to an integer under the current decimal rounding mode and raises the inexact flag
    /// when the value changed. Under round-half-even, 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_round_integral_exact")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_round_integral_exact(BID_UINT128 p0);


    /// <summary>
    /// Returns the smaller of p0 and p1. When exactly one of them is a quiet NaN, the other is
    /// returned, so a single NaN does not spread into the result.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_minnum")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_minnum(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Returns the larger of the two arguments, with the same NaN rule as bid128_minnum: one quiet
    /// NaN gives back the other operand.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_maxnum")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_maxnum(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Converts to a 64-bit integer by dropping the fraction toward zero and raises inexact when
    /// digits were lost. 7.9 gives 7. The bits come back in a long, so values above long.MaxValue
    /// show up as negative unless they are reinterpreted as ulong.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_to_uint64_xint")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern long bid128_to_uint64_xint(BID_UINT128 p0);


    /// <summary>
    /// Converts a 64-bit integer to decimal128 with no rounding. Decimal128 keeps 34 digits, and a
    /// long has at most 19, so long.MinValue arrives exact.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_from_int64")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_from_int64(long p0);


    /// <summary>
    /// Signed 64-bit conversion that drops the fraction toward zero: -7.9 gives -7. Inputs that are
    /// NaN, infinite or out of range raise invalid and give no meaningful integer.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_to_int64_xint")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern long bid128_to_int64_xint(BID_UINT128 p0);


    /// <summary>
    /// Parses an 8-bit char string at p0 into decimal128 and stores the position where parsing
    /// stopped in p1. The input is byte* and not char*, so a UTF-16 string must be narrowed first.
    /// Text such as "0.1" is kept exact here, unlike with wcstod.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid_strtod128")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe BID_UINT128 bid128_strtod(byte* p0, byte** p1);


    /// <summary>
    /// Unsigned 32-bit conversion that drops the fraction toward zero. The bits come back in an
    /// int, so results above int.MaxValue read as negative unless they are cast to uint.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_to_uint32_xint")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_to_uint32_xint(BID_UINT128 p0);


    /// <summary>
    /// Returns nonzero when the sign bit of p0 is set. That includes -0 and negative NaNs, so it
    /// tells -0 apart from +0 even though the two compare equal.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_isSigned")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_isSigned(BID_UINT128 p0);


    /// <summary>
    /// Bound to a library export that takes two decimal128 values and returns an int. Unlike most
    /// of the entries here, its export name has no leading double underscore.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "bid128_quiet_equal_tolerant")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_quiet_equal_tolerant(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Bound to a library export without the leading double underscore. It takes two decimal128
    /// values and returns an int, with the same shape as bid128_quiet_equal_tolerant above.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "bid128_quiet_less_equal_tolerant")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_quiet_less_equal_tolerant(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Flips the sign bit only. Zero, infinity and NaN are all accepted, and negating 0 gives -0.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_negate")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_negate(BID_UINT128 p0);


    /// <summary>
    /// Returns nonzero when p0 is at most p1. Any NaN operand makes the result 0 without raising
    /// invalid for quiet NaNs. So !(a &lt;= b) is not the same as a &gt; b when NaN may occur.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_quiet_less_equal")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_quiet_less_equal(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Returns the address of the calling thread's CRT errno. Reading or clearing *_errno() around
    /// wcstod, wcstol or wcstoul is how range errors are seen. Clear it to 0 before the call,
    /// because a successful call leaves an old value in place.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "_errno", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int* _errno();


    /// <summary>
    /// Returns p0 - p1, rounded to 34 digits under the current rounding mode. The exponent of an
    /// exact result follows the operands: 1.30 - 0.2 gives 1.10 and not 1.1.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_sub")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_sub(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Returns the magnitude of p0 with the sign of p1. copySign(5, -0) gives -5, because the sign
    /// of a zero counts.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_copySign")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_copySign(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Returns p0 / p1, rounded to 34 digits. Division of a nonzero value by zero gives an infinity
    /// and raises divide-by-zero. 0 / 0 gives NaN and raises invalid.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_div")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_div(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Converts an int to decimal128 with no rounding. Every int value fits in the 34-digit
    /// coefficient.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_from_int32")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_from_int32(int p0);


    /// <summary>
    /// Returns p0 + p1. Exact results keep the smaller exponent of the two operands, so 1.5 + 1.50
    /// gives 3.00.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_add")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_add(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Rounds toward positive infinity, so 2.1 gives 3 and -2.1 gives -2. No inexact flag is
    /// raised.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_round_integral_positive")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_round_integral_positive(BID_UINT128 p0);


    /// <summary>
    /// Rounds to the nearest integer, with halves rounded away from zero, so 2.5 gives 3 and -2.5
    /// gives -3. The exact variant in the current mode would give 2 for 2.5.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_round_integral_nearest_away")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_round_integral_nearest_away(BID_UINT128 p0);


    /// <summary>
    /// Clears the sign bit. NaNs and -0 are handled the same way, so abs(-0) is +0.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_abs")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_abs(BID_UINT128 p0);


    /// <summary>
    /// Returns nonzero for positive or negative infinity and zero for NaNs and finite values.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_isInf")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_isInf(BID_UINT128 p0);


    /// <summary>
    /// Converts a 32-bit unsigned value to decimal128 with no rounding. The parameter is an int, so
    /// a uint argument must be cast, which keeps its bits.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_from_uint32")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_from_uint32(int p0);


    /// <summary>
    /// Rounds toward zero, so 2.7 gives 2 and -2.7 gives -2. No inexact flag is raised.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_round_integral_zero")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_round_integral_zero(BID_UINT128 p0);


    /// <summary>
    /// Bound to a library export without the leading double underscore. Its signature has the shape
    /// of the C ecvt call: a value and an int go in, two int slots are filled on return, and a
    /// pointer to a byte string comes back.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "bid128_ecvt")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe byte* bid128_ecvt(BID_UINT128 p0, int p1, int* p2, int* p3);


    /// <summary>
    /// Converts a 64-bit unsigned value with no rounding; every 20-digit value fits in 34 digits.
    /// The argument is a long, so ulong input must be cast, which keeps its bits.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_from_uint64")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_from_uint64(long p0);


    /// <summary>
    /// Returns nonzero for quiet and signaling NaNs of either sign. This is the only dependable NaN
    /// test, because a NaN compares unequal to itself.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_isNaN")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_isNaN(BID_UINT128 p0);


    /// <summary>
    /// Returns nonzero when the two values are numerically equal, whatever their exponents, so 1.0
    /// equals 1.00. A NaN operand gives 0.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_quiet_equal")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_quiet_equal(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Returns nonzero for +0 and -0 with any exponent, so 0E+5 and 0.000 both count as zero.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_isZero")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_isZero(BID_UINT128 p0);


    /// <summary>
    /// Returns p0 times ten to the power p1; the radix is 10 for decimal types. scalbn(1.5, 2)
    /// gives 150, and a negative p1 divides in the same way.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_scalbn")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_scalbn(BID_UINT128 p0, int p1);


    /// <summary>
    /// Returns the value of p0 rounded to the exponent of p1, with the value of p1 itself ignored.
    /// quantize(2.175, 0.01) gives 2.18 under round-half-even. If the result would need more than
    /// 34 digits, it is NaN with invalid raised.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_quantize")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_quantize(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Converts to the nearest double under the current rounding mode. Most decimal fractions
    /// cannot be held exactly, so 0.1 becomes the closest binary value, and magnitudes beyond the
    /// double range become infinity.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_to_binary64")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern double bid128_to_binary64(BID_UINT128 p0);


    /// <summary>
    /// Returns nonzero when p0 &gt; p1. Any NaN operand gives 0 without raising invalid for quiet
    /// NaNs.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_quiet_greater")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_quiet_greater(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Rounds toward negative infinity, so 2.1 gives 2 and -2.1 gives -3.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_round_integral_negative")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_round_integral_negative(BID_UINT128 p0);


    /// <summary>
    /// Returns nonzero when p0 &lt; p1. As with the other quiet comparisons, NaN gives 0.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_quiet_less")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_quiet_less(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Returns the base-10 exponent of the most significant digit: 1234 gives 3 and 0.05 gives -2.
    /// Zero, infinity and NaN give special values and raise invalid instead of a normal exponent.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_ilogb")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_ilogb(BID_UINT128 p0);


    /// <summary>
    /// Signed 32-bit conversion that drops the fraction toward zero. Results outside the int range
    /// raise invalid and give no meaningful value.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_to_int32_xint")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_to_int32_xint(BID_UINT128 p0);


    /// <summary>
    /// IEEE remainder: p0 - n*p1, where n is p0/p1 rounded to the nearest integer with ties to
    /// even. rem(7, 4) is -1, not the 3 that a truncating modulo gives, and the result can be
    /// negative when both inputs are positive.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_rem")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_rem(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Returns the square root, correctly rounded to 34 digits. A negative input other than -0
    /// gives NaN with invalid raised, and sqrt(-0) is -0.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_sqrt")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_sqrt(BID_UINT128 p0);


    /// <summary>
    /// Returns nonzero when the values differ. It is the only quiet comparison that gives 1 for a
    /// NaN operand, so it is the exact opposite of bid128_quiet_equal.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_quiet_not_equal")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_quiet_not_equal(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Returns p0 times p1. Exact products add the operands' exponents, so 1.5 * 2.0 gives 3.00.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_mul")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern BID_UINT128 bid128_mul(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Returns nonzero when p0 &gt;= p1 and 0 when either operand is NaN.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__bid128_quiet_greater_equal")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int bid128_quiet_greater_equal(BID_UINT128 p0, BID_UINT128 p1);


    /// <summary>
    /// Copies p2 bytes from p1 to p0 even when the two ranges overlap, which memcpy does not
    /// promise. It returns p0. The count is in bytes, so copying n chars needs p2 = 2 * n.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "memmove", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);


    /// <summary>
    /// Bound to the library export with this exact name. It takes one decimal128 and an int, plus
    /// two int pointers and a byte pointer. It returns nothing, so all of its output comes back
    /// through those three pointers, and each must point at memory the caller owns.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "afa")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void afa(BID_UINT128 p0, int p1, int* p2, int* p3, byte* p4);


    /// <summary>
    /// Bound to a library export that takes three decimal128 values and returns an int.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "tolerant")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int tolerant(BID_UINT128 p0, BID_UINT128 p1, BID_UINT128 p2);


    /// <summary>
    /// Bound to a library export with the same signature as tolerant: three decimal128 values in,
    /// an int out.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("bid128", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "tolint")]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int tolint(BID_UINT128 p0, BID_UINT128 p1, BID_UINT128 p2);


    /// <summary>
    /// Copies file p0 to p1. A nonzero p2 makes the call fail instead of overwriting an existing
    /// target. The result is nonzero on success, and the reason for a failure is in the last error.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "CopyFileW", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CopyFileW(char* p0, char* p1, int p2);


    /// <summary>
    /// Looks for file p0 first in the current directory and then in each directory listed in
    /// environment variable p1. The full path goes into p2, which must hold at least 260 chars.
    /// When nothing is found, p2 is set to an empty string, so the caller tests its first char.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "_wsearchenv", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _wsearchenv(char* p0, char* p1, char* p2);


    /// <summary>
    /// Returns the system-wide id of the current process.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "GetCurrentProcessId", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern uint GetCurrentProcessId();


    /// <summary>
    /// Loads module p0, or adds a reference if it is already loaded, and returns its handle. On
    /// failure it returns null and sets the last error. Each successful call must be matched by
    /// FreeLibrary, or the module stays mapped.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "LoadLibraryW", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* LoadLibraryW(char* p0);


    /// <summary>
    /// Closes a kernel handle, such as one from CreateFileW. The result is nonzero on success. A
    /// handle must be closed exactly once. CreateFileW's failure value, -1, is not a handle and
    /// must not be passed here.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "CloseHandle", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CloseHandle(void* p0);


    /// <summary>
    /// Deletes file p0. The result is nonzero on success; a missing file, or one held open by
    /// another process, gives 0 with the reason in the last error.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "DeleteFileW", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DeleteFileW(char* p0);


    /// <summary>
    /// Returns the calling thread's last-error code. It is only meaningful right after a call that
    /// reported failure, because successful calls may leave an older value in place.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "GetLastError", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern uint GetLastError();


    /// <summary>
    /// Opens or creates file p0 with access p1, sharing p2, security p3, creation mode p4, flags p5
    /// and template p6. Failure returns INVALID_HANDLE_VALUE, which is all bits set, not null, so a
    /// null check misses errors. The handle must be closed with CloseHandle.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "CreateFileW", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);


    /// <summary>
    /// Sets up the critical section at p0. This must happen once, before any Enter or Leave.
    /// Because the pointer is kept by the system, the structure must stay at the same address, in
    /// pinned or unmanaged memory, for as long as it is in use.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "InitializeCriticalSection", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* p0);


    /// <summary>
    /// Releases one level of ownership. The owning thread may enter the same section again without
    /// blocking, so the lock is freed only when the number of Leave calls matches the number of
    /// Enter calls on that thread.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "LeaveCriticalSection", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);


    /// <summary>
    /// Blocks until the calling thread owns the critical section. Calls from the thread that
    /// already owns it return at once and only deepen its ownership.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "EnterCriticalSection", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);


    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();


    /// <summary>
    /// Runs the CRT's registered exit handlers and flushes its streams, but does not end the
    /// process. Calling it a second time runs handlers that have already run against state they
    /// have already torn down.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "_cexit", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();


    /// <summary>
    /// Ends the process at once with an abnormal status. It does not run exit handlers and never
    /// returns to the caller.
    /// </summary>
    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "abort", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void abort();


    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();


    [global::System.Runtime.InteropServices.DllImport("msvcrt.dll", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "__FrameUnwindFilter", SetLastError = true)]
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [global::System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
}
