/*
 * Bridges a native interpreter host and .NET reflection: native callers pass object handles, and
 * the code resolves them with GetSavedObject, finds types, constructors, methods, fields and
 * properties, invokes them, and hands results back as new handles from SaveObject or converted
 * pockets. Invocation results and failures are written into tagNET_FROM_APL. Exceptions are first
 * unwrapped from reflection wrappers and then turned into numeric codes by MapExceptionToError, or
 * kept as a saved exception handle through un. The invoke paths read the argument handles that an
 * earlier matching step stored, and destroy them before the call runs. App-domain setup and
 * teardown, type lookup through an AssemblyCache, and assembly file loading complete the bridge.
 */
using System;
using System.Runtime.InteropServices;
using sysNet = System.Reflection;
using System.Security.Policy;
using System.IO;
using System.Reflection;
using Telsalin;
using TelsalinNet;
using System.Runtime.CompilerServices;

unsafe partial class Module1
{
	/// <summary>
	/// Walks from the given exception inward through InnerException, and the first exception that
	/// matches decides the result. Example: a wrapper whose inner message contains "DEBUG RESET"
	/// gives 32775. The type test compares the runtime type's full name string, and 0 means no
	/// exception in the chain matched.
	/// </summary>
	static int MapExceptionToError(Exception e)
	{
		for (; e is not null; e = e.InnerException)
		{
			if (e.Message.Contains("DEBUG CUTSTACK"))
			{
				return 32774;
			}
			else if (e.Message.Contains("DEBUG RESET"))
			{
				return 32775;
			}
			else if (e.GetType().ToString().Equals("TelsalinErrorException"))
			{
				return ((TelsalinErrorException)e).en;
			}
		}
		return 0;
	}
	static int IsCutbackException(Exception e)
	{
		// Only the two DEBUG marker codes, 32774 and 32775, count as a cutback; an error number
		// from TelsalinErrorException does not.
		return MapExceptionToError(e) is 32774 or 32775 ? 1 : 0;
	}
	/// <summary>
	/// Unwraps only one level, and only when Utils reports a TargetInvocationException that has an
	/// inner exception. Reflection Invoke wraps whatever the target throws in such an exception, so
	/// this exposes the real one.
	/// </summary>
	static Exception GetInnerException(Exception e)
	{
		if (e.InnerException != null && Utils.IsTargetInvocationException(e))
		{
			e = e.InnerException;
		}

		return e;
	}

