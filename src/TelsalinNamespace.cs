/*
 * Builds the members of a dynamically emitted class with Reflection.Emit, adding them to the
 * TypeBuilder held in _TypeBuilder. Generated constructors create a ToTelsalin link, or receive
 * one through an interpreter argument, and store it in a static or instance field. Generated
 * accessors, field initializers, Dispose and Finalize read that link back through
 * EmitToTelsalinFieldGetter and pass it, with the per-object index from _idxBuilder, to static
 * ToTelsalin methods. Several field and method builders (_idxBuilder, _disposedBuilder, the two
 * ToTelsalin fields, _get_idx and the two initializer methods) must be set before the emit helpers
 * that reference them run. A few helpers read raw Pocket memory at fixed offsets to recover
 * parameter and function names.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

unsafe internal partial class TelsalinNamespace {

  public     bool                 and_interpreter                     ;

  /// <summary>
  /// The type under construction; most helpers add members to it, and its BaseType drives the
  /// base-constructor, Dispose, Finalize and $BASE lookups.
  /// </summary>
  public     TypeBuilder          _TypeBuilder                        ;
  /// <summary>
  /// When this is set before DefineFinalizers runs, it is used as the Dispose target and no
  /// $Dispose is generated.
  /// </summary>
  public     MethodBuilder        _IDisposable_Dispose                ;

  public     System.Collections.Hashtable _PropDictionary             ;
  public     System.Collections.Hashtable _DependencyPropDictionary   ;

  /// <summary>
  /// Emitted as a string literal into the ToTelsalin constructor call on the interpreter path of
  /// EmitConstructorBody.
  /// </summary>
  public     string                 _Name ;

  /// <summary>
  /// Static and instance ToTelsalin fields of the emitted type. The generated getter prefers the
  /// instance one when it is non-null, and the constructor body chooses which one receives a new
  /// link.
  /// </summary>
  public     FieldBuilder           _StaticToTelsalinField                ;
  public     FieldBuilder           _InstanceToTelsalinField              ;
  /// <summary>
  /// Emitted int field holding the per-object index; constructor bodies fill it from
  /// ToTelsalin.InstanceCreate, and a zero value makes EmitIDXGetterCall fall back to the virtual
  /// $get_idx.
  /// </summary>
  public     FieldBuilder           _idxBuilder                         ;
  /// <summary>
  /// Emitted flag that each generated constructor body clears; it is set to 1 after each Dispose,
  /// and its previous value is handed to InstanceDispose.
  /// </summary>
  public     FieldBuilder           _disposedBuilder                    ;
  /// <summary>
  /// Must be assigned by DefineIDXGetterFunction before EmitIDXGetterCall emits a call to it.
  /// </summary>
  public     MethodBuilder          _get_idx                            ;

  /// <summary>
  /// Created empty by DefineFieldInitializers; their bodies are written later by
  /// DefineInstanceFieldInitializers and DefineSharedFieldInitializers, and the constructor body
  /// calls the instance one.
  /// </summary>
  public     MethodBuilder          _InitializeInstanceFields           ;
  public     MethodBuilder          _InitializeSharedFields             ;

  /// <summary>
  /// Its simple name is embedded as a string literal in constructors built on the interpreter path.
  /// </summary>
  public     AssemblyBuilder        _AssemblyBuilder                    ;
  public     TypeBuilder            _LocalBridgeLoader                  ;

  /// <summary>
  /// A nonzero _ptrs selects the ToTelsalin (IntPtr, IntPtr, int, int) constructor path in
  /// EmitConstructorBody, where it and _idxTemplate are baked in as integer constants; _debug is
  /// baked in on both paths.
  /// </summary>
  public      int          _ptrs      ;
  public      int          _idxTemplate;
  public      int          _debug     ;
  public      int          _dynamic   ;
  public      int          _had_error ;

  /// <summary>
  /// Obtained in the constructor and used by OverrideInterfaceMethod to resolve interface types by
  /// name.
  /// </summary>
  public     AssemblyCache       _AssemblyCache ;
  public     System.Collections.Hashtable  _NamespaceDictionary ;

//----------------------------------------------

  public     sTelsalinInterfaces      *sdyalog;
  public     System.Collections.ArrayList _EventTypes;
  /// <summary>
  /// These lists hold FieldBuilder entries, and each entry gets an InitializeInstanceField or
  /// InitializeSharedField call, in list order, when the initializer bodies are defined.
  /// </summary>
  public     System.Collections.ArrayList _InitializedInstanceFields;
  public     System.Collections.ArrayList _InitializedSharedFields;

  public     int    _HasConstructor;
  public     int    _HasClassConstructor;
  /// <summary>
  /// Guard so that AddDefaultMember applies DefaultMemberAttribute at most once per type.
  /// </summary>
  public     int    _HasDefaultMember;

  /// <summary>
  /// Bit 16 (0x10000) is the only bit tested here; IsInterface reports it, and the
  /// method-definition helpers add Abstract when it is set.
  /// </summary>
  public     UInt32      _nsr_flags;

//Dependency property types-----------
  public     Type         tPropertyChangedCallback;
  public     Type         tCoerceValueCallback;
  public     Type         tValidateValueCallback;
  public     Type         tPropertyMetadata;
  public     Type         tDependencyProperty;
  public     Type         tDependencyObject;
  public     Type         tDependencyPropertyChangedEventArgs;

//-----------------------------------
  public     UInt32     IsInterface() { return ((_nsr_flags >> 16) & 1); }

//-----------------------------------
  public     void    EmitIDXGetterCall(ILGenerator IL)
  {
    // Both branches load this themselves and meet at L_ret with exactly one int pushed, so callers
    // can treat the sequence as a single value.
    Label   L_ret_0 = IL.DefineLabel();
    Label   L_ret   = IL.DefineLabel();

    IL.Emit(OpCodes.Ldarg_0);
    IL.Emit(OpCodes.Ldfld, _idxBuilder);
    IL.Emit(OpCodes.Ldc_I4_0);
    IL.Emit(OpCodes.Ceq);
    // Ceq yields 1 when the field is zero, so Brtrue takes the $get_idx branch only for a zero
    // index.
    IL.Emit(OpCodes.Brtrue, L_ret_0);
      IL.Emit(OpCodes.Ldarg_0);
      IL.Emit(OpCodes.Ldfld, _idxBuilder);
      IL.Emit(OpCodes.Br,L_ret);
    IL.MarkLabel(L_ret_0);
      IL.Emit(OpCodes.Ldarg_0);
      // _get_idx is passed to Emit here, so DefineIDXGetterFunction must already have assigned it.
      IL.Emit(OpCodes.Callvirt, _get_idx);
    IL.MarkLabel(L_ret);
  }

//-----------------------------------
  public void DefineIDXGetterFunction()
  {
    ILGenerator       IL ;

    // Private, virtual and returning int; its body only reads _idxBuilder, so that field must be
    // defined before this runs.
    _get_idx =
      _TypeBuilder.DefineMethod("$get_idx",
                                MethodAttributes.Private
                              | MethodAttributes.Virtual,
                                typeof(int),
                                null);

    IL = _get_idx.GetILGenerator();

    IL.Emit(OpCodes.Ldarg_0);
    IL.Emit(OpCodes.Ldfld,_idxBuilder);
    IL.Emit(OpCodes.Ret);
  }

//-----------------------------------
  public void DefineFieldInitializers()
  {
    // Both methods are parameterless and void. Only their headers are made here, so that the
    // constructor body can emit calls to them before their IL is written.
    _InitializeInstanceFields =
      _TypeBuilder.DefineMethod("$InitializeInstanceFields",
                                MethodAttributes.Private , null,null);
    _InitializeSharedFields =
      _TypeBuilder.DefineMethod("$InitializeSharedFields",
                                MethodAttributes.Static
                              | MethodAttributes.Private , null,null);
  }

//-----------------------------------
  public TelsalinNamespace(sTelsalinInterfaces      *_telsalin
                        ,tagGCHANDLE            *hac)
  {
    // sdyalog keeps the raw pointer, which EmitConstructorBody later embeds in the generated IL as
    // an integer constant.
    _NamespaceDictionary = new System.Collections.Hashtable();
    sdyalog         = _telsalin;
    _AssemblyCache  = Module1.GetAssemblyCache(hac,null,1);
  }

  public Type  GetActiveType(System.Collections.Hashtable  _NamespaceDictionary
                            ,Pocket                                *p
                            ,UInt32                                 flags
                            ,Type                                   tDefault
                            ,char                                  *desc)
  {
    // The parameter named _NamespaceDictionary hides the field of the same name, so the caller's
    // table is forwarded, with 1 appended as the final argument.
    return GetActiveType(_NamespaceDictionary,p,flags,tDefault,desc,1);
  }

//--------------------------
  public MethodAttributes       InterfaceAttributes()
  {
    // MethodAttributes.PrivateScope is zero, so the result is just Abstract when bit 16 of
    // _nsr_flags is set and no flags otherwise; the helpers below repeat the same test inline.
    return (0 != (_nsr_flags & (0X10000)))
          ? (MethodAttributes.Abstract
            |MethodAttributes.PrivateScope
            |0)
          : (MethodAttributes.PrivateScope
            |0);
  }

//--------------------------
  public MethodBuilder TypeBuilder_DefineVirtualMethod
  (TypeBuilder      _TypeBuilder
  ,string           name
  ,Type             Result
  ,Type             [] ArgTypes)
  {
   // The _TypeBuilder parameter hides the field, so the method is added to whichever builder the
   // caller passes.
   MethodAttributes      a =
     (0 != (_nsr_flags & (0X10000)))
   ? (MethodAttributes.Abstract
     |MethodAttributes.PrivateScope
     |0)
   : (MethodAttributes.PrivateScope
     |0);

    // Family (4) ORed with FamANDAssem (2) gives 6, the value of MethodAttributes.Public, so this
    // defines a public virtual method that is abstract when bit 16 is set.
    return _TypeBuilder.DefineMethod(name
                  ,  a
                    |MethodAttributes.Family
                    |MethodAttributes.FamANDAssem
                    |MethodAttributes.Virtual
                    |MethodAttributes.HideBySig ,Result,ArgTypes);
  }

//-----------------
  public MethodBuilder TypeBuilder_DefineMethod
  (TypeBuilder      _TypeBuilder
  ,string           name
  ,Type             Result
  ,Type             [] ArgTypes)
  {
   MethodAttributes      a =
     (0 != (_nsr_flags & (0X10000)))
   ? (MethodAttributes.Abstract
     |MethodAttributes.PrivateScope
     |0)
   : (MethodAttributes.PrivateScope
     |0);

    // Same public access as the virtual helper but without Virtual, so the result is a public
    // non-virtual method.
    return _TypeBuilder.DefineMethod(
           name
          ,a
          |MethodAttributes.Family
          |MethodAttributes.FamANDAssem
          |MethodAttributes.HideBySig
          ,Result,ArgTypes);
  }

//-----------------
  public MethodBuilder TypeBuilder_DefineFamilyMethod
  (TypeBuilder      _TypeBuilder
  ,string           name
  ,Type             Result
  ,Type             [] ArgTypes)
  {
  MethodAttributes      a =
     (0 != (_nsr_flags & (0X10000)))
   ? (MethodAttributes.Abstract
     |MethodAttributes.PrivateScope
     |0)
   : (MethodAttributes.PrivateScope
     |0);
    // Family alone is protected access; combined with Virtual it gives a protected virtual method.
    return _TypeBuilder.DefineMethod(name
                  ,  a
                  |  MethodAttributes.Family
                    |MethodAttributes.Virtual
                    |MethodAttributes.HideBySig ,Result,ArgTypes);
  }

//-----------------

  public MethodBuilder TypeBuilder_DefinePrivateMethod
  (TypeBuilder      _TypeBuilder
  ,string           name
  ,Type             Result
  ,Type             [] ArgTypes)
  {
   MethodAttributes      a =
     (0 != (_nsr_flags & (0X10000)))
   ? (MethodAttributes.Abstract
     |MethodAttributes.PrivateScope
     |0)
   : (MethodAttributes.PrivateScope
     |0);

    // Private is 1 in the access field, which gives a private virtual method.
    return _TypeBuilder.DefineMethod(name
                  ,  a
                    |MethodAttributes.Private
                    |MethodAttributes.Virtual
                    |MethodAttributes.HideBySig ,Result,ArgTypes); }

//-----------------
  public MethodBuilder TypeBuilder_DefineStaticMethod
  (TypeBuilder      _TypeBuilder
  ,string           name
  ,Type             Result
  ,Type             [] ArgTypes)
  {
    // Public static through the same Family plus FamANDAssem sum; the bit 16 Abstract test is not
    // applied here.
    return _TypeBuilder.DefineMethod(name
                  ,  MethodAttributes.Family
                    |MethodAttributes.FamANDAssem
                    |MethodAttributes.Static    ,Result,ArgTypes);
  }

//-----------------

  public ConstructorBuilder TypeBuilder_DefineConstructor
  (TypeBuilder      _TypeBuilder
  ,Type             [] ArgTypes)
  {
    // Ignores _nsr_flags and defines a public constructor with the standard calling convention.
    return _TypeBuilder.DefineConstructor(MethodAttributes.Public
                  ,CallingConventions.Standard
                  ,ArgTypes);
  }

//-----------------
  public void AddSynchronization()
  {
  }

//-----------------
  public void AddDefaultMember(string name)
  {
    // Only the first name given is recorded; later calls leave the existing attribute untouched
    // because the flag is already 1.
    if(0 == _HasDefaultMember)
    { Object        [] argoa = { name };
      Type          [] argta = { typeof (string ) };
      // Builds DefaultMemberAttribute(string) with the member name as its single constructor
      // argument.
      CustomAttributeBuilder cab =
            new CustomAttributeBuilder(
            typeof(System.Reflection.DefaultMemberAttribute).GetConstructor(argta)
                                      ,argoa);
      _TypeBuilder.SetCustomAttribute(cab );
      _HasDefaultMember = 1;
    }
  }

//-----------------
  public void AddBaseConstructor(TypeBuilder              tBuilder
                                ,ConstructorInfo          con)
  {
    int                     i;
    // The generated method mirrors the chosen constructor's parameter types, so its arguments can
    // be passed straight through.
    ParameterInfo        [] pia  = con.GetParameters();
    Type               [] argTa = new Type[pia.Length];
    for(i = 0 ; i<pia.Length; i++)
    {
      argTa[i] = pia[i].ParameterType;
    }

    // Defines a private, virtual, hide-by-sig void method named BaseConstructor, made abstract
    // when bit 16 of _nsr_flags is set.
    ILGenerator       IL =
            tBuilder.DefineMethod(
                       "BaseConstructor"
                      ,  MethodAttributes.PrivateScope
                        |((0 != (_nsr_flags & (0X10000)))
                         ?(MethodAttributes.Abstract)
                         :(MethodAttributes.PrivateScope))
                        |MethodAttributes.Private
                        |MethodAttributes.Virtual
                        |MethodAttributes.HideBySig ,null,argTa)
                    .GetILGenerator();

    IL.Emit(OpCodes.Ldarg_0);
    // Arguments start at 1 because argument 0 is this; for a constructor with two parameters this
    // emits Ldarg 1 and Ldarg 2 before the call.
    for(i = 1 ; i<= pia.Length; i++)
    {
      IL.Emit(OpCodes.Ldarg,i);
    }
    // Call, not Newobj, runs the given constructor on the existing this instead of allocating a
    // new object.
    IL.Emit(OpCodes.Call,con);
    IL.Emit(OpCodes.Ret);
  }

//-----------------
  public int     EmitBaseConstructor(  TypeBuilder                tb
                                    ,  ILGenerator                IL)
  {
    ConstructorInfo     bcon;
    // Only a parameterless instance constructor of the base type is considered, public or not, so
    // a base that has only parameterized constructors gets no call.
    Type              tBase            = tb.BaseType;
    ParameterModifier [] argMa         = new    ParameterModifier[0];
    Type              [] noargTa       = new    Type         [0];
    string              x              = tBase.ToString();

    bcon = tBase.GetConstructor(
                      BindingFlags.Public
                     |BindingFlags.NonPublic
                     |BindingFlags.Instance
                     ,null
                     ,noargTa
                     ,argMa);

    if(null != bcon)
    {
      IL.Emit(OpCodes.Ldarg_0);
      IL.Emit(OpCodes.Call,bcon);
    }

    return (null != bcon)?1
                         :0;
  }

//-----------------
  public unsafe
  void  EmitConstructorBody(ILGenerator IL, int interpreter_arg_index)
  {
    ConstructorInfo   con;
    Type              tDIS = typeof(ToTelsalin),tObject=typeof(object);
    Type              []argTa;
    MethodInfo        mi_gettype,mi_tostring;

    mi_tostring  = tObject.GetMethod("ToString");

    // A nonzero _ptrs builds ToTelsalin from the raw interface pointer and integer settings.
    // Otherwise a ToTelsalin is built only when an interpreter argument index is given; with an
    // index of -1, no link is created here.
    if(0 != _ptrs)
    {
       argTa            = new Type[4];
       argTa[0]         = typeof(IntPtr);
       argTa[1]         = typeof(IntPtr);
       argTa[2]         = typeof(int);
       argTa[3]         = typeof(int);

       con        = tDIS.GetConstructor(argTa);

      IL.Emit(OpCodes.Ldarg_0);


      // The address held in sdyalog is cast to int and emitted as a constant in the generated IL.
      IL.Emit(OpCodes.Ldc_I4,   (int) this.sdyalog);

      IL.Emit(OpCodes.Ldc_I4,   this._ptrs);
      IL.Emit(OpCodes.Ldc_I4,   this._idxTemplate);
      IL.Emit(OpCodes.Ldc_I4,   this._debug);
      IL.Emit(OpCodes.Newobj,   con          );
      // Stores the new object using the this pushed at the start: into the static field when an
      // interpreter index is given, otherwise into the instance field.
      if(interpreter_arg_index >= 0)
        IL.Emit(OpCodes.Stfld, _StaticToTelsalinField);
      else 						
        IL.Emit(OpCodes.Stfld,  _InstanceToTelsalinField);
    }
    else
    if(interpreter_arg_index >= 0)
    {
       // Signature of the eight-argument ToTelsalin constructor; the pushes below must match these
       // types in this order.
       argTa            = new Type[8];
       argTa[0]         = typeof(System.Reflection.Assembly);
       argTa[1]         = typeof(string);
       argTa[2]         = typeof(string);
       argTa[3]         = typeof(int);
       argTa[4]         = typeof(Type);
       argTa[5]         = typeof(string);
       argTa[6]         = typeof(string);
       argTa[7]         = typeof(Telsalin.TelsalinInterpreter);

       con        = tDIS.GetConstructor(argTa);

      // Must come before any constructor argument is pushed; the matching store after Newobj is
      // pass 2 of EmitToTelsalinFieldSetter.
      EmitToTelsalinFieldSetter(IL,1,interpreter_arg_index);
      // GetExecutingAssembly is looked up on argTa[0], the Assembly type, and called at run time,
      // so the generated code passes its own assembly.
      mi_gettype = argTa[0].GetMethod("GetExecutingAssembly");
      IL.Emit(OpCodes.Call, mi_gettype);

      IL.Emit(OpCodes.Ldstr,   this._AssemblyBuilder.GetName().Name );
      IL.Emit(OpCodes.Ldstr,   this._Name          );
      IL.Emit(OpCodes.Ldc_I4,  this._debug);
      // Ldtoken on the type being built pushes a runtime type handle, made a Type for the
      // constructor.
      IL.Emit(OpCodes.Ldtoken, this._TypeBuilder);
      IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
      // The sixth and seventh constructor arguments are passed as null.
      IL.Emit(OpCodes.Ldnull                 );
      IL.Emit(OpCodes.Ldnull                 );
      // The interpreter argument becomes the last constructor argument; for a constructor with two
      // declared parameters it is Ldarg 3.
      IL.Emit(OpCodes.Ldarg,   interpreter_arg_index);
      IL.Emit(OpCodes.Newobj,  con          );

      EmitToTelsalinFieldSetter(IL,2,interpreter_arg_index);

    }

    // Field initializers run only after the ToTelsalin link is stored, because each one reads it
    // back through the field getter.
    IL.Emit(OpCodes.Ldarg_0);
    // _InitializeInstanceFields must exist, from DefineFieldInitializers, before this call is
    // emitted.
    IL.Emit(OpCodes.Call,_InitializeInstanceFields);

    IL.Emit(OpCodes.Ldarg_0);
    this.EmitToTelsalinFieldGetter(IL,0);

    IL.Emit(OpCodes.Ldarg_0);

    // Clears the disposed flag on each new object before the index is fetched.
    IL.Emit(OpCodes.Ldc_I4,0   );
    IL.Emit(OpCodes.Stfld,this._disposedBuilder);
    IL.Emit(OpCodes.Ldarg_0   );
    IL.Emit(OpCodes.Ldnull);
    // No Ret is emitted here; DefineConstructors returns this generator so the caller can append
    // to the constructor body and finish it.
    IL.Emit(OpCodes.Call, tDIS.GetMethod("InstanceCreate"));
    IL.Emit(OpCodes.Stfld,this._idxBuilder);
    }

//-----------------
  public void AddSerializationAttribute()
  {
    CustomAttributeBuilder      cb;
    Type []  argTa;
    Object[] argoa = new Object[0];
    argTa      = new Type  [0];

    // Applies the Serializable attribute to the type through its parameterless constructor.
    cb = new CustomAttributeBuilder (
                                    typeof(System.SerializableAttribute).GetConstructor(argTa),argoa);
    _TypeBuilder.SetCustomAttribute(cb);
  }

//-----------------
  public void EmitInstanceFieldInitializerIL(ILGenerator IL, FieldBuilder et)
  {
      Type                      tDIS = typeof(ToTelsalin);
      Type                      tRT  = typeof(Type);
      MethodInfo                get_from_handle;

    get_from_handle = tRT.GetMethod("GetTypeFromHandle");

    // Pushes the ToTelsalin link, this, the emitted type as a Type and the field name, then calls
    // the static InitializeInstanceField. It relies on argument 0 being this, which holds inside
    // the private instance method $InitializeInstanceFields.
    this.EmitToTelsalinFieldGetter(IL,0);
    IL.Emit(OpCodes.Ldarg_0);
    IL.Emit(OpCodes.Ldtoken,this._TypeBuilder);
    IL.Emit(OpCodes.Call,   get_from_handle);
    IL.Emit(OpCodes.Ldstr,  et.Name);
    IL.Emit(OpCodes.Call,   tDIS.GetMethod("InitializeInstanceField"));
  }

//---------
  public void DefineInstanceFieldInitializers()
  {
      ILGenerator               IL;

    IL    = _InitializeInstanceFields.GetILGenerator() ;

    foreach(object entry in _InitializedInstanceFields)
    {
      // An entry that is not a FieldBuilder becomes null here, and et.Name then throws a
      // NullReferenceException while emitting.
      FieldBuilder et = entry as FieldBuilder;
      EmitInstanceFieldInitializerIL(IL,et);
    }

    // An empty list still yields a valid body that contains only Ret.
    IL.Emit(OpCodes.Ret);
  }

//-----------------
  public void EmitSharedFieldInitializerIL(ILGenerator IL, FieldBuilder et)
  {
      Type                      tDIS = typeof(ToTelsalin);
      Type                      tRT  = typeof(Type);
      MethodInfo                get_from_handle;

    get_from_handle = tRT.GetMethod("GetTypeFromHandle");

    // The shared initializer is static and has no this, so the static field is loaded directly
    // instead of going through EmitToTelsalinFieldGetter.
    IL.Emit(OpCodes.Ldsfld,   this._StaticToTelsalinField);
    IL.Emit(OpCodes.Ldtoken,  this._TypeBuilder);
    IL.Emit(OpCodes.Call,     get_from_handle);
    IL.Emit(OpCodes.Ldstr,    et.Name);
    IL.Emit(OpCodes.Call,     tDIS.GetMethod("InitializeSharedField"));
  }

//---------
  public void DefineSharedFieldInitializers()
  {
      ILGenerator               IL;

    IL    = _InitializeSharedFields.GetILGenerator() ;

    foreach(object entry in _InitializedSharedFields)
    {
      FieldBuilder et = entry as FieldBuilder;
      EmitSharedFieldInitializerIL(IL,et);
    }

    IL.Emit(OpCodes.Ret);
  }

//-----------------
  public void InjectInstanceDisposeCall(ILGenerator IL)
  {
      Type                      tDIS = typeof(ToTelsalin);
    // The stack order for InstanceDispose is link, index, constant 1 and current disposed flag;
    // its return value is discarded by the Pop.
    this.EmitToTelsalinFieldGetter(IL,0);
    IL.Emit(OpCodes.Ldarg_0);
    IL.Emit(OpCodes.Ldfld,_idxBuilder);
    IL.Emit(OpCodes.Ldc_I4, 1);
    IL.Emit(OpCodes.Ldarg_0 );
    IL.Emit(OpCodes.Ldfld,  this._disposedBuilder);
    IL.Emit(OpCodes.Call, tDIS.GetMethod("InstanceDispose"));
    IL.Emit(OpCodes.Pop);
    // The flag is set after the call, so a first Dispose passes 0 and any later Dispose passes 1.
    IL.Emit(OpCodes.Ldarg_0);
    IL.Emit(OpCodes.Ldc_I4, 1);
    IL.Emit(OpCodes.Stfld,this._disposedBuilder);
  }

//-----------------
  public void InjectDisposeSequence(ILGenerator IL)
  {
    // The order is base Dispose, this type's own cleanup, then GC.SuppressFinalize; the caller
    // must emit the Ret.
    InjectBaseDisposeCall(IL);
    InjectInstanceDisposeCall(IL);
    InjectSupressFinalize(IL);
  }

  public System.Reflection.MethodInfo    base_dispose()
  {
      var       bm = (System.Reflection.MethodInfo)null;

    // Finds the base type's IDisposable.Dispose implementation through its interface map.
    // IDisposable has a single method, so TargetMethods[0] is that implementation. Any exception
    // from the lookup is swallowed and null is returned, as it is when the base does not implement
    // IDisposable.
    if(typeof(System.IDisposable).IsAssignableFrom(_TypeBuilder.BaseType))
    {
      try
      {
        var   ima = _TypeBuilder.BaseType.GetInterfaceMap(typeof(System.IDisposable));
        bm = ima.TargetMethods[0];
      }
      catch(Exception)
      {
      }
    }
    return bm;
  }

  public bool   base_disposes(){
                                // True when base_dispose finds a Dispose implementation on the
                                // base type.
                                return ((MethodInfo)null != (MethodInfo)base_dispose());
                              }



  public void InjectBaseDisposeCall(ILGenerator IL)
  {
    if((MethodInfo)null != (MethodInfo)base_dispose())
    {
      IL.Emit(OpCodes.Ldarg_0);
      // Call is non-virtual, so the base implementation runs directly instead of dispatching back
      // to this type's override.
      IL.Emit(OpCodes.Call, base_dispose());
    }
  }

//-----------------
  public void InjectSupressFinalize(ILGenerator IL)
  {
    IL.Emit(OpCodes.Ldarg_0);
    // SuppressFinalize takes the object, so this is pushed first; the call returns nothing and
    // leaves the stack as it was before.
    IL.Emit(OpCodes.Call,typeof(GC).GetMethod("SuppressFinalize"));
  }

//-------
  public void DefineFinalizers()
  {
    // A Dispose method already stored in _IDisposable_Dispose is reused for the Finalize call and
    // gets no generated body here.
    MethodBuilder         Dispose = _IDisposable_Dispose;
    ILGenerator           IL;
    MethodInfo            mi,mix;

    if( null == (MethodInfo) Dispose )
    {
      // Default attributes for a new Dispose: public (Family plus FamANDAssem), virtual and
      // hide-by-sig.
      var f = MethodAttributes.FamANDAssem
             |MethodAttributes.Family
             |MethodAttributes.Virtual
             |MethodAttributes.HideBySig;

      if( null != base_dispose() )
      {
        mix = base_dispose();
        // f takes the base method's attributes, and keeps them even when the base method turns out
        // not to be overridable.
        f   = mix.Attributes;
        // Overridable means Virtual is set and Final is clear; a sealed base Dispose has both bits
        // and fails this test.
        if(MethodAttributes.Virtual == (f & (MethodAttributes.Virtual | MethodAttributes.Final)))
        {
          Dispose = _TypeBuilder.DefineMethod("$Dispose"
                                      ,mix.Attributes
                                      ,null,null);
          // $Dispose copies the base attributes and is bound to the base method by an explicit
          // override, so its different name does not matter.
          _TypeBuilder.DefineMethodOverride((MethodInfo)Dispose,mix);
        }
      }

      // Reached when the base has no Dispose or its Dispose is not overridable.
      if( null == (MethodInfo) Dispose )
      {
        if(null == base_dispose())
        {
          // IDisposable is added to the type's interfaces only when the base does not already
          // implement it.
          _TypeBuilder.AddInterfaceImplementation(typeof(System.IDisposable));
        }


        Dispose = _TypeBuilder.DefineMethod(
                               "$Dispose"
                              ,f
                              ,null,null);
        // Maps IDisposable.Dispose to $Dispose through an explicit override.
        _TypeBuilder.DefineMethodOverride((MethodInfo)Dispose
                              ,typeof(IDisposable)
                                             .GetMethod("Dispose"));
      }

      // The body matches InjectDisposeSequence (base Dispose, own cleanup, GC.SuppressFinalize),
      // followed by Ret.
      IL  = Dispose.GetILGenerator();
      InjectBaseDisposeCall(IL);
      InjectInstanceDisposeCall(IL);
      InjectSupressFinalize(IL);
      IL.Emit(OpCodes.Ret);
    }

    // Finalize is defined as public and virtual, abstract when bit 16 is set; it first calls the
    // Dispose chosen above and then the base Finalize.
    IL  = _TypeBuilder.DefineMethod(
                       "Finalize"
                      ,   MethodAttributes.PrivateScope
                         |((0 != (_nsr_flags & (0X10000)))
                          ?(MethodAttributes.Abstract)
                          :(MethodAttributes.PrivateScope))
                        |MethodAttributes.Family
                        |MethodAttributes.FamANDAssem
                        |MethodAttributes.Virtual
                        |MethodAttributes.HideBySig ,null,null)
                     .GetILGenerator();

    IL.Emit(OpCodes.Ldarg_0);
    IL.Emit(OpCodes.Call,Dispose);

    // Object declares a protected Finalize, so including NonPublic lets the lookup find an
    // inherited one.
    mi = _TypeBuilder.BaseType.GetMethod(
           "Finalize",  BindingFlags.Public
                       |BindingFlags.NonPublic
                       |BindingFlags.Instance );
    if(mi != null)
    { IL.Emit(OpCodes.Ldarg_0);
      IL.Emit(OpCodes.Call,mi);
    }



    IL.Emit(OpCodes.Ret);
  }


  public void DefineFinalizer()
  {
    ILGenerator           IL;
    Label                 L_End;
    MethodInfo            mi;
    Type                  tDIS = typeof(ToTelsalin);

    // Unlike DefineFinalizers, this Finalize has protected access (Family only) and does not go
    // through Dispose.
    IL  = _TypeBuilder.DefineMethod(
                       "Finalize"
                      ,   MethodAttributes.PrivateScope
                         |((0 != (_nsr_flags & (0X10000)))
                          ?(MethodAttributes.Abstract)
                          :(MethodAttributes.PrivateScope))
                        |MethodAttributes.Family
                        |MethodAttributes.Virtual
                        |MethodAttributes.HideBySig ,null,null)
                     .GetILGenerator();

    // In this variant the base finalizer runs first, and InstanceDestroy is called only when a
    // ToTelsalin link exists.
    mi = _TypeBuilder.BaseType.GetMethod(
           "Finalize",  BindingFlags.Public
                       |BindingFlags.NonPublic
                       |BindingFlags.Instance );
    if(mi != null)
    {
      IL.Emit(OpCodes.Ldarg_0);
      IL.Emit(OpCodes.Call,mi);
    }

    L_End = IL.DefineLabel();
    // Local 0 is the first local on this fresh generator and holds the link, so the link is read
    // only once.
    IL.DeclareLocal(typeof(ToTelsalin));
    this.EmitToTelsalinFieldGetter(IL,0);
    IL.Emit(OpCodes.Stloc,0);
    IL.Emit(OpCodes.Ldloc,0);
    IL.Emit(OpCodes.Ldnull);
    // An unsigned comparison of the reference against null yields 1 for any non-null link, so
    // Brfalse skips InstanceDestroy when the link is null.
    IL.Emit(OpCodes.Cgt_Un,0);
    IL.Emit(OpCodes.Brfalse_S,L_End);
      IL.Emit(OpCodes.Ldloc,0);
      IL.Emit(OpCodes.Call,tDIS.GetMethod("InstanceDestroy"));
    IL.MarkLabel(L_End);

    IL.Emit(OpCodes.Ret);
  }

//-----------------
  public void AddStructureLayoutAttribute(TypeBuilder         type)
  {
    CustomAttributeBuilder      cb;
    Type []  argTa;
    Object[] argoa = new Object[1];
    argTa                   = new Type[1];

    argTa[0]                = typeof(System.Runtime.InteropServices.LayoutKind);
    // The attribute is built with LayoutKind.Sequential, so fields are laid out in declaration
    // order; it is applied to the given builder, not to _TypeBuilder.
    argoa[0]                = System.Runtime.InteropServices.LayoutKind.Sequential;

    cb = new CustomAttributeBuilder (
         typeof(System.Runtime.InteropServices.StructLayoutAttribute).GetConstructor(argTa),argoa);
    type.SetCustomAttribute(cb);
  }

//-----------------
  public void AddWebMethodAttribute(MethodBuilder Fn)
  {
    CustomAttributeBuilder      cb;
    Type []  argTa;
    Object[] argoa = new Object[0];
    argTa      = new Type  [0];

    // System.Web.Services is loaded by partial name while the type is being built. If it cannot be
    // found, LoadWithPartialName returns null and the chained GetType call throws.
    cb = new CustomAttributeBuilder (System.Reflection.Assembly
         .LoadWithPartialName("System.Web.Services")
         .GetType("System.Web.Services.WebMethodAttribute")
         .GetConstructor(argTa),argoa);
    Fn.SetCustomAttribute(cb);
  }

//---------------

  public string         GetPropertyAccessorName(string            name
                                               ,UInt32            flags
                                               ,bool              full)
  {
    string      x;
    // For "N.I.Bar" with flags 8, i is 3 and x becomes "set_Bar", and full gives "N.I.set_Bar";
    // with no dot, i is -1 and the whole name is used.
    int         i = name.LastIndexOf('.');
    x =  name.Substring(i+1);

    if(0 != (flags & 8) && !x.StartsWith("set_"))
    { x = "set_" + x; }

    // Both flag tests can apply: with flags 24, "Bar" becomes "set_Bar" and then "get_set_Bar".
    if(0 != (flags & 16) && !x.StartsWith("get_"))
    { x = "get_" + x; }

    if(full)
    { x =  name.Substring(0,i+1) + x; }

    return x;
  }
//-----------------------------------
  public void           OverrideInterfaceMethod(MethodInfo     fnBuilder
                                               ,string         name
                                               ,UInt32         flags)
  {
    Type            tI;
    MethodInfo      mi;
    string          member_name,type_name;
    int             i = name.LastIndexOf('.');

    // The name must contain a dot; with none, i is -1 and Substring(0, -1) throws
    // ArgumentOutOfRangeException.
    type_name   = name.Substring(0,i);
    member_name = GetPropertyAccessorName(name,flags,false);

    // When the interface type cannot be resolved from the cache, the override is skipped without
    // any error.
    tI = Module1._IsType(_AssemblyCache , type_name);

    if(null != tI)
    {
        // The interface member is found by accessor name alone, such as "get_Bar" for flags 16.
        mi = tI.GetMethod(member_name);
        _TypeBuilder.DefineMethodOverride(fnBuilder,mi);
    }
  }

//---------
  public void EmitBaseDefinitionCall(MethodBuilder fnBuilder
                                    ,Type[]        ArgTypes)
  {
    // Only virtual methods get a $BASE wrapper.
    if(MethodAttributes.Virtual == (fnBuilder.Attributes & MethodAttributes.Virtual))
    { int                     ix;
      ILGenerator             IL1;
      MethodInfo              mi;
      // The base lookup matches fnBuilder's name and the given parameter types, at any visibility,
      // instance or static.
      mi = _TypeBuilder
             .BaseType
             .GetMethod( fnBuilder.Name
                      , BindingFlags.Public
                      | BindingFlags.NonPublic
                      | BindingFlags.Instance
                      | BindingFlags.Static
                      , null
                      , ArgTypes
                      , null);
      if(null != mi)
      {
        string    fmt = "$BASE" + fnBuilder.Name;
        // The wrapper keeps fnBuilder's attributes without Virtual, so it cannot itself be
        // overridden; its name adds the prefix $BASE, as in $BASEToString.
        IL1          = this._TypeBuilder.DefineMethod(fmt,fnBuilder.Attributes & ~MethodAttributes.Virtual,fnBuilder.ReturnType,ArgTypes).GetILGenerator();
        // The loop runs to ArgTypes.Length inclusive because argument 0 is this; two parameters
        // give Ldarg 0, 1 and 2.
        for( ix = 0 ; ix <= ArgTypes.Length ; ix++)
        {
          IL1.Emit(OpCodes.Ldarg,ix);
        }
        // Call, not Callvirt, so the base implementation runs directly.
        IL1.Emit(OpCodes.Call,mi);
        IL1.Emit(OpCodes.Ret);
      }
    }
  }

//--------------------------------
  public unsafe UInt32 get_lab(Pocket *p, UInt32 line)
  {   UInt32          rx;
      // Combines bits 4 to 7 of the value at offset 12 of entry line (entries are 4 bytes apart)
      // with the byte at offset 13. For example, 0x35 and 0x07 give (0x30 << 4) | 0x07, which is
      // 775.
      rx = (uint)(
                       ((*(int*)((byte*)p + (int)(line*4) + 12) & 240) << 4)
                       |
                       (*((byte*)p + (int)(line*4) + 13)));

    // Values below 112 are folded to 4207 minus the value before the common subtraction: 775
    // returns 663, while 10 becomes 4197 and returns 4085.
    if( rx < 112) rx = 4207U - rx;
    return rx - 112;
  }
//--------------------------------
  public unsafe String      FunctionName(Pocket *fn)
  {
    UInt32    line;
    // Both pointers are read as 4-byte ints from fn, at offsets 16 and 12.
    Pocket *p        = (Pocket*)*(int*)((byte*)fn + 16);
    Pocket *pocket_0 = (Pocket*)*(int*)((byte*)fn + 12);

    // The same 12-bit combination as get_lab, applied to entry 0 of p, with the same folding below
    // 112.
    line = (uint)(
                       ((*(int*)((byte*)p + 12) & 240) << 4)
                       |
                       (*((byte*)p + 13)));

    if(line < 112) line = 4207U - line;
    return  Module1.SymToString((Pocket*)*(int*)((byte*)pocket_0 + (int)(line*4) - 436));
  }

//--------------------------------
  public unsafe ConstructorBuilder DefineSingleConstructor(
                                                       Pocket                   *Args
                                                      ,LOCALP                   *Fn
                                                      ,Type []                  ArgTypes
                                                      ,int                      and_interpreter)
  {
    int                   i;
    // The constructor is public with the standard calling convention; attributes from Fn are added
    // next.
    ConstructorBuilder    a   = this._TypeBuilder
                                    .DefineConstructor(System.Reflection.MethodAttributes.Public
                                    ,System.Reflection.CallingConventions.Standard
                                    ,ArgTypes);

    AddConstructorAttributes(a,Fn);
    Pocket           *names;
    // The count is the unsigned value at Args+16 shifted right by one, so 6 gives 3 parameters; a
    // null Args gives 0 and the loop never reads memory.
    Int32             size= (Args != null)?(int)((uint)*(int*)((byte*)Args + 16)>>1):0;
    // Name slots start at Args+20 and are 8 bytes apart; the first 4 bytes of each slot are read
    // as a Pocket pointer.
    for(i = 0, names=(Pocket*)((byte*)Args + 20);i<size;i++,   names=(Pocket*)((byte*)names + 8))
    {
      ParameterBuilder       pb;
        string               str = Module1.PockToString(   (Pocket*)*(int*)names);
        // Parameter positions start at 1 because position 0 is the return value.
        pb  = a.DefineParameter(  i+1
                                   ,ParameterAttributes.In
                                   ,str);
        AddParameterAttributes(pb,Fn);
    }

    // The extra parameter goes after the named ones, at position 4 when three names were read.
    if(and_interpreter != 0)
    {
        a.DefineParameter(i   + 1
                         ,ParameterAttributes.In
                         , "$TelsalinInterpreter");
    }

    return a;
  }
  public   void EmitToTelsalinFieldGetter(ILGenerator IL, byte static_member)
  {
    Label   L_lab_0	= IL.DefineLabel();
    Label   L_lab_1	= IL.DefineLabel();
    // A nonzero static_member loads only the static field, so no this is needed; either branch
    // leaves exactly one reference on the stack.
    if(0 != static_member)
    {
      IL.Emit(OpCodes.Ldsfld, this._StaticToTelsalinField);
    }
    else
    {
      // Instance lookup prefers the per-object ToTelsalin and falls back to the shared one when the
      // instance field is still null.
      IL.Emit(OpCodes.Ldarg_0);
      IL.Emit(OpCodes.Ldfld, this._InstanceToTelsalinField);
      IL.Emit(OpCodes.Ldnull);
      // Cgt_Un against null gives 1 for a non-null instance link, and Brtrue follows it to reload
      // and use that link.
      IL.Emit(OpCodes.Cgt_Un,0);
      IL.Emit(OpCodes.Brtrue_S,L_lab_1);
      IL.Emit(OpCodes.Ldarg_0);
      IL.Emit(OpCodes.Ldfld, this._StaticToTelsalinField);
      IL.Emit(OpCodes.Br_S,L_lab_0);
      IL.MarkLabel(L_lab_1);
      IL.Emit(OpCodes.Ldarg_0);
      IL.Emit(OpCodes.Ldfld, this._InstanceToTelsalinField);
      IL.MarkLabel(L_lab_0);
    }
  }

  public void EmitToTelsalinFieldSetter
     ( ILGenerator  IL
     , int          pass
     , int          interpreter_arg_index )
  {
    // Pass 1 only pushes "this"; pass 2 must follow once the new ToTelsalin is on the stack, so the
    // Stfld finds the object reference under the value.
    if(pass == 1) //push this for the later field store
    {
       IL.Emit(OpCodes.Ldarg_0);
    }else
    if(pass == 2)//emit code to set one of the fields
    {
      Label   L_lab_0 = IL.DefineLabel();
      Label   L_lab_1 = IL.DefineLabel();
      // A null interpreter argument stores the new ToTelsalin in the static field; a non-null one
      // stores it in the instance field, so both objects of the pair share one path.
      IL.Emit(OpCodes.Ldarg,interpreter_arg_index);
      IL.Emit(OpCodes.Ldnull);
      IL.Emit(OpCodes.Cgt_Un,0);
      IL.Emit(OpCodes.Brtrue_S,L_lab_0);
      // Stfld consumes the this pushed in pass 1 and the new object above it; the values used in
      // the null test were already consumed by Brtrue_S.
      IL.Emit(OpCodes.Stfld, this._StaticToTelsalinField);
      IL.Emit(OpCodes.Br_S,L_lab_1);
        IL.MarkLabel(L_lab_0);
      IL.Emit(OpCodes.Stfld, this._InstanceToTelsalinField);
      IL.MarkLabel(L_lab_1);
    }
  }

  /// <summary>
  /// Returns the generator of the constructor that holds the real work, left without a Ret for the
  /// caller to finish.
  /// </summary>
  public unsafe ILGenerator    DefineConstructors(Pocket                   *Args
                                                 ,LOCALP                   *Fn
                                                 ,Type []                  ArgTypes
                                                 ,bool                     and_interpreter)
  {
    ConstructorBuilder    _c  ;
    int                   i   ;
    int                   ArgCount  = ArgTypes.Length   ;
    ILGenerator           IL        ;
    ILGenerator           IL1;

    if(and_interpreter)
    {
    ConstructorBuilder    o_0  ;
    ConstructorBuilder    o_1  ;
    // The interpreter-taking overload gets one extra trailing argument of type TelsalinInterpreter;
    // the plain overload forwards to it with null.
    Type []               argTa = new Type[ArgCount + 1];
      ArgTypes.CopyTo(argTa,0);
      argTa[ArgCount]           = typeof(Telsalin.TelsalinInterpreter);
      // o_0 takes only the declared types, while o_1 adds the interpreter parameter; for example,
      // (int, string) becomes (int, string, TelsalinInterpreter).
      o_0 = DefineSingleConstructor(Args,Fn,ArgTypes,  0 /* no interpreter */);
      o_1 = DefineSingleConstructor(Args,Fn,argTa,     1 /* and interpreter */);

      IL  = o_0.GetILGenerator();
      // o_0 loads this and each of its arguments, adds null, and calls o_1 with Call so that the
      // same object is initialized.
      IL.Emit(OpCodes.Ldarg,0);
      for(i = 0 ; i<ArgCount; i++)
      {
        IL.Emit(OpCodes.Ldarg,i+1);
      }
      // Passing null selects the static ToTelsalin field when the body stores the new link.
      IL.Emit(OpCodes.Ldnull);//no interpreter is passed
      IL.Emit(OpCodes.Call,o_1);
      IL.Emit(OpCodes.Ret);

      IL1      = o_1.GetILGenerator();

      // Argument 0 is this, so the interpreter sits at ArgCount + 1; with two declared arguments
      // it is Ldarg 3.
      EmitConstructorBody(IL1,ArgCount + 1/*position of interpreter*/);
    }
    else
    {
      // Without the interpreter overload a single constructor is defined, and its parameter count
      // comes from ArgTypes instead of from the count stored in Args.
      _c  = this._TypeBuilder
                 .DefineConstructor(System.Reflection.MethodAttributes.Public
                                        ,System.Reflection.CallingConventions.Standard
                                        ,ArgTypes);

      AddConstructorAttributes(_c,Fn);

      IL1     = _c.GetILGenerator();
      Pocket           *names;
      // Args is walked for ArgCount slots without a null check, so it must hold at least that many
      // names.
      for(i = 0, names=(Pocket*)((byte*)Args + 20);i<ArgCount;i++,   names=(Pocket*)((byte*)names + 8))
      {
        ParameterBuilder       pb;
          string               str = Module1.PockToString(   (Pocket*)*(int*)names);
          pb  = _c.DefineParameter(  i+1
                                     ,ParameterAttributes.In
                                     ,str);
          AddParameterAttributes(pb,Fn);
      }
      // An index of -1 tells EmitConstructorBody that there is no interpreter argument.
      EmitConstructorBody(IL1,-1);
    }

    return IL1;
  }

  public unsafe  MethodBuilder DefineTriggeredGetter(LOCALP              *fld,Type FieldType)
  {
      ILGenerator            IL;
      MethodBuilder          fnBuilder;
      Type                   tTD = typeof(ToTelsalin)
                               ,tRT = typeof(System.Type);
      MethodInfo             mi_get_t,mi_todyalog_gtf;

    // The field name comes from the symbol whose pointer sits in the first 4 bytes of fld.
    string                  field_name = Module1.SymToString((Pocket*)*(int*)fld);

    // The getter is public, non-virtual and marked SpecialName, and is named get_ followed by the
    // field name.
    fnBuilder  = _TypeBuilder.DefineMethod(
                               "get_" + field_name
                              ,     MethodAttributes.FamANDAssem
                                  |  MethodAttributes.Family
                                  |  MethodAttributes.HideBySig
                                  |  MethodAttributes.SpecialName
                              ,FieldType,null);

    IL  = fnBuilder.GetILGenerator();

    // Pushes the link, the index, the field name and the field's Type, in the order
    // GetTriggeredField receives them.
    EmitToTelsalinFieldGetter(IL,0);
    EmitIDXGetterCall(IL);
    IL.Emit(OpCodes.Ldstr,field_name);

    mi_get_t        = tRT.GetMethod("GetTypeFromHandle");
    IL.Emit(OpCodes.Ldtoken,FieldType);
    IL.Emit(OpCodes.Call,mi_get_t);

    mi_todyalog_gtf = tTD.GetMethod("GetTriggeredField");
    IL.Emit(OpCodes.Call,mi_todyalog_gtf);

    // For value types the returned reference is converted with Unbox_Any; reference types get no
    // conversion.
    if(FieldType.IsValueType) { IL.Emit(OpCodes.Unbox_Any,FieldType); }
    IL.Emit(OpCodes.Ret);

    return fnBuilder;
  }

  public unsafe MethodBuilder DefineTriggeredSetter(LOCALP       *fld
                                                   ,Type          FieldType)
  {
      ILGenerator            IL;
      MethodBuilder          fnBuilder;
      Type []                ArgTypes;
      Type                   tTD = typeof(ToTelsalin)
                               ,tRT = typeof(System.Type);
      MethodInfo             mi_todyalog_stf;
      MethodInfo             mi_get_t;

    string                  field_name = Module1.SymToString((Pocket*)*(int*)fld);

    ArgTypes    = new Type[1];
    ArgTypes[0] = FieldType;

    // The setter takes one argument of the field type and returns nothing.
    fnBuilder  = _TypeBuilder.DefineMethod(
                               "set_" + field_name
                              ,   MethodAttributes.FamANDAssem
                                 |MethodAttributes.Family
                                 |MethodAttributes.HideBySig
                                 |MethodAttributes.SpecialName
                              ,null ,ArgTypes);

    IL      = fnBuilder.GetILGenerator();

    // Both the link from EmitToTelsalinFieldGetter and the static field are pushed ahead of the
    // index, name, value and Type.
    EmitToTelsalinFieldGetter(IL,0);
    IL.Emit(OpCodes.Ldsfld,this._StaticToTelsalinField);
    EmitIDXGetterCall(IL);
    IL.Emit(OpCodes.Ldstr,field_name);
    // Argument 1 is the new value; value types are boxed so that it is passed as an object
    // reference.
    IL.Emit(OpCodes.Ldarg_1);
    if(FieldType.IsValueType)
    {
      IL.Emit(OpCodes.Box,FieldType);
    }
    mi_get_t        = tRT.GetMethod("GetTypeFromHandle");
    IL.Emit(OpCodes.Ldtoken,FieldType);
    IL.Emit(OpCodes.Call,mi_get_t);
    mi_todyalog_stf = tTD.GetMethod("SetTriggeredField");
    IL.Emit(OpCodes.Call,mi_todyalog_stf);
    IL.Emit(OpCodes.Ret);

    return fnBuilder;
  }

  /// <summary>
  /// Static, so these are shared by every TelsalinNamespace instance in the process.
  /// </summary>
  public static bool TriedWindowsBase = false;
  public static  System.Reflection.Assembly     WindowsBase = null;

}
