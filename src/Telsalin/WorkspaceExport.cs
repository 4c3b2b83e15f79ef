using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

// Exporting a workspace's classes as a .NET assembly.
internal partial class TelsalinWorkspace
{
    public unsafe TelsalinWorkspace(sTelsalinInterfaces* sdyalog, tagDYALOGWORKSPACEINFO* info, int ptrs)
    {
        this.sdyalog = sdyalog;
        _ptrs = ptrs;
        _flags = info->flags;
        _File = info->path == null ? null : new string(info->path);
        _save = _File != null ? 1 : 0;
        _NamespaceDictionary = new Hashtable();
        BuildAssemblyName(new string(info->name), info);
        _AssemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(_AssemblyName,
            _save != 0 ? AssemblyBuilderAccess.RunAndSave : AssemblyBuilderAccess.Run,
            _save != 0 ? Path.GetDirectoryName(_File) : null);
        _ModuleBuilder = _save != 0 ? _AssemblyBuilder.DefineDynamicModule(_AssemblyName.Name, Path.GetFileName(_File))
                                    : _AssemblyBuilder.DefineDynamicModule(_AssemblyName.Name);
        AddTelsalinDebugAttribute(info->debug);
        AddIsolationAttribute(info->isolation);
        if (info->cmdline != null)
            AddCommandLineAttribute(new string(info->cmdline));
        if ((_flags & 0x200000) != 0)
            AddDelaySignAttribute();
        EmitBridgeLoader();
    }

    /// <summary>A top-level class of the workspace.</summary>
    public unsafe TelsalinNamespace AddNamespace(LOCALP* Class, int id, char* name, char* @base, char* ints, char* file, tagGCHANDLE* hac, uint flags)
    {
        AddSourceFileAttribute(file);
        return new TelsalinNamespace(sdyalog, hac).Define(this, null, id, name, @base, ints, flags);
    }

    /// <summary>
    /// Adds the version attributes and resource and the saved workspace (wsid), saves the DLL
    /// when the workspace is exported to a file, and returns the assembly's handle; after an
    /// error in a declaration, null and no DLL.
    /// </summary>
    public unsafe tagGCHANDLE* FinalizeWorkspace(char* name, char* resource, char* wsid)
    {
        if (_verInfo != null && _verInfo.Length != 0)
            AddVersionAttributes();
        if (wsid != null && *wsid != 0)
            AddWorkspaceResource(wsid);
        if (_save != 0 && _had_error == 0)
            _AssemblyBuilder.Save(Path.GetFileName(_File));
        return _had_error != 0 ? null : Module1.SaveObject(_AssemblyBuilder);
    }
}

/// <summary>The signature of an exported function, and how it is exported.</summary>
internal class FunctionDefinition
{
    public string Name;
    public Type[] ArgTypes;
    public Type ReturnType;
    internal string AplName;
    internal string[] ArgNames;
    internal bool Shared, Override, Constructor, Destructor, WebMethod;
    internal string Implements;
}

unsafe internal partial class TelsalinNamespace
{
    TelsalinWorkspace _Workspace;

    /// <summary>A class nested in this one.</summary>
    public TelsalinNamespace AddNamespace(LOCALP* Class, int id, char* name, char* @base, char* ints, char* file, tagGCHANDLE* hac, uint flags) =>
        new TelsalinNamespace(sdyalog, hac).Define(_Workspace, this, id, name, @base, ints, flags);

