using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

/// <summary>The assemblies that a ⎕USING names, asked for types and namespaces in that order.</summary>
internal class AssemblyCache
{
    List<Assembly> assemblies;

    public AssemblyCache(Assembly[] asses)
    {
        assemblies = new List<Assembly>();
        foreach (Assembly a in asses)
            if (a != null && !assemblies.Contains(a))
                assemblies.Add(a);
    }

    /// <summary>The first type of that full name in the cached assemblies, or null.</summary>
    public Type GetType(string name)
    {
        foreach (Assembly a in assemblies)
        {
            Type t = a.GetType(name, false);
            if (t != null)
                return t;
        }
        return null;
    }

    public bool ContainsNamespace(string ns)
    {
        foreach (Assembly a in assemblies)
            foreach (Type t in a.GetTypes())
                if (t.Namespace != null && (t.Namespace == ns || t.Namespace.StartsWith(ns + ".")))
                    return true;
        return false;
    }

    /// <summary>
    /// Drops the dynamic assemblies unless keep_dynamic is set, then adds the one being built, so
    /// that its types are found while it is emitted.
    /// </summary>
    public void FilterDynamicAssemblies(AssemblyBuilder ab, uint keep_dynamic)
    {
        if (keep_dynamic == 0)
            assemblies.RemoveAll(a => a.IsDynamic && a != ab);
        if (ab != null && !assemblies.Contains(ab))
            assemblies.Add(ab);
    }
}
