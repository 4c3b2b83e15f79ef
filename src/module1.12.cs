/*
 * Connects a native host to managed code through static helpers. One group converts wide C-style
 * format strings and numbers through C runtime calls. Another writes request results into
 * host-owned ThreadMap blocks at fixed byte offsets, with managed objects travelling as saved GC
 * handles. CallApl posts a request and blocks on the reply's event until the reply's state is
 * ts_done, then frees the handles and turns the status into a value or an exception. Most other
 * host entry points catch managed exceptions and return a ReturnException code instead of
 * throwing. The rest edits machine.config files to register compiler entries and wraps 128-bit
 * decimal routines with a global rounding mode and global flags.
 */
#pragma warning disable 109

using System;
using System.Runtime.InteropServices;

unsafe partial class Module1
{
    /// <summary>
    /// Sorts a character into one of three groups for ConvertFormat. Conversion letters and '%' end
    /// a specifier (OTHER). The six length-qualifier letters give ALPHA_RESERVED. Anything else
    /// gives UNDEFINED, including digits, flags, '.' and '*', so the scan steps over it.
    /// </summary>
    internal static QUALIFIER ClassifyFormatChar ([MarshalAs(UnmanagedType.U2)] char gc) {
        switch (gc) {
            case '%' :
            case 'A' :
            case 'E' :
            case 'F' :
            case 'G' :
            case 'X' :
            case 'a' :
            case 'c' :
            case 'd' :
            case 'e' :
            case 'f' :
            case 'g' :
            case 'i' :
            case 'n' :
            case 'o' :
            case 'p' :
            case 's' :
            case 'u' :
            case 'x' :
                return QUALIFIER.OTHER;

            case 'L' :
            case 'h' :
            case 'j' :
            case 'l' :
            case 't' :
            case 'z' :
                return QUALIFIER.ALPHA_RESERVED;

            default :
            return QUALIFIER.UNDEFINED;
        }
    }

    internal static unsafe void ConvertFormat (char* @out, char* from) {
        char* spec; char* src = from; ushort ch, next;
        // The first char is copied before the loop, so an empty input still leaves a terminated
        // empty output.
        ushort first = *(ushort*) from;
        *(ushort*) @out = first;
        if (first == 0) return;
        do {
            if (*(ushort*) src == (ushort)37u) {
                spec = src;
                QUALIFIER kind;
                // Walks from the '%' to the first classified char and copies every char it passes.
                // For "%%", the second '%' is OTHER, so it closes the specifier and does not start
                // a new one. Reaching the terminator here returns at once, with the terminator
                // already written.
                while (true) {
                    spec = (char*) ((nint) spec + 2);
                    @out = (char*) ((nint) @out + 2);
                    ch = *(ushort*) spec;
                    *(ushort*) @out = ch;
                    if (ch == 0) return;
                    kind = ClassifyFormatChar((char) ch);
                    if (kind != QUALIFIER.UNDEFINED) break;
                }

                if (kind == QUALIFIER.ALPHA_RESERVED) {
                    ch = *(ushort*) spec;
                    // A doubled qualifier is copied unchanged because its next char is equal. Only
                    // the undoubled code 106 is expanded: it is overwritten at @out, and two more
                    // chars follow, with @out left on the last one.
                    if (ch != *(ushort*) ((nint) spec + 2) && ch == (ushort)106u) {
                        *(short*) @out = (short) 73;
                        @out = (char*) ((nint) @out + 2);
                        *(short*) @out = (short) 54;
                        @out = (char*) ((nint) @out + 2);
                        *(short*) @out = (short) 52;
                    }
                }

                // Resumes the main scan at the char that ended the specifier, so the shared
                // advance below moves past it.
                src = spec;
            }

            src = (char*) ((nint) src + 2);
            @out = (char*) ((nint) @out + 2);
            next = *(ushort*) src;
            *(ushort*) @out = next;
        } while (next != 0);
    }

    /// <summary>
    /// Returns the char count of fmt, plus 3 for each specifier counted by gcountformatspecs, plus
    /// 2. For "a%jd": 4 + 1*3 + 2 = 9. That covers the two extra chars ConvertFormat may add per
    /// specifier, plus the terminator.
    /// </summary>
    internal static unsafe uint ConvertedFormatSize (char* fmt) {
        char* end = fmt;
        while (*(short*)end != 0) {
            end = (char*) ((nint) end + 2);
        }

        // The byte distance is shifted right by one to give a count of 2-byte chars.
        return (uint) ((int) ((nint) end - (nint) fmt >> 1) + (int) (gcountformatspecs(fmt) * 3u) + 2);
    }

    /// <summary>
    /// Parses base 10 with no end pointer, so trailing text is ignored. gatoi is identical.
    /// </summary>
    internal static unsafe int gatol (char* cp) {
        return (int) wcstol(cp, null, 10);
    }