    /// <summary>
    /// Makes the type of an APL class: its base class and interfaces (names as in ⎕USING, or
    /// classes of the workspace), its links to the interpreter and its index, in the assembly of
    /// the workspace or nested in the parent. Flags: 1 serializable, 2 sequential layout, bit 16
    /// an interface.
    /// </summary>
    internal TelsalinNamespace Define(TelsalinWorkspace ws, TelsalinNamespace parent, int id, char* name, char* @base, char* ints, uint flags)
    {
        _Workspace = ws;
        _NamespaceDictionary = ws._NamespaceDictionary;
        _AssemblyCache.FilterDynamicAssemblies(ws._AssemblyBuilder, 1);
        _Name = new string(name);
        _AssemblyBuilder = ws._AssemblyBuilder;
        _LocalBridgeLoader = ws._LocalBridgeLoader;
        _ptrs = ws._ptrs;
        _idxTemplate = id;
        _dynamic = ws._save == 0 ? 1 : 0;
        _nsr_flags = flags;
        and_interpreter = _ptrs == 0;
        _PropDictionary = new Hashtable();
        _DependencyPropDictionary = new Hashtable();
        _EventTypes = new ArrayList();
        _InitializedInstanceFields = new ArrayList();
        _InitializedSharedFields = new ArrayList();

        string baseName = @base == null ? "" : new string(@base);
        Type baseType = IsInterface() != 0 ? null : ResolveType(baseName, typeof(object), "Base class of " + _Name);
        TypeAttributes ta = IsInterface() != 0 ? TypeAttributes.Interface | TypeAttributes.Abstract : TypeAttributes.Class;
        _TypeBuilder = parent == null ? ws._ModuleBuilder.DefineType(_Name, TypeAttributes.Public | ta, baseType)
                                      : parent._TypeBuilder.DefineNestedType(_Name, TypeAttributes.NestedPublic | ta, baseType);
        foreach (string i in (ints == null ? "" : new string(ints)).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            _TypeBuilder.AddInterfaceImplementation(ResolveType(i.Trim(), null, "Interface of " + _Name));
        _NamespaceDictionary[_Name] = _TypeBuilder;
        if (IsInterface() != 0)
            return this;
        if ((flags & 1) != 0)
            AddSerializationAttribute();
        if ((flags & 2) != 0)
            AddStructureLayoutAttribute(_TypeBuilder);
        _StaticToTelsalinField = _TypeBuilder.DefineField("$ToTelsalinShared", typeof(ToTelsalin), FieldAttributes.Private | FieldAttributes.Static);
        _InstanceToTelsalinField = _TypeBuilder.DefineField("$ToTelsalin", typeof(ToTelsalin), FieldAttributes.Private);
        _idxBuilder = _TypeBuilder.DefineField("$idx", typeof(int), FieldAttributes.Private);
        _disposedBuilder = _TypeBuilder.DefineField("$disposed", typeof(int), FieldAttributes.Private);
        DefineIDXGetterFunction();
        DefineFieldInitializers();
        return this;
    }

    /// <summary>
    /// The type a declaration names: a class of the workspace, a type of the class's ⎕USING, or
    /// of this domain (System. may be left out). tDefault for an empty name; for an unknown one
    /// too, after an error in the session when report is set.
    /// </summary>
    Type ResolveType(string name, Type tDefault, string desc, int report = 1)
    {
        if (name.Length == 0)
            return tDefault;
        Type t = _NamespaceDictionary[name] as Type ?? Module1._IsType(_AssemblyCache, name) ?? Module1._IsType(_AssemblyCache, "System." + name)
                 ?? Module1.GetTypeFromCurrentDomain(name) ?? Module1.GetTypeFromCurrentDomain("System." + name);
        if (t == null && report != 0)
        {
            Module1.OutputStatusString(sdyalog, 0, desc + ": unknown type " + name, 2);
            _had_error = _Workspace._had_error = 1;
        }
        return t ?? tDefault;
    }

    public Type GetActiveType(Hashtable _NamespaceDictionary, Pocket* p, uint flags, Type tDefault, char* desc, int report) =>
        ResolveType(p == null ? "" : Module1.PockToString(p), tDefault, new string(desc), report);

    /// <summary>The declaration lines of a function (or a class): the char vectors its pocket holds at +20.</summary>
    static string[] Declarations(LOCALP* Fn)
    {
        Pocket* lines = Fn == null || Fn->p == null ? null : (Pocket*)*(int*)((byte*)Fn->p + 20);
        if (lines == null)
            return new string[0];
        var result = new string[lines->Val[0]];
        for (int i = 0; i < result.Length; i++)
            result[i] = Module1.PockToString((Pocket*)lines->Val[1 + i]).Trim();
        return result;
    }

    /// <summary>
    /// The exported forms of a function, one for each :Signature [type←]name [type [arg]],...
    /// with the function's :Access (Public, Shared, Override, WebMethod) and :Implements
    /// (Constructor, Destructor, Method Interface.Member).
    /// </summary>
    public FunctionDefinition[] GetFunctionDefinitions(LOCALP* Fn)
    {
        string[] lines = Declarations(Fn);
        string access = lines.FirstOrDefault(l => l.StartsWith(":Access")) ?? "";
        string implements = lines.FirstOrDefault(l => l.StartsWith(":Implements")) ?? "";
        string aplName = FunctionName(Fn->p);
        return lines.Where(l => l.StartsWith(":Signature")).Select(l =>
        {
            string sig = l.Substring(10).Trim();
            int arrow = sig.IndexOf('←');
            string[] head = sig.Substring(arrow + 1).Split(new[] { ' ' }, 2);
            string[] args = head.Length < 2 ? new string[0] : head[1].Split(',').Select(a => a.Trim()).ToArray();
            return new FunctionDefinition
            {
                Name = head[0],
                ReturnType = arrow < 0 ? typeof(void) : ResolveType(sig.Substring(0, arrow).Trim(), typeof(object), aplName),
                ArgTypes = args.Select(a => ResolveType(a.Split(' ')[0], typeof(object), aplName)).ToArray(),
                ArgNames = args.Select((a, i) => a.Contains(' ') ? a.Split(' ')[1] : "arg" + (i + 1)).ToArray(),
                AplName = aplName,
                Shared = access.Contains("Shared"),
                Override = access.Contains("Override"),
                WebMethod = access.Contains("WebMethod"),
                Constructor = implements.Contains("Constructor"),
                Destructor = implements.Contains("Destructor"),
                Implements = implements.Contains(" Method ") ? implements.Substring(implements.IndexOf(" Method ") + 8).Trim() : null,
            };
        }).ToArray();
    }

    /// <summary>
    /// Emits a call of the APL function through the class's link: the instance (none when
    /// shared), its index, the arguments (none, one, or an object[]), the result type.
    /// </summary>
    void EmitCall(ILGenerator IL, string aplName, bool shared, Type[] argTypes, Type result)
    {
        EmitToTelsalinFieldGetter(IL, (byte)(shared ? 1 : 0));
        IL.Emit(OpCodes.Ldstr, aplName);
        if (shared)
        {
            IL.Emit(OpCodes.Ldnull);
            IL.Emit(OpCodes.Ldc_I4_0);
        }
        else
        {
            IL.Emit(OpCodes.Ldarg_0);
            EmitIDXGetterCall(IL);
        }
        int first = shared ? 0 : 1;
        IL.Emit(OpCodes.Ldc_I4, argTypes.Length);
        if (argTypes.Length == 0)
            IL.Emit(OpCodes.Ldnull);
        else if (argTypes.Length == 1)
        {
            IL.Emit(OpCodes.Ldarg, (short)first);
            if (argTypes[0].IsValueType)
                IL.Emit(OpCodes.Box, argTypes[0]);
        }
        else
        {
            IL.Emit(OpCodes.Ldc_I4, argTypes.Length);
            IL.Emit(OpCodes.Newarr, typeof(object));
            for (int i = 0; i < argTypes.Length; i++)
            {
                IL.Emit(OpCodes.Dup);
                IL.Emit(OpCodes.Ldc_I4, i);
                IL.Emit(OpCodes.Ldarg, (short)(first + i));
                if (argTypes[i].IsValueType)
                    IL.Emit(OpCodes.Box, argTypes[i]);
                IL.Emit(OpCodes.Stelem_Ref);
            }
        }
        if (result == typeof(void))
            IL.Emit(OpCodes.Ldnull);
        else
        {
            IL.Emit(OpCodes.Ldtoken, result);
            IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
        }
        IL.Emit(OpCodes.Ldc_I4_0);
        IL.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("Call"));
        if (result == typeof(void))
            IL.Emit(OpCodes.Pop);
        else if (result.IsValueType)
            IL.Emit(OpCodes.Unbox_Any, result);
    }

