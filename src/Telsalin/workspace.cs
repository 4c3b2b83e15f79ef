/*
 * Builds a dynamic assembly from a workspace by setting its assembly-level custom attributes,
 * filling an AssemblyName with version and strong-name key data, embedding the workspace file as a
 * byte-array attribute, and emitting a loader type whose static constructor may load assemblies
 * from the executable's folder. The attribute methods all write to _AssemblyBuilder, so it must be
 * set before any of them run. _verInfo has to be filled, by BuildVersionInfoCache or
 * BuildAssemblyName, before the version methods read it. AddIsolationAttribute stores _isolation,
 * which later decides what EmitBridgeLoader emits. The namespace below adds an exception type,
 * diagnostic getters and an index-based comparer.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using TelsalinNet;

internal partial class TelsalinWorkspace
{
    public AssemblyBuilder _AssemblyBuilder;
    public ModuleBuilder _ModuleBuilder;
    public TypeBuilder _LocalBridgeLoader;
    public AssemblyName _AssemblyName;
    public Hashtable _NamespaceDictionary;
    public String _File;
    /// <summary>
    /// Stays null until AddSourceFileAttribute records the first non-empty source path; after that,
    /// later calls add no further attribute.
    /// </summary>
    public unsafe char* _src_file;
    public int _ptrs;
    public int _save;
    public int _flags;
    public int _had_error;
    /// <summary>
    /// Set by AddIsolationAttribute; EmitBridgeLoader emits a loading type initializer only when
    /// this is 3.
    /// </summary>
    public int _isolation;
    public unsafe sTelsalinInterfaces* sdyalog;
    /// <summary>
    /// Table with one row per entry: column 0 holds an attribute type name and column 1 holds its
    /// string value.
    /// </summary>
    public string[,]  _verInfo;

    //Add TELSALIN debugging attribute flag
    public void AddTelsalinDebugAttribute(int debug)
    {
	Type[] ctorParams = new Type[] { typeof(int) };
	object[] ctorArgs = new object[] { debug };
	// GetConstructor matches the exact signature, so the attribute type needs a constructor taking
	// a single int.
	CustomAttributeBuilder customAttr = new CustomAttributeBuilder(typeof(TelsalinDebugAttribute).GetConstructor(ctorParams), ctorArgs);
	this._AssemblyBuilder.SetCustomAttribute(customAttr);
    }
    //Add TELSALIN Isolation attribute
    public void AddIsolationAttribute(int isolation)
    {
	Type[] ctorParams = new Type[] { typeof(int) };
	object[] ctorArgs = new object[] { isolation };
	CustomAttributeBuilder customAttr = new CustomAttributeBuilder(typeof(TelsalinIsolationAttribute).GetConstructor(ctorParams), ctorArgs);
	// Recorded here so that EmitBridgeLoader, called later, can choose its initializer body.
	this._isolation = isolation;
	this._AssemblyBuilder.SetCustomAttribute(customAttr);
    }
    //Add TELSALIN CommandLineAttribute
    public void AddCommandLineAttribute(String cmdline)
    {
	Type[] ctorParams = new Type[] { typeof(string) };
	object[] ctorArgs = new object[] { cmdline };
	CustomAttributeBuilder customAttr = new CustomAttributeBuilder(typeof(TelsalinCommandLineAttribute).GetConstructor(ctorParams), ctorArgs);
	this._AssemblyBuilder.SetCustomAttribute(customAttr);
    }

    //Add AllowPartiallyTrustedCallersAttribute
    public void AddPartiallyTrustedAttribute()
    {
	Type[] ctorParams;
	object[] ctorArgs;
	CustomAttributeBuilder customAttr;
	// Empty argument and parameter arrays select the parameterless constructor.
	ctorArgs = Utils.EmptyObjectArray;
	ctorParams = Utils.EmptyTypeArray;
	customAttr = new CustomAttributeBuilder(typeof(AllowPartiallyTrustedCallersAttribute).GetConstructor(ctorParams),ctorArgs);
	this._AssemblyBuilder.SetCustomAttribute(customAttr);
    }
    // Add CustomAttribute
    public unsafe void AddStringAttribute(Type t, object[] args)
    {
	// The constructor signature is built from the runtime types of the arguments, so a single
	// string value looks up a constructor taking one string.
	int ix, nargs=args.Length;
	Type[] ctorParams = new Type[1];
	ConstructorInfo ci;
	for(ix=0;ix<nargs;++ix)
	    ctorParams[ix]=args[ix].GetType();	    
	ci = t.GetConstructor(ctorParams);
	// When no matching constructor exists, the attribute is skipped and a status message is
	// written instead of an exception being thrown.
	if (null!=ci)
	{
	    CustomAttributeBuilder customAttr;
	    customAttr = new CustomAttributeBuilder(ci,args);
	    this._AssemblyBuilder.SetCustomAttribute(customAttr);
	}
	else
	{
	    Module1.OutputStatusString(this.sdyalog,0,"Could not find a constructor for CustomAttribute \""+t.Name+"\" that accepts a single string parameter.\n"+
					     "Custom attributes that require different constructor parameters should be specified in the assembly's APL code rather than the Version Information Dialog.\n"+
					     "This attribute has been omitted.",4);
	}
    }
    // Add StrongName key to assembly (name) used in signing
    public void AddAssemblyKeyFileAttribute(String keyName)
    {
	Type[] ctorParams;
	object[] ctorArgs;
	CustomAttributeBuilder customAttr;
	ctorParams = new Type[] { typeof(string) };
	ctorArgs = new Object[] { keyName };
	customAttr = new CustomAttributeBuilder(typeof(AssemblyKeyFileAttribute).GetConstructor(ctorParams),ctorArgs);
	this._AssemblyBuilder.SetCustomAttribute(customAttr);
    }
    public void AddDelaySignAttribute()
    {
	Type[] ctorParams;
	object[] ctorArgs;
	CustomAttributeBuilder customAttr;
	ctorParams = new Type[] { typeof(bool) };
	ctorArgs = new Object[] { true };
	customAttr = new CustomAttributeBuilder(typeof(AssemblyDelaySignAttribute).GetConstructor(ctorParams),ctorArgs);
	this._AssemblyBuilder.SetCustomAttribute(customAttr);
    }
    public unsafe void AddVersionAttributes()
    {
	int ix;
	int count = this._verInfo.GetLength(0);
	for(ix=0;ix<count;ix++)
	{
	    string attr = this._verInfo[ix,0];
	    string value = this._verInfo[ix,1];
	    // The name is tried in three forms; for example "AssemblyTitle" fails as given and with
	    // the System.Reflection prefix, then resolves as System.Reflection.AssemblyTitleAttribute.
	    Type t = Type.GetType(attr);
	    if (null==t)
	    {
		t = Type.GetType("System.Reflection."+attr);
	    }
	    if (null==t)
	    {
		t = Type.GetType("System.Reflection."+attr+"Attribute");
	    }
	    if (null==t)
	    {
		Module1.OutputStatusString(this.sdyalog,0,"CustomAttribute type \""+attr+"\" could not be found in any of the referenced assemblies. Omitted.",4);
		continue;
	    }
	    this.AddStringAttribute(t,new object[] { value });
	}
	// Called after every attribute has been set, so the unmanaged version resource is generated
	// from the attributes just added.
	this._AssemblyBuilder.DefineVersionInfoResource();	
    }
    public unsafe void BuildVersionInfoCache(tagDYALOGWORKSPACEINFO *info)
    {
	// The cast requires the converted value to be a two-dimensional string array; any other shape
	// throws.
	this._verInfo = (string[,])Module1.PockToObject(sdyalog,info->verInfo);
    }
    public unsafe void AddAssemblyNameVersion()
    {
	int ix, count;
	string s;
	String attr, value;
	// With no version table, the method does nothing and the AssemblyName keeps no version.
	if (null != this._verInfo)
	{
	    count = this._verInfo.GetLength(0);
	    for(ix=0;ix<count;ix++)
	    {
		attr = this._verInfo[ix,0];
		value = this._verInfo[ix,1];
		// The comparison is case-insensitive and accepts either spelling. The first matching row
		// wins, and ix stays on it so the catch block can rewrite that row.
		if (0==String.Compare("AssemblyVersionAttribute", attr, true) ||
		    0==String.Compare("AssemblyVersion", attr, true))
		{
		    goto DoAssign;
		}
	    }
	    goto DoNothing;
	DoAssign:
	    try
	    {
		this._AssemblyName.Version = new System.Version(value);
	    }
	    catch (Exception exc)
	    {
		this._verInfo[ix,1] = "0.0.0.0";
		s = "Invalid AssemblyVersionAttribute \"" + value + "\": ";
		s = s + exc.Message + "\n";
		s = s + "Version set to \"0.0.0.0\"";
		Module1.OutputStatusString(this.sdyalog,0,s,4);
	    }	    
	}
    DoNothing: ;
    }
    public unsafe void AttachStrongNameKeyInfo(tagDYALOGWORKSPACEINFO *info)
    {
	System.Reflection.StrongNameKeyPair keyPair;
	// The key file path is read as a null-terminated UTF-16 string that starts 2600 bytes into
	// info->file.
	String file = new String((char*)((byte*)info->file+2600));
	// Key data is attached only when bit 0x100000 of _flags is set.
	if ((0 != (this._flags & 0x100000)) &&
	    (null != file))
	{
	    System.IO.FileStream fs = System.IO.File.OpenRead(file);
	    try
	    {
		byte[] encodedKeyPair = new byte[(int)fs.Length];
		// The whole file is read into one buffer sized from the stream length.
		fs.Read(encodedKeyPair,0,(int)fs.Length);
		fs.Close();
		keyPair = new System.Reflection.StrongNameKeyPair(encodedKeyPair);
		try
		{
		    // If reading PublicKey throws ArgumentException, keyPair is cleared so the branches
		    // below treat the file bytes as a bare public key.
		    byte[] publicKey = keyPair.PublicKey;
		}
		catch(ArgumentException)
		{
		    keyPair = null;
		}
		// With bit 0x200000 set, only a public key is assigned, taken from the key pair if one was
		// parsed or else from the raw file bytes. Without that bit, a full key pair is required,
		// and a file lacking one makes the method throw.
		if (0!=(this._flags & 0x200000))
		{
		    if (null != keyPair)
		    {
			this._AssemblyName.SetPublicKey(keyPair.PublicKey);
		    }
		    else
		    {
			this._AssemblyName.SetPublicKey(encodedKeyPair);
		    }
		}
		else
		{	
		    if (null != keyPair)
		    {
			this._AssemblyName.KeyPair = keyPair;
		    }
		    else
		    {
			throw new System.ArgumentException("Strong name key file is missing the private key needed for signing",file);
		    }
		}
	    }
	    finally
	    {
		if (fs != null)
		    ((IDisposable)fs).Dispose();
	    }
	}
    }
    public unsafe void BuildAssemblyName(String Name,tagDYALOGWORKSPACEINFO *info)
    {
	this._AssemblyName = new AssemblyName();
	this._AssemblyName.Name = Name;
	// The table is loaded first because AddAssemblyNameVersion reads it; the key data is then
	// attached to the same AssemblyName.
	this._verInfo = (string[,])Module1.PockToObject(sdyalog,info->verInfo);
	this.AddAssemblyNameVersion();
	this.AttachStrongNameKeyInfo(info);
    }
    public unsafe void EmitBridgeLoader()
    {
	ILGenerator LocalLoaderIL;
	Type[] CopyParams,AssemblyLoadParams,SubstringParams;
	int isolated,localbridge;
	TypeBuilder tb = this._ModuleBuilder.DefineType("Telsalin.TelsalinLocalBridgeLoader",TypeAttributes.Public);
        tb.DefineField("$LocalBridgeAssembly",typeof(System.Reflection.Assembly),FieldAttributes.Static | FieldAttributes.Private | FieldAttributes.FamANDAssem);
	// localbridge is 1 when bit 8 of _flags is clear, and isolated is its inverse; both values are
	// passed on to Module1 calls.
	localbridge = (0==(this._flags & 8)) ? 1 : 0;
	isolated = (0==localbridge) ? 1 : 0;
	Module1.vl(32,isolated,1);
	
	// The returned characters become the second file name that the emitted initializer loads.
	char* fn_ptr = Module1.vm(32,isolated,1);
	CopyParams = new Type[] { typeof(string), typeof(string) };
	AssemblyLoadParams = new Type[] { typeof(string) };
	SubstringParams = new Type[] { typeof(int) };
	// The IL goes into the type initializer, which runs once, the first time the generated type is
	// used.
	LocalLoaderIL = tb.DefineTypeInitializer().GetILGenerator();
	if (this._isolation == 3)
	{
	    LocalLoaderIL.Emit(OpCodes.Call, typeof(System.Reflection.Assembly).GetMethod("GetExecutingAssembly")); // EXE Asm
	    LocalLoaderIL.Emit(OpCodes.Callvirt,typeof(Assembly).GetProperty("CodeBase").GetGetMethod()); // PathUrl
	    LocalLoaderIL.Emit(OpCodes.Ldc_I4_8);
	    LocalLoaderIL.Emit(OpCodes.Call,typeof(String).GetMethod("Substring",SubstringParams));
	    LocalLoaderIL.Emit(OpCodes.Call,typeof(System.IO.Path).GetMethod("GetDirectoryName",AssemblyLoadParams)); // PathDir
	    LocalLoaderIL.Emit(OpCodes.Dup); // PathDir PathDir
	    LocalLoaderIL.Emit(OpCodes.Ldstr,"dyalognet.dll"); // PathDir PathDir dyalognet.dll
	    LocalLoaderIL.Emit(OpCodes.Call,typeof(System.IO.Path).GetMethod("Combine",CopyParams)); // PathDir FileTelsalinNet
	    LocalLoaderIL.Emit(OpCodes.Call,typeof(System.Reflection.Assembly).GetMethod("LoadFrom",AssemblyLoadParams)); 
	    LocalLoaderIL.Emit(OpCodes.Pop); // PathDir
	    LocalLoaderIL.Emit(OpCodes.Ldstr,new String(fn_ptr)); // PathDir Bridge.dll
	    LocalLoaderIL.Emit(OpCodes.Call,typeof(System.IO.Path).GetMethod("Combine",CopyParams)); // FilBridge
	    LocalLoaderIL.Emit(OpCodes.Call,typeof(System.Reflection.Assembly).GetMethod("LoadFrom",AssemblyLoadParams)); 
	    LocalLoaderIL.Emit(OpCodes.Pop);
	    LocalLoaderIL.Emit(OpCodes.Ret);
	}
	else
	{
	    // Any other isolation value gets an initializer that only returns.
	    LocalLoaderIL.Emit(OpCodes.Ret);
	}
	// CreateType completes the type; the builder is kept in _LocalBridgeLoader.
	tb.CreateType();
	this._LocalBridgeLoader = tb;
    }
    //Add workspace specific custom attributes
    public static void AddWorkspaceAttribute(AssemblyBuilder ass, byte[] ws)
    {
	Type[] ctorParams = new Type[] { typeof(byte[]) };
	object[] ctorArgs = new object[] { ws };
	CustomAttributeBuilder customAttr = new CustomAttributeBuilder(typeof(BinaryAttribute).GetConstructor(ctorParams), ctorArgs);
	ass.SetCustomAttribute(customAttr);
    }
    
    public unsafe void AddSourceFileAttribute(char* file)
    {
	// The first UTF-16 character is read as a short, so an empty string is skipped along with a
	// null pointer.
	if ((null != file) && (0 != *(short *)file))
	{
	    if (IntPtr.Zero == (IntPtr) this._src_file)
	    {
		this._src_file = file;
		Type[] ctorParams = new Type[] { typeof(String) };
		object[] ctorArgs = new object[] { new string(this._src_file) };
		CustomAttributeBuilder customAttr = new CustomAttributeBuilder(typeof(TelsalinSourceFileAttribute).GetConstructor(ctorParams), ctorArgs);
		this._AssemblyBuilder.SetCustomAttribute(customAttr);
	    }
	}
    }
    public unsafe void AddWorkspaceResource(char* wsid)
    {
	System.IO.Stream s;
	byte[] sData;
	int DataLen;
	// The file is opened read-only by path, and its whole contents become the byte-array attribute
	// added by AddWorkspaceAttribute.
	s = System.IO.File.Open(new string(wsid),System.IO.FileMode.Open,System.IO.FileAccess.Read);
	try {
	DataLen = (int)s.Length;
	sData = new byte[DataLen];
	s.Read(sData,0,DataLen);
	AddWorkspaceAttribute(this._AssemblyBuilder,sData);
	} finally {
 	// The stream is closed even if reading or creating the attribute throws.
 	s.Close();
	}
    }

}
namespace Telsalin {
    [Serializable]
    public class ByRefException: Exception
    {
	public ByRefException() : base("Attempt to change type or shape of value") {}
	public ByRefException(string msg) : base (msg) {}
    }
    /// <summary>
    /// Every getter builds a new value on each call: two creation and disposal counters, and arrays
    /// holding extreme doubles, NaN and negative infinity.
    /// </summary>
    public class Diagnostics {
	public static long CreateCount {
	    get { return Module1.ToTelsalinCreateCount();}
	}
	public static long DisposeCount {
	    get { return Module1.ToTelsalinDisposeCount();}
	}
	public static double[] Doubles_1 {
	    get { return new double[] {Double.MinValue,Double.MaxValue};}
	}
	public static double NaNs_0 {
	    get { return Double.NaN;}
	}
	public static double[] NaNs_1 {
            get { return new double[] {Double.NaN,Double.NegativeInfinity};}
        }
	public static double[,] NaNs_2 {
            get { return new double[,] {{Double.NaN},
					{Double.NegativeInfinity}};}
        }
    }
    
    /// <summary>
    /// Sorts indexes rather than the objects themselves. Compare(2,5) passes Refs[2] and Refs[5] to
    /// the static LessThan method and returns -1 if it yields nonzero. Otherwise it returns 1 if
    /// GreaterThan yields nonzero, and 0 if neither does.
    /// </summary>
    internal class RefComparer:IComparer {
	// IComparer interface.
	object[] Refs;
	/// <summary>
	/// This one array is reused for every comparison, so a single instance must not compare on two
	/// threads at once.
	/// </summary>
	object[] Pair;
	MethodInfo LessThan,GreaterThan;
	public RefComparer (object[] refs, MethodInfo lt, MethodInfo gt) {
	    this.Refs = refs; this.LessThan = lt; this.GreaterThan =gt;
	    this.Pair = new object[2];
	}
	public virtual int Compare(object x, object y) {
	    this.Pair[0] = this.Refs[Convert.ToInt32(x)];
	    this.Pair[1] = this.Refs[Convert.ToInt32(y)];
	    if (Convert.ToInt32(this.LessThan.Invoke(null,this.Pair))!=0) return -1;
	    return (Convert.ToInt32(this.GreaterThan.Invoke(null,this.Pair))	    !=0) ? 1 : 0;
	}
    }
}