	/// <summary>
	/// Records a failed invocation in from_apl: a thread abort synchronises the abort on
	/// from_apl-&gt;a, a mapped code goes straight into Ec, and any other exception is kept as a
	/// handle in h, with Ec set to 90 so the caller can fetch it.
	/// </summary>
	static void un(
		Exception e,
		tagNET_FROM_APL* from_apl)
	{
		Exception target = GetInnerException(e);
		if (Utils.IsThreadAbortException(target))
		{
			SyncAbortThread(from_apl->a);
		}
		else
		{
			int err = MapExceptionToError(target);
			if (err != 0)
			{
				from_apl->Ec = err;
			}
			else
			{
				from_apl->h = SaveObject(target);
				from_apl->Ec = 90;
			}
		}
	}
	/// <summary>
	/// Allocates an unmanaged UTF-16 copy of s; the caller must release it with FreeHGlobal, as
	/// StringToBuf does.
	/// </summary>
	static char* StringToHGlobal(string s)
	{
		return (char*)Marshal.StringToHGlobalUni(s);
	}
	static void FreeHGlobal(char* gp)
	{
		IntPtr hp = new(gp);
		Marshal.FreeHGlobal(hp);
	}
	/// <summary>
	/// Climbs the BaseType chain looking for System.Delegate, so any delegate type gives 1; a null
	/// type gives 0.
	/// </summary>
	static int IsDelegate(Type t)
	{
		Type del = typeof(Delegate);
		while (t != null)
		{
			if (t.Equals(del))
			{
				return 1;
			}

			t = t.BaseType;
		}
		return 0;
	}
	/// <summary>
	/// Values below 512 are treated as non-pointers. The loop follows the c link while the low four
	/// bits of b are 9, and it stops early if a link falls below 512.
	/// </summary>
	static Pocket* _IsFunction(Pocket* p)
	{
		Pocket* retval;

		if ((uint)p >= 512)
		{
			while ((p->b & 15) == 9)
			{
				p = p->c;
				if ((uint)p < 512)
				{
					break;
				}
			}
		}
		// Accepts a pocket whose low four bits of b equal 3, or whose low 16 bits of b equal 20805
		// exactly; a value below 512 is no pocket.
		if ((uint)p < 512 || (p->b & 15) != 3 && (ushort)p->b != 20805)
		{
			retval = null;
		}
		else
		{
			retval = p;
		}
		return retval;
	}
	/// <summary>
	/// *flags is set to 1 on every path. Null is returned when the handle holds no type or when the
	/// type has no public constructors; otherwise the ConstructorInfo[] is saved and its handle
	/// returned.
	/// </summary>
	static tagGCHANDLE* _GetConstructors(
					tagGCHANDLE* type,
					int* flags)
	{
		sysNet.ConstructorInfo[] cons;
		tagGCHANDLE* retval;

		Type t = (Type)GetSavedObject(type);
		retval = null;
		*flags = 1;
		if (t != null)
		{
			cons = t.GetConstructors();
			if (cons != null && cons.Length != 0)
			{
				retval = SaveObject(cons
							   );
			}
		}
		return retval;
	}
	/// <summary>
	/// Builds an instance of a type given by a handle or, when that is null, looked up by name in
	/// the assembly cache. Delegate types need a function as their first argument. Other types use
	/// FindMatch to choose a constructor, CoerceParameters to convert the arguments, and then
	/// Invoke. The result is returned as a handle.
	/// </summary>
	static tagGCHANDLE* _Load(
												sTelsalinInterfaces* sdyalog,
												tagGCHANDLE* ac,
												char* name,
												tagGCHANDLE* type,
												LOCALP* args,
												ThreadMap* map)
	{
		Type t;
		int n;
		sysNet.ConstructorInfo[] cons;
		object o = null;
		object[] ar;
		tagGCHANDLE* retval = null;

		if (type != null)
		{
			t = (Type)GetSavedObject(type);
		}
		else
		{
			t = _IsType(ac, name);
		}
		if (t != null)
		{
			try
			{
				if (IsDelegate(t) != 0)
				{
					if (_IsFunction(args->p) != null)
					{
						o = CreateDelegate(sdyalog, t, args);
					}
					else
					{
						// On this path o stays null, and that null is what gets passed to
						// SaveObject below.
						OutputStatusString(sdyalog, 0, "Delegate constructor requires []OR of a defined function", 2);
					}
				}
				else
				{
					ar = null;
					cons = null;
					n = -1;
					cons = t.GetConstructors();
					n = FindMatch(sdyalog,
							(sysNet.MethodBase[])cons,
							args,
							1);
					// A negative index means no constructor matched; o then stays null.
					if (n >= 0)
					{
						ar = CoerceParameters(
								sdyalog,
								(sysNet.MethodBase)cons[n],
								args);
						o = cons[n].Invoke(ar);
					}
				}
				retval = SaveObject(o
						   );
			}
			catch (Exception e)
			{
				// Reports the constructor's own exception rather than the reflection wrapper,
				// either on the request's thread map or in the session.
				e = GetInnerException(e);
				// Without a thread map the exception is shown in the session and null is returned.
				if (map != null)
				{
					SetRequestException(map, e);
				}
				else
				{
					_DisplayException(sdyalog, e, 0);
				}
			}
		}
		return retval;
	}
	/// <summary>
	/// An explicit type handle takes precedence over the object's runtime type; with both null the
	/// result is null.
	/// </summary>
	static Type GetSavedType(object o, tagGCHANDLE* type)
	{
		Type t = null;

		if (type != null)
		{
			t = (Type)GetSavedObject(type);
		}
		else if (o != null)
		{
			t = o.GetType();
		}
		return t;
	}
	/// <summary>
	/// Reads a null-terminated array of handles. Example: [h1, h2, null] gives n = 2 and a
	/// two-element Type[]. A null pointer and an empty list both return null, not an empty array.
	/// </summary>
	static Type[] GetTypeArray(tagGCHANDLE** handles)
	{
		Type[] reta = null;
		tagGCHANDLE** head;
		int n;

		if (handles != null)
		{
			head = handles;
			for (n = 0; *head != null; ++n, ++head)
			{
				;
			}
			if (n != 0)
			{
				reta = new Type[n];
				for (int i = 0; i < n; ++i)
				{
					reta[i] = (Type)GetSavedObject(handles[i]);
				}
			}
		}
		return reta;
	}
	static int _FindMethodMatch(sTelsalinInterfaces* sdyalog,
						tagNET_FROM_APL* from_apl)
	{
		sysNet.MethodBase[] methods = (sysNet.MethodBase[])GetSavedObject(from_apl->Methods);
		return _FindMethodMatch(
				sdyalog,
				from_apl,
				methods);
	}
	/// <summary>
	/// Returns 1 after storing the methods' signature strings as a pocket in args-&gt;result. It
	/// returns 0, with args-&gt;result untouched, if anything throws, such as a handle that does
	/// not hold a MethodBase[].
	/// </summary>
	static int _GetMethodDisplayForm(
				sTelsalinInterfaces* sdyalog,
				GetMethodDisplayFormArgs* args)
	{
		int n;
		sysNet.MethodBase[] methods;
		string[] sar;

		int v = 0;
		try
		{
			methods = (sysNet.MethodBase[])GetSavedObject(args->methodHandle);
			sar = new string[methods.Length];

			for (n = 0; n < methods.Length; ++n)
			{
				sar[n] = methods[n].ToString();
			}
			args->result = ObjectToPock(sdyalog, sar);
			v = 1;
		}
		catch (Exception)
		{
		}
		return v;
	}
	/// <summary>
	/// Copies s into buf through a temporary unmanaged copy that is freed afterwards; nothing here
	/// checks buf's size, so the caller must provide room.
	/// </summary>
	static void StringToBuf(string s,
				  char* buf)
	{
		char* cp;
		cp = StringToHGlobal(s);
		gstrcpy(buf, cp);
		FreeHGlobal(cp);
	}
	/// <summary>
	/// True when the method returns a value, that is, its return type is not void.
	/// </summary>
	static bool uo(sysNet.MethodInfo method)
	{
		return method.ReturnType != typeof(void);
	}
	/// <summary>
	/// Only a MethodInfo can be true; constructors and other MethodBase kinds give false.
	/// </summary>
	static bool uq(sysNet.MethodBase mb)
	{
		bool res;

		if (mb is sysNet.MethodInfo method)
		{
			res = uo(method);
		}
		else
		{
			res = false;
		}
		return res;
	}
	/// <summary>
	/// Decides whether a result stays an object handle instead of being converted. Arrays qualify
	/// only when they come from Array.CreateInstance or ByRef.ToStringVector. A non-array result
	/// qualifies when the declared return type is an interface, and then *trslt receives that
	/// interface type's handle. *trslt is cleared first so callers never see a stale handle.
	/// </summary>
	static bool should_save_as_object(
							object result,
							sysNet.MethodInfo method,
							tagGCHANDLE** trslt)
	{
		bool res = false;
		*trslt = null;

		if (Utils.ObjectIsArray(result))
		{
			if (String.Equals(method.Name, "CreateInstance")
				&& Utils.Type_IsSystemArray(method.ReflectedType))
			{
				res = true;
			}
			else if (String.Equals(method.Name, "ToStringVector") && method.ReflectedType == typeof(ByRef))
			{
				res = true;
			}
		}
		else if (method.ReturnType.IsInterface)
		{
			res = true;
			*trslt = SaveObject(method.ReturnType
								 );
		}
		return res;
	}
	/// <summary>
	/// Looks for a public method named "$BASE" plus the method name on obj's runtime type and on
	/// each base below stop, where stop itself is excluded. Later hits overwrite earlier ones, so
	/// the one nearest stop wins. Example: chain C : B : A with stop A, where both C and B define
	/// $BASEFoo, picks B's. With no hit, method is left unchanged.
	/// </summary>
	static void ResolveBaseReference(object obj, Type stop, ref sysNet.MethodBase method)
	{
		Type t;
		sysNet.MethodBase bestmatch = null;
		sysNet.MethodBase bm;
		string matchname = $"$BASE{method.Name}";

		t = obj.GetType();
		if (t != null)
		{
			while (t != stop)
			{
				bm = t.GetMethod(matchname);
				if (bm != null)
				{
					bestmatch = bm;
				}

				t = t.BaseType;
				if (t == null)
				{
					break;
				}
			}
		}
		if (bestmatch != null)
		{
			method = bestmatch;
		}
	}