    /// <summary>The parameter names of a constructor in the interpreter's form: count×2 at +16, 8-byte entries from +20.</summary>
    Pocket* ArgumentNames(string[] names)
    {
        var p = (Pocket*)Module1.ProcessAlloc((uint)(20 + 8 * names.Length));
        *(int*)((byte*)p + 16) = names.Length << 1;
        for (int i = 0; i < names.Length; i++)
            *(int*)((byte*)p + 20 + 8 * i) = (int)Module1.StringToPock(sdyalog, names[i]);
        return p;
    }

    /// <summary>
    /// Exports the forms of an APL function: methods (virtual when they override or implement an
    /// interface member, with $BASE for the base's), constructors with their interpreter twins,
    /// property accessors (get_/set_ names), web methods, and a Destructor as Dispose.
    /// </summary>
    public void EmitFunctionOverloads(Hashtable namespaceDictionary, LOCALP* fn)
    {
        foreach (FunctionDefinition def in GetFunctionDefinitions(fn))
        {
            if (def.Constructor)
            {
                ILGenerator ctor = DefineConstructors(ArgumentNames(def.ArgNames), fn, def.ArgTypes, and_interpreter);
                EmitBaseConstructor(_TypeBuilder, ctor);
                EmitCall(ctor, def.AplName, false, def.ArgTypes, typeof(void));
                ctor.Emit(OpCodes.Ret);
                _HasConstructor = 1;
                continue;
            }
            if (def.Destructor)
            {
                if (!base_disposes())
                    _TypeBuilder.AddInterfaceImplementation(typeof(IDisposable));
                _IDisposable_Dispose = _TypeBuilder.DefineMethod("Dispose", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig, null, null);
                ILGenerator dispose = _IDisposable_Dispose.GetILGenerator();
                InjectDisposeSequence(dispose);
                dispose.Emit(OpCodes.Ret);
                continue;
            }
            MethodBuilder mb = def.Shared ? TypeBuilder_DefineStaticMethod(_TypeBuilder, def.Name, def.ReturnType, def.ArgTypes)
                             : def.Override || def.Implements != null || IsInterface() != 0 ? TypeBuilder_DefineVirtualMethod(_TypeBuilder, def.Name, def.ReturnType, def.ArgTypes)
                             : TypeBuilder_DefineMethod(_TypeBuilder, def.Name, def.ReturnType, def.ArgTypes);
            for (int i = 0; i < def.ArgNames.Length; i++)
                mb.DefineParameter(i + 1, ParameterAttributes.In, def.ArgNames[i]);
            if (IsInterface() != 0)
                continue;
            ILGenerator IL = mb.GetILGenerator();
            EmitCall(IL, def.AplName, def.Shared, def.ArgTypes, def.ReturnType);
            IL.Emit(OpCodes.Ret);
            if (def.Override)
                EmitBaseDefinitionCall(mb, def.ArgTypes);
            if (def.Implements != null)
                OverrideInterfaceMethod(mb, def.Implements, 0);
            if (def.WebMethod)
                AddWebMethodAttribute(mb);
            if (def.Name.StartsWith("get_") || def.Name.StartsWith("set_"))
            {
                var accessors = _PropDictionary[def.Name.Substring(4)] as MethodBuilder[] ?? new MethodBuilder[2];
                accessors[def.Name.StartsWith("get_") ? 0 : 1] = mb;
                _PropDictionary[def.Name.Substring(4)] = accessors;
            }
        }
    }

