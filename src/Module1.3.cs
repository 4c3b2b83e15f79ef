//////////////////////////////////////////////////////////////////////////////
//                                                                          //
// NETBridge - Managed Bridge for DotNet                                    //
//                                                                          //
// From Microsoft File                                                      //
//                                                                          //
//////////////////////////////////////////////////////////////////////////////

using System;
using System.IO;
using System.Text;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Reflection.Emit;
using System.Diagnostics;

using Telsalin;

using Microsoft.Win32;

partial class Module1
{
  // Pocket layout
  const int PockFlagsOffset = 8;    // type and rank word
  /// <summary>
  /// Each axis extent is one 4-byte word starting here, and element data follows straight after
  /// them, so data for rank r begins at byte 12 + 4*r; for example, a rank-2 array's data starts at
  /// byte 20.
  /// </summary>
  const int PockShapeOffset = 12;   // shape, followed by data
  /// <summary>
  /// SymToString reads the text here as 16-bit units ending at a zero unit.
  /// </summary>
  const int PockSymbolOffset = 28;  // symbol text

  /// <summary>
  /// The raw 32-bit word is split by the callers below: the low 4 bits are tested in Bound, bits
  /// 4–7 give the rank and bits 8–11 give the element type in PockToString.
  /// </summary>
  unsafe static private uint
  PockFlags(Pocket* p)
  {
    return *(uint*)((byte*)p + PockFlagsOffset);
  }

  /// <summary>
  /// Only four bits are kept, so the rank is 0 to 15; for example, flags 0x127 give rank 2 (and
  /// element type 1).
  /// </summary>
  unsafe static private uint
  PockRank(Pocket* p)
  {
    return (PockFlags(p) >> 4) & 15;
  }

  /// <summary>
  /// This is the address of the first axis extent; no check is made against the rank.
  /// </summary>
  unsafe static private byte*
  PockShape(Pocket* p)
  {
    return (byte*)p + PockShapeOffset;
  }

  #region Wrappers for operators
  /// <summary>
  /// The result is an array with the saved assembly (if any) first, then the executing assembly,
  /// then one slot per comma-separated name, wrapped in an AssemblyCache and returned as a new
  /// saved handle; for "a.dll,b.dll" with ass given, inc is 3 and the array has 4 slots: saved,
  /// executing, a, b.
  /// </summary>
  internal unsafe static tagGCHANDLE*
  _LoadAssemblies(
    sTelsalinInterfaces* sdyalog,
    tagGCHANDLE *domain,
    tagGCHANDLE *ass,
    char *names
    )
  {
    // The two slots hold the failures from the executable-directory attempt (e_for_catch_2) and
    // the install-directory attempt (e_for_catch_1), so both reasons can be reported.
    Exception e_for_catch_1;
    Exception e_for_catch_2 = null;
    e_for_catch_1 = null;

    string ns = new string(names);
    char[] sep = { ',' };
    // Split always returns at least one element, so an empty names string still yields one empty
    // entry that gets its own slot.
    string[] parts = ns.Split(sep);
    uint inc = (uint)parts.Length;
    if (ass != null)
    {
      ++inc;
    }

    if (0 != inc)
    {
      Assembly[] asses = new Assembly[(int)inc + 1];
      Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
      uint ix = 0;

      if (ass != null)
      {
        // The saved object may be an AssemblyBuilder or a plain Assembly; the second cast accepts
        // a plain Assembly when the first gave null, and anything else leaves slot 0 null.
        object ab = GetSavedObject(ass);
        AssemblyBuilder ab2 = ab as AssemblyBuilder;
        asses[0] = ab2;
        if (null == (Assembly)ab2)
        {
          asses[0] = ab as Assembly;
        }
        ++ix;
      }

      // The bridge's own assembly always follows the optional saved one, so the name slots start
      // at ix 1 or 2.
      asses[ix] = Assembly.GetExecutingAssembly();
      ++ix;

      // The try/finally sits inside the foreach, so one bad name does not stop the rest, and
      // finally advances ix for every name, whether it loaded or threw, keeping each slot aligned
      // with its name.
      foreach (string p in parts)
      try
      {
        // Only the file-name part is matched against the loaded assemblies; for example,
        // "C:\lib\x.dll" is looked up as "x.dll".
        String DisplayName = Path.GetFileName(p);
        e_for_catch_2 = null;
        e_for_catch_1 = null;
        if (null == (asses[ix] = TryMatch(loaded, DisplayName)))
        {
          string s = null;
          // A name with a backslash is taken as a full path and loaded directly; a bare name is
          // tried in the executable's directory first and then in the install directory.
          if (0 <= p.IndexOf("\\"))
          {
            asses[ix] = Assembly.LoadFrom(p);
          }
          else
          {
            s = ExeFilePath() + "\\";
            s += p;
            Assembly a = LoadSingleAssembly(s, ref e_for_catch_2);
            asses[ix] = a;
            if (null == (Assembly)a)
            {
              s = TelsalinNet.Utils.NetInstallDir() + p;
              asses[ix] = LoadSingleAssembly(s, ref e_for_catch_1);
            }
          }
          // The second message is printed only when it differs from the first, so the same reason
          // is not shown twice.
          if (null == (Assembly)asses[ix])
          {
            OutputStatusString(sdyalog, 0, "Assembly load failed:", 2);
            OutputStatusString(sdyalog, 0, e_for_catch_2.Message, 2);
            if (0 != String.Compare(e_for_catch_2.Message, e_for_catch_1.Message))
            {
              OutputStatusString(sdyalog, 0, e_for_catch_1.Message, 2);
            }
          }
        }
      }
      catch(Exception e)
      {
        // The slot for this name stays null, and the AssemblyCache is still built with the
        // remaining assemblies.
        asses[ix] = null;
        OutputStatusString(
          sdyalog,
          0,
          e.Message,
          2
          );
      }
      finally
      {
        ++ix;
      }
      return SaveObject(new AssemblyCache(asses));
    }
    return null;
  }