	/// <summary>
	/// Arguments, target and ByRef list are read first, and their handles are destroyed before the
	/// call, so they are released even when Invoke throws. m is reset to 0 and set again only for
	/// constructors or kept-as-object results. Errors reach the caller through un, and the return
	/// value is always 0.
	/// </summary>
	static int _InvokeMethodMatch(
			sTelsalinInterfaces* sdyalog,
			tagNET_FROM_APL* from_apl,
			sysNet.MethodBase method)
	{
		try
		{
			strExecuteMethodArgs* ema = &from_apl->ema;
			object retval;
			object[] args;
			args = (object[])GetSavedObject(ema->Arguments);
			object o = GetSavedObject(ema->objHandle
								);
			retval = null;
			tagGCHANDLE* outArgsHandle = ema->OutArguments;
			Type t;
			ByRef[] outArgs = (ByRef[])GetSavedObject(outArgsHandle);
			DestroyHandle(ema->Arguments);
			ema->Arguments = null;
			DestroyHandle(ema->OutArguments);
			ema->OutArguments = null;
			from_apl->m = 0;

			if (Utils.IsConstructor(method))
			{
				if (IsDelegate(method.DeclaringType) != 0)
				{
					retval = CreateDelegate(
						sdyalog,
						method.DeclaringType,
						args);
				}
				else
				{
					// MethodBase.Invoke writes ref and out values back into args, which FillByRefs
					// copies into the ByRef holders below.
					retval = ((sysNet.ConstructorInfo)method).Invoke(args);
				}
				from_apl->m = 1;
			}
			else
			{
				if (ema->baseCallFlags != 0)
				{
					t = (Type)GetSavedObject(ema->toHandle);
					ResolveBaseReference(o, t, ref method);
				}
				retval = method.Invoke(o, args);
				if (retval != null)
				{
					// The cast is valid because constructors took the other branch.
					sysNet.MethodInfo method_info = (sysNet.MethodInfo)method;
					from_apl->m = should_save_as_object(
												retval,
												method_info,
												&from_apl->r) ? 1 : 0;
				}
			}
			if (outArgsHandle != null)
			{
				FillByRefs(outArgs, args);
			}

			if (retval != null
				)
			{
				ema->Result = SaveObject(retval
										 );
			}
			else if (uq(method))
			{
				ema->Result = SaveObject(new Null());
			}
			else
			{
				ema->Result = null;
			}
		}
		catch (Exception e)
		{
			un(e, from_apl);
		}
		return 0;
	}