    /// <summary>
    /// Exports a field: fld holds its name symbol and the char vector of its type. Flags: 1
    /// shared, 2 triggered (a property that reads and assigns it in the interpreter), 4 it has an
    /// initial value, which the interpreter gives when an instance (or the class) is made.
    /// </summary>
    public void EmitField(Hashtable namespaceDictionary, LOCALP* fld, uint flags)
    {
        string name = Module1.SymToString(fld[0].p);
        Type type = ResolveType(Module1.PockToString(fld[1].p), typeof(object), "Field " + name);
        if ((flags & 2) != 0)
        {
            PropertyBuilder pb = _TypeBuilder.DefineProperty(name, PropertyAttributes.None, type, null);
            pb.SetGetMethod(DefineTriggeredGetter(fld, type));
            pb.SetSetMethod(DefineTriggeredSetter(fld, type));
            return;
        }
        bool shared = (flags & 1) != 0;
        FieldBuilder f = _TypeBuilder.DefineField(name, type, FieldAttributes.Public | (shared ? FieldAttributes.Static : 0));
        if ((flags & 4) != 0)
            (shared ? _InitializedSharedFields : _InitializedInstanceFields).Add(f);
    }

    /// <summary>Exports an event: event_ holds its name symbol and the char vector of its delegate type.</summary>
    public void EmitEvent(Hashtable namespaceDictionary, LOCALP* event_)
    {
        string name = Module1.SymToString(event_[0].p);
        Type type = ResolveType(Module1.PockToString(event_[1].p), typeof(EventHandler), "Event " + name);
        FieldBuilder handlers = _TypeBuilder.DefineField("$" + name, type, FieldAttributes.Private);
        EventBuilder eb = _TypeBuilder.DefineEvent(name, EventAttributes.None, type);
        foreach (string op in new[] { "add", "remove" })
        {
            MethodBuilder mb = _TypeBuilder.DefineMethod(op + "_" + name, MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig, null, new[] { type });
            ILGenerator IL = mb.GetILGenerator();
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Ldarg_0);
            IL.Emit(OpCodes.Ldfld, handlers);
            IL.Emit(OpCodes.Ldarg_1);
            IL.Emit(OpCodes.Call, typeof(Delegate).GetMethod(op == "add" ? "Combine" : "Remove", new[] { typeof(Delegate), typeof(Delegate) }));
            IL.Emit(OpCodes.Castclass, type);
            IL.Emit(OpCodes.Stfld, handlers);
            IL.Emit(OpCodes.Ret);
            if (op == "add")
                eb.SetAddOnMethod(mb);
            else
                eb.SetRemoveOnMethod(mb);
        }
        // raise_: what the APL class calls to raise the event; it calls the handlers, if any.
        MethodInfo invoke = type.GetMethod("Invoke");
        Type[] args = invoke.GetParameters().Select(p => p.ParameterType).ToArray();
        MethodBuilder raise = _TypeBuilder.DefineMethod("raise_" + name, MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig, invoke.ReturnType, args);
        ILGenerator RL = raise.GetILGenerator();
        Label none = RL.DefineLabel();
        RL.Emit(OpCodes.Ldarg_0);
        RL.Emit(OpCodes.Ldfld, handlers);
        RL.Emit(OpCodes.Brfalse, none);
        RL.Emit(OpCodes.Ldarg_0);
        RL.Emit(OpCodes.Ldfld, handlers);
        for (short i = 1; i <= args.Length; i++)
            RL.Emit(OpCodes.Ldarg, i);
        RL.Emit(OpCodes.Callvirt, invoke);
        RL.Emit(OpCodes.Ret);
        RL.MarkLabel(none);
        if (invoke.ReturnType != typeof(void))
            RL.Emit(OpCodes.Ldloc, RL.DeclareLocal(invoke.ReturnType));
        RL.Emit(OpCodes.Ret);
        eb.SetRaiseMethod(raise);
        _EventTypes.Add(type);
    }

    /// <summary>
    /// Completes the class: a default constructor when none is exported, the field initializers,
    /// a type initializer that makes the class's link, Dispose and Finalize, the properties; then
    /// creates the type. 1 when done.
    /// </summary>
    public int FinalizeNamespace(LOCALP* Class)
    {
        if (IsInterface() == 0)
        {
            if (_HasConstructor == 0)
            {
                ILGenerator ctor = DefineConstructors(null, Class, Type.EmptyTypes, and_interpreter);
                EmitBaseConstructor(_TypeBuilder, ctor);
                ctor.Emit(OpCodes.Ret);
            }
            DefineInstanceFieldInitializers();
            DefineSharedFieldInitializers();
            if (_HasClassConstructor == 0)
                DefineTypeInitializer();
            DefineFinalizers();
            foreach (DictionaryEntry e in _PropDictionary)
            {
                var accessors = (MethodBuilder[])e.Value;
                PropertyBuilder pb = _TypeBuilder.DefineProperty((string)e.Key, PropertyAttributes.None,
                    accessors[0]?.ReturnType ?? typeof(object), null);
                if (accessors[0] != null)
                    pb.SetGetMethod(accessors[0]);
                if (accessors[1] != null)
                    pb.SetSetMethod(accessors[1]);
            }
        }
        _TypeBuilder.CreateType();
        return 1;
    }

    /// <summary>
    /// The class's shared link: to the session's interpreter for a class kept in the session, or
    /// for an exported DLL to the interpreter that takes the DLL's workspace. It runs the local
    /// bridge loader first.
    /// </summary>
    void DefineTypeInitializer()
    {
        ILGenerator IL = _TypeBuilder.DefineTypeInitializer().GetILGenerator();
        if (_LocalBridgeLoader != null)
        {
            IL.Emit(OpCodes.Ldtoken, _LocalBridgeLoader);
            IL.Emit(OpCodes.Call, typeof(System.Runtime.CompilerServices.RuntimeHelpers).GetMethod("RunClassConstructor"));
        }
        if (_ptrs != 0)
        {
            IL.Emit(OpCodes.Ldc_I4, (int)sdyalog);
            IL.Emit(OpCodes.Ldc_I4, _ptrs);
            IL.Emit(OpCodes.Ldc_I4, _idxTemplate);
            IL.Emit(OpCodes.Ldc_I4, _debug);
            IL.Emit(OpCodes.Newobj, typeof(ToTelsalin).GetConstructor(new[] { typeof(IntPtr), typeof(IntPtr), typeof(int), typeof(int) }));
        }
        else
        {
            IL.Emit(OpCodes.Call, typeof(Assembly).GetMethod("GetExecutingAssembly"));
            IL.Emit(OpCodes.Ldstr, _AssemblyBuilder.GetName().Name);
            IL.Emit(OpCodes.Ldstr, _Name);
            IL.Emit(OpCodes.Ldc_I4, _debug);
            IL.Emit(OpCodes.Ldtoken, _TypeBuilder);
            IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
            IL.Emit(OpCodes.Ldnull);
            IL.Emit(OpCodes.Ldnull);
            IL.Emit(OpCodes.Ldnull);
            IL.Emit(OpCodes.Newobj, typeof(ToTelsalin).GetConstructor(new[] { typeof(Assembly), typeof(string), typeof(string), typeof(int), typeof(Type), typeof(string), typeof(string), typeof(Telsalin.TelsalinInterpreter) }));
        }
        IL.Emit(OpCodes.Stsfld, _StaticToTelsalinField);
        IL.Emit(OpCodes.Call, _InitializeSharedFields);
        IL.Emit(OpCodes.Ret);
    }

    /// <summary>The attributes a constructor declares: :Attribute TypeName [text].</summary>
    public void AddConstructorAttributes(ConstructorBuilder cb, LOCALP* Fn)
    {
        foreach (CustomAttributeBuilder a in Attributes(Declarations(Fn), ":Attribute "))
            cb.SetCustomAttribute(a);
    }

    /// <summary>The attributes a constructor declares for its parameters: :ParameterAttribute TypeName [text].</summary>
    public void AddParameterAttributes(ParameterBuilder pb, LOCALP* Fn)
    {
        foreach (CustomAttributeBuilder a in Attributes(Declarations(Fn), ":ParameterAttribute "))
            pb.SetCustomAttribute(a);
    }

    System.Collections.Generic.IEnumerable<CustomAttributeBuilder> Attributes(string[] declarations, string keyword)
    {
        foreach (string line in declarations.Where(l => l.StartsWith(keyword)))
        {
            string[] parts = line.Substring(keyword.Length).Trim().Split(new[] { ' ' }, 2);
            Type t = ResolveType(parts[0], null, "Attribute", 0) ?? ResolveType(parts[0] + "Attribute", null, "Attribute " + parts[0]);
            if (t == null)
                continue;
            yield return parts.Length > 1 ? new CustomAttributeBuilder(t.GetConstructor(new[] { typeof(string) }), new object[] { parts[1] })
                                          : new CustomAttributeBuilder(t.GetConstructor(Type.EmptyTypes), new object[0]);
        }
    }
}