    internal static unsafe int gatoi (char* cp) {
        return (int) wcstol(cp, null, 10);
    }

    internal static unsafe char* gitoa (int value, char* str, int radix) {
        return _itow(value, str, radix);
    }

    internal static unsafe char* gltoa (int value, char* str, int radix) {
        return _ltow(value, str, radix);
    }

    internal static unsafe double gstrtod (char* cp, char** ep) {
        return (double) wcstod(cp, ep);
    }

    internal static unsafe uint gstrtoul (char* cp, char** ep, int @base) {
        return (uint) wcstoul(cp, ep, @base);
    }

    internal static unsafe int gstrtol (char* cp, char** ep, int @base) {
        return (int) wcstol(cp, ep, @base);
    }

    /// <summary>
    /// Goes through wcstoul, so the result has the range of that call's return type rather than a
    /// full 64-bit parse.
    /// </summary>
    internal static unsafe ulong gstrtoumax (char* cp, char** ep, int @base) {
        return (ulong) wcstoul(cp, ep, @base);
    }

    /// <summary>
    /// Allocates len*2+2 bytes for the chars and the terminator. Returns null if malloc returns
    /// null, and the caller owns the copy.
    /// </summary>
    internal static unsafe char* gstrdup (char* s) {
        char* src, end = s;
        while (*(short*)end != 0) {
            end = (char*) ((nint) end + 2);
        }

        char* copy = (char*) malloc((uint) ((int) ((nint)end - (nint)s >> 1) * 2 + 2));
        if (copy != null) {
            src = s;
            ushort ch;
            // offset is the distance from s to copy, so offset + src addresses the matching char
            // in copy. A single pointer walks both strings.
            byte* offset = (byte*) copy - (nint) s;
            do {
                ch = *(ushort*) src;
                *(ushort*) (offset + (nint) src) = ch;
                src = (char*) ((nint) src + 2);
            } while (ch != 0);
        }

        return copy;
    }

    /// <summary>
    /// Duplicates a zero-terminated array of 4-byte values into count*4+4 bytes from malloc. For
    /// {5,9,0}, count is 2, 12 bytes are allocated, and the copy holds 5,9,0.
    /// </summary>
    internal static unsafe uint* astrdup (uint* s) {
        uint* dest;
        uint* cur = s;
        uint count = 0u;
        while (*(int*)cur != 0) {
            cur = (uint*) ((nint) cur + 4);
            count += 1u;
        }

        uint* copy = (uint*) malloc(count * 4u + 4u);
        if (copy != null) {
            dest = copy;
            uint next, value, first = (uint)*(int*)s;
            if (first != 0u) {
                value = first;
                // offset is the source address minus the copy address. After dest advances, offset
                // + dest reads the next source element.
                int offset = (int) ((byte*) s - (byte*) copy);
                do {
                    *(int*)dest = (int)value;
                    dest = (uint*) ((nint) dest + 4);
                    next = (uint)*(int*) (offset + (nint) dest);
                    value = next;
                } while (next != 0u);
            }

            *(int*)dest = 0;
        }

        return copy;
    }

    internal static void DoNothing1 () { }

    internal static void DoNothing2 () { }
    internal static void dummy () {}

    internal static uint GetThreadId () {
        return GetCurrentThreadId();
    }

    /// <summary>
    /// Puts the result's handle into the slot at byte offset 100 of map, or 0 when result is null.
    /// </summary>
    internal static unsafe void SetRequestResult (ThreadMap* map, Object result) {
        tagGCHANDLE* handle;
        if (result != null) {
            handle = SaveObject(result);
        } else {
            handle = null;
        }

        *(int*) ((nint) map + 100) = (int) handle;
    }

    /// <summary>
    /// Writes the exception handle at offset 108 and status 90 at offset 144. A null exception
    /// clears both slots.
    /// </summary>
    internal static unsafe void SetRequestException (ThreadMap* map, Exception e) {
        if (e != null) {
            *(int*) ((nint) map + 108) = (int) SaveObject(e);
            *(int*) ((nint) map + 144) = 90;
        } else {
            *(int*) ((nint) map + 108) = 0;
            *(int*) ((nint) map + 144) = 0;
        }
    }