	/// <summary>
	/// Indexes the saved method list by M; a wrong handle type or an out-of-range index yields null
	/// instead of throwing.
	/// </summary>
	static sysNet.MethodBase GetMethodMatchMethod(tagNET_FROM_APL* from_apl)
	{
		sysNet.MethodBase method = null;
		try
		{
			method = (sysNet.MethodBase)
						((object[])GetSavedObject(
									from_apl->Methods))[from_apl->M];
		}
		catch (Exception)
		{
		}
		return method;
	}

	static int _InvokeMethodMatch(
			sTelsalinInterfaces* sdyalog,
			tagNET_FROM_APL* from_apl)
	{
		sysNet.MethodBase method = GetMethodMatchMethod(from_apl);
		return _InvokeMethodMatch(sdyalog, from_apl, method);
	}

	/// <summary>
	/// Clears Ar and stores obj, null included, as the result handle; the type argument plays no
	/// part in what is stored.
	/// </summary>
	static void ur(
			tagNET_FROM_APL* from_apl,
			Type t,
			object obj)
	{
		from_apl->Ar = 0;
		from_apl->result_gchandle = SaveObject(obj
												 );
	}
	/// <summary>
	/// Follows the same pattern as method invocation, but with other fields: e holds the arguments,
	/// l the method list indexed by O, p the target and f the out-arguments. e, f and l are
	/// destroyed before the call, while p is not. The result goes to ur even when it is null, so no
	/// Null marker is made here.
	/// </summary>
	static int _InvokePropMatch(
			sTelsalinInterfaces* sdyalog,
			tagNET_FROM_APL* from_apl)
	{
		try
		{
			object[] args = (object[])GetSavedObject(from_apl->e);

			sysNet.MethodInfo method =
				(sysNet.MethodInfo)((object[])GetSavedObject(
						from_apl->l))[from_apl->O];

			ByRef[] outArgs;

			object o = GetSavedObject(from_apl->p);

			object reta = null;

			tagGCHANDLE* outArgsGchandle = from_apl->f;

			outArgs = (ByRef[])GetSavedObject(
								outArgsGchandle);

			DestroyHandle(from_apl->e);
			from_apl->e = null;

			DestroyHandle(from_apl->f);
			from_apl->f = null;

			DestroyHandle(from_apl->l);
			from_apl->l = null;
			from_apl->m = 0;
			reta = method.Invoke(o, args);

			if (reta != null)
			{
				/*
				 * special case to distinguish between a primitive /
				 * complex array and an object that is an array
				 */
				from_apl->m = should_save_as_object(
										reta,
										method,
										&from_apl->r) ? 1 : 0;
			}
			if (outArgsGchandle != null)
			{
				FillByRefs(outArgs, args);
			}
			ur(from_apl, method.ReturnType, reta);
		}
		catch (Exception e)
		{
			un(e, from_apl);
		}
		return 0;
	}

	/// <summary>
	/// Returns the name of the first member in the saved array; a null object or any exception,
	/// such as an empty array, gives null.
	/// </summary>
	static string MethodName(tagGCHANDLE* methods)
	{
		string retval;
		object o;

		try
		{
			o = GetSavedObject(methods);

			sysNet.MethodBase[] aso = (sysNet.MethodBase[])o;

			if (o != null)
			{
				retval = ((sysNet.MemberInfo[])o)[0].Name;
			}
			else
			{
				retval = null;
			}
		}
		catch (Exception)
		{
			retval = null;
		}
		return retval;
	}
	/// <summary>
	/// Reads only the first FieldInfo in the saved array, so the list is expected to name one
	/// field; a null target object suits static fields. On failure with a thread map, an abort is
	/// synchronised and anything else is stored on the request; without a map, ReturnException
	/// decides the result.
	/// </summary>
	static int _GetField(
			sTelsalinInterfaces* sdyalog,
			tagGCHANDLE* handle,
			tagGCHANDLE* method,
			LOCALP* args,
			ThreadMap* map)
	{
		sysNet.FieldInfo[] methods;
		object retobj;

		object o = GetSavedObject(handle);
		try
		{
			methods = (sysNet.FieldInfo[])GetSavedObject(method);

			string name = methods[0].Name;
			retobj = methods[0].GetValue(o);
			*args = ObjectToPock(sdyalog, retobj);
		}
		catch (Exception ex)
		{
			ex = GetInnerException(ex);
			if (map != null)
			{
				if (Utils.IsThreadAbortException(ex))
				{
					SyncAbortThread(map);
				}
				else
				{
					SetRequestException(map, ex);
				}
				return 0;
			}
			return ReturnException(sdyalog, ex);
		}
		return 0;
	}
	/// <summary>
	/// The pocket is converted to the field's declared type before SetValue; failures are handled
	/// as in _GetField.
	/// </summary>
	static int _SetField(
			sTelsalinInterfaces* sdyalog,
			tagGCHANDLE* handle,
			tagGCHANDLE* method,
			LOCALP* args,
			ThreadMap* map)
	{
		sysNet.FieldInfo[] methods;

		try
		{
			object o = GetSavedObject(handle);
			methods = (sysNet.FieldInfo[])GetSavedObject(method);
			string name = methods[0].Name;

			object obj = PockToType(sdyalog,
						*args,
						-1,
						methods[0].FieldType);
			methods[0].SetValue(o, obj);
		}
		catch (Exception ex)
		{
			ex = GetInnerException(ex);
			if (map != null)
			{
				if (Utils.IsThreadAbortException(ex))
				{
					SyncAbortThread(map);
				}
				else
				{
					SetRequestException(map, ex);
				}
				return 0;
			}
			return ReturnException(sdyalog, ex);
		}
		return 0;
	}

