using System;
using System.Collections;

// Exporting a workspace's classes as a .NET assembly.
internal partial class TelsalinWorkspace
{
    public unsafe TelsalinWorkspace(sTelsalinInterfaces* sdyalog, tagDYALOGWORKSPACEINFO* info, int ptrs) => throw new NotImplementedException();
    public unsafe TelsalinNamespace AddNamespace(LOCALP* Class, int id, char* name, char* @base, char* ints, char* file, tagGCHANDLE* hac, uint flags) => throw new NotImplementedException();
    public unsafe tagGCHANDLE* FinalizeWorkspace(char* name, char* resource, char* wsid) => throw new NotImplementedException();
}

unsafe internal partial class TelsalinNamespace
{
    public TelsalinNamespace AddNamespace(LOCALP* Class, int id, char* name, char* @base, char* ints, char* file, tagGCHANDLE* hac, uint flags) => throw new NotImplementedException();
    public Type GetActiveType(Hashtable _NamespaceDictionary, Pocket* p, uint flags, Type tDefault, char* desc, int strict) => throw new NotImplementedException();
    public FunctionDefinition[] GetFunctionDefinitions(LOCALP* Fn) => throw new NotImplementedException();
    public void EmitFunctionOverloads(Hashtable namespaceDictionary, LOCALP* fn) => throw new NotImplementedException();
    public void EmitField(Hashtable namespaceDictionary, LOCALP* fld, uint flags) => throw new NotImplementedException();
    public void EmitEvent(Hashtable namespaceDictionary, LOCALP* event_) => throw new NotImplementedException();
    public int FinalizeNamespace(LOCALP* Class) => throw new NotImplementedException();
    public void AddConstructorAttributes(System.Reflection.Emit.ConstructorBuilder cb, LOCALP* Fn) => throw new NotImplementedException();
    public void AddParameterAttributes(System.Reflection.Emit.ParameterBuilder pb, LOCALP* Fn) => throw new NotImplementedException();
}