    /// <summary>
    /// Hands request to the host as a ts_calling request and blocks until the reply reaches
    /// ts_done. On success it returns the int at reply offset 260. If the reply carries a saved
    /// object at offset 276, that object goes into value; otherwise value is left unchanged.
    /// </summary>
    internal static unsafe int CallApl (sTelsalinInterfaces* sdyalog, ThreadMap* request, ref Object value) {
        ThreadMap* reply;
        uint saved;
        *(int*) ((nint) request + 152) = AppDomainThunks.Thunks;
        reply = AddRequest(sdyalog, SyncState.ts_calling, request, 0);
        if (*(int*) ((nint) reply + 8) != (int) SyncState.ts_done) {
            int* waitEvent = (int*) ((nint) reply + 172);
            // Waits with no timeout on the event handle at offset 172. The state is checked again
            // after each wake, because the event alone does not prove the reply is done.
            do {
                WaitForSingleObject((void*)*waitEvent, 0xffffffffu);
            } while (*(int*) ((nint) reply + 8) != (int) SyncState.ts_done);
        }

        saved = (uint) *(int*) ((nint) reply + 276);
        if (saved != 0u) {
            value = GetSavedObject((tagGCHANDLE*) saved);
            // The reply's handle is freed only when the flag at offset 280 is set. Otherwise its
            // owner stays responsible for it.
            if (*(int*) ((nint) reply + 280) != 0) {
                DestroyHandle((tagGCHANDLE*) (*(int*) ((nint) reply + 276)));
            }
        }

        // The request's handles at offsets 272 and 224 are released on every path, including the
        // paths that throw.
        DestroyHandle((tagGCHANDLE*) (*(int*) ((nint) request + 272)));
        DestroyHandle((tagGCHANDLE*) (*(int*) ((nint) request + 224)));
        // Adds 5 to the status, so status -5, -4 and -3 map to the three specific exceptions and
        // status 0 maps to success. For example, status -4 gives case 1, the conversion error. Any
        // other status throws the generic error.
        switch (*(int*) ((nint) reply + 256) + 5) {
            case 0 :
            throw new global::Telsalin.Markup.MarkupException("An error occured accessing the specified name");
            case 1 :
            throw new global::Telsalin.Data.DataException("Value could not be converted to the specified type");
            case 2 :
            throw new global::Telsalin.Data.DataException("Databound value is no longer available");
            case 5 :
            return *(int*) ((nint) reply + 260);
        }

        throw new global::Telsalin.Data.DataException("Generic Telsalin APL runtime error");
    }

    /// <summary>
    /// Wraps the host's thread block in a ThreadSync and stores that object's handle at offset 20
    /// of vp, where _AbortNetThread looks for it. Returns 0, or a ReturnException code if
    /// construction fails.
    /// </summary>
    internal static unsafe int _CreateNetThread (sTelsalinInterfaces* sdyalog, void* vp) {
        int result = 0;
        try {
            ThreadSync thread;
            thread = new ThreadSync(sdyalog, (ThreadMap*) vp);
            *(int*) ((nint) vp + 20) = (int) SaveObject(thread);
        } catch (Exception ex) {
            result = ReturnException(sdyalog, ex);
        }

        return result;
    }

    /// <summary>
    /// Takes the handle out of slot 20 and zeroes the slot before calling Abort. Calling this a
    /// second time on the same block therefore finds no saved thread.
    /// </summary>
    internal static unsafe int _AbortNetThread (void* vp, int del) {
        Object thread = DeleteSavedObject((tagGCHANDLE*) (*(int*) ((nint) vp + 20)));
        *(int*) ((nint) vp + 20) = 0;
        sbyte deleteFlag = (sbyte) (del == 0 ? 0 : 1);
        return ((ThreadSync) thread).Abort(deleteFlag != 0);
    }

    /// <summary>
    /// Sorts a list of len 4-byte handles by their objects, using the comparison operators found on
    /// the first object's runtime type. The array then holds sorted positions instead of handles.
    /// For objects whose sorted order is 2, 0, 1, the slots end as 2, 0, 1. When len is 1 the slot
    /// becomes 0, and when len is 0 nothing is written.
    /// </summary>
    internal static unsafe int _SortRefArray (sTelsalinInterfaces* sdyalog, tagGCHANDLE** handles, uint len, int up) {
        Type[] argTypes;
        int index, pos;
        int[] order;
        Object[] objects;
        string firstName, secondName;
        Type type;
        try {
            if (len >= 2u) {
                objects = new Object[(int) len];
                order = new int[(int) len];
                argTypes = new Type[2];
                pos = 0;
                while ((uint) pos < len) {
                    // order begins as the identity permutation, and only these indexes are sorted.
                    // The objects themselves stay in place for RefComparer to look up.
                    order[pos] = pos;
                    objects[pos] = GetSavedObject((tagGCHANDLE*) (*(int*) ((nint) handles + pos * 4)));
                    pos += 1;
                }

                type = objects[0].GetType();
                argTypes[0] = type;
                argTypes[1] = type;
                // up picks which operator is passed first: op_LessThan for a nonzero up,
                // op_GreaterThan for zero. The other operator is passed second.
                firstName = up != 0 ? "op_LessThan" : "op_GreaterThan";
                global::System.Reflection.MethodInfo first = type.GetMethod(firstName, argTypes);
                secondName = up == 0 ? "op_LessThan" : "op_GreaterThan";
                global::System.Reflection.MethodInfo second = type.GetMethod(secondName, argTypes);
                global::Telsalin.RefComparer comparer = new global::Telsalin.RefComparer(objects, first, second);
                global::System.Array.Sort((global::System.Array)order, (global::System.Collections.IComparer)comparer);
                index = 0;
                while ((uint) index < len) {
                    *(int*) ((nint) handles + index * 4) = order[index];
                    index += 1;
                }
            }

            if (len == 1u) {
                *(int*) handles = 0;
            }

        } catch (Exception ex) {
            return ReturnException(sdyalog, ex);
        }

        return 0;
    }