	/// <summary>
	/// Restricts the search to methods of the given name, so each entry is a MethodInfo and the
	/// as-cast copies it unchanged.
	/// </summary>
	static sysNet.MethodInfo[] FindMethods(Type t, sysNet.BindingFlags binding, string name)
	{
		sysNet.MemberInfo[] miar = t.FindMembers(
								sysNet.MemberTypes.Method,
								binding,
								Type.FilterName,
								name);

		sysNet.MethodInfo[] meth;
		int n = miar.Length;
		meth = new sysNet.MethodInfo[n];

		for (int i = 0; i < miar.Length; ++i)
		{
			meth[i] = miar[i] as sysNet.MethodInfo;
		}
		return meth;
	}
	/// <summary>
	/// Makes two passes, counting and then filling, so the array has exactly the right size.
	/// Example: three operators named which, returning int, int and string, with target int, give
	/// two entries.
	/// </summary>
	static sysNet.MethodInfo[] ut(string which, Type t, Type target)
	{
		sysNet.MethodInfo[] meth = FindMethods(t, sysNet.BindingFlags.Instance
													| sysNet.BindingFlags.Static
													| sysNet.BindingFlags.Public,
													which);
		int i, j, n = 0;

		for (j = 0; j < meth.Length; ++j)
		{
			if (meth[j].ReturnType.Equals(target))
			{
				++n;
			}
		}
		sysNet.MethodInfo[] matches = new sysNet.MethodInfo[n];
		i = 0;

		for (j = 0; j < meth.Length; ++j)
		{
			if (meth[j].ReturnType.Equals(target))
			{
				matches[i] = meth[j];
				++i;
			}
		}
		return matches;
	}
	/// <summary>
	/// Returns t's explicit conversion operators whose result type is target.
	/// </summary>
	static sysNet.MethodInfo[] uu(Type t, Type target)
	{
		return ut("op_Explicit", t, target);
	}
	/// <summary>
	/// Returns implicit conversion operators declared on t that produce t itself.
	/// </summary>
	static sysNet.MethodInfo[] GetOpImplicits(Type t)
	{
		return ut("op_Implicit", t, t);
	}
	/// <summary>
	/// Returns the number of public instance events with this name; 0 means none.
	/// </summary>
	static int _IsEvent(
				Type t,
				char* name)
	{
		string s_name = new string(name);
		return t.FindMembers(sysNet.MemberTypes.Event,
						sysNet.BindingFlags.Instance
						| sysNet.BindingFlags.Public,
						Type.FilterName,
						s_name).Length;
	}
	/// <summary>
	/// Drops an entry not declared on t when another entry has the same ToString signature. The
	/// inner test on mInfo[i] stops a second removal once i is nulled. Example: a base Foo() plus
	/// t's own Foo() leaves just t's, so n goes from 2 to 1.
	/// </summary>
	static sysNet.MemberInfo[] CheckBaseClasses(
							Type t,
							sysNet.MemberInfo[] mInfo)
	{
		int i;
		int j;
		int n = 0;
		sysNet.MemberInfo mi;
		sysNet.MemberInfo[] memInfo;
		sysNet.MemberInfo iMi;
		sysNet.MemberInfo jMi;
		n = mInfo.Length;

		for (i = 0; i < mInfo.Length; ++i)
		{
			iMi = mInfo[i];
			if (iMi != null && !iMi.DeclaringType.Equals(t))
			{
				for (j = 0; j < mInfo.Length; ++j)
				{
					if (i != j)
					{
						jMi = mInfo[j];
						if (jMi != null && mInfo[i] != null && 0 == String.Compare(mInfo[i].ToString(), jMi.ToString()))
						{
							mInfo[i] = null;
							--n;
						}
					}
				}
			}
		}
		memInfo = new sysNet.MemberInfo[n];
		j = 0;

		for (i = 0; i < mInfo.Length; ++i)
		{
			mi = mInfo[i];
			if (mi != null)
			{
				memInfo[j] = mi;
				++j;
			}
		}
		return memInfo;
	}
	/// <summary>
	/// Nulls, in place, internal methods declared in an assembly other than t's; later loops skip
	/// null entries.
	/// </summary>
	static void CheckAssemblyAccess(
		Type t,
		sysNet.MemberInfo[] info)
	{
		for (int i = 0; i < info.Length; ++i)
		{
			if (info[i].MemberType == sysNet.MemberTypes.Method)
			{
				sysNet.MethodInfo mi = info[i] as sysNet.MethodInfo;
				if (mi.IsAssembly
					&& !t.Assembly.Equals(mi.DeclaringType.Assembly))
				{
					info[i] = null;
				}
			}
		}
	}
	/// <summary>
	/// Classifies name on t: 3 for a method, or for an indexed property when flags bit 2 is clear;
	/// 2 for a property; 1 for a field; 10 for a nested type; 0 for nothing. A 3 is never lowered.
	/// Flags bit 8 adds instance members, bit 4 non-public ones, and bit 1 swaps methods for their
	/// base definitions. Exceptions are swallowed, and the value reached so far is returned.
	/// </summary>
	static int _IsMember(
				Type t,
				object o,
				char* name,
				int* syn,
				tagGCHANDLE** lst,
				int flags)
	{
		sysNet.BindingFlags bf;
		int i;
		sysNet.MemberInfo[] fmi;
		sysNet.MemberInfo mInfo;
		int n;
		sysNet.ParameterInfo[] pi;
		sysNet.PropertyInfo pInfo;
		sysNet.MethodInfo setMethod = null;
		sysNet.MethodInfo mi;
		string s;
		sysNet.MemberInfo[] mInfoAux = null;
		Type nty = null;

		int retVal;

		retVal = 0;
		if (lst != null)
		{
			*lst = null;
		}
		*syn = 0;
		try
		{
			s = new string(name);
			bf = BindingFlags.Default;
			bf = BindingFlags.Static
							 | BindingFlags.Public;
			if ((flags & 8) != 0)
			{
				bf |= BindingFlags.Instance;
			}
			if ((flags & 4) != 0)
			{
				bf |= BindingFlags.NonPublic;
			}
			// Without an object, FlattenHierarchy makes inherited public static members visible.
			if (o != null)
			{
				bf |= BindingFlags.Instance;
			}
			else
			{
				bf |= BindingFlags.FlattenHierarchy;
			}
			fmi = null;
			mInfo = null;
			mi = null;
			pInfo = null;
			pi = null;
			fmi = t.FindMembers(
						MemberTypes.Field
						| MemberTypes.Method
						| MemberTypes.Property,
						bf,
						Type.FilterName,
						s);
			// An interface type with no match is retried on the object's runtime type, so members
			// the class implements are still found.
			if (o != null
				&& t.IsInterface
				&& fmi.Length == 0)
			{
				t = o.GetType(
								);
				fmi = t.FindMembers(
								MemberTypes.Field
								| MemberTypes.Method
								| MemberTypes.Property,
								bf,
								Type.FilterName,
								s);
			}
			if ((bf & BindingFlags.NonPublic) != 0)
			{
				CheckAssemblyAccess(t, fmi);
			}
			n = fmi.Length;
			for (i = 0; i < n; ++i)
			{
				mInfo = fmi[i];
				if (mInfo != null)
				{
					if (mInfo.MemberType == MemberTypes.Method)
					{
						mi = mInfo as sysNet.MethodInfo;
						if ((flags & 1) != 0)
						{
							mi = mi.GetBaseDefinition();
						}
						pi = mi.GetParameters();

						// support for virtual function access
						*syn = (*syn | 32);

						if (0 == String.Compare("BaseConstructor", s))
						{
							*syn = (*syn | 4);
						}
						if (0 != pi.Length)
						{
							*syn = (*syn | 4);
						}
						retVal = 3;
					}
					else if (mInfo.MemberType == MemberTypes.Property)
					{
						pInfo = mInfo as sysNet.PropertyInfo;
						pi = pInfo.GetIndexParameters();
						if (pi.Length != 0)
						{
							setMethod = null;

							*syn = (*syn | 4);

							if (0 == (flags & 2))
							{
								retVal = 3;
								// The indexed property is replaced by its getter, and any setter
								// is appended by growing the array. n grows too, so the loop later
								// visits the setter as a method. Example: [Item] becomes
								// [get_Item, set_Item]. The continue skips the property result.
								fmi[i] = pInfo.GetGetMethod(
											true);
								setMethod = pInfo.GetSetMethod(
											true);

								if (setMethod != null)
								{
									int n_new = n + 1;
									mInfoAux = new sysNet.MemberInfo[n_new];
									Array.Copy(fmi, mInfoAux, n);
									mInfoAux[n] = setMethod;
									n = n_new;
									fmi = mInfoAux;
								}
								continue;
							}
						}
						if (retVal < 3)
						{
							retVal = 2;
						}
					}
					else if (mInfo.MemberType == MemberTypes.Field)
					{
						retVal = (retVal < 3) ? 1 : retVal;
						// support for virtual function access
						*syn = (*syn | 32);
					}
				}
			}
			// MemberList receives the final array, which may include appended setters and null
			// entries.
			if (retVal != 0)
			{
				if (lst != null)
				{
					*lst = SaveObject(MemberList(fmi, retVal)
										 );
				}
			}
			else
			{
				// A nested type is looked up only when no field, method or property matched; *lst
				// then holds that type or null.
				nty = t.GetNestedType(s);
				retVal = (nty != null) ? 10 : retVal;
				if (lst != null)
				{
					*lst = SaveObject(nty
										 );
				}
			}
		}
		catch (Exception)
		{
		}
		return retVal;
	}
	/// <summary>
	/// Reads the property named by Utils.FindDefaultProperty through t.GetProperty, passing no
	/// index arguments. Any failure, including an ambiguous property name, is swallowed and leaves
	/// *lp unchanged.
	/// </summary>
	static void _GetDefaultProperty(
					sTelsalinInterfaces* sdyalog,
					object o,
					Type t,
					LOCALP* lp)
	{
		sysNet.PropertyInfo pi;
		String propertyName = Utils.FindDefaultProperty(t);
		try
		{
			if (!(propertyName is null))
			{
				pi = t.GetProperty(propertyName);
				if (pi != null)
				{
					object k = pi.GetValue(o,
								null);
					*lp = ObjectToPock(
								sdyalog,
								k);
				}
			}
		}
		catch (Exception)
		{
		}
		return;
	}
	static void _SetDefaultProperty(
					sTelsalinInterfaces* sdyalog,
					object o,
					Type t,
					LOCALP* lp)
	{
		sysNet.PropertyInfo pi;
		String propertyName = Utils.FindDefaultProperty(t);
		try
		{
			if (!(propertyName is null))
			{
				pi = t.GetProperty(propertyName);
				if (pi != null)
				{
					// The value is converted without regard to the property's type, so SetValue
					// can reject it, and that exception is swallowed.
					object k = PockToObject(
								sdyalog,
								*lp);
					pi.SetValue(o,
								k,
								null);
				}
			}
		}
		catch (Exception)
		{
		}
		return;
	}

