/*
 * Copies the elements of an array block reached through a Pocket pointer into a pre-allocated
 * System.Array, with one method per target element type. Each method reads the rank and axis
 * lengths from the block header and visits the elements in row-major order. It advances a
 * multi-axis index like an odometer and stores each converted value with Array.SetValue. Header
 * bits select how each element is read: a nested handle converted by PockToType, a 0/1 value from
 * nthint_val, or a value taken directly from the packed data. The packed data is read as one-byte
 * elements in the APLSINT methods and as two-byte elements in the APLINTG methods. SetValue takes
 * one index per axis, so arrayPtr must have the block's rank, and its axis lengths must cover the
 * block's shape.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Telsalin;


#pragma warning disable 1591		//warning CS1591: Missing XML comment for publicly visible type or member 'type_or_member'

internal partial class Module1
{

	/// <summary>
	/// Fills arrayPtr with Int16 values. Packed elements are read as signed bytes, so a stored 0xFF
	/// becomes -1. sdyalog and t are used only on the nested-handle path, where they go to
	/// PockToType and GetArrayElementType.
	/// </summary>
	unsafe internal static void APLSINTFillArrayInt16(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	// incr is the index passed to every SetValue. It starts at all zeros and is stepped after each
	// stored element.
	int[] incr;
	// H8 is the element count, H5 the rank, H2 the flat element number and H9 the read cursor into
	// the packed data.
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	// The header int at offset 8 holds the rank in bits 4–7. The axis lengths follow as rank
	// 4-byte ints from offset 12, and the packed data starts right after them; for rank 2 that is
	// p+20.
	sbyte* H9 = (sbyte*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	// If Bound returns 0, the main loop below never runs and nothing is stored.
	H8 = Bound(p);
	// The rank is masked to 4 bits, so it is at most 15.
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	short tmpVal;
	uint hdr;uint typ;
	// max holds the axis lengths and tells the carry step when an axis has to wrap back to 0.
	int[] max = new int[H5];
	
	H4 = 0;
	// Copies the axis lengths from offset 12 into max and zeroes incr. This is skipped for rank 0.
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	// H0 is the last flat index. Because H8 is unsigned, H8 - 1 would wrap at 0, but the enclosing
	// test means this only runs when H8 is at least 1.
	if (H2 < H8) { short tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	// Each pass stores one element at incr. Unless that was the last element, it then adds 1 on
	// the last axis and carries leftward. For shape 2×3, index (0,2) becomes (0,3), which wraps to
	// (1,0). Skipping the step after the last element keeps the carry from ever running past axis
	// 0.
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		// Bits 8–11 of the header choose how elements are read. The header is the same for every
		// element of the block.
		typ = hdr >> 8 & (uint)15;
		// Case 6: the slots after the axis lengths hold 4-byte handles, and element H2's handle
		// sits at p+12+(rank+H2)*4. For rank 2 and H2=3 that is offset 32. Each handle is
		// converted on its own, with the target type taken from t.
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			// The converted object is stored unchanged, so it must be assignable to arrayPtr's
			// element type, or SetValue throws.
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (short)1; } else {tmpVal = (short)0; }
				arrayPtr.SetValue(tmpVal, incr);
			} else {tmpVal1 = (short)(*H9); H9 = (sbyte*)((long)H9 + 1);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing UInt16. The packed data is read through a byte pointer, so values are
	/// zero-extended: 0xFF gives 255, not -1 as in the Int16 variant.
	/// </summary>
	unsafe internal static void APLSINTFillArrayUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	// A byte cursor rather than sbyte is what makes the packed values read as 0–255.
	byte* H9 = (byte*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	ushort tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { ushort tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (ushort)1; } else {tmpVal = (ushort)0; }
				arrayPtr.SetValue(tmpVal, incr);
			} else {tmpVal1 = (ushort)(*H9); H9 = (byte*)((long)H9 + 1);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing Int32, with packed bytes read as signed, range -128..127.
	/// </summary>
	unsafe internal static void APLSINTFillArrayInt32(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	sbyte* H9 = (sbyte*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	int tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { int tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (int)1; } else {tmpVal = (int)0; }
				arrayPtr.SetValue(tmpVal, incr);
			} else {tmpVal1 = (int)(*H9); H9 = (sbyte*)((long)H9 + 1);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing UInt32, with packed bytes read as unsigned, range 0–255.
	/// </summary>
	unsafe internal static void APLSINTFillArrayUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	byte* H9 = (byte*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	uint tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { uint tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (uint)1; } else {tmpVal = (uint)0; }
				arrayPtr.SetValue(tmpVal, incr);
			} else {tmpVal1 = (uint)(*H9); H9 = (byte*)((long)H9 + 1);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing Int64, with packed bytes read as signed.
	/// </summary>
	unsafe internal static void APLSINTFillArrayInt64(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	sbyte* H9 = (sbyte*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	long tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { long tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (long)1; } else {tmpVal = (long)0; }
				arrayPtr.SetValue(tmpVal, incr);
			} else {tmpVal1 = (long)(*H9); H9 = (sbyte*)((long)H9 + 1);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing UInt64, with packed bytes read as unsigned.
	/// </summary>
	unsafe internal static void APLSINTFillArrayUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	byte* H9 = (byte*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	ulong tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { ulong tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (ulong)1; } else {tmpVal = (ulong)0; }
				arrayPtr.SetValue(tmpVal, incr);
			} else {tmpVal1 = (uint)(*H9); H9 = (byte*)((long)H9 + 1);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing Double from signed bytes. Every stored value is a small integer.
	/// </summary>
	unsafe internal static void APLSINTFillArrayDouble(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	sbyte* H9 = (sbyte*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	int tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { double tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (int)1; } else {tmpVal = (int)0; }
				// The explicit conversion boxes a double, which matches a double[] element type
				// for SetValue.
				arrayPtr.SetValue((double)tmpVal, incr);
			} else {tmpVal1 = (double)(*H9); H9 = (sbyte*)((long)H9 + 1);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing Single from signed bytes.
	/// </summary>
	unsafe internal static void APLSINTFillArraySingle(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	sbyte* H9 = (sbyte*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	int tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { float tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (int)1; } else {tmpVal = (int)0; }
				// Converts to float before boxing, so SetValue gets the exact element type.
				arrayPtr.SetValue((float)tmpVal, incr);
			} else {tmpVal1 = (float)(*H9); H9 = (sbyte*)((long)H9 + 1);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing decimal from signed bytes.
	/// </summary>
	unsafe internal static void APLSINTFillArrayDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	sbyte* H9 = (sbyte*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	int tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { decimal tmpVal1; decimal Y; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (int)1; } else {tmpVal = (int)0; }
				// The 0/1 int becomes decimal 0 or 1 before it is stored.
				Y = (decimal)tmpVal;
				arrayPtr.SetValue(Y, incr);
			} else {tmpVal1 = (decimal)(*H9); H9 = (sbyte*)((long)H9 + 1);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk, storing Telsalin.Dec128 values built from the int value of each cell.
	/// </summary>
	unsafe internal static void APLSINTFillArrayDec128(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	// The index and shape handling matches the other methods. Only the element construction
	// differs.
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	// The packed data is read as signed bytes, as in the other one-byte methods.
	sbyte* H9 = (sbyte*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	int tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { Telsalin.Dec128 tmpVal1; Telsalin.Dec128 Y; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (int)1; } else {tmpVal = (int)0; }
				// The 0/1 int is wrapped in a new Dec128 before it is stored.
				Y = new Dec128(tmpVal);
				arrayPtr.SetValue(Y, incr);
			} else {tmpVal1 = new Dec128((int)(*H9)); H9 = (sbyte*)((long)H9 + 1);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing SByte, but the packed data here is two-byte signed elements.
	/// </summary>
	unsafe internal static void APLINTGFillArraySByte(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	// A short cursor: each packed element is 2 bytes, so the data for rank 1 starts at p+16 and
	// the second element sits at p+18.
	short* H9 = (short*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	sbyte tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { sbyte tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (sbyte)1; } else {tmpVal = (sbyte)0; }
				arrayPtr.SetValue(tmpVal, incr);
			} else {tmpVal1 = (sbyte)(*H9); H9 = (short*)((long)H9 + 2);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing Byte from two-byte signed elements.
	/// </summary>
	unsafe internal static void APLINTGFillArrayByte(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	// Data starts after the rank 4-byte axis lengths, the same as in every other method.
	short* H9 = (short*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	byte tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { byte tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (byte)1; } else {tmpVal = (byte)0; }
				arrayPtr.SetValue(tmpVal, incr);
			} else {tmpVal1 = (byte)(*H9); H9 = (short*)((long)H9 + 2);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing Int16 from two-byte signed elements, with no width change.
	/// </summary>
	unsafe internal static void APLINTGFillArrayInt16(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	// The cursor type matches the target type, so no conversion is needed.
	short* H9 = (short*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	short tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { short tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (short)1; } else {tmpVal = (short)0; }
				arrayPtr.SetValue(tmpVal, incr);
			} else {tmpVal1 = (*H9); H9 = (short*)((long)H9 + 2);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}

	/// <summary>
	/// Same walk storing UInt16, reading the two-byte elements as unsigned.
	/// </summary>
	unsafe internal static void APLINTGFillArrayUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, System.Type t, System.Array arrayPtr)
	{
	int[] incr;
	int H1; uint H2; int H4; int H5; int H6; Pocket* H7; uint H8;
	// A ushort cursor makes a stored bit pattern 0xFFFF come out as 65535 rather than -1.
	ushort* H9 = (ushort*)((((*(int*)((long)p + 8)) >> 4 & 15) * 4) + ((long)p + 12));
	H8 = Bound(p);
	H5 = ((*(int*)((long)p + 8)) >> 4 & 15);
	incr = new int[H5];
	ushort tmpVal;
	uint hdr;uint typ;
	int[] max = new int[H5];
	
	H4 = 0;
	if (H4 < H5) { H7 = (Pocket*)((long)p + 12); do { max[H4] = (*(int*)H7); incr[H4] = 0;H4 = H4 + 1; H7 = (Pocket*)((long)H7 + 4); } while (H4 < H5); }
	H2 = 0;
	if (H2 < H8) { ushort tmpVal1; Pocket* hpHnd; uint H0 = H8 - 1;
	do
	{hdr = (uint)(*(int*)((long)p + 8));
		typ = hdr >> 8 & (uint)15;
		if (typ == 6) {hpHnd = (Pocket*)*(int*)(((hdr >> 4 & (uint)15) + H2) * (uint)4 + (long)p + 12);
			arrayPtr.SetValue(PockToType(sdyalog, hpHnd, -1, GetArrayElementType(t, p)), incr);
		} else { if (typ == 1) {if ((IsInBounds(p, H2) && nthint_val(p , H2) != (int)0)) {tmpVal = (ushort)1; } else {tmpVal = (ushort)0; }
				// The 0/1 path stores ushort 0 or 1 and leaves H9 where it is.
				arrayPtr.SetValue(tmpVal, incr);
			} else {tmpVal1 = (*H9); H9 = (ushort*)((long)H9 + 2);
				arrayPtr.SetValue(tmpVal1, incr);
			} };if (H2 < H0)
		{ H1 = H5 - 1; incr[H1] = incr[H1] + 1; if (H1 >= 0) { H6 = H1 - 1; do { if (incr[H1] >= (int)(max[H1])) { incr[H6] = incr[H6] + 1; incr[H1] = 0; }H1 = H1 - 1; H6 = H6 - 1; } while (H1 >= 0); } }  H2 = H2 + 1;
	}
	while (H2 < H8);
	}
	}
}

#pragma warning restore 1591
