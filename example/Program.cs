using System;
using TelsalinHost;

// The interpreter's part: start the bridge in this AppDomain and in a named one, call a .NET
// method, and print what came back.
unsafe class Program
{
    static void Main()
    {
        var apl = new Interpreter();
        apl.Start();
        Console.WriteLine("Bridge started in this domain.");

        tagGCHANDLE* math = apl.TypeOf(apl.Using("mscorlib.dll"), "System.Math");
        Pocket* max = apl.Call(math, null, "Max", Interpreter.Make(5, new[] { 2 }, new[] { 3.5, 2.25 }));
        Console.WriteLine("System.Math.Max 3.5 2.25 = " + Interpreter.Read(max));

        var side = new Interpreter();
        tagGCHANDLE* domain = side.Start("Telsalin");
        int id = ((delegate* unmanaged[Cdecl]<int*, tagGCHANDLE*, int>)apl.Entry("GetAppDomainID"))(null, domain);
        Console.WriteLine("Bridge started in domain Telsalin, id " + id + ".");

        var slot = (tagGCHANDLE**)Interpreter.Alloc(sizeof(void*));
        *slot = domain;
        int unloaded = ((delegate* unmanaged[Cdecl]<int*, tagGCHANDLE**, int, int>)apl.Entry("BinAppDomain"))(null, slot, 1);
        Console.WriteLine(unloaded == 1 ? "Domain Telsalin unloaded." : "Domain Telsalin not unloaded.");
    }
}
