using System;
using System.Reflection;
using System.Reflection.Emit;

/**
 * An external assembly that can contain Telsalin function pointer delegates
 */
public class TelsalinDelegateAssembly
{
	/// <summary>
	/// The delegate assembly is created once, in the static constructor, for the current AppDomain
	/// and for running only. GetAssembly never returns null.
	/// </summary>
	static AssemblyBuilder _assembly = null;

	/**
	 * Get the singleton external delegate assembly
	 */
	public static AssemblyBuilder GetAssembly()
	{
		return _assembly;
	}

	static TelsalinDelegateAssembly()
	{
		AssemblyName name = new AssemblyName();
		name.Name = "Telsalin APL Delegate Assembly";
		_assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name,AssemblyBuilderAccess.Run);
	}
}