  internal unsafe static tagGCHANDLE*
  _GetBaseImplementation(
    sTelsalinInterfaces* sdyalog,
    tagGCHANDLE* handle,
    tagGCHANDLE* type)
  {
    // When no type is found, t stays null and is passed to SaveObject as is; a type with no base,
    // such as System.Object, also gives null here.
    Type t = GetSavedType(GetSavedObject(handle), type);
    if (null != (object)t)
    {
      t = t.BaseType;
    }
    return SaveObject(t);
  }

  /// <summary>
  /// The InnerException chain is walked from outermost to innermost, with tab growing once per
  /// level and once more for each printed stack trace; with debug set, the outer message sits at 0,
  /// its trace at 1, the inner message at 2 and its trace at 3.
  /// </summary>
  internal unsafe static void
  _DisplayException(
    sTelsalinInterfaces* sdyalog,
    Exception e,
    int debug
    )
  {
    string s;
    int tab = 0;
    if (null != e)
    {
      do
      {
        s = e.GetType().ToString();
        string a = e.Message;
        if (a != null)
        {
          s += ": ";
          s += a;
        }
        OutputStatusString(sdyalog, tab, s, 2);
        if (debug != 0)
        {
          a = e.StackTrace;
          if (a != null)
          {
            ++tab;
            s = "(";
            s += a;
            s += ")";
            OutputStatusString(sdyalog, tab, s, 2);
          }
        }
        e = e.InnerException;
        ++tab;
      } while (null != e);
    }
  }

  /// <summary>
  /// U1 returns the bool to the native caller as a single byte.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal unsafe static bool
  _IsNamespace(
    sTelsalinInterfaces *sdyalog,
    tagGCHANDLE* ac,
    char* name)
  {
    try
    {
      // The conditions short-circuit, so an empty name returns false without touching the cache;
      // any exception, such as a failed cast when the handle holds something other than an
      // AssemblyCache, is swallowed and treated as false.
      if (
        GetSavedObject(ac) != null &&
        (new string(name).Length != 0) &&
        ((AssemblyCache)GetSavedObject(ac)).ContainsNamespace(new string(name))
        )
      {
        return true;
      }
    }
    catch (Exception)
    {
    }
    return false;
  }
  
  #endregion

  /// <summary>
  /// The assemblies are searched in the order the domain reports them, and the first one that
  /// declares the name wins; the single-argument GetType returns null rather than throwing, so the
  /// result is null when none match.
  /// </summary>
  internal static Type
  GetTypeFromCurrentDomain(string name)
  {
    Assembly[] asses = AppDomain.CurrentDomain.GetAssemblies();
    Type t = null;
    for (int i=0; i<asses.Length; ++i)
    {
      if (null != (t = asses[i].GetType(name)))
      {
        break;
      }
    }
    return t;
  }

  /// <summary>
  /// The result is the index of the first name that resolves, or -1; all names are tried as types
  /// before any is tried as a namespace, so "System,System.String" returns 1 even though "System"
  /// is a namespace.
  /// </summary>
  internal static Int32
  _IsTypeOrNamespace(string list)
  {
    string[] names = list.Split(',');
    // I) is the first of these a type?
    for (int i=0; i<names.Length; ++i)
    {
      if (null != System.Type.GetType(names[i]))
      {
        return i;
      }
    }
    // II) is any of these a namespace?
    Assembly[] asses = AppDomain.CurrentDomain.GetAssemblies();
    int n = names.Length;
    string[] fqns = new string[n];
    int i1;
    for (i1=0; i1 < n; ++i1)
    {
      // The filter below trims the trailing star again before it compares.
      fqns[i1] = names[i1] + "*";
    }
    for (int i2=0; i2<asses.Length; ++i2)
    {
      System.Reflection.Module[] mods = asses[i2].GetModules();
      for (int i3=0; i3<mods.Length; ++i3)
      {
        System.Reflection.Module mod = mods[i3];
        // Assemblies and modules form the outer loops and names the inner one, so the index
        // returned belongs to the first name found in the first module that has any match, not
        // necessarily the lowest index.
        for (int i4=0; i4<fqns.Length; ++i4)
        {
          // A name is a namespace when some type's namespace is it or lies under it.
          System.Type[] ts = mod.FindTypes(
            (ty, c) => ty.Namespace != null && (ty.Namespace + ".").StartsWith(((string)c).TrimEnd('*') + "."),
            fqns[i4]
            );
          // Appending "." on both sides matches whole namespace segments: "System" matches
          // "System.Collections", but "System.Co" does not.
          if (0 != ts.Length)
          {
            return i4;
          }
        }
      }
    }
    return -1;
  }

  /// <summary>
  /// A full blocking collection is forced; the result is always 1.
  /// </summary>
  internal static Int32
  _Compact()
  {
    GC.Collect();
    return 1;
  }

