using System;

/// <summary>The bridge's entry table, kept below 2 GiB for the interpreter.</summary>
internal static class AppDomainThunks
{
    public static int Thunks;
}

/// <summary>What exported classes and delegates call to run APL code in the interpreter.</summary>
public class ToTelsalin
{
    public static long CreateCount;
    public static long DisposeCount;

    internal static unsafe sTelsalinInterfaces* InterfacesFromObject(object obj) => throw new NotImplementedException();
}

/// <summary>An exported function's name and signature.</summary>
internal class FunctionDefinition
{
    public string Name;
    public Type[] ArgTypes;
    public Type ReturnType;
}

/// <summary>Reads an assembly's metadata into the interpreter.</summary>
internal unsafe class MetadataReader
{
    readonly sTelsalinInterfaces* sdyalog;
    public MetadataReader(sTelsalinInterfaces* sdyalog) { this.sdyalog = sdyalog; }
    public int ReadAssembly(System.Reflection.Assembly a) => throw new NotImplementedException();
}

/// <summary>Hosts a WinForms control in an APL form.</summary>
internal class TelsalinControlContainer
{
    public readonly System.Windows.Forms.Control Control;
    public TelsalinControlContainer(System.Windows.Forms.Control control) { Control = control; }
}

/// <summary>Short names that a ⎕USING may give for an assembly.</summary>
internal static class AssemblyAlias
{
    public static string ResolveAssemmblyAlias(string name) => throw new NotImplementedException();
}
