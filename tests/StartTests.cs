/*
 * Starts interpreters in the current domain and in a named second domain, then exercises the
 * handle layer through entries fetched with Entry: domain ids carried in handles, saving and
 * comparing handles, destroying them, and weak handles. Type handles come from
 * GetTypeFromCurrentDomain through TypeHandle, and the weak-handle test places _Compact calls
 * between its checks.
 */
using System;
using TelsalinHost;
using Xunit;

// Job 1 and the handle layer, called through the entry table as the interpreter calls them.
public unsafe class StartTests
{
    static tagGCHANDLE* TypeHandle(Interpreter apl, string name)
    {
        var find = (delegate* unmanaged[Cdecl]<char*, tagGCHANDLE*>)apl.Entry("GetTypeFromCurrentDomain");
        fixed (char* n = name)
            return find(n);
    }

    [Fact]
    public void StartsInTheCurrentDomain()
    {
        var apl = new Interpreter();
        // Start with no domain name returns null rather than a domain handle.
        Assert.True(apl.Start() == null);
        tagGCHANDLE* h = TypeHandle(apl, "System.Text.StringBuilder");
        // The handle pointer must fit below int.MaxValue, and its did field holds the owning
        // domain's id.
        Assert.True(h != null && (long)h < int.MaxValue);
        Assert.Equal(AppDomain.CurrentDomain.Id, h->did);
        Assert.Equal(1, ((delegate* unmanaged[Cdecl]<int>)apl.Entry("_Compact"))());
    }

    [Fact]
    public void StartsInANamedDomainAndUnloadsIt()
    {
        var main = new Interpreter();
        main.Start();
        var side = new Interpreter();
        // Naming a domain returns its handle; main resolves that handle's id, which differs from
        // the current domain and matches handles that side creates.
        tagGCHANDLE* domain = side.Start("Second");
        int id = ((delegate* unmanaged[Cdecl]<int*, tagGCHANDLE*, int>)main.Entry("GetAppDomainID"))(null, domain);
        Assert.NotEqual(AppDomain.CurrentDomain.Id, id);
        Assert.Equal(id, TypeHandle(side, "System.String")->did);

        // BinAppDomain takes an array of handle slots and a count; it returns 1 and nulls the
        // slot, after which a null domain handle gives id -1.
        var slot = (tagGCHANDLE**)Interpreter.Alloc(sizeof(void*));
        *slot = domain;
        Assert.Equal(1, ((delegate* unmanaged[Cdecl]<int*, tagGCHANDLE**, int, int>)main.Entry("BinAppDomain"))(null, slot, 1));
        Assert.True(*slot == null);
        Assert.Equal(-1, ((delegate* unmanaged[Cdecl]<int*, tagGCHANDLE*, int>)main.Entry("GetAppDomainID"))(null, null));
    }

    [Fact]
    public void HandlesAreSavedComparedAndDestroyed()
    {
        var apl = new Interpreter();
        apl.Start();
        var save = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*>)apl.Entry("SaveObject");
        var same = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*, int>)apl.Entry("_SameReference");
        var destroy = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, int>)apl.Entry("DestroyHandle");
        var allocated = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, uint>)apl.Entry("IsAllocated");

        // b is a second handle to the object behind a, so they compare the same while a and c
        // differ.
        tagGCHANDLE* a = TypeHandle(apl, "System.String"), b = save(a), c = TypeHandle(apl, "System.Int32");
        Assert.Equal(1, same(a, b));
        Assert.Equal(0, same(a, c));
        Assert.Equal(1u, allocated(b));
        // A second destroy of one handle gives -1; b then reports unallocated while a stays
        // allocated.
        Assert.Equal(1, destroy(b));
        Assert.Equal(-1, destroy(b));
        Assert.Equal(0u, allocated(b));
        Assert.Equal(1u, allocated(a));
    }

    [Fact]
    public void AWeakHandleLetsItsObjectGo()
    {
        var apl = new Interpreter();
        apl.Start();
        var toObject = (delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, Pocket*, tagGCHANDLE*>)apl.Entry("PockToObject");
        var weak = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*>)apl.Entry("SaveObjectWeak");
        var destroy = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, int>)apl.Entry("DestroyHandle");
        var allocated = (delegate* unmanaged[Cdecl]<tagGCHANDLE*, uint>)apl.Entry("IsAllocated");

        // A strong handle to a 1000-character string from PockToObject; the weak handle made from
        // it carries flags 2.
        tagGCHANDLE* strong = toObject(apl.Interfaces, Interpreter.Text(new string('x', 1000)));
        tagGCHANDLE* w = weak(strong);
        Assert.Equal(2, w->flags);
        ((delegate* unmanaged[Cdecl]<int>)apl.Entry("_Compact"))();
        Assert.Equal(1u, allocated(w));
        Assert.Equal(1, destroy(strong));
        ((delegate* unmanaged[Cdecl]<int>)apl.Entry("_Compact"))();
        Assert.Equal(0u, allocated(w));
    }
}