	/// <summary>
	/// With a name, creates a new AppDomain with MyComputer zone evidence and builds the wrapper
	/// inside it from this assembly. It gets the thunks, passes in the host pointer, and saves the
	/// domain in *idomain. Without a name, the host and thunks are set up in the current domain.
	/// The result is the thunk value as an int, or 0 on failure, and *idomain is untouched then.
	/// </summary>
	static int _InitBridge(sTelsalinInterfaces* sdyalog, char* name, tagGCHANDLE** idomain)
	{
		int retVal;

		object c;
		object d;
		object[] args;
		Type[] typeofDelegatesWrapper;
		args = null;
		IntPtr sP;
		AppDomain ad;
		Evidence ev;
		sysNet.Assembly a;
		Exception e = null;

		d = null;
		try
		{
			if (name != null)
			{
				ev = new Evidence();
				ev.AddHost(new Zone(System.Security.SecurityZone.MyComputer));
				ad = AppDomain.CreateDomain(new string(name), ev);
				a = sysNet.Assembly.GetExecutingAssembly();

				// Call GetThunksAndStick on the wrapper created inside the new app domain
				c = ad.CreateInstanceAndUnwrap(a.FullName, "ToTelsalinDelegatesWrapper");
				d = c.GetType().GetMethod("GetThunksAndStick").Invoke(c, Utils.EmptyObjectArray);

				// Call SetHostSTelsalin inside the new app domain to set the native pointer to the STelsalin object
				typeofDelegatesWrapper = new Type[1];
				typeofDelegatesWrapper[0] = typeof(IntPtr);
				args = new object[1];
				sP = new IntPtr(sdyalog);
				args[0] = sP;
				// The exact parameter-type array selects the IntPtr overload.
				c.GetType().GetMethod("SetHostSTelsalin", typeofDelegatesWrapper).Invoke(c, args);
				*idomain = SaveObject(ad
									   );
			}
			else
			{
				ToTelsalin.Host = sdyalog;
				d = AppDomainThunks.Thunks;
			}
		}
		catch (Exception ex)
		{
			e = ex;
			_DisplayException(sdyalog, e, 0);
		}
		if (d != null)
		{
			retVal = Convert.ToInt32(d);
		}
		else
		{
			retVal = 0;
		}
		return retVal;
	}
	/// <summary>
	/// Reinterprets the int argument as the host interface pointer.
	/// </summary>
	static int InitBridge(int sdyalog, char* name, tagGCHANDLE** idomain)
	{
		return _InitBridge((sTelsalinInterfaces*)sdyalog, name, idomain);
	}