  #region Operator helpers
  /// <summary>
  /// Two values of the same enum type are combined by a bitwise OR of their Int32 values; for
  /// example, FileAccess.Read (1) and Write (2) give 3, ReadWrite. The method returns 1 after
  /// writing the result pocket, or 0 with rslt untouched when a handle is null or the types differ
  /// or are not enums.
  /// </summary>
  internal unsafe static int
  AddEnum(
    sTelsalinInterfaces *sdyalog,
    LOCALP* args,
    tagGCHANDLE* hl,
    tagGCHANDLE* hr,
    LOCALP* rslt
    )
  {
    int ok = 0;
    if ((null != hl) && (null != hr))
    {
      object left = GetSavedObject(hl);
      object right = GetSavedObject(hr);
      Type leftType = left.GetType();
      Type rightType = right.GetType();
      if (leftType.Equals(rightType)
        && (leftType.IsEnum))
      {
        // Convert.ToInt32 throws OverflowException for underlying values outside the Int32 range,
        // such as large uint or long enum values.
        int result = Convert.ToInt32(right) | Convert.ToInt32(left);
        object r = (object)(Enum.ToObject(leftType, result));
        *(Pocket**)rslt = ObjectToPock(sdyalog, r);
        ok = 1;
      }
    }
    return ok;
  }

  /// <summary>
  /// The result is 0 on success with the converted result stored in rslt, 11 when the operator
  /// yields null, or the code from ReturnException when the call throws.
  /// </summary>
  internal unsafe static int
  RunBinaryOperator(
                    sTelsalinInterfaces *sdyalog,
                    LOCALP* args,
                    tagGCHANDLE* hl,
                    tagGCHANDLE* hr,
                    LOCALP* rslt,
                    char *name,
                    int fn
    )
  {
    int ok = 0;
    try
    {
      object r = (object)InvokeOperator(sdyalog, args, hl, hr, name, fn);
      if (null == r)
      {
        ok = 11;
      }
      else
      {
        *(Pocket**)rslt = ObjectToPock(sdyalog, r);
      }
    }
    catch (Exception e)
    {
      ok = ReturnException(sdyalog, e);
    }
    return ok;
  }

  /// <summary>
  /// The body matches RunBinaryOperator; whatever object the operator returns is converted as is,
  /// with no cast to bool here.
  /// </summary>
  internal unsafe static int
  RunBoolOperator(
                    sTelsalinInterfaces *sdyalog,
                    LOCALP* args,
                    tagGCHANDLE* hl,
                    tagGCHANDLE* hr,
                    LOCALP* rslt,
                    char *name,
                    int fn
    )
  {
    int ok = 0;
    try
    {
      object r = (object)InvokeOperator(sdyalog, args, hl, hr, name, fn);
      if (null == r)
      {
        ok = 11;
      }
      else
      {
        *(Pocket**)rslt = ObjectToPock(sdyalog, r);
      }
    }
    catch (Exception e)
    {
      ok = ReturnException(sdyalog, e);
    }
    return ok;
  }
  #endregion

  #region Assertions and exceptions

  /// <summary>
  /// A nonzero status becomes an exception, so managed frames unwind instead of carrying on after
  /// an interpreter error.
  /// </summary>
  internal static void
  CheckSyserror(int Syserror)
  {
    if (Syserror != 0)
    {
      throw new TelsalinHadSyserrorException();
    }
    return;
  }

  /// <summary>
  /// Called when an InSyserror callback returns an error
  /// </summary>
  /// <param name="code"></param>
  internal unsafe static void
  _InSysError(sTelsalinInterfaces *sdyalog, int code)
  {
    // The code is recorded before the throw, and the method never returns normally.
    InterpreterHadSyserror(sdyalog, code);
    // now throw exception
    throw new TelsalinSyserrorException(code);
  }

  #endregion