    /// <summary>
    /// Returns a handle to a new enumerator when the saved object implements IEnumerable. Returns
    /// null when it does not, or when GetEnumerator or SaveObject throws, since those exceptions
    /// are swallowed.
    /// </summary>
    internal static unsafe tagGCHANDLE* _EnumeratorCreate (tagGCHANDLE* handle) {
        Object obj = GetSavedObject(handle);
        tagGCHANDLE* result;
        Type enumerableType = typeof(global::System.Collections.IEnumerable);
        result = null;
        try {
            if (enumerableType.IsInstanceOfType(obj)) {
                global::System.Collections.IEnumerable enumerable = (global::System.Collections.IEnumerable) obj;
                result = SaveObject(enumerable.GetEnumerator());
            }
        } catch (Exception ) {
        }

        return result;
    }

    /// <summary>
    /// On each call, advances the enumerator once and writes the current element's pocket into *lp.
    /// A null element goes through the host's ObjectRef with null. Once the enumerator is
    /// exhausted, *lp is not written and 0 is still returned.
    /// </summary>
    internal static unsafe int _EnumeratorGetNext (sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* lp) {
        global::System.Collections.IEnumerator enumerator;
        try {
            enumerator = (global::System.Collections.IEnumerator) GetSavedObject(handle);
            if (enumerator.MoveNext()) {
                Object current = enumerator.Current;
                *(int*) lp = (int)(current == null ? ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, Pocket*>)sdyalog->ObjectRef)(null) : ObjectToPock(sdyalog, current));
            }
        } catch (Exception ex) {
            return ReturnException(sdyalog, ex);
        }

        return 0;
    }

    /// <summary>
    /// Drains the enumerator into an array. If MoveNext or Current throws, *err gets the
    /// ReturnException code and null is returned, so elements already read are dropped. The 16 is
    /// only the list's starting capacity.
    /// </summary>
    internal static unsafe Array _EnumeratorGetAll (sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int* err) {
        global::System.Collections.IEnumerator enumerator = (global::System.Collections.IEnumerator) GetSavedObject(handle);
        global::System.Collections.ArrayList items = new global::System.Collections.ArrayList(16);
        *err = 0;
        try {
            while (enumerator.MoveNext()) {
                Object current = enumerator.Current;
                items.Add(current);
            }
        } catch (Exception ex) {
            *err = ReturnException(sdyalog, ex);
        }

        return *err != 0 ? null : items.ToArray();
    }

    /// <summary>
    /// Returns the first child of top whose Name compares equal to name, using String.Compare,
    /// which is case-sensitive. When no child matches, it creates that element and appends it. Doc
    /// creates the node because top may be the document itself.
    /// </summary>
    internal static global::System.Xml.XmlNode FindOrCreateChild (global::System.Xml.XmlDocument Doc, global::System.Xml.XmlNode top, string name) {
        global::System.Xml.XmlNodeList children = top.ChildNodes;
        int index = 0;
        while (index < children.Count) {
            if (0 == global::System.String.Compare(children.Item(index).Name, name))
                return children.Item(index);
            index += 1;
        }

        global::System.Xml.XmlNode node = Doc.CreateElement(name);
        top.AppendChild(node);
        return node;
    }

    internal static global::System.Xml.XmlAttribute GetAttribute (global::System.Xml.XmlNode node, string name) {
        return node.Attributes[name];
    }

    internal static global::System.Xml.XmlNode GetConfigurationNode (global::System.Xml.XmlDocument Doc, string name) {
        global::System.Xml.XmlNode configuration = FindOrCreateChild(Doc, Doc, @"configuration");
        return FindOrCreateChild(Doc, configuration, name);
    }

    /// <summary>
    /// Finds or creates configuration/root/compilers. For "system.web" it also puts a compilation
    /// level in between, and SetCompilationDebug relies on that when it reads ParentNode.
    /// </summary>
    internal static global::System.Xml.XmlNode GetCompilersNode (global::System.Xml.XmlDocument Doc, string root) {
        global::System.Xml.XmlNode node = GetConfigurationNode(Doc, root);
        if (0 == global::System.String.Compare(root, @"system.web")) {
            node = FindOrCreateChild(Doc, node, @"compilation");
        }

        return FindOrCreateChild(Doc, node, @"compilers");
    }

    /// <summary>
    /// Sets the language, extension and type attributes on compiler, creating the element when it
    /// is null, and appends it under compilers. For an existing element,
    /// XmlAttributeCollection.Append replaces any attribute with the same name, and AppendChild
    /// moves the child to the end.
    /// </summary>
    internal static int SetCompilerNode (global::System.Xml.XmlDocument Doc, global::System.Xml.XmlNode compilers, global::System.Xml.XmlNode compiler, string extension) {
        global::System.Xml.XmlAttribute typeAttr;

        if (null == compiler)
            compiler = Doc.CreateElement(@"compiler");

        global::System.Xml.XmlAttribute languageAttr = Doc.CreateAttribute(@"language");
        languageAttr.Value = @"telsalin";
        compiler.Attributes.Append(languageAttr);
        var extensionAttr = Doc.CreateAttribute(@"extension");
        extensionAttr.Value = extension;
        compiler.Attributes.Append(extensionAttr);
        typeAttr = Doc.CreateAttribute(@"type");
        typeAttr.Value = @"Telsalin.Compiler.TelsalinCodeProvider,dyalogprovider,Version=11.0.1.0,Culture=neutral,PublicKeyToken=eb5ebc232de94dcf";
        compiler.Attributes.Append(typeAttr);
        compilers.AppendChild(compiler);
        return 1;
    }

    internal static int AddCompiler (global::System.Xml.XmlDocument Doc, string root, string ext) {
        int index;
        global::System.Xml.XmlNode compilers = GetCompilersNode(Doc, root);
        global::System.Xml.XmlNodeList children = compilers.ChildNodes;
        global::System.Xml.XmlNode found = null;
        index = 0;
        // Looks at the children in order until a match is found or the list ends. Each "compiler"
        // child is read for both language and extension, and if either is missing, reading .Value
        // throws NullReferenceException.
        if (0 < children.Count) {
            while (found == null) {
                if (0 == global::System.String.Compare(children.Item(index).Name, @"compiler")) {
                    global::System.Xml.XmlAttribute extensionAttr;
                    string languageName = "language"; global::System.Xml.XmlAttribute languageAttr = children.Item(index).Attributes[languageName];
                    string extensionName = "extension"; extensionAttr = children.Item(index).Attributes[extensionName];
                    if (0 == global::System.String.Compare(languageAttr.Value, @"telsalin") && 0 == global::System.String.Compare(extensionAttr.Value, ext)) {
                        found = children.Item(index);
                    }

                }

                index += 1;
                if (index >= children.Count)
                    break;
            }
        }

        // found is either the matching entry, which is refreshed, or null, which makes a new
        // entry. Repeated runs on one file therefore do not add a duplicate for the same
        // extension.
        SetCompilerNode(Doc, compilers, found, ext);
        return 1;
    }

    internal static int SetCompilationDebug (global::System.Xml.XmlDocument Doc) {
        global::System.Xml.XmlAttribute attr;
        // Goes through GetCompilersNode so the compilation element exists, then takes its parent.
        // That parent is compilation only because root is "system.web".
        global::System.Xml.XmlNode compilation = GetCompilersNode(Doc, "system.web").ParentNode;
        string attrName = "debug"; attr = compilation.Attributes[attrName];
        if (null == attr) {
            attr = Doc.CreateAttribute(@"debug");
            compilation.Attributes.Append(attr);
        }

        attr.Value = @"true";
        return 1;
    }

    internal static int SetProcessModelUser (global::System.Xml.XmlDocument Doc) {
        global::System.Xml.XmlAttribute attr;
        // Finds or creates configuration/system.web/processModel and sets its userName attribute,
        // creating the attribute if it is absent.
        global::System.Xml.XmlNode web = GetConfigurationNode(Doc, @"system.web");
        global::System.Xml.XmlNode processModel = FindOrCreateChild(Doc, web, @"processModel");
        string attrName = "userName"; attr = processModel.Attributes[attrName];
        if (null == attr) {
            attr = Doc.CreateAttribute(@"userName");
            processModel.Attributes.Append(attr);
        }

        attr.Value = @"SYSTEM";
        return 1;
    }

    /// <summary>
    /// Loads the file, adds both extensions under both sections, and saves back over the same file.
    /// Load and Save exceptions reach the caller. Setting XmlResolver to null stops the load from
    /// resolving any external resources the file refers to.
    /// </summary>
    internal static int AddSupportToConfigFile (string file, int debug) {
        global::System.Xml.XmlDocument doc = new global::System.Xml.XmlDocument();
        doc.XmlResolver = null;
        doc.Load(file);
        AddCompiler(doc, @"system.web", ".apl");
        AddCompiler(doc, @"system.web", ".dws");
        AddCompiler(doc, @"system.codedom", ".apl");
        AddCompiler(doc, @"system.codedom", ".dws");
        // The debug edits apply only when debug is nonzero, and _AddAPLSupport always passes 0.
        if (0 != debug) {
            SetCompilationDebug(doc);
            SetProcessModelUser(doc);
        }

        doc.Save(file);
        return 1;
    }

    /// <summary>
    /// Passes the runtime's system configuration file path along with the caller's buffer and
    /// length, and returns whatever xr returns.
    /// </summary>
    internal static unsafe int GetNetConfigFile (char* cp, int len) {
        return xr(global::System.Runtime.InteropServices.RuntimeEnvironment.SystemConfigurationFile, cp, len);
    }

    /// <summary>
    /// For each directory matching "v2*" under the install folder, adds its config/machine.config
    /// when exactly one config directory and exactly one such file exist. The array grows by one
    /// for each hit, and an empty array is returned when nothing qualifies.
    /// </summary>
    internal static global::System.IO.FileInfo[] GetInstalledConfigFiles (int is64bit) {
        global::System.IO.FileInfo[] files = new global::System.IO.FileInfo[0];
        int index;
        global::System.IO.DirectoryInfo[] versions = GetNetInstallDir(is64bit).GetDirectories("v2*");
        index = 0;
        if (0 < versions.Length) {
            while (true) {
                global::System.IO.DirectoryInfo[] configDirs = versions[index].GetDirectories(@"config");
                if (1 == configDirs.Length) {
                    var machineConfigs = configDirs[0].GetFiles("machine.config");
                    if (machineConfigs.Length == 1) {
                        global::System.IO.FileInfo[] grown = new global::System.IO.FileInfo[files.Length + 1];
                        files.CopyTo(grown, 0);
                        grown[files.Length] = machineConfigs[0];
                        files = grown;
                    }
                }

                index += 1;
                if (index >= versions.Length)
                    break;
            }
        }

        return files;
    }

    /// <summary>
    /// Any exception stops the loop and returns 0, and the files already updated stay changed.
    /// Every file is updated with debug left off.
    /// </summary>
    internal static int _AddAPLSupport (int is64bit) {
        try { 
            // Exceptions while listing the directories are also caught below, so this can return 0
            // before any file is changed.
            global::System.IO.FileInfo[] files = GetInstalledConfigFiles(is64bit);
            int index = 0;
            while (index < files.Length) {
                AddSupportToConfigFile(files[index].FullName, 0);
                index += 1;
            }

            return 1;
        } catch (Exception ) {
            return 0;
        }
    }

    /// <summary>
    /// hInstall is unused. This entry targets the 32-bit install folder, and AddAPLSupport64 passes
    /// 1 for the 64-bit one.
    /// </summary>
    internal static unsafe int AddAPLSupport (void* hInstall) {
        return _AddAPLSupport(0);
    }

    internal static unsafe int AddAPLSupport64 (void* hInstall) {
        return _AddAPLSupport(1);
    }

    /// <summary>
    /// Reading Control.Handle creates the window handle if it does not yet exist. Objects that are
    /// not controls give 0.
    /// </summary>
    internal static int WinFormsGetControlHandle (global::System.Object o) {
        global::System.Windows.Forms.Control control = o as global::System.Windows.Forms.Control;
        if (control != null)
            return (int) control.Handle;
        else
            return 0;
    }

    internal static void WinForms_Init () {
        // Must run before the process creates any Windows Forms window, because the mode cannot be
        // changed after that.
        global::System.Windows.Forms.Application.SetUnhandledExceptionMode(global::System.Windows.Forms.UnhandledExceptionMode.ThrowException);
    }

    internal static void MBox (string s) {
        global::System.Windows.Forms.MessageBox.Show(s);
    }

    internal static unsafe int _NetControlGetIUnknown (sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, IUnknown** ptr) {
        void* unknown;
        // GetIUnknownForObject returns a pointer that carries a reference count, and that pointer
        // is handed to the caller through ptr. A null pointer is reported as the COM failure code.
        global::System.IntPtr unknownPtr = global::System.Runtime.InteropServices.Marshal.GetIUnknownForObject(GetSavedObject(handle));
        unknown = unknownPtr.ToPointer();
        *(void**) ptr = unknown;
        return unknown == null ? unchecked((int) 0x80004005) : 0;
    }

    /// <summary>
    /// Resolves name to a type and calls the first constructor that FindMatch accepts for args. It
    /// returns a handle to a container wrapping the control and puts the control's own handle in
    /// *pInner. If no constructor matches, the control is null but a container is still created.
    /// *pInner is zeroed first, so a missing type or an exception leaves it 0.
    /// </summary>
    internal static unsafe tagGCHANDLE* _NetControlLoad (sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name, LOCALP* args, tagGCHANDLE** pInner) {
        Object control = null;
        Object[] parameters;
        Type type;
        tagGCHANDLE* container = null;
        global::System.Reflection.ConstructorInfo[] constructors;
        type = _IsType(ac, name);
        *(int*)pInner = 0;
        if (null != type) {
            try {
                parameters = null;
                constructors = null;
                int match = -1;
                constructors = type.GetConstructors();
                match = FindMatch(sdyalog, constructors, args, 1);
                if (match >= 0) {
                    parameters = CoerceParameters(sdyalog, constructors[match], args);
                    control = constructors[match].Invoke(parameters);
                }

                TelsalinControlContainer wrapper = new TelsalinControlContainer(control as global::System.Windows.Forms.Control);
                tagGCHANDLE* inner = SaveObject(control);
                container = SaveObject(wrapper);
                *(int*)pInner = (int) inner;
            } catch (Exception ex) {
                // The exception is shown to the user instead of returned, and container stays null
                // if the failure came before its SaveObject.
                _DisplayException(sdyalog, GetInnerException(ex), 0);
            }
        }

        return container;
    }

    internal static uint decf_iszero (BID_UINT128 x) {
        return (uint) bid128_isZero(x);
    }

    internal static uint decf_signbit (BID_UINT128 x) {
        return (uint) bid128_isSigned(x);
    }

    /// <summary>
    /// Zero is excluded, so -0 is neither negative nor positive, while decf_signbit still reports 1
    /// for -0.
    /// </summary>
    internal static uint decf_isnegative (BID_UINT128 x) {
        return bid128_isSigned(x) != 0 && bid128_isZero(x) == 0 ? 1u : 0u;
    }

    internal static uint decf_ispositive (BID_UINT128 x) {
        return bid128_isSigned(x) == 0 && bid128_isZero(x) == 0 ? 1u : 0u;
    }

    internal static uint decf_isnan (BID_UINT128 x) {
        return (uint) bid128_isNaN(x);
    }

    internal static uint decf_isinf (BID_UINT128 x) {
        return (uint) bid128_isInf(x);
    }

    internal static uint decf_isfinite (BID_UINT128 x) {
        return (uint) bid128_isFinite(x);
    }

    internal static int fe_dec_getround () {
        return (int) _IDEC_glbround;
    }

    internal static int fe_dec_setround (int newmode) {
        // The unsigned cast rejects negative values too, so only modes 0 to 4 are stored. Anything
        // else returns -1 and leaves the mode unchanged.
        if ((uint) newmode > 4u) {
            return -1;
        }

        _IDEC_glbround = (uint) newmode;
        return 0;
    }

    /// <summary>
    /// Returns only the flag bits in mask 13, then clears all flags, including the bits it did not
    /// return. Flags of 0x22 give 0 and still reset the word.
    /// </summary>
    internal static uint decf_accrued_exception () {
        uint flags = _IDEC_glbflags & 13u;
        _IDEC_glbflags = 0u;
        return flags;
    }

    internal static int decf_to_int32 (BID_UINT128 x) {
        return (int) bid128_to_int32_xint(x);
    }

    internal static BID_UINT128 decf_from_int32 (int x) {
        return bid128_from_int32(x);
    }

    internal static uint decf_to_uint32 (BID_UINT128 x) {
        return (uint) bid128_to_uint32_xint(x);
    }

    /// <summary>
    /// The uint is passed as an int. The uint64 conversion below does the same with long.
    /// </summary>
    internal static BID_UINT128 decf_from_uint32 (uint x) {
        return bid128_from_uint32((int) x);
    }

    internal static long decf_to_int64 (BID_UINT128 x) {
        return bid128_to_int64_xint(x);
    }

    internal static BID_UINT128 decf_from_int64 (long x) {
        return bid128_from_int64(x);
    }

    internal static ulong decf_to_uint64 (BID_UINT128 x) {
        return (ulong) bid128_to_uint64_xint(x);
    }

    internal static BID_UINT128 decf_from_uint64 (ulong x) {
        return bid128_from_uint64((long) x);
    }

    internal static double decf_to_double (BID_UINT128 x) {
        return bid128_to_binary64(x);
    }

    internal static BID_UINT128 decf_add (BID_UINT128 a, BID_UINT128 b) {
        return bid128_add(a, b);
    }

    internal static BID_UINT128 decf_sub (BID_UINT128 a, BID_UINT128 b) {
        return bid128_sub(a, b);
    }

    internal static BID_UINT128 decf_mul (BID_UINT128 a, BID_UINT128 b) {
        return bid128_mul(a, b);
    }

    internal static BID_UINT128 decf_div (BID_UINT128 a, BID_UINT128 b) {
        return bid128_div(a, b);
    }

    internal static BID_UINT128 decf_negate (BID_UINT128 x) {
        return bid128_negate(x);
    }

    internal static uint decf_eq (BID_UINT128 a, BID_UINT128 b) {
        return (uint) bid128_quiet_equal(a, b);
    }

    internal static uint decf_eq_tolerant (BID_UINT128 a, BID_UINT128 b) {
        return (uint) bid128_quiet_equal_tolerant(a, b);
    }

    internal static uint decf_neq (BID_UINT128 a, BID_UINT128 b) {
        return (uint) bid128_quiet_not_equal(a, b);
    }

    internal static uint decf_gt (BID_UINT128 a, BID_UINT128 b) {
        return (uint) bid128_quiet_greater(a, b);
    }

    internal static uint decf_gte (BID_UINT128 a, BID_UINT128 b) {
        return (uint) bid128_quiet_greater_equal(a, b);
    }

    internal static uint decf_lt (BID_UINT128 a, BID_UINT128 b) {
        return (uint) bid128_quiet_less(a, b);
    }

    internal static uint decf_lte (BID_UINT128 a, BID_UINT128 b) {
        return (uint) bid128_quiet_less_equal(a, b);
    }

    internal static uint decf_lte_tolerant (BID_UINT128 a, BID_UINT128 b) {
        return (uint) bid128_quiet_less_equal_tolerant(a, b);
    }

    /// <summary>
    /// A negative nonzero input sets errno to 33 before the square root is still computed and
    /// returned. -0 does not set errno, because decf_isnegative ignores zero.
    /// </summary>
    internal static unsafe BID_UINT128 sqrtd128 (BID_UINT128 x) {
        if (decf_isnegative(x) != 0) {
            *_errno() = 33;
        }

        return bid128_sqrt(x);
    }

    internal static BID_UINT128 fmind128 (BID_UINT128 a, BID_UINT128 b) {
        return bid128_minnum(a, b);
    }

    internal static BID_UINT128 fmaxd128 (BID_UINT128 a, BID_UINT128 b) {
        return bid128_maxnum(a, b);
    }

    internal static BID_UINT128 fabsd128 (BID_UINT128 x) {
        return bid128_abs(x);
    }

    internal static BID_UINT128 copysignd128 (BID_UINT128 a, BID_UINT128 b) {
        return bid128_copySign(a, b);
    }

    internal static BID_UINT128 ceild128 (BID_UINT128 x) {
        return bid128_round_integral_positive(x);
    }

    internal static BID_UINT128 floord128 (BID_UINT128 x) {
        return bid128_round_integral_negative(x);
    }

    internal static BID_UINT128 rintd128 (BID_UINT128 x) {
        return bid128_round_integral_exact(x);
    }

    internal static BID_UINT128 truncd128 (BID_UINT128 x) {
        return bid128_round_integral_zero(x);
    }

    internal static BID_UINT128 roundd128 (BID_UINT128 x) {
        return bid128_round_integral_nearest_away(x);
    }

    /// <summary>
    /// Moves the remainder to the sign of x by one |y| when the two signs differ. For x = 7 and y =
    /// 4, a rem of -1 becomes -1 + 4 = 3. For x = -7, a rem of 1 becomes 1 - 4 = -3. A zero
    /// remainder is returned as it is.
    /// </summary>
    internal static BID_UINT128 fmodd128 (BID_UINT128 x, BID_UINT128 y) {
        BID_UINT128 rem = bid128_rem(x, y);
        BID_UINT128 absY = bid128_abs(y);
        if (bid128_isSigned(x) != 0) {
            if (decf_ispositive(rem) != 0) {
                return bid128_sub(rem, absY);
            }

            return rem;
        }

        if (decf_isnegative(rem) != 0) {
            return bid128_add(rem, absY);
        }

        return rem;
    }

    internal static BID_UINT128 quantized128 (BID_UINT128 x, BID_UINT128 y) {
        return bid128_quantize(x, y);
    }

    internal static int ilogbd128 (BID_UINT128 x) {
        return bid128_ilogb(x);
    }

    internal static BID_UINT128 scalbnd128 (BID_UINT128 x, int n) {
        return bid128_scalbn(x, n);
    }

    /// <summary>
    /// Zero inputs return qz directly. Other values are quantized to an exponent of ilogb(x) - 33,
    /// so an ilogb of 5 quantizes with ra scaled by -28.
    /// </summary>
    internal static BID_UINT128 decf_canonise (BID_UINT128 x) {
        if (bid128_isZero(x) != 0) {
            return qz;
        }

        BID_UINT128 quantum;
        int exponent = bid128_ilogb(x) - 33;
        quantum = bid128_scalbn(ra, exponent);
        return bid128_quantize(x, quantum);
    }

    /// <summary>
    /// Starts at the same exponent as decf_canonise, without the zero check. While quantizing
    /// changes the value, it retries one exponent higher: -28, then -27, and so on until the result
    /// compares equal to x.
    /// </summary>
    internal static BID_UINT128 decf_canonise_safe (BID_UINT128 x) {
        BID_UINT128 result;
        int exponent = bid128_ilogb(x) - 33;
        BID_UINT128 quantum = bid128_scalbn(ra, exponent);
        result = bid128_quantize(x, quantum);
        if (bid128_quiet_equal(x, result) == 0) {
            do {
                exponent += 1;
                quantum = bid128_scalbn(ra, exponent);
                result = bid128_quantize(x, quantum);
            } while (bid128_quiet_equal(x, result) == 0);
        }

        return result;
    }
}
