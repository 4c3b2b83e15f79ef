/*
 * Runs a dedicated named thread that writes its OS thread id and thunks into a shared ThreadMap
 * and then blocks inside Module1.xh. The constructor creates and starts the thread, choosing STA
 * mode once per process. Running reports whether a thread is still live. Abort stops the thread,
 * releases the map's semaphore and waits a bounded time for the thread to end.
 */
using System;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using TelsalinNet;

public class ThreadSync {
    public unsafe sTelsalinInterfaces* _sdyalog;
    public unsafe ThreadMap* _map;
    public Thread _thread;
    public unsafe void StartSync()
    {
	// The map is filled before xh is called, so it identifies this thread while the thread waits
	// there.
	this._map->fnc=AppDomainThunks.Thunks;
	uint tid = Module1.GetCurrentThreadId();
	this._map->id = (int)tid;
	try {
	    Module1.xh(_sdyalog, this._map, null, null);
	} catch(Exception exc) {
	    // A thread abort ends the thread quietly; any other exception is rethrown.
	    if (!Utils.IsThreadAbortException(exc))
		throw;
	    // else fall through and exit thread
	}
    }
    public unsafe ThreadSync(sTelsalinInterfaces *sdyalog,
			     ThreadMap *map) {
	string TELSALIN_DOTNET_STA;
	StringBuilder sb = new StringBuilder();
	_sdyalog = sdyalog;
	_map = map;
	sb.AppendFormat("TelsalinSyncThread:Name={0}:Id={1:G}:Tid={2:G}",
			AppDomain.CurrentDomain.FriendlyName,
			AppDomain.CurrentDomain.Id,
			(uint)(map->id));
	this._thread = new Thread(new ThreadStart(this.StartSync));
	// A value of -1 means undecided. The process-wide choice is made once: STA unless
	// TELSALIN_DOTNET_STA is exactly "0".
	if (Module1.global_sta == -1) {
	    Module1.global_sta=1; // base on global setting
            TELSALIN_DOTNET_STA = System.Environment.GetEnvironmentVariable("TELSALIN_DOTNET_STA");
            if (TELSALIN_DOTNET_STA != null && 
                String.Compare(TELSALIN_DOTNET_STA,"0")==0)
          	Module1.global_sta=0;
	}
	if (Module1.global_sta!=0)
	    this._thread.SetApartmentState(ApartmentState.STA);
	this._thread.Name = sb.ToString();
	this._thread.Start();
    }
    public int Running(Thread thread)
    {
	bool fIsAlive;
	ThreadState st = thread.ThreadState;
	switch(st) {
	case ThreadState.Stopped:
	case ThreadState.Aborted:
	    fIsAlive = false;
	    break;
	default:
	    fIsAlive = true;
	    break;
	}
	return fIsAlive ? 1 : 0;
    }
    public unsafe void ReleaseMap(bool del)
    {
	if (del) {
	    // The handle is destroyed and pt is zeroed, so a later call cannot destroy the same handle
	    // twice.
	    uint h = (uint)(this._map->pt);
	    if (h!=0)
	    {
		Module1.DestroyHandle((tagGCHANDLE*)h);
		this._map->pt=0;
	    }
	}
	Module1.ReleaseSemaphore(this._map->postsem,1,null);
    }
    public unsafe int Abort(bool del)
    {
	bool fAborted;
	// When the map id equals kHalt, there is no thread to wait for, and the map is simply
	// released.
	if (this._map->id==(int)Msg.kHalt)
	{
	    fAborted = true;
	    this.ReleaseMap(del);
	}
	else
	{
	    ThreadState st;
	    switch (this._thread.ThreadState)
	    {
	    case ThreadState.Stopped:
	    case ThreadState.Aborted:
		break;
	    default:
		this._thread.Abort();
		break;
	    }
	    this.ReleaseMap(del);	    
	    int count = 1;
	    // Polls every 20 ms for at most 199 passes, about four seconds. At count 100 it posts one
	    // empty message to the thread, and stops waiting if that post fails.
	    do
	    {
		st = this._thread.ThreadState & ~ThreadState.AbortRequested; // Mono keeps the flag on a stopped thread
		switch(st) {
		case ThreadState.Stopped:
		case ThreadState.Aborted:
		    goto EndOfLoop;
		default:
		    Module1.Sleep(20);
		    break;
		}
		if ((count % 100)==0) {
		    if (Module1.PostThreadMessageW((uint)(this._map->id),0,0,0) == 0)
			break;
		}
		count += 1;
	    }
	    while (count<200); 
	EndOfLoop:
	    st = this._thread.ThreadState & ~ThreadState.AbortRequested;
	    if ((st==ThreadState.Stopped) || (st==ThreadState.Aborted)) {
		fAborted = true;
	    } else {
		fAborted = false;
	    }
	}
	return fAborted ? 1 : 0;
    }
}
