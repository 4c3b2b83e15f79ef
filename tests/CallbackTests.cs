using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using TelsalinHost;
using Xunit;
using static TelsalinHost.Interpreter;

// Jobs 15 to 18: .NET calls the stand-in's APL functions through delegates, events, APL threads
// and requests from other threads.
public unsafe class CallbackTests
{
    readonly Interpreter apl = new Interpreter();
    readonly tagGCHANDLE* cache;

    public CallbackTests()
    {
        // Start must come before Using, since Using goes through Entry, which reads the table
        // Start keeps.
        apl.Start();
        // Each name is first resolved with ResolveAssemblyAlias; every lookup by T below searches
        // this cache.
        cache = apl.Using("mscorlib.dll,TelsalinBridge.Tests.dll");
        // Double reads item 0 of its argument as an int and returns a scalar int (type 4, empty
        // shape), so 21 gives 42.
        apl.Functions["Double"] = (arg, inst) => (IntPtr)Make(4, new int[0], new[] { 2 * (int)Read((Pocket*)arg).Items[0] });
    }

    tagGCHANDLE* T(string name) => apl.TypeOf(cache, name);
    /// <summary>
    /// Turns a handle that the bridge returned back into its .NET object.
    /// </summary>
    static object Obj(tagGCHANDLE* h) => Module1.GetSavedObject(h);

    [Fact]
    public void DelegatesRunAplFunctions()
    {
        // Function("Double") builds the ⎕OR pocket that the delegate constructor takes; invoking
        // the delegate runs Double through Interfaces->Run.
        var twice = (Func<int, int>)Obj(apl.New(T("System.Func`2[System.Int32,System.Int32]"), Function("Double")));
        Assert.Equal(42, twice(21));

        var seen = new List<Value>();
        apl.Functions["OnEvent"] = (arg, inst) => { seen.Add(Read((Pocket*)arg)); return IntPtr.Zero; };
        var handler = (EventHandler)Obj(apl.New(T("System.EventHandler"), Function("OnEvent")));
        handler("sender", EventArgs.Empty);
        // The sender arrives as text and EventArgs.Empty as a reference, which Read reports as
        // type 5.
        Assert.Equal("sender", seen[0].Items[0].ToString());
        Assert.Equal(5u, ((Value)seen[0].Items[1]).Type);

        apl.Functions["Fails"] = (arg, inst) => throw new AplError(11);
        var fails = (Func<int, int>)Obj(apl.New(T("System.Func`2[System.Int32,System.Int32]"), Function("Fails")));
        // Run writes code 11 from the AplError to the error word, and the delegate raises it as
        // TelsalinErrorException with en 11.
        Assert.Equal(11, Assert.Throws<TelsalinErrorException>(() => fails(1)).en);

        // With no function argument the constructor gives no object, and the bridge's message
        // reaches Session through Output.
        Assert.Null(Obj(apl.New(T("System.Action"), null)));
        Assert.Contains("Delegate constructor requires", apl.Session.ToString());
    }

    [Fact]
    public void TheStackOfAnAplFunctionRunByADelegate()
    {
        string[] stack = null;
        // GenerateStack runs inside the APL function, so the stack starts at the bridge's delegate
        // frame, has the test method two frames down and leaves out GenerateStack itself.
        apl.Functions["Where"] = (arg, inst) => { stack = (string[])Obj(((delegate* unmanaged[Cdecl]<tagGCHANDLE*>)apl.Entry("GenerateStack"))()); return IntPtr.Zero; };
        ((Action)Obj(apl.New(T("System.Action"), Function("Where"))))();
        Assert.StartsWith("ToTelsalin.Call", stack[0]);
        Assert.StartsWith("CallbackTests.TheStackOfAnAplFunctionRunByADelegate", stack[2]);
        Assert.DoesNotContain(stack, line => line.Contains("GenerateStack"));
    }