	/// <summary>
	/// Ends the process with n as its exit code.
	/// </summary>
	static void _ExitApplication(int n)
	{
		Environment.Exit(n);
	}
	static void ExitApplication(int n)
	{
		_ExitApplication(n);
	}

	/// <summary>
	/// Returns 1 after unloading. The handle is destroyed and *domain cleared only when del is
	/// non-zero; otherwise it still names the unloaded domain. A null domain or a failed unload
	/// gives 0.
	/// </summary>
	static int BinAppDomain(
				int* sdyalog,
				tagGCHANDLE** domain,
				int del)
	{
		int retVal = 0;

		if (*domain != null)
		{
			try
			{
				AppDomain.Unload((AppDomain)GetSavedObject(*domain));
				if (del != 0)
				{
					DestroyHandle(*domain);
					*domain = null;
				}
				retVal = 1;
			}
			catch (Exception e)
			{
				_ = e.Message;
			}
		}
		return retVal;
	}
	/// <summary>
	/// Returns -1 for a null handle or when the handle cannot be read as an AppDomain.
	/// </summary>
	static int GetAppDomainID(int* sdyalog, tagGCHANDLE* domain)
	{
		int retVal = -1;

		if (domain != null)
		{
			try
			{
				retVal = ((AppDomain)GetSavedObject(domain)).Id;
			}
			catch (Exception)
			{
			}
		}
		return retVal;
	}
	internal static Type _IsType(AssemblyCache ac, string s)
	{
		return ac.GetType(s);
	}
	/// <summary>
	/// Gives null for a null handle, an empty name or any exception during the lookup.
	/// </summary>
	static Type _IsType(tagGCHANDLE* ac, string s)
	{
		try
		{
			object co = GetSavedObject(ac);
			if (ac != null && s.Length != 0)
			{
				return _IsType((AssemblyCache)GetSavedObject(ac), s);
			}
		}
		catch (Exception)
		{
		}
		return null;
	}
	static Type _IsType(AssemblyCache ac, char* cp)
	{
		string s = new string(cp);
		return _IsType(ac, s);
	}

