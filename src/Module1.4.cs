/*
 * Keeps .NET objects reachable from native code through tagGCHANDLE records, and supports emitting
 * and binding for Telsalin code. DoSaveObject places each record on the process heap, registers it
 * in SavedHandles, and DestroyHandle removes and frees it. A group of thin entry points resolves
 * saved handles back to workspaces, namespaces or assembly caches and passes the native arguments
 * on to them. CreateDelegateType uses Reflection.Emit to build proxy types in the shared delegate
 * assembly, whose Invoke packs its arguments and forwards them to ToTelsalin.Call. The Match*
 * functions score how well a Telsalin pocket fits a target .NET type; a higher score is a closer
 * fit and 0 means no fit.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

using Object = System.Object;
using Array = System.Array;
using Type = System.Type;
using Thread = System.Threading.Thread;
using String = System.String;
using Exception = System.Exception;
using StackTraceUtility = Telsalin.StackTraceUtility;
using UnmanagedCode = System.Security.SuppressUnmanagedCodeSecurityAttribute;
using DllImport = System.Runtime.InteropServices.DllImportAttribute;

using Char = System.Char;
using Int64 = System.Int64;
using Int32 = System.Int32;
using Int16 = System.Int16;
using SByte = System.SByte;
using Byte = System.Byte;
using UInt64 = System.UInt64;
using UInt32 = System.UInt32;
using UInt16 = System.UInt16;
using Single = System.Single;
using Double = System.Double;
using Decimal = System.Decimal;
using Boolean = System.Boolean;

using DN = TelsalinNet.Utils;

internal partial class Module1
{
      /// <summary>
      /// Allocates a bare record from the process heap with the same size and HeapAlloc flags that
      /// DoSaveObject uses, so HeapFree on the process heap can release a record from either
      /// method; no GCHandle is created and the record is not added to SavedHandles.
      /// </summary>
      internal unsafe static tagGCHANDLE *AllocHandle()
      {
        return (tagGCHANDLE*)HeapAlloc(GetProcessHeap(), 8, (UInt32) sizeof(tagGCHANDLE));
      }
      
      
      /// <summary>
      /// Sets bit 4 in the record's flags and then returns its memory to the process heap. It
      /// neither frees the GCHandle stored in id nor removes the pointer from SavedHandles;
      /// DestroyHandle does both.
      /// </summary>
      internal unsafe static void FreeHandle(tagGCHANDLE *handle)
      {
        int flags;
        flags = handle->flags;
        flags |= 4;
        handle->flags = flags;
        HeapFree(GetProcessHeap(), 0, handle);
      }
      
      /// <summary>
      /// Returns null without allocating anything when the object is null. Otherwise it allocates a
      /// GCHandle of the requested kind and a heap record that stores the handle value, the current
      /// AppDomain id and the thunk table address. For reference types the record also stores the
      /// object's hash code at save time; value types get flags 9 and a hash of 0. The record
      /// pointer is then registered in SavedHandles.
      /// </summary>
      internal unsafe static tagGCHANDLE* DoSaveObject(object @object, System.Runtime.InteropServices.GCHandleType type)
      {
        System.Runtime.InteropServices.GCHandle GCHandle;
        System.IntPtr GCHandleTmp;
        tagGCHANDLE *h;
        System.Type type1;
        h=null;
        do
        {
          if (!((null != ((object) @object))))
            break;
          GCHandle= System.Runtime.InteropServices.GCHandle.Alloc(@object, type);
          type1=((object) @object).GetType();
          h= (tagGCHANDLE*)HeapAlloc(GetProcessHeap(), 8, (UInt32) sizeof(tagGCHANDLE));
          unsafe
          {
            // id holds the handle value as an Int32; DestroyHandle and IsAllocated turn it back
            // into a GCHandle through IntPtr.
            GCHandleTmp= (System.IntPtr) GCHandle;
            h->id= (Int32) GCHandleTmp;
            h->ad_id=System.AppDomain.CurrentDomain.Id;
            h->thunks= (Int32) ((System.IntPtr)AppDomainThunks.Thunks);
            h->hashValue=0;
            if (((System.Type)type1).IsValueType)
              h->flags=9;
            else
              h->hashValue=((object)@object).GetHashCode();
            // SavedHandles is shared by every caller, so adding and removing pointers both take
            // its lock.
            lock (SavedHandles) SavedHandles.Add((IntPtr)h);
          }
        }
        while (false);
        return h;
      }
      
      
      /// <summary>
      /// Only bit 2 of flags is tested: it selects a weak GCHandle and then sets the record's flags
      /// to exactly 2, which replaces the 9 a value type would have received. For example, flags 3
      /// gives 3 &amp; 2 = 2, so the handle is weak; flags 1 gives 0, so the handle is normal.
      /// </summary>
      internal unsafe static tagGCHANDLE* SaveObject (object @object, uint flags)
      {
        tagGCHANDLE *objptr;
        do
        {
          if (0 != (flags & 2))
          {
            objptr= DoSaveObject(@object, System.Runtime.InteropServices.GCHandleType.Weak);
            if (null != objptr)
              objptr->flags=2;
          }
          else
            objptr= DoSaveObject(@object, System.Runtime.InteropServices.GCHandleType.Normal);
        } while (false);
        return  objptr;
      }
      
      /// <summary>
      /// Behaves like SaveObject(object, 2): a weak GCHandle whose record flags are set to 2, or
      /// null for a null object.
      /// </summary>
      internal unsafe static tagGCHANDLE* SaveObjectWeak(object @object)
      {
        tagGCHANDLE *tmp;
        tmp= DoSaveObject(@object, System.Runtime.InteropServices.GCHandleType.Weak);
        if (null != tmp)
          tmp->flags=2;
        return  tmp;
      }
      
      
      /// <summary>
      /// Uses a normal (strong) GCHandle, so the object stays reachable until DestroyHandle frees
      /// the handle.
      /// </summary>
      internal unsafe static tagGCHANDLE* SaveObject(object @object)
      {
        return DoSaveObject(@object, System.Runtime.InteropServices.GCHandleType.Normal) ;
      }
      
      
      /// <summary>
      /// Returns 1 on success. It returns -1 when IsLiveHandle rejects the pointer or when any step
      /// throws. The GCHandle is freed first, then the record is marked and unregistered, and the
      /// heap memory is released last, because the record's id is read before the free and its
      /// pointer value is the key in SavedHandles. If GCHandle.Free throws, the record stays
      /// allocated and registered.
      /// </summary>
      internal unsafe static Int32 DestroyHandle(tagGCHANDLE *handle)
      {
        int TryResult;
        TryResult= -1;
        System.Runtime.InteropServices.GCHandle GCHandle;
        if (IsLiveHandle(handle))
          try
          {
            unsafe
            {System.IntPtr idTmp= (System.IntPtr) handle->id;
              GCHandle= (System.Runtime.InteropServices.GCHandle) idTmp;
            }
            GCHandle.Free();
            unsafe
            {
              handle->flags |= 4;
              lock (SavedHandles) SavedHandles.Remove((IntPtr)handle);
              HeapFree(GetProcessHeap(), 0, handle);
              TryResult=1;
            }
          }
          catch (System.Exception)
          {}
        
        return TryResult;
      }
      
      /// <summary>
      /// The target is read before the handle is destroyed, because it can no longer be reached
      /// through the record afterwards. The result of DestroyHandle is ignored, so the object is
      /// returned even when the destroy step fails.
      /// </summary>
      internal unsafe static object DeleteSavedObject(tagGCHANDLE *@handle)
      {
        object @object;
        @object= GetSavedObject(@handle);
        DestroyHandle(@handle);
        return @object;
      }
      
      /// <summary>
      /// Returns 1 when the GCHandle is allocated and its target is non-null, so a weak handle
      /// whose object has been collected gives 0. A record that fails IsLiveHandle also gives 0,
      /// and an exception gives 0xFFFFFFFF.
      /// </summary>
      internal unsafe static UInt32 IsAllocated(tagGCHANDLE *i)
      {
        UInt32 b;
        b=0;
        if (IsLiveHandle(i))
          try
          {
            UInt32 allocated;
            System.Runtime.InteropServices.GCHandle tmp;
            unsafe
            {System.IntPtr idTmp= (System.IntPtr) i->id;
              tmp= (System.Runtime.InteropServices.GCHandle) idTmp;
            }
            if (tmp.IsAllocated && (null != tmp.Target))
            {
              allocated=1;
            }
            else
            {
              allocated=0;
            }
            b=allocated;
          }
          catch (Exception)
          {
            b=unchecked(( UInt32 )( -1 ));
          }
        return b;
      }
      
      
      /// <summary>
      /// Returns 1 only when both targets are non-null and are the same object. Two different
      /// records that hold the same object therefore give 1. Null targets, different objects and
      /// exceptions all give 0.
      /// </summary>
      internal unsafe static Int32 _SameReference(tagGCHANDLE *id1, tagGCHANDLE *id2)
      {
        object Target1;
        object Target2;
        int TryResult;
        TryResult=0;
        try
        {
          Target1= GetSavedObject(id1);
          Target2= GetSavedObject(id2);
          if ((null!=Target1) && (null!=Target2))
          {
            if (object.ReferenceEquals(Target1, Target2))
              TryResult=1;
            else
              TryResult=0;
          }
          else
          {
            TryResult=0;
          }
        }
        catch (Exception)
        {}
        return TryResult;
      }
      
      
      internal unsafe static void AVtoW3(sTelsalinInterfaces *sdyalog, Char *cp, UInt32 len)
      {
      }
      
      
      internal unsafe static void W3toAV(sTelsalinInterfaces *sdyalog, Char *cp, UInt32 len)
      {
      }
      
      
      /// <summary>
      /// Creates a new MetadataReader for each call and returns the count from its ReadAssembly.
      /// </summary>
      internal unsafe static Int32 ReadAssembly(sTelsalinInterfaces *sdyalog, Assembly Ass)
      {
        return (new MetadataReader(sdyalog)).ReadAssembly(Ass) ;
      }
      
      
      /// <summary>
      /// Reads the whole assembly that contains t, not only t itself. The result is 0 when the
      /// module or its assembly is null.
      /// </summary>
      internal unsafe static Int32 ReadMetadata(sTelsalinInterfaces *sdyalog, Type t)
      {
        Int32 MetadataReaderResult;
        MetadataReaderResult=0;
        if (null!=t.Module)
        {
          Assembly Ass;
          Ass = t.Module.Assembly;
          if (null != Ass)
            MetadataReaderResult= new MetadataReader(sdyalog).ReadAssembly(Ass);
        }
        return MetadataReaderResult;
      }
      
      /// <summary>
      /// Sums the counts from every assembly currently loaded in this AppDomain, using a fresh
      /// reader for each one; with no assemblies the result is 0.
      /// </summary>
      internal unsafe static Int32 _ListAllMetaData(sTelsalinInterfaces *sdyalog)
      {
        var Assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
        Int32 EntryCount=0;
        {
          Int32 AssemblyNumber = 0;
          while (AssemblyNumber < Assemblies.Length)
              EntryCount += new MetadataReader(sdyalog).ReadAssembly(Assemblies[AssemblyNumber++]);
        }
        return EntryCount;
      }
      
      /// <summary>
      /// Type.GetType is called with throwOnError false, so an unresolvable name gives null and a
      /// result of 0. Types outside mscorlib and the calling assembly need an assembly-qualified
      /// name to resolve.
      /// </summary>
      internal unsafe static Int32 _InstallMetaDataForType(sTelsalinInterfaces *sdyalog, String type)
      {
        Int32 res;
        res=0;
        Type t = System.Type.GetType(type, false);
        if (null != t)
          res= ReadMetadata(sdyalog,t);
        return res;
      }
      
      internal static Assembly CastAssembly(AssemblyBuilder ab)
      {
  return  ab;

      }
      
      /// <summary>
      /// Returns the text after the last '.', for example "A.B.C" gives "C". A name with no dot is
      /// returned whole, and "A." gives an empty string.
      /// </summary>
      internal static string LastName(string FullName)
      {
        var nametab = FullName.Split('.');
        return nametab[nametab.Length-1];
      }
      
      internal unsafe static void* AllocAndInitSTelsalinForDLL(HINSTANCE__ *hDll)
      {
        return AllocAndInitSTelsalinForDLL(hDll, null);
      }

      /// <summary>
      /// Interlocked.Read keeps the 64-bit read atomic even in a 32-bit process, where another
      /// thread may be updating the counter.
      /// </summary>
      internal static Int64 ToTelsalinCreateCount()
      {
          return Interlocked.Read (ref ToTelsalin.CreateCount) ;
      }

      internal static Int64 ToTelsalinDisposeCount()
      {
          return Interlocked.Read (ref ToTelsalin.DisposeCount) ;
      }
      
      
      internal unsafe static sTelsalinInterfaces* ToTelsalin_InterfacesFromObject(object obj)
      {
        return ToTelsalin.InterfacesFromObject(obj) ;
      }
      
      /// <summary>
      /// With no saved handle, builds a new cache that holds only mscorlib. Otherwise it reuses the
      /// cache stored behind hac and filters its dynamic assemblies against assemblyBuilder and
      /// keep_dynamic. Any exception from filtering is discarded and the cache is returned anyway.
      /// </summary>
      internal unsafe static AssemblyCache GetAssemblyCache(tagGCHANDLE *hac, AssemblyBuilder assemblyBuilder, UInt32 keep_dynamic)
      {
        AssemblyCache register;
        if (null == hac)
        {
          Assembly[] tmp;
          {
            tmp= new Assembly[1];
            tmp [0] = Assembly.Load("mscorlib.dll");
          }
          register= new AssemblyCache(tmp);
        }
        else
        {
          register= (AssemblyCache) GetSavedObject(hac);
          try
          {
            register.FilterDynamicAssemblies(assemblyBuilder, keep_dynamic);
          }
          catch (Exception)
          {}
        }
        return register;
      }
      
      /// <summary>
      /// The new workspace is kept behind a strong handle. If construction throws, the exception is
      /// shown through _DisplayException and null is returned.
      /// </summary>
      internal unsafe static tagGCHANDLE *_NewWorkspace(sTelsalinInterfaces *sdyalog, tagDYALOGWORKSPACEINFO *info, Int32 ptrs)
      {
        tagGCHANDLE *GCHandleResult;
        GCHandleResult= null;
        try
        {
          GCHandleResult= SaveObject(new TelsalinWorkspace(sdyalog, info, ptrs));
        }
        catch (Exception x)
        {
          _DisplayException(sdyalog, x, 0);
        }
        return GCHandleResult;
      }

      /// <summary>
      /// The handles must hold a TelsalinNamespace and a TelsalinWorkspace; any other target makes the
      /// as-cast null and the call throws. The result is always 1.
      /// </summary>
      internal unsafe static Int32 _EmitFunction(tagGCHANDLE *ws, tagGCHANDLE *ns, LOCALP *fn)
      {
        TelsalinNamespace nsObj;
        TelsalinWorkspace wsObj;
        nsObj = GetSavedObject(ns) as TelsalinNamespace;
        wsObj = GetSavedObject (ws) as TelsalinWorkspace;
        nsObj.EmitFunctionOverloads(wsObj._NamespaceDictionary, fn);
        return 1;
      }

      /// <summary>
      /// Follows the same pattern as _EmitFunction: ns must hold a TelsalinNamespace and ws a
      /// TelsalinWorkspace, flags pass through unchanged, and the result is always 1.
      /// </summary>
      internal unsafe static Int32 _EmitField(tagGCHANDLE *ws, tagGCHANDLE *ns, LOCALP *fld, UInt32 flags)
      {
        TelsalinNamespace nsObj;
        TelsalinWorkspace wsObj;
        nsObj = GetSavedObject(ns) as TelsalinNamespace;
        wsObj = GetSavedObject (ws) as TelsalinWorkspace;
        nsObj.EmitField(wsObj._NamespaceDictionary, fld, flags);
        return 1;
      }

      /// <summary>
      /// Follows the same pattern as _EmitFunction, forwarding the event definition to the
      /// namespace together with the workspace's namespace dictionary; the result is always 1.
      /// </summary>
      internal unsafe static Int32 _EmitEvent(tagGCHANDLE *ws, tagGCHANDLE *ns, LOCALP *event_)
      {
        TelsalinNamespace nsObj;
        TelsalinWorkspace wsObj;
        nsObj = GetSavedObject(ns) as TelsalinNamespace;
        wsObj = GetSavedObject (ws) as TelsalinWorkspace;
        nsObj.EmitEvent(wsObj._NamespaceDictionary, event_);
        return 1;
      }

      /// <summary>
      /// When hNS is non-null, the new namespace is added under that namespace; otherwise it is
      /// added directly to the workspace in hWS. In both cases the result is wrapped in a new
      /// strong handle, which stays allocated until DestroyHandle.
      /// </summary>
      internal unsafe static tagGCHANDLE *_NewNamespace(tagGCHANDLE *hWS, tagGCHANDLE *hNS, LOCALP *Class, Int32 id, Char *name, Char *@base, Char *ints,
                                         Char *@file, tagGCHANDLE *hac, UInt32 flags)
      {
        return (null != hNS)
               ? SaveObject((GetSavedObject(hNS) as TelsalinNamespace).AddNamespace(Class, id, name, @base, ints, @file, hac, flags))
               : SaveObject((GetSavedObject(hWS) as TelsalinWorkspace).AddNamespace(Class, id, name, @base, ints, @file, hac, flags));
      }

      /// <summary>
      /// The handle must hold a TelsalinWorkspace, and the handle returned is the one
      /// FinalizeWorkspace produces.
      /// </summary>
      internal unsafe static tagGCHANDLE *_FinalizeWorkspace(tagGCHANDLE *hEmit, Char *name, Char *resource, Char *wsid)
      {
        return (GetSavedObject(hEmit) as TelsalinWorkspace).FinalizeWorkspace(name, resource, wsid);
      }

      /// <summary>
      /// Returns the namespace's TypeBuilder typed as Type; the handle must hold a
      /// TelsalinNamespace.
      /// </summary>
      internal unsafe static Type _GetTypeBuilder (tagGCHANDLE *hEmit)
      {
        return (GetSavedObject(hEmit) as TelsalinNamespace)._TypeBuilder;
      }

      internal unsafe static Int32 _FinalizeNamespace(tagGCHANDLE *hEmit, LOCALP *Class)
      {
        return (GetSavedObject(hEmit) as TelsalinNamespace).FinalizeNamespace(Class);
      }

      internal static AssemblyBuilder GetDelegateAssembly()
      {
        return TelsalinDelegateAssembly.GetAssembly();
      }

      /// <summary>
      /// Matches on the simple Name only, ignoring namespace, using a case-sensitive
      /// string.Compare. "Foo" therefore matches both N1.Foo and N2.Foo, and whichever comes first
      /// in module order is returned. The result is null when nothing matches, and an exception
      /// from GetTypes propagates to the caller.
      /// </summary>
      internal static Type FindType(Assembly assembly, String Name)
      {
        Int32 i;
        {
          // Each module's own list: under Mono an assembly's list misses the types of its later modules.
          Type[] typelist = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.SelectMany(assembly.GetModules(), m => m.GetTypes()));
          for (i=0;i<typelist.Length;i++)
            if (0 == string.Compare(typelist[i].Name, Name))
              return typelist[i];
        }
        return null;
      }

      /// <summary>
      /// Defines a public seven-parameter constructor on the proxy type. The ToTelsalin constructor
      /// is looked up by its exact five-parameter signature, so that signature must keep matching
      /// the array below.
      /// </summary>
      internal static void DefineDelegateConstructor(TypeBuilder tBuilder, FieldBuilder[] fields)
      {
        ILGenerator il0;
        ConstructorInfo ToTelsalinCon;
        {
          Type[] Params_ = { typeof(System.IntPtr), typeof(System.IntPtr), typeof(Int32), typeof(Int32), typeof(String), typeof(object), typeof(object) };
          il0 = TypeBuilder_DefineConstructor(tBuilder, Params_).GetILGenerator();
          // The ToTelsalin constructor receives ctor args 1, 2 and 3, the constant 0 and arg 7. Arg
          // 4 goes to $inst, arg 5 to $FnName, arg 6 to $owner and arg 7 to $weaks. $cls
          // (fields[3]) is never assigned, so it stays 0.
          Type[] ToTelsalinParams = { typeof(System.IntPtr), typeof(System.IntPtr), typeof(Int32), typeof(Int32), typeof(object) };
          ToTelsalinCon = typeof(ToTelsalin).GetConstructor(ToTelsalinParams);
        }

        // The first Ldarg_0 stays beneath the new ToTelsalin object, so that Stfld can store the
        // object into fields[0] of the instance being built.
        il0.Emit(OpCodes.Ldarg_0);
        il0.Emit(OpCodes.Ldarg_1);
        il0.Emit(OpCodes.Ldarg_2);
        il0.Emit(OpCodes.Ldarg_3);
        il0.Emit(OpCodes.Ldc_I4, 0);
        il0.Emit(OpCodes.Ldarg, 7);
        il0.Emit(OpCodes.Newobj, ToTelsalinCon);
        il0.Emit(OpCodes.Stfld, fields[0]);

        // Each remaining field store follows the same pattern: load this, load one constructor
        // argument, then Stfld.
        il0.Emit(OpCodes.Ldarg_0);
        il0.Emit(OpCodes.Ldarg, 4);
        il0.Emit(OpCodes.Stfld, fields[1]);

        il0.Emit(OpCodes.Ldarg_0);
        il0.Emit(OpCodes.Ldarg, 5);
        il0.Emit(OpCodes.Stfld, fields[2]);

        il0.Emit(OpCodes.Ldarg_0);
        il0.Emit(OpCodes.Ldarg, 6);
        il0.Emit(OpCodes.Stfld, fields[4]);

        il0.Emit(OpCodes.Ldarg_0);
        il0.Emit(OpCodes.Ldarg, 7);
        il0.Emit(OpCodes.Stfld, fields[5]);

        il0.Emit(OpCodes.Ret);
      }

      /// <summary>
      /// Returns the type already in the delegate assembly when one with this name exists.
      /// Otherwise it defines a new public type in its own dynamic module called name + "_Module",
      /// adds six private fields, the constructor and an Invoke method with the signature of
      /// method, and bakes the type. The result is null when the delegate assembly is unavailable.
      /// Passing null as the parent makes the new type derive from System.Object.
      /// </summary>
      internal static Type CreateDelegateType(String name, String fn, MethodInfo method)
      {
        Int32 j;
        ILGenerator proxyIL;
        FieldBuilder[] fields = new FieldBuilder[6];
        Type resultType = null;
        AssemblyBuilder assembly = TelsalinDelegateAssembly.GetAssembly();
        if (null != assembly)
        {
          // A later call with the same name returns the first type even if method has a different
          // signature.
          resultType =FindType(assembly, name);
          if (resultType == null)
          {
            TypeBuilder tBuilder = assembly.DefineDynamicModule(name + "_Module").DefineType(name, TypeAttributes.Public, null);
            {
              fields[0] = tBuilder.DefineField("$ToTelsalin", typeof(ToTelsalin), FieldAttributes.Private);
              fields[1] = tBuilder.DefineField("$inst", typeof(Int32), FieldAttributes.Private);
              fields[2] = tBuilder.DefineField("$FnName", typeof(String), FieldAttributes.Private);
              fields[3] = tBuilder.DefineField("$cls", typeof(Int32), FieldAttributes.Private);
              fields[4] = tBuilder.DefineField("$owner", typeof(object), FieldAttributes.Private);
              fields[5] = tBuilder.DefineField("$weaks", typeof(object), FieldAttributes.Private);
              DefineDelegateConstructor(tBuilder, fields);
            }
            // implement method Invoke
            ParameterInfo[] pars = method.GetParameters();
            int nargs = pars.Length;
            Type[] tp = new Type[nargs];
            for (int i = 0; i < nargs; i++)
              tp[i] = pars[i].ParameterType;

            // TypeBuilder_DefineMethod makes Invoke protected and non-virtual. DefineParameter
            // counts from 1, because position 0 is the return value.
            MethodBuilder proxyMethod = TypeBuilder_DefineMethod(tBuilder, "Invoke", method.ReturnType, tp);
            proxyIL = proxyMethod.GetILGenerator();
            for (j = 0; j < pars.Length; j++)
              proxyMethod.DefineParameter(j + 1, pars[j].Attributes, pars[j].Name);

            // The stack for ToTelsalin.Call is built in this order: the $ToTelsalin instance, $FnName,
            // null, $inst, the argument count, the arguments, the return Type or null, and 0.
            // Reordering these pushes changes which Call parameter receives each value.
            proxyIL.Emit(OpCodes.Ldarg_0);

            // load data field
            proxyIL.Emit(OpCodes.Ldfld, fields[0]);
            proxyIL.Emit(OpCodes.Ldarg_0);
            proxyIL.Emit(OpCodes.Ldfld, fields[2]);
            // load args
            proxyIL.Emit(OpCodes.Ldnull);
            proxyIL.Emit(OpCodes.Ldarg_0);
            proxyIL.Emit(OpCodes.Ldfld, fields[1]);

            proxyIL.Emit(OpCodes.Ldc_I4, tp.Length);
            int l = tp.Length;
            // The arguments are packed by count. No arguments pushes null, and a single argument
            // is pushed as itself, boxed if it is a value type, not wrapped in an array. Two or
            // more arguments go into an object[]; for example (int, string) becomes object[2] {
            // boxed arg 1, arg 2 }.
            switch (l)
            {
            case 0:
            {
              proxyIL.Emit(OpCodes.Ldnull);
            }
              break;
            case 1:
            {
              // load the argument
              if (tp[0].IsValueType)
                proxyIL.Emit(OpCodes.Ldarg, 1);
              else
                proxyIL.Emit(OpCodes.Ldarg_1);

              if (tp[0].IsValueType)
                proxyIL.Emit(OpCodes.Box, tp[0]);
            }
              break;
            default:
            {
              proxyIL.Emit(OpCodes.Ldc_I4, l);
              Type objectType = typeof(object);
              proxyIL.Emit(OpCodes.Newarr, objectType);
              for (j = 0; j < tp.Length; j++)
              {
                // Dup keeps a reference to the array on the stack after Stelem_Ref consumes one
                // copy. The argument index is j + 1 because argument 0 is this.
                proxyIL.Emit(OpCodes.Dup);
                proxyIL.Emit(OpCodes.Ldc_I4, j);
                if (tp[j].IsValueType)
                {
                  proxyIL.Emit(OpCodes.Ldarg, j + 1);
                  proxyIL.Emit(OpCodes.Box, tp[j]);
                }
                else
                {
                  proxyIL.Emit(OpCodes.Ldarg, j + 1);
                }
                proxyIL.Emit(OpCodes.Stelem_Ref);
              }
            }
              break;
            }

            // A non-void return type is passed to Call as a Type object, built with Ldtoken and
            // GetTypeFromHandle; a void return type is passed as null.
            if (!DN.IsVoid(method.ReturnType))
            {
              MethodInfo GetTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");
              proxyIL.Emit(OpCodes.Ldtoken, method.ReturnType);
              proxyIL.Emit(OpCodes.Call, GetTypeFromHandle);
            }
            else
              proxyIL.Emit(OpCodes.Ldnull);
            proxyIL.Emit(OpCodes.Ldc_I4, 0);
            proxyIL.Emit(OpCodes.Callvirt, typeof(ToTelsalin).GetMethod("Call"));
            // The object returned by Call is unboxed for value-type results and left as object for
            // reference-type results. For void it is popped so that the stack is empty at Ret.
            if (((Type)null != method.ReturnType) && !method.ReturnType.Equals(typeof(void)))
            {
              if (method.ReturnType.IsValueType)
                proxyIL.Emit(OpCodes.Unbox_Any, method.ReturnType);
            }
            else
              proxyIL.Emit(OpCodes.Pop);

            proxyIL.Emit(OpCodes.Ret);

            // CreateType bakes the type, after which FindType can find it on later calls with the
            // same name.
            resultType = tBuilder.CreateType();
          }
        }
        return resultType;
      }

      /// <summary>
      /// Passes 0 as the fourth argument of the four-argument overload.
      /// </summary>
      internal unsafe static Delegate CreateDelegate(sTelsalinInterfaces *sdyalog, Type t, LOCALP *p)
      {
        return CreateDelegate(sdyalog, t, p, 0);
      }

      internal unsafe static void _EmitClearAppDomain()
      {}

      /// <summary>
      /// The TelsalinNamespace is created only to read the function definitions held in Fn. The
      /// method counts the definitions for which the saved base type has an instance method, public
      /// or not, with the same name and exact argument types that is also virtual and returns the
      /// same type as the definition.
      /// </summary>
      internal unsafe static UInt32 _FindOverrideTargets(sTelsalinInterfaces *sdyalog, tagGCHANDLE *type, tagGCHANDLE *hac, LOCALP *Fn)
      {
        Int32 i;
        TelsalinNamespace ns;
        ns= new TelsalinNamespace(sdyalog, hac);
        FunctionDefinition[] Fns;
        FunctionDefinition fn;
        Type base_cls;
        Type c;
        MethodInfo m;
        UInt32 cnt;
        cnt=0;
        base_cls = GetSavedType(null, type);
        Fns = ns.GetFunctionDefinitions(Fn);
        for (i=0;i<Fns.Length;i++)
        {
          fn = Fns[i];
          m = base_cls.GetMethod(
          fn.Name,
          (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
          null,
          CallingConventions.Any,
          fn.ArgTypes,
          null
          );
          if (null != m)
          {
            c = m.ReturnType;
            if ((c == null) == (null == Fns[i].ReturnType))
              if ((m.Attributes & MethodAttributes.Virtual) != 0)
                if (c != null)
                  if (c.Equals(Fns[i].ReturnType))
                    cnt++;
          }
        }
        return cnt;
      }
      
      
      /// <summary>
      /// OR-ing FamANDAssem (2) with Family (4) gives 6, which is FamORAssem, so the method is
      /// protected internal and virtual.
      /// </summary>
      internal static MethodBuilder TypeBuilder_DefineVirtualMethod(TypeBuilder _TypeBuilder, String name, Type Result, Type[] ArgTypes)
      {
        return _TypeBuilder.DefineMethod(
        name,
        (MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig),
        Result,
        ArgTypes
        );
      }
      /// <summary>
      /// Protected and non-virtual; CreateDelegateType uses this method to define Invoke.
      /// </summary>
      internal static MethodBuilder TypeBuilder_DefineMethod(TypeBuilder _TypeBuilder, String name, Type Result, Type[] ArgTypes)
      {
        return _TypeBuilder.DefineMethod(
        name,
        (
        MethodAttributes.Family | MethodAttributes.HideBySig),
        Result,
        ArgTypes
        );
      }
      /// <summary>
      /// Protected and virtual.
      /// </summary>
      internal static MethodBuilder TypeBuilder_DefineFamilyMethod(TypeBuilder _TypeBuilder, String name, Type Result, Type[] ArgTypes)
      {
        return _TypeBuilder.DefineMethod(
        name,
        (MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig),
        Result,
        ArgTypes
        );
      }
      /// <summary>
      /// Private and virtual.
      /// </summary>
      internal static MethodBuilder TypeBuilder_DefinePrivateMethod(TypeBuilder _TypeBuilder, String name, Type Result, Type[] ArgTypes)
      {
        return _TypeBuilder.DefineMethod(
        name,
        (MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.HideBySig),
        Result,
        ArgTypes
        );
      }
      /// <summary>
      /// Only Static is set, and with no access bits the access level is PrivateScope (0).
      /// </summary>
      internal static MethodBuilder TypeBuilder_DefineStaticMethod(TypeBuilder _TypeBuilder, String name, Type Result, Type[] ArgTypes)
      {
        return _TypeBuilder.DefineMethod(
        name,
        MethodAttributes.Static,
        Result,
        ArgTypes
        );
      }

      /// <summary>
      /// A public instance constructor using the standard calling convention.
      /// </summary>
      internal static ConstructorBuilder TypeBuilder_DefineConstructor(TypeBuilder _TypeBuilder, Type[] ArgTypes)
      {
        return _TypeBuilder.DefineConstructor(
        (MethodAttributes.Public),
        CallingConventions.Standard,
        ArgTypes
        );
      }

      /// <summary>
      /// The score is simply the value IsDelegate returns for t; the pocket and the type code are
      /// not used.
      /// </summary>
      internal unsafe static Int32 MatchDelegate(Pocket *P, Type t, TypeCode tcode)
      {
        return IsDelegate(t);
      }

      /// <summary>
      /// Boolean scores 200, enums 75, and the listed numeric codes 50. Every other code scores 0,
      /// for example Int64, UInt64, String or Object.
      /// </summary>
      internal unsafe static Int32 MatchBoolean(Pocket *p, Type t, TypeCode tcode)
      {
        if (tcode == TypeCode.Boolean) // no sense in downgrade a boolean to a numeral
          return 200;
        
        if (t.IsEnum)
          return 75;
        
        switch (tcode)
        {
        case TypeCode.Int16:
        case TypeCode.Byte:
        case TypeCode.SByte:
        case TypeCode.UInt16:
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Single:
        case TypeCode.Double:
        case TypeCode.Decimal:
        {
          return 50;
        }
        default:
        {
          break;
        }
        }//switch

        return 0;
      }


/*
 *
 *Note: do not confuse System.TypeCode (DotNet) with Tag.TypeCode (Nested simple arrays)
 */




      internal unsafe static Int32 MatchChar(Pocket *p, Type t, TypeCode tcode)
      {
        // An array target scores 200 only when tcode is Char. For other targets, a flat pocket
        // scores 200 only to Char, and a mixed pocket scores 200 to Char and 150 to String. Any
        // other coding or code scores 0.
        var res = 0;
        if (t.IsArray)
        {
          res = (tcode == TypeCode.Char) ? 200 : 0;
        }
        else
        {
          var coding = Tag.TypeCode_(p);
          switch (coding)
          {
          case Tag.TypeCode.flat:
          {
            res = (tcode == TypeCode.Char) ? 200 : 0;
            break;
          }
          case Tag.TypeCode.mixed:
          {
            if (tcode == TypeCode.String)
              res = 150;
            else if (tcode == TypeCode.Char)
              res = 200;
            break;
          }
          }
        }
        return res;
      }

      /// <summary>
      /// SByte scores 200 and Byte 150, then enums 75. The wider integer codes score 100 and the
      /// floating, Boolean and Decimal codes score 50. Exactly System.Object scores 100, and
      /// anything else, for example Int64, scores 0.
      /// </summary>
      internal unsafe static Int32 MatchInt8(Pocket *p, Type t, TypeCode tcode)
      {
        if (tcode == TypeCode.SByte)
          return 200;
        if (tcode == TypeCode.Byte)
          return 150;
        if (t.IsEnum)
          return 75;
        switch (tcode)
        {
        case TypeCode.Single:
        case TypeCode.Double:
        case TypeCode.Boolean:
        case TypeCode.Decimal:
        {
          return 50;
        }
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.Int32:
        case TypeCode.UInt32:
        {
          return 100;
        }
        default:
        {
          if (!t.Equals(typeof(Object)))
            break;
          return 100;
        }
        }//switch
        return 0;
      }


      /// <summary>
      /// Returns 1 when every 16-bit element is in the range 0 to 255, which includes an empty
      /// pocket. For example, [3, 300] gives 0 because 300 is out of range.
      /// </summary>
      internal unsafe static Int32 _IsBytes(Pocket *p)
      {
        var Count = Bound(p);
        Int16 *dp = Data16(p);

        while (Count-- > 0)
        {
          Int16 d = *dp;
          if ((d < 0) || (d > 255))
            return 0;
          dp++;
        }
        return 1;
      }

      /// <summary>
      /// Byte scores 150 only when every value fits a byte, so [10, -1] scores 0 to Byte. Otherwise
      /// Int16 scores 200, enums 75, UInt16, Int32, UInt32 and exactly System.Object 100, and the
      /// floating, Boolean and Decimal codes 50. SByte and Int64 score 0.
      /// </summary>
      internal unsafe static Int32 MatchInt16(Pocket *p, Type t, TypeCode tcode)
      {
        if (tcode == TypeCode.Int16)
          return 200;
        if (t.IsEnum)
          return 75;
        switch (tcode)
        {
        case TypeCode.Single:
        case TypeCode.Double:
        case TypeCode.Boolean:
        case TypeCode.Decimal:
        {
          return 50;
        }
        default:
        {
          if (tcode == TypeCode.Byte)
            return _IsBytes(p) == 0 ? 0 : 150;
          break;
        }
        }//switch
        switch (tcode)
        {
        case TypeCode.UInt16:
        case TypeCode.Int32:
        case TypeCode.UInt32:
        {
          return 100;
        }
        default:
        {
          if (!t.Equals(typeof(Object)))
          {
            break;
          }
          return 100;
        }
        }//switch
        return 0;
      }


      /// <summary>
      /// The enum test runs first, so an enum target scores 75 before its type code is looked at.
      /// Otherwise Int32 scores 200, UInt32 and exactly System.Object 100, and the floating,
      /// Boolean and Decimal codes 50. Narrower integer codes score 0.
      /// </summary>
      internal unsafe static Int32 MatchInt32(Pocket *p, Type t, TypeCode tcode)
      {
        if (t.IsEnum)
        {
          return 75;
        }
        if (tcode == TypeCode.Int32)
        {
          return 200;
        }
        switch (tcode)
        {
        case TypeCode.Single:
        case TypeCode.Double:
        case TypeCode.Boolean:
        case TypeCode.Decimal:
        {
          return 50;
        }
        case TypeCode.UInt32:
        {
          return 100;
        }
        default:
        {
          if (!t.Equals(typeof(Object)))
          {
            break;
          }
          return 100;
        }
        }//switch
        return 0;
      }

      /// <summary>
      /// Double scores 210, Decimal 185 and Single 60. Every other code, including Object, scores
      /// 0.
      /// </summary>
      internal unsafe static Int32 MatchDouble(Pocket *p, Type t, TypeCode tcode)
      {
        if (tcode == TypeCode.Double)
        {
          return 210;
        }
        //Decoding Decimal to Double is allowed
        if (tcode == TypeCode.Decimal)
        {
          return 185;
        }
        return (tcode == TypeCode.Single) ? 60 : 0;
      }


      /// <summary>
      /// Decimal and Telsalin.Dec128 score 210, Double and Single 60, and everything else 0.
      /// </summary>
      internal unsafe static Int32 MatchDecimal(Pocket *p, Type t, TypeCode tcode)
      {
        if (tcode == TypeCode.Decimal)
        {
          return 210;
        }
        if (tcode == TypeCode.Double)
        {
          return 60;
        }
        if (tcode == TypeCode.Single)
        {
          return 60;
        }
        return t == typeof(Telsalin.Dec128) ? 210 : 0;
      }

      /// <summary>
      /// A pocket holding a CLR object is passed straight to CallCanCoerce. Any other pocket only
      /// matches array targets: each element must pass CallCanCoerce against the element type, and
      /// the first failure returns 0, while full success returns 1. An empty pocket still has
      /// element 0 checked, because a count of 0 is raised to 1.
      /// </summary>
      internal unsafe static Int32 MatchNested(sTelsalinInterfaces *sdyalog, Pocket *p, Type t, TypeCode tcode)
      {
        Int32 maybe_objp;
        Pocket *sub;
        Int32 count;
        maybe_objp=0;
        if (Tag.TypeCode_(p) == Tag.TypeCode.clr_obj)
          maybe_objp= CallCanCoerce(sdyalog, Data(p), t, tcode);
        else
        {
          if (!t.IsArray)
            return maybe_objp;
          
          {
            Type type;
            TypeCode typecode;
           type= t.GetElementType();
            {TypeCode TypeCodeResult;
              TypeCodeResult= System.Type.GetTypeCode(type);
              typecode=TypeCodeResult;
            }
            count= (Int32) Bound(p);
            Int32 countOrOne;
            if (0 != count)
              countOrOne=count;
            else
              countOrOne=1;
            count=countOrOne;
            {
              Int32 index;
              for (index=0;index<count;index++)
              {
                unsafe
                {
                  sub= PocketAt(ArrayIndex(p, index));
                  if (CallCanCoerce(sdyalog, sub, type, typecode)==0)
                    return 0;
                }
              }
            }
          }
          maybe_objp=1;
        }
        return maybe_objp;
      }

      /// <summary>
      /// The checks run in order. A ByRef wrapper for a by-ref or array target scores 200. A null
      /// object scores 200 for an Object code and 50 for any reference type. An instance of t
      /// scores 200, or 4 when t is System.Object so that more specific overloads win. A conversion
      /// through CallCanCoerceCXX scores 2, an enum object passed to a non-enum Int32 target scores
      /// 75, and anything else scores 0.
      /// </summary>
      internal unsafe static Int32 MatchObject(sTelsalinInterfaces *sdyalog, Pocket *p, Type t, TypeCode tcode)
      {
        var o = NSRtoObject(sdyalog, p);
        // By-ref handling.
        if (t.IsByRef || DN.Type_IsArray(t))
        {
          var byref = Telsalin.ByRef.Convert(o);
          if (byref != null)
          {
            var value = byref.Value;
            return 200;
          }
        }
        if (o == null)
        {
          if (tcode == TypeCode.Object)
            return 200 ;
          if (!t.IsValueType)
            return 50 ;
        }
        if (t.IsInstanceOfType (o))
          return t.Equals(DN.typeof_Object()) ? 4 : 200;
        // In case we have a match relying on a conversion operator using an inheritance we propagate a positive match
        if (CallCanCoerceCXX(sdyalog, p, t, tcode) != 0)
          return 2;
        if (!t.IsEnum && (tcode == TypeCode.Int32) && (o != null) && o.GetType().IsEnum)
          return 75;
        return 0;
      }

      /// <summary>
      /// Leaves the score entirely to CallCanCoerce.
      /// </summary>
      internal unsafe static Int32 MatchOther(sTelsalinInterfaces *sdyalog, Pocket *p, Type t, TypeCode tcode)
      {
        return CallCanCoerce(sdyalog, p, t, tcode);
      }
}