    [Fact]
    public void EventsReachTheirHandlerUntilRemoved()
    {
        var calls = new List<int>();
        apl.Functions["OnChanged"] = (arg, inst) => { calls.Add(inst); return IntPtr.Zero; };
        tagGCHANDLE* type = T("Sample"), sample = apl.New(type, null), events = apl.New(T("System.Collections.Hashtable"), null);
        // Event and function names go in as null-terminated UTF-8; the same events table is later
        // handed to _RemoveAllEvents.
        var set = (delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, tagGCHANDLE*, tagGCHANDLE*, int, tagGCHANDLE*, WEAK_REFERENCE, WEAK_REFERENCE, byte*, byte*, int>)apl.Entry("_SetEventHandlerWeak");
        int Set(int inst, string fn)
        {
            fixed (byte* name = Encoding.UTF8.GetBytes("Changed\0"))
            fixed (byte* f = Encoding.UTF8.GetBytes(fn + "\0"))
                return set(apl.Interfaces, type, sample, inst, events, default, default, name, f);
        }
        // 7 is the instance the handler runs in; Run passes it to the function as inst.
        Assert.Equal(0, Set(7, "OnChanged"));
        ((Sample)Obj(sample)).Over();
        Assert.Equal(new[] { 7 }, calls);

        // Raised on another thread: run on the interpreter's thread, in the handler's instance.
        Assert.Equal(0, Set(12, "OnChanged"));
        var raiser = new Thread(((Sample)Obj(sample)).Over) { IsBackground = true };
        raiser.Start();
        // Over on the raiser thread is queued through AddRequest; Serve(1) runs it here and
        // signals its event, after which raiser can be joined.
        Assert.Equal(1, apl.Serve(1));
        Assert.True(raiser.Join(5000));
        Assert.Equal(new[] { 7, 12 }, calls);

        // Set again: the new handler replaces the old one.
        apl.Functions["OnSecond"] = (arg, inst) => { calls.Add(-inst); return IntPtr.Zero; };
        // OnSecond records the negated instance, so -3 shows that the replacing handler ran, not
        // OnChanged.
        Assert.Equal(0, Set(3, "OnSecond"));
        ((Sample)Obj(sample)).Over();
        Assert.Equal(new[] { 7, 12, -3 }, calls);

        ((delegate* unmanaged[Cdecl]<tagGCHANDLE*, tagGCHANDLE*, void>)apl.Entry("_RemoveAllEvents"))(sample, events);
        ((Sample)Obj(sample)).Over();
        // After _RemoveAllEvents, Over reaches no handler and the count stays at 3.
        Assert.Equal(3, calls.Count);
    }

    [Fact]
    public void AnAplThreadRunsOnItsOwnStaThreadAndIsAborted()
    {
        // The map comes from Alloc, so it lies in the arena; postsem is the semaphore the thread
        // body waits on.
        var map = (ThreadMap*)Alloc(sizeof(ThreadMap));
        map->postsem = CreateSemaphoreW(null, 0, 1, null);
        var started = new ManualResetEvent(false);
        string name = null;
        ApartmentState state = ApartmentState.Unknown;
        // The body never returns: it records its thread's name and apartment, signals started,
        // then blocks on postsem, so the thread is still alive when _AbortNetThread is called.
        apl.ThreadBody = m =>
        {
            name = Thread.CurrentThread.Name;
            state = Thread.CurrentThread.GetApartmentState();
            started.Set();
            while (true)
                WaitForSingleObject(((ThreadMap*)m)->postsem, 0xFFFFFFFF);
        };
        Assert.Equal(0, ((delegate* unmanaged[Cdecl]<sTelsalinInterfaces*, void*, int>)apl.Entry("_CreateNetThread"))(apl.Interfaces, map));
        Assert.True(started.WaitOne(5000));
        Assert.StartsWith("TelsalinSyncThread:", name);
        Assert.Equal(ApartmentState.STA, state);
        // GetThreadId here gives the test thread's id, which must differ from map->id.
        Assert.NotEqual(((delegate* unmanaged[Cdecl]<uint>)apl.Entry("GetThreadId"))(), (uint)map->id);
        Assert.Equal(1, ((delegate* unmanaged[Cdecl]<void*, int, int>)apl.Entry("_AbortNetThread"))(map, 1));
    }

    [Fact]
    public void OtherThreadsCallAplOnTheInterpreterThread()
    {
        var twice = (Func<int, int>)Obj(apl.New(T("System.Func`2[System.Int32,System.Int32]"), Function("Double")));
        int result = 0;
        var caller = new Thread(() => result = twice(21));
        caller.Start();
        // The call from caller is queued; Serve(1) runs Double on this thread and converts its
        // result with PockToObject before signalling.
        Assert.Equal(1, apl.Serve(1));
        caller.Join();
        Assert.Equal(42, result);

        // An APL function that fails with a status, and one that does not exist (VALUE ERROR).
        foreach (var (status, type) in new[] { (-5, typeof(Telsalin.Markup.MarkupException)), (-4, typeof(Telsalin.Data.DataException)), (-3, typeof(Telsalin.Data.DataException)), (1, typeof(Telsalin.Data.DataException)), (0, typeof(Telsalin.Data.DataException)) })
        {
            // Each status goes to the request's error word through Run; -5 must surface as
            // MarkupException and the other statuses as DataException.
            apl.Functions["Status"] = (arg, inst) => throw new AplError(status);
            // Status 0 names the absent function Nowhere instead, so Run raises VALUE ERROR (6).
            var call = (Func<int>)Obj(apl.New(T("System.Func`1[System.Int32]"), Function(status != 0 ? "Status" : "Nowhere")));
            Exception thrown = null;
            var t = new Thread(() => { try { call(); } catch (Exception e) { thrown = e; } }) { IsBackground = true };
            t.Start();
            // Serve's count is not checked here; the timed Join shows that the request was
            // answered.
            apl.Serve(1);
            Assert.True(t.Join(5000));
            Assert.IsType(type, thrown);
        }
    }
}
