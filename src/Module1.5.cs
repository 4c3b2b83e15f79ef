using System;
using System.Reflection;
using System.Collections;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Telsalin;
using TelsalinNet;

internal unsafe partial class Module1 {
    //find a method that match the args (best matches return values)
    //we start with a set of overloaded methods, remove the ones that don't match, then
    //add cost/weight to give us the "best" match (for different numeric types mostly)
    internal static int ParameterMatchCost( sTelsalinInterfaces *sdyalog, Pocket *p, ParameterInfo [] @params) {
        int newCost,cost=0;
        Type ptype;
        TypeCode ptypeCode;
        //since an array can be made of "nothing" and params makes for a variable # of args we can allow nothing
        uint pPocData=p->pData;
        uint pType=pPocData&0xf;
        // Low nibble 0xf or 0x7 marks an array; rank above 1 can never match a parameter list, so
        // the method is rejected at once with cost 0.
        if (pType==0xf||pType==0x7){
            if ((pPocData&0xf0)>0x10) return 0;
        }
        for (int i=0;i<@params.Length;i++){
            //COST: how expensive is this type of match?
            var p3=@params[i];
            ptype=p3.ParameterType;
            ptypeCode=Type.GetTypeCode(ptype);
            pPocData=(*p).pData;
            pType=pPocData&0xf;
            if (pType==0xf||pType==0x7){
                //we'll be nice here and see if we have a nested array (we might be dumb
                //enough to intentionally pass one?) if so we'll try the singleton first
                uint at=((pPocData>>4)&0xf);
                // Only scalars and vectors are unpacked item by item; higher ranks fall through to
                // the whole-pocket match below.
                if (at<=1){
                    // For a nested vector, item i is matched against parameter i; its pointer sits
                    // after the 'at' shape words, so for a vector it is Val[1+i].
                    if ((pPocData & 0xf00)==0x600){
                        newCost=CallCanCoerce(sdyalog,(Pocket *)p->Val[(int)at+i],ptype,ptypeCode);
                        // A cost of 0 means "cannot coerce", so a single failing parameter rejects
                        // the whole method; any nonzero cost is added to the total.
                        if (newCost!=0){
                            cost+=newCost;
                            continue;
                        }else return 0;
                    }
                    newCost=CallCanCoerce(sdyalog,p,ptype,ptypeCode);
                    if (newCost!=0){
                        cost+=newCost;
                        continue;
                    }else return 0;
                }
            }
            newCost=CallCanCoerce(sdyalog,p,ptype,ptypeCode);
            if (newCost!=0){
                cost+=newCost;
                continue;
            }else return 0;
        }
        // An empty parameter list returns 0, the same value as a rejection.
        return cost;
    }
    //this method takes care of renormalizing the matches against constructors, a constructor against say T, the return type is apercific
    //to constructor and does not credit the match against the delegate, which will always be assigned the same weight, so we renormalize
    //the results with respect to the types of specific parameter values
    internal static int FindConstructorMatch(MethodBase [] info, int match){
        //since we know we call against a constructor we have the identity constructor-delegate for every constructor
        //known explicitly.  This helps us renormalize.
        MethodBase mb=info[match];
        ParameterInfo [] @params=mb.GetParameters();
        int parmlen=@params.Length;
        int body,inf,mbp;
        Type t;
        for (body=0; body<info.Length;body++){
            mb=info[body];
            var par=mb.GetParameters();
            mbp=par.Length;
            // Only a constructor with exactly one more parameter than the chosen one, whose
            // leading types match in order, is a candidate.
            if (mbp==parmlen+1){//we have the right # of parms
                for (inf=0;inf<parmlen;inf++)
                    if (@params[inf].ParameterType!=par[inf].ParameterType) break;
                if (inf==@params.Length){
                    t=par[inf].ParameterType;//get the one that is different
                    // The extra trailing parameter must be TelsalinInterpreter; the first such
                    // constructor in the array order wins.
                    if (t.Equals(typeof(TelsalinInterpreter))){
                        return body;
                    }
                }
            }
        }
        // When no interpreter-taking variant exists the original match is kept.
        return match;
    }
    //find a method that match the args (best matches return values)
    //we start with a set of overloaded methods, remove the ones that don't match, then
    //add cost/weight to give us the "best" match (for different numeric types mostly)
    internal static int FindMatch( sTelsalinInterfaces *sdyalog, MethodBase[] info, LOCALP *Args,
                                  Type [] types, Type [] casts, int verbose) {
        return FindMatch(sdyalog,info,Args,types,casts,verbose,0);
    }
    internal static int FindMatch( sTelsalinInterfaces *sdyalog, MethodBase [] info, LOCALP * Args, int verbose) {
        return FindMatch(sdyalog,info,Args,null,null,verbose,0);
    }
    internal static int FindMatch( sTelsalinInterfaces *sdyalog, MethodBase [] info, LOCALP *Args, int verbose, int ctors) {
        return FindMatch(sdyalog,info,Args,null,null,verbose,ctors);
    }
    //create a list of types from in the same order as the parameters
    internal static Type[] GetParameterTypes(ParameterInfo[] @params){
        int i,n=(int)@params.Length;
        Type [] types = new Type[n];
        for (i=0;i<@params.Length;i++)
            types[i]=@params[i].ParameterType;
        return types;
    }
    //use the method to put the args in apl objects and then coerce them to what we want
    internal static unsafe object [] CoerceParameters( sTelsalinInterfaces *sdyalog,
                                                      MethodBase method, LOCALP *Args) {
        return CoerceParameters(sdyalog,method,null,Args);
    }
    //fill-in the ByRef objects with the coerced InteropObject object
    internal static void FillByRefs( ByRef[] byrefs, object[] Args) {
        //fill-in the by-ref parameters
        if (byrefs!=null){
            int i;
            for (i = 0; i < byrefs.Length; i++) {
                ByRef byref = byrefs[i];
                if (byref!=null)
                    byref.Value = Args[i];
            }
        }
    }
    //return all constructors that are public or family-accessible
    internal static ConstructorInfo[] GetAccessibleConstructors( Type t) {
        ConstructorInfo [] cinfo=t.GetConstructors(
            BindingFlags.Instance
            | BindingFlags.Public
            | BindingFlags.NonPublic
            );
        int i,j,cinfoPublicCount=0;
        for (i=0;i<cinfo.Length;i++){
            // Family covers protected members, so a derived class can still reach these; internal
            // and private constructors are dropped.
            if (cinfo[i].IsFamily||cinfo[i].IsPublic)
                cinfoPublicCount++;
        }
        // Two passes size the result exactly, keeping the original order so indexes returned by
        // matching stay valid against this array.
        ConstructorInfo [] cinfoPublic = new ConstructorInfo[cinfoPublicCount];
        for (j=0,i=0;i<cinfo.Length;i++){
            if (cinfo[i].IsFamily||cinfo[i].IsPublic)
                cinfoPublic[j++] = cinfo[i];
        }
        return cinfoPublic;
    }
    internal static unsafe int _FindBaseConstructorMatch(sTelsalinInterfaces *sdyalog, tagNET_FROM_APL *from_apl){
        // -11 is returned when lookup or matching throws, since the exception is swallowed.
        int n=-11;
        try {
            Type t=GetSavedType(null, from_apl->tSavePos);
            ConstructorInfo [] cis= GetAccessibleConstructors(t.BaseType);
            n=_FindMethodMatch(sdyalog,from_apl,cis);
        }catch(Exception){
        }
        return n;
    }
    internal static unsafe int _CallBaseConstructor(sTelsalinInterfaces *sdyalog, strExecuteMethodArgs *args){
        int error=0;
        try {
            //get the class ref
            ConstructorInfo[] cis=null;
            object [] Args=null;
            object o = GetSavedObject(args->tSavePos);
            Type t = GetSavedType(null, args->classPos);

            sTelsalinInterfaces * sdyalogloc = ToTelsalin_InterfacesFromObject(o);
            // An interface block bound to the object is preferred over the one passed in.
            sdyalog=(sdyalogloc==null)?sdyalog:sdyalogloc;

            cis=GetAccessibleConstructors(t.BaseType);
            if (cis.Length>0){
                int n;
                LOCALP *localp=(LOCALP *)&args->largs;
                // The last argument 1 marks this as a constructor match so FindConstructorMatch
                // renormalisation can apply.
                n = FindMatch(sdyalog, cis, localp, 1, 1);
                if (n>=0){
                    Args=CoerceParameters(sdyalog, (MethodBase)cis[n], localp) ;
                    object r=cis[n].Invoke(o,Args) ;
                }else{
                    // A negative match result carries an error code; it is negated so callers get
                    // a positive error.
                    error = -n;
                }
            }
        }catch (Exception ex){
            error = ReturnException(sdyalog,ex);
        }
        return error;
    }
    internal static unsafe int _CallBaseConstructor(sTelsalinInterfaces *sdyalog, tagNET_FROM_APL *from_apl) {
        int error=0;
        try {
            //get the class ref
            Object o  = GetSavedObject(from_apl->nobj);
            Type t=(Type)GetSavedType(null, from_apl->tSavePos);
            t=t.BaseType;
            // The argument array and local handle must be read before their handles are destroyed,
            // and the slots are zeroed so they are not destroyed twice.
            Object[] Args=(object[])GetSavedObject(from_apl->AugFirstPos);
            ConstructorInfo [] cis=GetAccessibleConstructors(t);
            DestroyHandle(from_apl->AugFirstPos);
            from_apl->AugFirstPos=null;
            DestroyHandle(from_apl->AugLocalPos);
            from_apl->AugLocalPos=null;
            // nmethod indexes the array from GetAccessibleConstructors, so it depends on that
            // ordering being the same as when the match was found.
            var r=cis[from_apl->nmethod].Invoke(o,Args) ;
        }catch (Exception ex){
            from_apl->Results=SaveObject(ex);
            // On failure the exception is saved into Results and signalled through Flags, while
            // the return value stays 0.
            from_apl->Flags = 90;
        }
        return error;
    }
    //set an event handler to propagate events between interop and telsalin
    internal static unsafe int _SetEventHandlerWeak(
                  sTelsalinInterfaces *sdyalog,
                  Type t, Object o, int idx,
                  Hashtable d,
                  WEAK_REFERENCE space, WEAK_REFERENCE classdef,
                  byte *name, byte *fn){
        byte *test;
        int sz;
        string fname;
        string iname;
        if (name!=null){
            test=name;
            // Both strings are NUL-terminated UTF-8; the length is found by scanning, and a null
            // pointer yields a null name.
            while (*test!=0){
                test++;
            }
            sz=(int)(test-name);
            iname=PtrToStringUTF8(name,sz);
        }else{
            iname=null;
        }
        if (fn!=null){
            test=fn;
            while (*test!=0){
                test++;
            }
            sz=(int)(test-fn);
            fname=PtrToStringUTF8(fn,sz);
        }else{
            fname=null;
        }
        return AddEventHandler(sdyalog,t,o,idx,d,space,classdef,iname,fname);
    }
    internal static void _RemoveAllEvents(Object o, Hashtable d){
        IDictionaryEnumerator i= d.GetEnumerator();
        if (i.MoveNext()){
            do{
                string s=i.Key as string;
                Delegate del=i.Value as Delegate;
                System.Type theType = o.GetType();
                // The hashtable key is the event name; each stored delegate is unhooked from the
                // public instance event of that name.
                MemberInfo[] x = theType.FindMembers(
                                                    MemberTypes.Event,  //only find events
                                                    BindingFlags.Public | BindingFlags.Instance,  //must be public instance
                                                    Type.FilterName,    //default name filter
                                                    s); //name of the event
                // If no event of that name exists x is empty and indexing throws.
                EventInfo ei=x[0] as EventInfo;
                ei.RemoveEventHandler(o,del);
            }while(i.MoveNext());
        }
    }
    internal static unsafe int _GetEventHandler(
                  sTelsalinInterfaces *sdyalog,
                  tagGCHANDLE *handle,
                  int idx,
                  tagGCHANDLE *events,
                  char *name){
      //just for the sake of debugging, we can remove these two lines, just get the object
      //so we can look at it in the watch window
      object o= GetSavedObject(handle);
      IDictionaryEnumerator i;

      object ev=GetSavedObject(events);
      Hashtable d=ev as Hashtable;
      if (d!=null){
         i= d.GetEnumerator();
         if (i.MoveNext()){
            do{
               string s=i.Key as string;
               MulticastDelegate md=i.Value as MulticastDelegate;
            }while(i.MoveNext());
         }
       }
       return 0;
    }
    internal static unsafe int CallEvent(sTelsalinInterfaces *sdyalog, tagGCHANDLE *handle, tagGCHANDLE *iargs, tagGCHANDLE *imethod,
                                  tagGCHANDLE ** irslt){
        int result;
        try{
            MethodInfo m=(MethodInfo)GetSavedObject(imethod);
            object o=GetSavedObject(handle);
            object [] args=(object[])GetSavedObject(iargs);
            *irslt = (tagGCHANDLE *)SaveObject(m.Invoke(o,args));
        } catch (Exception ex) {
            Exception innerException = GetInnerException(ex);
            if (Utils.IsThreadAbortException(innerException)) {
                String message = innerException.Message;
            }
            // The exception is converted to an error code for the interpreter; thread aborts go
            // the same way.
            result = ReturnException(sdyalog,ex);
            return result;
        } finally {
            // The method and argument handles are freed after the call, whether or not it threw.
            DestroyHandle(imethod);
            DestroyHandle(iargs);
        }
        return 0;
    }
    //these methods take a Pocket from APL as an argument and try to find the nth value, consider
    //it an ntn double of boolean ... whatever case you can think of and the code will decypher
    //whatever if bit mapped and return the nth value in the appropriate type
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsInBounds( Pocket *p, uint n){
        if (p!=null){
            uint n2;
            uint p0Value;
            uint pType;
            p0Value=(*p).pData;
            pType=p0Value&0xf;
            if (pType==0xf){//only for arrays
                // The second nibble is the rank: rank 1 takes the length from Val[0], rank 0 is a
                // scalar holding one item, and higher ranks use Bound.
                uint pb=((p0Value>>4)&0xf);
                if (pb==1){
                    n2=(uint)p->Val[0];
                }else
                if (pb==0){
                    n2=1;
                }else{
                    n2=Bound(p);
                }
                // n is unsigned, so a negative index from a caller arrives as a huge value and is
                // rejected here.
                if (n < n2) return true;
            }
        }
        return false;
    }
    internal static unsafe int nthint_val( Pocket *p, uint n){
        // Data starts after the shape words: the second nibble of pData gives how many ints
        // precede it, so a rank-2 pocket's data begins 8 bytes into Val.
        byte *vp=(byte *)p->Val+(((*p).pData>>4)&0xf)*sizeof(int);
        switch((((*p).pData)>>8)&0xf){
            case 1:
                // Element type 1 is packed one bit per item, most significant bit first: item 10
                // is bit mask 0x80>>2 of byte 1.
                if (0==((0x80>>(int)(n&7))&(vp[n>>3]))) return 0;
            return 1;
            case 2:
                return ((sbyte *)vp)[n];
            case 3:
            return ((short *)vp)[n];
            case 4:
            return ((int *)vp)[n];
            case 5:
            // Doubles are truncated toward zero by the cast, so 2.9 gives 2 and -2.9 gives -2.
            return ((int)((double *)vp)[n]);
            default:
            // Any other element type, including nested, reads as 0 rather than failing.
            return 0;
        }
    }
    internal static unsafe int nthint(Pocket *p, uint n, int def){
        // The bounds check keeps the raw read in nthint_val from going past the pocket's data; def
        // is returned instead.
        if (!IsInBounds(p,n)) return def;
        return nthint_val(p,n);
    }
    //extract0int - if a pocket from APL is scalar and int, pass back the val in int* and flag true
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool scalint(Pocket *p,int *val) {
        bool rs=false;
        if (p!=null){
            uint pPocData=(*p).pData;
            // Only low nibble 0xf with rank nibble 0 counts as a scalar; any vector, even of
            // length one, is refused and val is left untouched.
            if ((pPocData&0xf)==0xf&&(pPocData&0xf0)==0){
            	*val = nthint_val(p,0);
                rs=true;
            }
        }
        return rs;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool scaldoub(Pocket *p, double *val) {
        bool rs=false;
        if (p!=null){
            uint pPocData=(*p).pData;
            if ((pPocData&0xf)==0xf&&(pPocData&0xf0)==0){
                // Element type 5 is read as a double directly, so no truncation happens; every
                // other type goes through nthint_val and so nested scalars give 0.
                if ((pPocData&0xf00)==0x500)
                    *val = ((double *)p->Val)[0];
                else
                    *val = nthint_val(p,0);
                rs=true;
            }
        }
        return rs;
    }
    //bestType determines if the type of array is appropriate for the magic that we contemplate
    //the only situation where we don't use the type for the array we get back from APL is
    //when the type is System.Array, a generic container object type that we provide in
    //the UseProxy data conversion callback
    internal static unsafe Type GetArrayElementType(Type t, Pocket *p){
    	Type et=null;
        // A declared array type gives its own element type; only System.Array falls back to the
        // APL element type.
        if (!t.Equals(typeof(Array))){
            et=t.GetElementType();
        } else {
            switch(((*p).pData>>8)&0xf){
                // Codes 0, 7, 8 and 9 all become char, and codes 2 and 3 both become short, so
                // byte-sized integers widen to short.
                case 0:case 7:case 8:case 9:
                    et=typeof(char);
                break;
                case 1:
                    et=typeof(bool);
                break;
                case 2:
                    et=typeof(short);
                break;
                case 3:
                    et=typeof(short);
                    break;
                case 4:
                    et=typeof(int);
                    break;
                case 5:
                    et=typeof(double);
                break;
                case 6:
                  et=typeof(object);
                // Unlisted codes leave et null, which CreateSimpleArray would then pass to
                // Array.CreateInstance.
                break;
            }
        }
        return et;
    }
    internal static Int32 IsObjectType( Type t){
      Type theObject=typeof(object);
      if (t!=null){//we can pass null types on for the value extractions
        // Walks the base chain, so any class reaches object and gives 1; interface types have no
        // base and give 0; null gives 0.
        do {
            if (t.Equals(theObject))
                return 1;
            t=t.BaseType;
        }while(t!=null);
      }
      return 0;
    }
    internal static Array CreateArrayCopy( Array old, Type et){
        int i,rank = old.Rank;
        int[] olens = new int[rank];
        int[] olbs = new int[rank];
        for (i=0;i<rank;i++)olbs[i]=old.GetLowerBound(i);
        for (i=0;i<rank;i++)
            olens[i] = 1 - olbs[i] + old.GetUpperBound(i);
        return Array.CreateInstance( et, olens, olbs);
    }
    internal static Array CopyArray( Array old, Type et){
        int k,i,rank,olen,n,j,last;
        rank = old.Rank;
        Array na = CreateArrayCopy(old,et);
        olen=old.Length;
        int[] olens = new int[rank];
        int[] oind = new int[rank];
        // The index walks from the lower bound to the upper bound in every dimension; olens holds
        // the end of each.
        for (i = 0; i < rank; i++)
            olens[i] = 1 + old.GetUpperBound(i);
        for (i = 0; i < rank; i++)
            oind[i] = old.GetLowerBound(i);
        object val;
        for (n=0,last=olen-1;n<olen;n++) {
            val=old.GetValue(oind);
            // Each element is converted with ChangeType, so a value that does not fit the target
            // type throws.
            val=System.Convert.ChangeType(val,et);
            na.SetValue(val,oind);
            // The index is advanced like an odometer, last dimension fastest, and skipped after
            // the final element so no carry runs past dimension 0.
            if (n<last ){
                //we'll try for increment and adjust
                i=rank-1;
                ++oind[i];
                j=i;
                if (j>=0) {
                    for(k=j-1;j>=0;j--,k--){
                        if (oind[j]>=olens[j]){
                            ++oind[k];
                            oind[j]=old.GetLowerBound(j);
                        }
                    }
                }
            }
        }
        return na;
    }

    internal static unsafe object[] PockToTypes(sTelsalinInterfaces *sdyalog, Pocket *p, Type[] types){
        uint i;
        // Val[0] is the item count and the item pointers follow, so types must hold at least that
        // many entries.
        uint len=((uint)p->Val[0]);
        object [] args = new object[len];
          int *pArrs=&(*p).Val[1];
          for (i=0;i<len;i++, pArrs++){
            args[i] = PockToType(sdyalog,(Pocket *)*pArrs,-1,types[i]);
          }
        return args;
    }
    //get the array out of APL, for singleton arrays (scalars are arrays in apl) only we take
    //the original datatype in the data conversion as a guide to copy the data from APL and
    //process it
    internal static unsafe Array CreateSimpleArray(Pocket *p, Type t){
            int i,lens;
            // The rank nibble gives how many shape words to read, so a scalar yields a rank-0 .NET
            // array.
            lens=(int)(((*p).pData>>4)&0xf);
            int[] lensAry = new int[lens];
            for (i=0;i<lens;i++)
                lensAry[i]=p->Val[i];
            return Array.CreateInstance(GetArrayElementType(t,p),lensAry);
    }
    internal static unsafe void APLNCHARFillArrayChar(sTelsalinInterfaces *sdyalog, Pocket *p, Type t, Array arrayPtr){
        //get the array out of APL, for singleton arrays (scalars are arrays in apl) only we take
        //we have an array, so we can get the data
        unsafe{
            byte *data = (byte *)p->Val+(((*p).pData>>4)&0xf)*sizeof(int);
            uint lenDim = Bound(p);
            int i,lens,j,k,lensm;
            lens=(int)(((*p).pData>>4)&0xf);
            int[] ind = new int[lens];
            int[] olens = new int[lens];

            for (i=0;i<lens;i++){
                olens[i] = p->Val[i];
                ind[i] = 0;
            }
            ushort ts;
            // For an empty array lenDim is 0 and ln wraps to uint.MaxValue, but the loop body
            // never runs.
            for (uint w=0,ln=lenDim-1; w<lenDim;w++) {
                var ut=(*p).pData;
                // Nested items are converted one by one; the pointer is found after the shape
                // words at position rank + w.
                if (((ut>>8)&0xf)==6){
                    Pocket *p3=(Pocket *)p->Val[((ut>>4)&0xf)+w];
                    arrayPtr.SetValue(PockToType(sdyalog,p3,-1,GetArrayElementType(t,p)), ind);
                }
                else if (((ut>>8)&0xf)==1){
                    // Boolean items are read through the bit-packed path and become char 0 or 1.
                    if (IsInBounds(p,w)&&nthint_val(p,w)!=0)
                        ts=(ushort)1;
                    else
                        ts=(ushort)0;
                    arrayPtr.SetValue((char)ts,ind);
                }else{
                    // Flat data is one ⎕AV index per byte, in row-major order matching the
                    // index walk below.
                    ts = *data++;
                    arrayPtr.SetValue(TelsalinNet.AV.ToUnicode(ts),ind);
                }
                // The index carries from the last dimension upward, so a 2 by 3 array visits
                // [0,0],[0,1],[0,2],[1,0] and so on.
                if (w<ln) {
                    lensm=(lens-1);
                    ind[lensm]++;
                    j=lensm;
                    if (j>=0) {
                        k=j-1;
                        do{
                            if (ind[j]>=olens[j]){
                                ind[k]++;
                                ind[j]=0;
                            }
                            j--;k--;
                        }while(j>=0);
                    }
                }
            }
        }
    }
    internal static unsafe void APLWCHAR8FillArrayChar(sTelsalinInterfaces *sdyalog, Pocket *p, Type t, Array arrayPtr){
        //get the array out of APL, for singleton arrays (scalars are arrays in apl) only we take
        //we have an array, so we can get the data
        unsafe{
            byte *data = (byte *)p->Val+(((*p).pData>>4)&0xf)*sizeof(int);
            uint lenDim = Bound(p);
            int i,lens,j,k,lensm;
            lens=(int)(((*p).pData>>4)&0xf);
            int[] ind = new int[lens];
            int[] olens = new int[lens];

            for (i=0;i<lens;i++){
                olens[i] = p->Val[i];
                ind[i] = 0;
            }
            ushort ts;
            for (uint w=0,ln=lenDim-1; w<lenDim;w++) {
                var ut=(*p).pData;
                if (((ut>>8)&0xf)==6){
                    Pocket *p3=(Pocket *)p->Val[((ut>>4)&0xf)+w];
                    arrayPtr.SetValue(PockToType(sdyalog,p3,-1,GetArrayElementType(t,p)), ind);
                }
                else if (((ut>>8)&0xf)==1){
                    if (IsInBounds(p,w)&&nthint_val(p,w)!=0)
                        ts=(ushort)1;
                    else
                        ts=(ushort)0;
                    arrayPtr.SetValue((char)ts,ind);
                }else{
                    ts = *data++;
                    arrayPtr.SetValue((char)ts,ind);
                }
                if (w<ln) {
                    lensm=(lens-1);
                    ind[lensm]++;
                    j=lensm;
                    if (j>=0) {
                        k=j-1;
                        do{
                            if (ind[j]>=olens[j]){
                                ind[k]++;
                                ind[j]=0;
                            }
                            j--;k--;
                        }while(j>=0);
                    }
                }
            }
        }
    }
    internal static unsafe void APLWCHAR16FillArrayChar(sTelsalinInterfaces *sdyalog, Pocket *p, Type t, Array arrayPtr){
        //get the array out of APL, for singleton arrays (scalars are arrays in apl) only we take
        //we have an array, so we can get the data
        unsafe{
            // Characters here are two bytes each, read straight into char without conversion.
            ushort *data = (ushort *)((byte *)p->Val+(((*p).pData>>4)&0xf)*sizeof(int));
            uint lenDim = Bound(p);
            int i,lens,j,k,lensm;
            lens=(int)(((*p).pData>>4)&0xf);
            int[] ind = new int[lens];
            int[] olens = new int[lens];

            for (i=0;i<lens;i++){
                olens[i] = p->Val[i];
                ind[i] = 0;
            }
            ushort ts;
            for (uint w=0,ln=lenDim-1; w<lenDim;w++) {
                var ut=(*p).pData;
                if (((ut>>8)&0xf)==6){
                    Pocket *p3=(Pocket *)p->Val[((ut>>4)&0xf)+w];
                    arrayPtr.SetValue(PockToType(sdyalog,p3,-1,GetArrayElementType(t,p)), ind);
                }
                else if (((ut>>8)&0xf)==1){
                    if (IsInBounds(p,w)&&nthint_val(p,w)!=0)
                        ts=(ushort)1;
                    else
                        ts=(ushort)0;
                    arrayPtr.SetValue((char)ts,ind);
                }else{
                    ts = *data++;
                    arrayPtr.SetValue((char)ts,ind);
                }
                if (w<ln) {
                    lensm=(lens-1);
                    ind[lensm]++;
                    j=lensm;
                    if (j>=0) {
                        k=j-1;
                        do{
                            if (ind[j]>=olens[j]){
                                ind[k]++;
                                ind[j]=0;
                            }
                            j--;k--;
                        }while(j>=0);
                    }
                }
            }
        }
    }
    internal static unsafe void APLWCHAR32FillArrayChar(sTelsalinInterfaces *sdyalog, Pocket *p, Type t, Array arrayPtr){
        //get the array out of APL, for singleton arrays (scalars are arrays in apl) only we take
        //we have an array, so we can get the data
        unsafe{
            uint *data = (uint *)((byte *)p->Val+(((*p).pData>>4)&0xf)*sizeof(int));
            uint lenDim = Bound(p);
            int i,lens,j,k,lensm;
            lens=(int)(((*p).pData>>4)&0xf);
            int[] ind = new int[lens];
            int[] olens = new int[lens];

            for (i=0;i<lens;i++){
                olens[i] = p->Val[i];
                ind[i] = 0;
            }
            ushort ts;
            for (uint w=0,ln=lenDim-1; w<lenDim;w++) {
                var ut=(*p).pData;
                if (((ut>>8)&0xf)==6){
                    Pocket *p3=(Pocket *)p->Val[((ut>>4)&0xf)+w];
                    arrayPtr.SetValue(PockToType(sdyalog,p3,-1,GetArrayElementType(t,p)), ind);
                }
                else if (((ut>>8)&0xf)==1){
                    if (IsInBounds(p,w)&&nthint_val(p,w)!=0)
                        ts=(ushort)1;
                    else
                        ts=(ushort)0;
                    arrayPtr.SetValue((char)ts,ind);
                }else{
                    // Each 32-bit code point is cut to its low 16 bits before storing, so values
                    // above 0xFFFF do not survive.
                    ts = (ushort)*data++;
                    arrayPtr.SetValue((char)ts,ind);
                }
                if (w<ln) {
                    lensm=(lens-1);
                    ind[lensm]++;
                    j=lensm;
                    if (j>=0) {
                        k=j-1;
                        do{
                            if (ind[j]>=olens[j]){
                                ind[k]++;
                                ind[j]=0;
                            }
                            j--;k--;
                        }while(j>=0);
                    }
                }
            }
        }
    }
    internal static unsafe void APLSINTFillArraySByte(sTelsalinInterfaces *sdyalog, Pocket *p, Type t, Array arrayPtr){
        //get the array out of APL, for singleton arrays (scalars are arrays in apl) only we take
        //we have an array, so we can get the data
        unsafe{
            sbyte *data = (sbyte *)((byte *)p->Val+(((*p).pData>>4)&0xf)*sizeof(int));
            uint lenDim = Bound(p);
            int i,lens,j,k,lensm;
            lens=(int)(((*p).pData>>4)&0xf);
            int[] ind = new int[lens];
            int[] olens = new int[lens];

            for (i=0;i<lens;i++){
                olens[i] = p->Val[i];
                ind[i] = 0;
            }
            sbyte ts;
            for (uint w=0,ln=lenDim-1; w<lenDim;w++) {
                var ut=(*p).pData;
                if (((ut>>8)&0xf)==6){
                    Pocket *p3=(Pocket *)p->Val[((ut>>4)&0xf)+w];
                    arrayPtr.SetValue(PockToType(sdyalog,p3,-1,GetArrayElementType(t,p)), ind);
                }
                else if (((ut>>8)&0xf)==1){
                    if (IsInBounds(p,w)&&nthint_val(p,w)!=0)
                        ts=(sbyte)1;
                    else
                        ts=(sbyte)0;
                    arrayPtr.SetValue(ts,ind);
                }else{
                    ts = *data++;
                    arrayPtr.SetValue(ts,ind);
                }
                if (w<ln) {
                    lensm=(lens-1);
                    ind[lensm]++;
                    j=lensm;
                    if (j>=0) {
                        k=j-1;
                        do{
                            if (ind[j]>=olens[j]){
                                ind[k]++;
                                ind[j]=0;
                            }
                            j--;k--;
                        }while(j>=0);
                    }
                }
            }
        }
    }
    internal static unsafe void APLSINTFillArrayByte(sTelsalinInterfaces *sdyalog, Pocket *p, Type t, Array arrayPtr){
        //get the array out of APL, for singleton arrays (scalars are arrays in apl) only we take
        //we have an array, so we can get the data
        unsafe{
            // Source bytes are read as signed; the cast to byte in the loop reinterprets them, so
            // -1 is stored as 255.
            sbyte *data = (sbyte *)((byte *)p->Val+(((*p).pData>>4)&0xf)*sizeof(int));
            uint lenDim = Bound(p);
            int i,lens,j,k,lensm;
            lens=(int)(((*p).pData>>4)&0xf);
            int[] ind = new int[lens];
            int[] olens = new int[lens];

            for (i=0;i<lens;i++){
                olens[i] = p->Val[i];
                ind[i] = 0;
            }
            byte ts;
            for (uint w=0,ln=lenDim-1; w<lenDim;w++) {
                var ut=(*p).pData;
                if (((ut>>8)&0xf)==6){
                    Pocket *p3=(Pocket *)p->Val[((ut>>4)&0xf)+w];
                    arrayPtr.SetValue(PockToType(sdyalog,p3,-1,GetArrayElementType(t,p)), ind);
                }
                else if (((ut>>8)&0xf)==1){
                    if (IsInBounds(p,w)&&nthint_val(p,w)!=0)
                        ts=(byte)1;
                    else
                        ts=(byte)0;
                    arrayPtr.SetValue(ts,ind);
                }else {
                    arrayPtr.SetValue((byte)*data++,ind);
                }
                if (w<ln) {
                    lensm=(lens-1);
                    ind[lensm]++;
                    j=lensm;
                    if (j>=0) {
                        k=j-1;
                        do{
                            if (ind[j]>=olens[j]){
                                ind[k]++;
                                ind[j]=0;
                            }
                            j--;k--;
                        }while(j>=0);
                    }
                }
            }
        }
    }
}