	static Type _IsType(tagGCHANDLE* ac, char* cp)
	{
		string s = new string(cp);
		return _IsType(ac, s);
	}
	/// <summary>
	/// Calls the public parameterless ToString found on t, which may be a saved type other than the
	/// runtime type, falling back to o.ToString. A non-string return becomes null. On failure the
	/// unwrapped exception message is written in place of the text, and 0 is always returned.
	/// </summary>
	static int __ToString(
			sTelsalinInterfaces* sdyalog,
			tagGCHANDLE* handle,
			tagGCHANDLE* type,
			LOCALP* lp)
	{
		string retval;
		object o;
		sysNet.MethodInfo mi = null;
		Exception e = null;

		try
		{
			o = GetSavedObject(handle);
			Type t = GetSavedType(o,
							type);
			retval = null;
			mi = t.GetMethod("ToString",
							Utils.EmptyTypeArray);
			if (mi != null)
			{
				retval = mi.Invoke(o, null) as string;
			}
			else
			{
				retval = o.ToString();
			}
			*lp = StringToPock(
							sdyalog,
							retval);
		}
		catch (Exception ex)
		{
			e = ex;
			*lp = StringToPock(
							sdyalog,
							GetInnerException(e).Message);
		}
		return 0;
	}
	/// <summary>
	/// Builds a TelsalinException from native strings and an optional saved inner exception,
	/// returning its new handle.
	/// </summary>
	static tagGCHANDLE* _CreateTelsalinException(
									int error,
									char* msg,
									char* stack,
									char* source,
									tagGCHANDLE* inner)
	{
		return SaveObject(new TelsalinException(error,
											AVToString(msg),
											AVToString(stack),
											AVToString(source),
											(Exception)GetSavedObject(inner))
						   );
	}

	static tagGCHANDLE* _CreateException(
									LOCALP* lp)
	{
		return SaveObject(new Exception(PockToString(*lp))
						   );
	}

	static void _BridgeStop() { }

	/// <summary>
	/// Dynamic assemblies have no code base, so they yield null instead of reading CodeBase.
	/// </summary>
	static string AssemblyCodeBase(sysNet.Assembly ass)
	{
		string s = null;
		if (!ass.IsDynamic)
		{
			s = ass.CodeBase;
		}
		return s;
	}

	/// <summary>
	/// Compares file names only, ignoring case and directories, and returns the first match.
	/// Example: "bin/Lib.DLL" matches a loaded assembly whose code base ends in "lib.dll".
	/// </summary>
	static sysNet.Assembly TryMatch(sysNet.Assembly[] all, string name)
	{
		int i;
		string s;
		string fileName = Path.GetFileName(name);
		string loadedFileName;

		for (i = 0; i < all.Length; ++i)
		{
			s = AssemblyCodeBase(all[i]);
			if (s != null)
			{
				loadedFileName = Path.GetFileName(s);
				if (0 == String.Compare(fileName, loadedFileName, true))
				{
					return all[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null and sets ep when the file is missing or LoadFrom throws; ep is left as it was
	/// on success.
	/// </summary>
	static sysNet.Assembly LoadSingleAssembly(string filename, ref Exception ep)
	{
		sysNet.Assembly a = null;
		try
		{
			if (!File.Exists(filename))
			{
				string message = $"Could not load file or assembly '{filename}' or one of its dependencies. The system cannot find the file specified.";
				ep = new FileNotFoundException(message, filename);
			}
			else
			{
				a = sysNet.Assembly.LoadFrom(filename);
			}
		}
		catch (Exception e)
		{
			ep = e;
		}
		return a;
	}

	static string ResolveAssemblyAlias(string Name)
	{
		return AssemblyAlias.ResolveAssemmblyAlias(Name);
	}
}