  #region stack
  /// <summary>
  /// Frame 0 is this method and the next `allowed` frames are skipped, so allowed 1 starts the
  /// search at frame 2; the result is true if any deeper frame is in a method declared in this
  /// assembly.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool
  BridgeOnStack(int allowed)
  {
    int i;
    StackTrace st = new StackTrace();
    for (i=allowed + 1; i < st.FrameCount; ++i)
    {
      if (st.GetFrame(i).GetMethod().DeclaringType.Assembly ==
        Assembly.GetExecutingAssembly())
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// The result is the current managed stack, one frame per string with the leading "at " removed,
  /// where the frames around each of the three marker calls are blanked and then dropped.
  /// </summary>
  internal static
  String[] GenerateStack()
  {
    string stack = Environment.StackTrace;
    string[] items = stack.Split(new char[]{'\n', '\r'});
    string res;
    int i, j;
    int nbre = 0;
    string callCode = "ToTelsalin.Call(";
    string loadCode = "ToTelsalinDelegates.Load(";
    string syncCode = "ThreadSync.StartSync(";

    // MUCH TIDIER: ARRAY COMPACTION HERE
    for (i=0; i < items.Length; ++i)
    {
      string it;
      if (null != (it=items[i]))
      {
        // An empty line is removed by shifting every later entry left by one and nulling the last
        // slot; the nulls left at the end are dropped in the final pass.
        if (it.Length == 0)
        {
          // compact
          for (j=i; j < items.Length - 1; ++j)
          {
            items[j] = items[j + 1];
          }
          items[j] = null;
        }
      }
    }
    for (i=0; i < items.Length; ++i)
    {
      string w;
      if (null != (w=items[i]))
      {
        // Each non-null line begins with "   at " (Mono: "  at "); Mono also writes a space
        // before a frame's parameters.
        items[i] = w.Substring(w.IndexOf("at ") + 3);
        // With the space before "(" removed, the marker prefixes match frames in both formats.
        string frame = items[i].Replace(" (", "(");
        if (frame.StartsWith(callCode))
        {
          // A call into the function ToTelsalin.Call:
          // blank out six lines previous.
          int six = 6;
          // The count is clamped so the start index is never negative; for example, a Call frame
          // at i = 3 clears items 0–2.
          if (i < 6)
          {
            six = i;
          }
          // The six lines before the Call frame are cleared, but the Call frame itself is kept;
          // for example, at i = 10 items 4–9 become null.
          System.Array.Clear(items, i - six, six);
        }
        else if (frame.StartsWith(loadCode))
        {
          // The four preceding lines are cleared together with the Load frame itself (items i-4 to
          // i); the sync case below clears six lines plus the frame.
          System.Array.Clear(items, i - 4, 5);
        }
        else if (frame.StartsWith(syncCode))
        {
          // A call into from thread sync
          System.Array.Clear(items, i - 6, 7);
        }
      }
    }

    // Eliminate blanked lines:
    for (i=0; i < items.Length; ++i)
    {
      // Counting first and then copying keeps the surviving lines in their original order.
      if (null != items[i])
      {
        ++nbre;
      }
    }
    string[] trimmed = new string[nbre];
    // Fill output array with only those lines that are NOT NULL
    for(i=0, j=0; i < items.Length; ++i)
    {
      if (null != (res=items[i]))
      {
        trimmed[j++] = res;
      }
    }
    return trimmed;
  }
  #endregion

  #region Pocketmethods
  /// <summary>
  /// The indexer class is chosen by rank, from 1 to 15; for example, an int[,] gives
  /// ArrayIndexer2&lt;int&gt;, and a rank above 15 gives null.
  /// </summary>
  internal static Type
  ArrayIndexerType(Array arr,Type t)
  {
    switch(arr.Rank - 1)
    {
      case  0:return typeof(ArrayIndexer1<>).MakeGenericType(new Type[]{t});
      case  1:return typeof(ArrayIndexer2<>).MakeGenericType(new Type[]{t});
      case  2:return typeof(ArrayIndexer3<>).MakeGenericType(new Type[]{t});
      case  3:return typeof(ArrayIndexer4<>).MakeGenericType(new Type[]{t});
      case  4:return typeof(ArrayIndexer5<>).MakeGenericType(new Type[]{t});
      case  5:return typeof(ArrayIndexer6<>).MakeGenericType(new Type[]{t});
      case  6:return typeof(ArrayIndexer7<>).MakeGenericType(new Type[]{t});
      case  7:return typeof(ArrayIndexer8<>).MakeGenericType(new Type[]{t});
      case  8:return typeof(ArrayIndexer9<>).MakeGenericType(new Type[]{t});
      case  9:return typeof(ArrayIndexer10<>).MakeGenericType(new Type[]{t});
      case 10:return typeof(ArrayIndexer11<>).MakeGenericType(new Type[]{t});
      case 11:return typeof(ArrayIndexer12<>).MakeGenericType(new Type[]{t});
      case 12:return typeof(ArrayIndexer13<>).MakeGenericType(new Type[]{t});
      case 13:return typeof(ArrayIndexer14<>).MakeGenericType(new Type[]{t});
      case 14:return typeof(ArrayIndexer15<>).MakeGenericType(new Type[]{t});
    }
    return null;
  }
  #endregion

  #region Obtaining Definitive Objects

  /// <summary>
  /// The default members are found through DefaultMemberAttribute, and the result is a handle to a
  /// member list of the properties with that name; the result is null when the type has no single
  /// such attribute or when an exception occurs, in which case the exception is displayed.
  /// </summary>
  internal unsafe static tagGCHANDLE*
  _FindNetDefaultProp(
    sTelsalinInterfaces *sdyalog,
    object obj,
    Type t,
    tagGCHANDLE **gc_indexer,
    uint *fnsyn)
  {
    Object[] defaultMember;
    MemberInfo[] mis;
    PropertyInfo[] pis;
    object[] ProtoArgs = null;
    Type IndexerType = null;
    object Indexer = null;
    // Search for default member
    mis = null;
    pis = null;
    try
    {
      string DefaultMemberName;
      defaultMember = t.GetCustomAttributes(
        typeof(System.Reflection.DefaultMemberAttribute),
        true);
      // Arrays carry no DefaultMemberAttribute, so the array is wrapped in the indexer class for
      // its rank, the wrapper is saved into *gc_indexer, and the search is repeated on the
      // wrapper's type.
      if (defaultMember.Length == 0 && t.IsArray)
      {
        ProtoArgs = new object[1];
        ProtoArgs[0] = obj;
        IndexerType = ArrayIndexerType((Array)obj, t.GetElementType());
        Indexer = Activator.CreateInstance(IndexerType, ProtoArgs);
        *gc_indexer = SaveObject((object)Indexer);
        // The recursive call passes null for gc_indexer, which is only written on the array path.
        return _FindNetDefaultProp(
          sdyalog,
          Indexer,
          IndexerType,
          null,
          fnsyn);
      }
      // *fnsyn is written only on this path; when no attribute is found, it keeps its old value.
      if ((1 == defaultMember.Length))
      {
        DefaultMemberName =
          ((System.Reflection.DefaultMemberAttribute)defaultMember[0]).MemberName;
        mis = t.FindMembers(
          MemberTypes.Property,
          BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance,
          Type.FilterName,
          DefaultMemberName);
        pis = new PropertyInfo[mis.Length];
        *fnsyn = 0;
        for (int i = 0; i < mis.Length; ++i)
        {
          // Bit 4 is set as soon as one matching property has index parameters, and later
          // properties are not checked; for example, String's "Chars" takes one int index, so
          // fnsyn becomes 4.
          if (0 == *fnsyn)
          {
            ParameterInfo[] pars = ((PropertyInfo)mis[i]).GetIndexParameters();
            if (0 != pars.Length)
            {
              *fnsyn |= 4u; // indexer
            }
          }
          pis[i] = mis[i] as PropertyInfo;
        }
        return SaveObject(MemberList(pis, 2));
      }
    }
    catch (Exception e)
    {
      _DisplayException(sdyalog, e, 0);
    }
    return null;
  }
  #endregion

  // the truth about types

  internal unsafe static tagGCHANDLE*
  _GetMyType(
    sTelsalinInterfaces *sdyalog,
    tagGCHANDLE *ptype,
    tagGCHANDLE *ac, 
    Char *name)
  {
    string n = new string(name);
    Type t;
    // With a parent type, the name is looked up as a nested type, and the one-argument
    // GetNestedType finds only public ones; otherwise it is resolved through _IsType against the
    // assembly cache.
    if (ptype != null)
    {
      t = ((Type)GetSavedObject(ptype)).GetNestedType(n);
    }
    else
    {
      t = _IsType(ac, n);
    }
    return SaveObject(t);
  }

  /// <summary>
  /// The result is the plain concatenation, all first and then some, with duplicates kept; for
  /// example, [A,B] and [B,C] give [A,B,B,C].
  /// </summary>
  static internal Type[]
  UnionObject(Type[] all, Type[] some)
  {
    int i, j;
    Type[] result;
    int nr_all = all.Length;
    result = new Type[some.Length + nr_all];
    for (i=0; i < nr_all; ++i)
    {
      result[i] = all[i];
    }
    for (j=0; j < some.Length; ++j, ++i)
    {
      result[i] = some[j];
    }
    return result;
  }

  /// <summary>
  /// The result is the elements of some that do not appear in all; note the order of the arguments.
  /// For example, all [A,B] and some [B,C] give [C], and repeated entries in some are each kept.
  /// </summary>
  static internal Type[]
  DifferenceObject(Type[] all, Type[] some)
  {
    Type[] r;
    int i;
    int ignored;
    int nr;
    ArrayList array = new ArrayList();

    for (i=0; i < some.Length; ++i)
    {
      // The inner loop stops at the first match, because ignored becomes nonzero.
      for (ignored = 0, nr=0; ignored == 0 && nr < all.Length; ++nr)
      {
        ignored |= (all[nr] == some[i]) ? 1 : 0;
      }
      if (0 == ignored)
      {
        array.Add(some[i]);
      }
    }
    r = new Type[array.Count];
    System.Array x = array.ToArray(typeof(Type));
    for (i=0; i<array.Count; ++i)
    {
      r[i] = x.GetValue(i) as System.Type;
    }
    return r;
  }

  #region Member and object existence scans

  // I) _GetMemberFlags
  internal unsafe static uint
  _GetMemberFlags(
    tagGCHANDLE *type,
    char *name,
    uint nlen)
  {
    // Only the first method that FindMembers returns for the name is inspected; flags are 0 when
    // no instance method, public or not, has that name, and a public virtual match gives 0x8001.
    uint result = 0;
    MemberInfo[] minfo;
    string n = AVToString(name, nlen);
    Type t = (Type)GetSavedObject(type);

    result = 0;

    minfo = t.FindMembers(
      MemberTypes.Method,
      BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance,
      System.Type.FilterName,
      n);
    if (minfo.Length > 0)
    {
      result =
        (((MethodInfo)minfo[0]).Attributes & MethodAttributes.Virtual) == 0
        ? 0u : 0x8000u;  // overridable
      result |=
        (((MethodInfo)minfo[0]).Attributes & MethodAttributes.Static) != 0
        ? 0x40u : 0u;    // static
      result |=
        (((MethodInfo)minfo[0]).Attributes & MethodAttributes.MemberAccessMask) == MethodAttributes.Public
        ? 1u : 0u;       // public
    }
    return result;
  }

  // II) _ClassImplementsMember
  internal unsafe static uint
  _ClassImplementsMember(
    tagGCHANDLE *cType,
    tagGCHANDLE *iType,
    char *name,
    uint n_len)
  {
    int i;
    Type[] args;
    ParameterInfo[] pars;
    MethodInfo mMethod;
    MethodInfo cMethod;
    string n;
    Type t1 = (Type)GetSavedType(null, cType);
    Type t2 = (Type)GetSavedType(null, iType);
    n = new string(name, 0, (int)n_len);

    // Can we extract a signature? Each overload of the name is matched in turn.
    MemberInfo[] overloads = t2.GetMember(
      n,
      MemberTypes.Method,
      BindingFlags.Instance|BindingFlags.Public|BindingFlags.FlattenHierarchy);
    cMethod = null;
    // The loop keeps going only while every earlier overload was found in the class, so it stops
    // at the first overload the class lacks, which leaves cMethod null and the result 0; an
    // interface with no method of that name also gives 0.
    for (int k = 0; k < overloads.Length && (0 == k || null != (object)cMethod); ++k)
    {
      mMethod = (MethodInfo)overloads[k];
      pars = mMethod.GetParameters();
      args = new Type[pars.Length];
      for (i=0; i < args.Length; ++i)
      {
        args[i] = pars[i].ParameterType;
      }
      // The class must declare a public method with the same name and parameter types as each of
      // the interface's methods. Return type is not compared.
      cMethod = t1.GetMethod(n, args);
    }
    return null != (object)cMethod ? 1u : 0u;
  }

  #endregion

  #region Functions for Object Map
  /// <summary>
  /// Units are counted up to the terminating zero, which is not included; the scan has no upper
  /// bound.
  /// </summary>
  unsafe static internal UInt32
  symlen(
    UInt16* sp
    )
  {
    UInt32 ret = 0;

    while (*sp != 0)
    {
      sp++;
      ret++;
    }
    return ret;
  }

  /// <summary>
  /// Each 16-bit unit is copied as one char, so surrogate pairs pass through as two chars.
  /// </summary>
  unsafe static internal String SymToString(Pocket* sym)
  {
    int i;
    ushort *cp;
    char[] x;
    int n;
    ushort *sp = (ushort*)((byte*)sym + PockSymbolOffset);
    n = (int)symlen(sp);
    x = new char[n];
    cp = sp;
    for (i=0; i<n; ++i)
    {
      x[i] = (char)*cp;
      cp++;
    }
    return new string(x);
  }
  #endregion

  /// <summary>
  /// Handles whose targets are null or not IDisposable are skipped; the first exception stops the
  /// loop, so later handles are not disposed, and the result is 11 instead of 0.
  /// </summary>
  internal unsafe static int _CallDispose(
      sTelsalinInterfaces* sdyalog,
      tagGCHANDLE** handles,
      uint n)
  {
    uint i;
    IDisposable d;
    int ok = 0;
    try
    {
      for(i=0; i<n; ++i)
      {
        d = GetSavedObject(handles[i]) as IDisposable;
        if (null != d)
        {
          TelsalinNet.Utils.CallDispose(d);
        }
      }
    }
    catch(Exception ex)
    {
      _DisplayException(sdyalog, ex, 0);
      ok = 11;
    }
    return ok;
  }

  ///**********************
  /// APLAV TO OBJECT MAP
  ///**********************

  // Write the shape of a .NET array into the pocket and set up the
  // bounds and the starting element index.
  unsafe static internal void
  FillArrayBounds(
    Array a,
    Pocket* p,
    int[] lower,
    int[] upper,
    int[] elem)
  {
    // Each extent is written as upper - lower + 1, so bounds 1..5 give 5, and elem starts at each
    // axis's lower bound; lower, upper and elem must each have at least rank entries.
    int rank = a.Rank;
    int* dp = (int*)PockShape(p);
    for (int i = 0; i < rank; ++i, ++dp)
    {
      upper[i] = a.GetUpperBound(i);
      lower[i] = a.GetLowerBound(i);
      *dp = 1 - lower[i] + upper[i];
      elem[i] = lower[i];
    }
  }

  unsafe static internal Pocket*
  ObjectToPock(sTelsalinInterfaces* sdyalog, object obj)
  {
    return ConvertObjectToPock(sdyalog, obj, 1, 0u);
  }

  /// <summary>
  /// The pocket is stored into lp even when it is null, and the return value tells the two cases
  /// apart: 1 for a pocket, 0 for null.
  /// </summary>
  unsafe static internal int
  ObjectToPock(sTelsalinInterfaces* sdyalog, object obj, LOCALP* lp)
  {
    Pocket* p = ConvertObjectToPock(sdyalog, obj, 1, 0u);
    *(Pocket**)lp = p;
    return (null == p) ? 0 : 1;
  }

  unsafe static internal Pocket*
  ObjectToNewPock(sTelsalinInterfaces* sdyalog, object obj, uint gchandle_flags)
  {
    return ConvertObjectToPock(sdyalog, obj, 0, gchandle_flags);
  }

  // From the APLAV, obtain the bounding shape of the APLAV as
  // product of its shape vector terms.
  unsafe static internal uint
  Bound(Pocket* p)
  {
    uint b = 0;
    if (null != p)
    {
      UInt32 s = PockFlags(p);
      // Only for the classes with low nibble 7 or 15 is the bound the product of the extents; a
      // 2×3 array gives 6, any zero extent gives 0, and rank 0 gives 1, the empty product.
      switch (s & 15)
      {
        case 7:
        case 15:
          {
            uint rt;
            uint *lp;
            b = 1;
            for (rt = (s >> 4) & 15, lp = (uint*)PockShape(p); rt != 0; --rt, ++lp)
            {
              b *= *lp;
            }
          }
          break;
        default: 
          {
            // Only the low 16 bits of the flags word are compared here, and the bound is 1 on a
            // match or for a function, otherwise 0; a null pocket also gives 0.
            ushort h = *(ushort*)((byte*)p + PockFlagsOffset);
            if (h == 0x58D5 || h == 0xA005 || null != _IsFunction(p))
            {
              b = 1;
            }
          }
          break;
      }
    }
    return b;
  }

  unsafe static internal string AVToString(char *buf, uint len)
  {
    return new string(buf, 0, (int)len);
  }

  unsafe static internal string AVToString(char *buf)
  {
    return new string(buf);
  }

  // Convert an APLAV to a string if that APLAV is character
  unsafe static internal char[]
  APLWCHAR32ToCharVector(
    Pocket *p)
  {
    uint elems, n;
    uint *cp;
    char[] data;
    UInt32 i = 0;
    UTF32Encoding encoding = new UTF32Encoding();

    // Data starts right after the rank extent words, and each element is one 32-bit code point.
    elems = Bound(p);
    cp = (uint*)(PockShape(p) + PockRank(p) * 4);
    if (0 < elems)
    {
      for (n = elems; n != 0; --n)
      {
        byte[] bytes = BitConverter.GetBytes(*cp);
        i += (uint)encoding.GetCharCount(bytes);
        cp += 1;
      }
    }
    // The first pass has counted the UTF-16 chars each code point needs, so the second pass fills
    // the array exactly; a code point above U+FFFF, such as U+1F600, takes 2 chars.
    data = new char[i];
    cp = (uint*)(PockShape(p) + PockRank(p) * 4);
    i = 0;
    byte[] conversionBytes;
    if (0 < elems)
    {
      for (n = elems; n != 0; --n)
      {
        conversionBytes = BitConverter.GetBytes(*cp);
        i = (uint)encoding.GetChars(conversionBytes, 0, 4, data, (int)i) + i;
        cp += 1;
      }
    }
    return data;
  }
  
  unsafe static internal string
  PockToString(
    Pocket *p
    )
  {
    if (null != p)
    {
      uint i;
      uint bound = Bound(p);
      UInt32 t = PockFlags(p);
      // The element type is bits 8–11 of the flags; types 1–6 and any value above 9 fall through
      // to the exception.
      switch ((int)(t>>8) & 15)
      {
        case 0:
        {
          // Type 0 data is one ⎕AV index per byte, starting after rank*4 bytes of shape.
          char[] x = new char[bound];
          byte* bp = PockShape(p) + 4 * ((t >> 4) & 15);
          for(i=0; i<bound; ++i)
            x[i] = TelsalinNet.AV.ToUnicode(bp[i]);
          return new string(x);
        }
        // These types are not character data and fall through to the throw below.
        case 1:
        case 2:
        case 3:
        case 4:
        case 5:
        case 6:
        {
          break;
        }
        // Each byte is widened directly to a char, with no table lookup.
        case 7:
        {
          char[] x = new char[bound];
          byte* bp = PockShape(p) + 4 * ((t >> 4) & 15);
          for(i=0; i<bound; ++i)
          {
            x[i] = (char)*bp;
            bp++;
          }
          return new string(x);
        }
        // The UTF-16 data is copied straight from the pocket; for a rank-1 array of 3 chars it
        // starts at byte 16.
        case 8:
        {
          return new string(
            (Char*)(PockShape(p) + 4 * ((t >> 4) & 15)),
            0,
            (int)bound);
        }
        case 9:
        {
          return new string(APLWCHAR32ToCharVector(p));
        }
      }
      throw new TelsalinNoConversionException(
        "APL array is or contains an element of an unsupported type");
    }
    return null;
  }

  /// <summary>
  /// val is stored at index elem as 0 or 1 in the element type chosen by as_type, and when inc is
  /// nonzero elem is then advanced like an odometer, last axis fastest, within dims.
  /// </summary>
  static internal void
  FillValueArray(
    Array arrayPtr,
    int val, int [] elem,
    int [] dims,
    int inc, 
    int as_type)
  {
    byte b;
    decimal c;
    bool conv;
    int last, al, other;
    int rank = dims.Length;
    // decimals cannot be cast to bool
    switch(as_type)
    {
      case 3:  // bit
          conv = (val == 0 ? false : true);
          arrayPtr.SetValue((object)conv, elem);
        break;
      case 13: // decimal
          c = (decimal)(val == 0 ? 0 : 1);
          arrayPtr.SetValue((object)c, elem);
        break;
      default:
          b = (byte)(val == 0 ? 0 : 1);
          arrayPtr.SetValue((object)b, elem);
        break;
    }
    // Now increment (widely used):
    if (0 != inc)
    {
      // For example, with dims [2,3] and elem [0,2], the last axis goes to 3, which carries to
      // [1,0]; callers pass inc 0 for the final element, so the carry never reaches past axis 0.
      last = rank - 1;
      elem[last] = elem[last] + 1;
      for (al = last; al >= 0; --al)
      {
        other = al - 1;
        if (elem[al] >= dims[al])
        {
          elem[other] = elem[other] + 1;
          elem[al] = 0;
        }
      }
    }
  }

  // Returns an .NET array of booleans that is a typecast of the
  // contents of an APLAV of NSTAT NINT
  unsafe static internal Array
  APLLONGPockToBoolArray(
    sTelsalinInterfaces *sdyalog,
    Pocket *p
    )
  {
    int i;

    // The 32-bit values are read in pocket order, and each nonzero value becomes true; for
    // example, a 2×2 array holding 0 5 0 -1 gives false, true, false, true.
    UInt32 bound = Bound(p);
    UInt32 rank = PockRank(p);
    Int32 irank = (Int32)rank;
    Int32 inc;
    Int32 *ip = (Int32*)(PockShape(p) + rank * 4);

    Int32[] dims = new Int32[(Int32)rank];
    Int32[] mdims = new Int32[irank];
    for (i=0; (uint)i < PockRank(p); ++i)
      dims[i] = 0;

    uint *lp;
    // Obtain dimensions
    for (i=0, lp = (uint*)PockShape(p); i < irank; ++i, ++lp)
    {
      // mdims holds the extents, used both to size the array and as the limits of the odometer;
      // dims starts at all zeros and acts as the running index.
      mdims[i] = (int)*lp;
    }
  
    Array arrayPtr = Array.CreateInstance(typeof(bool), mdims);

    if (0 < bound)
    {
      for (i=0; i < (Int32)bound; ++i, ip += 1)
      {
        // Only the last element skips the advance, so the index is not carried past the first
        // axis.
        inc = (i < ((Int32)bound - 1)) ? 1 : 0;
        FillValueArray(
          arrayPtr,
          *ip,
          dims,
          mdims,
          inc,
          3);
      }
    }
    return arrayPtr;
  }

  unsafe static internal Array
  APLINTGPockToBoolArray(
    sTelsalinInterfaces *sdyalog,
    Pocket *p
    )
  {
    int i;

    uint bound = Bound(p);
    uint rank = PockRank(p);
    int irank = (int)rank;
    int inc;
    // This is the same walk as the 32-bit version, but each element is a 16-bit integer.
    Int16 *ip = (Int16*)(PockShape(p) + rank * 4);
    Int32[] dims = new Int32[(Int32)rank];
    Int32[] mdims = new Int32[irank];
    for (i=0; (uint)i < PockRank(p); ++i)
      dims[i] = 0;

    uint *lp;
    // Obtain dimensions
    for (i=0, lp = (uint*)PockShape(p); i < irank; ++i, ++lp)
    {
      mdims[i] = (int)*lp;
    }

    Array arrayPtr = Array.CreateInstance(typeof(bool), mdims);

    if (0 < bound)
    {
      for (i=0; i < (Int32)bound; ++i, ip += 1)
      {
        inc = (i < ((Int32)bound - 1)) ? 1 : 0;
        FillValueArray(
          arrayPtr,
          *ip,
          dims,
          mdims,
          inc,
          3);
      }
    }
    return arrayPtr;
  }
  unsafe static internal Array
  APLSINTPockToBoolArray(
    sTelsalinInterfaces *sdyalog,
    Pocket *p
    )
  {
    int i, inc;
    uint bound = Bound(p);

    uint rank = PockRank(p);
    int irank = (int)rank;
    // This is the same walk again, with one signed byte per element.
    sbyte *ip = (sbyte*)(PockShape(p) + rank * 4);

    int[] dims = new Int32[(Int32)rank];
    int[] mdims = new Int32[irank];
    for (i=0; (uint)i < PockRank(p); ++i)
      dims[i] = 0;

    uint *lp;
    // Obtain dimensions
    for (i=0, lp = (uint*)PockShape(p); i < irank; ++i, ++lp)
    {
      mdims[i] = (int)*lp;
    }

    Array arrayPtr = Array.CreateInstance(typeof(bool), mdims);

    if (0 < bound)
    {
      for (i=0; i < (Int32)bound; ++i, ip += 1)
      {
        inc = (i < ((Int32)bound - 1)) ? 1 : 0;

        FillValueArray(
          arrayPtr,
          *ip,
          dims,
          mdims,
          inc,
          3);
      }
    }
    return arrayPtr;
  }

  /// <summary>
  /// A null handle, or one made in another application domain, gives false.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  unsafe static internal bool
  IsHandleInCurrentDomain(tagGCHANDLE *handle)
  {
    bool ok = false;
    if (handle != null)
    {
      int did = AppDomain.CurrentDomain.Id;
      ok = (handle->did == did) ? true : false;
    }
    return ok;
  }

  unsafe static internal void
  TraceHandle(string desc, tagGCHANDLE *handle)
  { }

  /// <summary>
  /// Only handles from this domain are dereferenced; a null or foreign handle gives null, and any
  /// exception while converting or reading the handle also gives null.
  /// </summary>
  unsafe static internal Object
  GetSavedObject(tagGCHANDLE *i)
  {
    Object r = null;
    GCHandle gch;
    try
    {
      if (IsHandleInCurrentDomain(i)) // Belongs to me, used in bridge only
      {
        IntPtr z = new IntPtr(i->handle);
        gch = (GCHandle)z;
        r = (object)(gch.Target);
      }
    }
    catch (Exception)
    {
    }
    return r;
  }

  unsafe static internal void
  _DumpObjectsToPocket(void* vdyalog, void* lp)
  {
    CreateDumpObjectsPocket(vdyalog, lp, 0);
  }
  /// <summary>
  /// The block comes from the process heap, zero-filled, and HeapAlloc returns null on failure
  /// because exception generation is not requested.
  /// </summary>
  unsafe static internal void*
  ProcessAlloc(uint size)
  {
    return HeapAlloc(
      GetProcessHeap(),
      8u, // HEAP_ZERO_MEMORY
      size);
  }
  /// <summary>
  /// The pointer must come from ProcessAlloc or from the same process heap.
  /// </summary>
  unsafe static internal void
  ProcessFree(void *ptr)
  {
    HeapFree(GetProcessHeap(), 0, ptr);
  }
}
