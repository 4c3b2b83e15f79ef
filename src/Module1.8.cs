/*
 * Converts a native array block, reached through a Pocket pointer, into .NET values. The header
 * int at byte offset 8 holds the rank in bits 4–7 and an element-kind code in bits 8–11; rank
 * shape ints follow from offset 12, and element data starts right after them. Each Fill method
 * reads the shape, walks every element in stored order while a per-axis index counter advances
 * with carry, and writes each converted element into a caller-created Array through SetValue. That
 * Array must already have the pocket's rank and axis lengths, as CreateSimpleArray gives it in
 * APLPNTRToObject and APLPNTRToDateTime. The ...To... methods at the end pick a single element,
 * wrap a result or forward to another converter.
 */
using System;
using System.Xaml;
using Telsalin;
using TelsalinNet;
using System.Windows;
using System.Windows.Forms;
using System.Reflection.Emit;

internal partial class Module1
{
	/// <summary>
	/// Fills arrayPtr with decimals made from 32-bit int elements. The walk here is shared by every
	/// Fill method below: data pointer and rank from the header, shape copied into per-axis limits,
	/// one pass per element, then an odometer-style index advance. Element kind 6 (nested pointers)
	/// and kind 1 take their own branches; any other kind reads raw ints from the data area.
	/// </summary>
	internal unsafe static void APLLONGFillArrayDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		// Data begins after the 12-byte prefix and one 4-byte length per axis; for rank 2 the
		// first element sits at p+20.
		int* ptr = (int*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		// Bound gives the element count that bounds the main loop; with zero elements nothing is
		// written.
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			// Copies each axis length into array2, the limit for that axis, and sets the matching
			// index in array to 0 so the first write goes to the origin.
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			// Index of the last element, used below to skip the counter advance after the final
			// write.
			uint num5 = num - 1;
			do
			{
				// The header is read again on every pass; because it does not change between
				// passes, one branch handles every element of a given pocket.
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					// Kind 6 stores one 32-bit pocket pointer per element, at slot rank+index
					// after offset 12; each is converted by PockToType to the element type of t
					// and stored as is.
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					// Kind 1 elements are fetched by flat index through nthint_val; an index that
					// fails IsInBounds yields 0, and any nonzero value becomes 1.
					int num8;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						num8 = 1;
					}
					else
					{
						num8 = 0;
					}
					decimal d = (num8);
					arrayPtr.SetValue(d, array);
				}
				else
				{
					// Only this branch moves ptr, so the data pointer steps one int per element in
					// storage order.
					decimal d2 = (*ptr);
					ptr++;
					arrayPtr.SetValue(d2, array);
				}
				// The counter is not advanced after the last element; otherwise the carry out of
				// axis 0 would reach array[-1].
				if (num4 < num5)
				{
					// Adds one to the last axis, then scans from last axis to first: an index that
					// reached its length resets to 0 and carries into the axis before it. For
					// shape 2 3, (0,2) becomes (0,3), then carries to (1,0), matching row-major
					// data order.
					int num9 = num2 - 1;
					array[num9]++;
					num3 = num9;
					if (num3 >= 0)
					{
						int num10 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num10]++;
								array[num3] = 0;
							}
							num3--;
							num10--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Same walk as APLLONGFillArrayDecimal, but every element, including the kind 1 values 0 and
	/// 1, is wrapped in a Dec128 built from the int.
	/// </summary>
	internal unsafe static void APLLONGFillArrayDec128(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		int* ptr = (int*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			uint num5 = num - 1;
			do
			{
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					int num8;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						num8 = 1;
					}
					else
					{
						num8 = 0;
					}
					Dec128 dec = new Dec128(num8);
					arrayPtr.SetValue(dec, array);
				}
				else
				{
					// Reads the next int, builds a Dec128 from it and steps the data pointer by
					// one int.
					Dec128 dec2 = new Dec128((*ptr));
					ptr++;
					arrayPtr.SetValue(dec2, array);
				}
				if (num4 < num5)
				{
					int num9 = num2 - 1;
					array[num9]++;
					num3 = num9;
					if (num3 >= 0)
					{
						int num10 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num10]++;
								array[num3] = 0;
							}
							num3--;
							num10--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Same walk with 8-byte double data narrowed to float; kind 1 elements become 0f or 1f.
	/// </summary>
	internal unsafe static void APLDOUBFillArraySingle(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		// Start offset is the same as for int data, but ptr is typed double, so each step moves 8
		// bytes.
		double* ptr = (double*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			uint num5 = num - 1;
			do
			{
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					int num8;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						num8 = 1;
					}
					else
					{
						num8 = 0;
					}
					arrayPtr.SetValue((float)num8, array);
				}
				else
				{
					// The narrowing cast keeps only float precision, and a double beyond float
					// range becomes infinity rather than throwing.
					float value = (float)(*ptr);
					ptr++;
					arrayPtr.SetValue(value, array);
				}
				if (num4 < num5)
				{
					int num9 = num2 - 1;
					array[num9]++;
					num3 = num9;
					if (num3 >= 0)
					{
						int num10 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num10]++;
								array[num3] = 0;
							}
							num3--;
							num10--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Same walk as the float variant, but doubles are stored unchanged and kind 1 elements become
	/// 0.0 or 1.0.
	/// </summary>
	internal unsafe static void APLDOUBFillArrayDouble(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		double* ptr = (double*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			uint num5 = num - 1;
			do
			{
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					int num8;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						num8 = 1;
					}
					else
					{
						num8 = 0;
					}
					arrayPtr.SetValue((double)num8, array);
				}
				else
				{
					// Copies the next double and advances 8 bytes before storing it.
					double d = (*ptr);
					ptr++;
					arrayPtr.SetValue(d, array);
				}
				if (num4 < num5)
				{
					int num9 = num2 - 1;
					array[num9]++;
					num3 = num9;
					if (num3 >= 0)
					{
						int num10 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num10]++;
								array[num3] = 0;
							}
							num3--;
							num10--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Same walk converting double data to decimal; kind 1 elements become decimal 0 or 1.
	/// </summary>
	internal unsafe static void APLDOUBFillArrayDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		double* ptr = (double*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			uint num5 = num - 1;
			do
			{
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					int num8;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						num8 = 1;
					}
					else
					{
						num8 = 0;
					}
					decimal d = (num8);
					arrayPtr.SetValue(d, array);
				}
				else
				{
					// The explicit double-to-decimal conversion throws OverflowException for NaN,
					// infinity or a magnitude beyond decimal range, which aborts the fill partway.
					decimal d2 = (decimal)(*ptr);
					ptr++;
					arrayPtr.SetValue(d2, array);
				}
				if (num4 < num5)
				{
					int num9 = num2 - 1;
					array[num9]++;
					num3 = num9;
					if (num3 >= 0)
					{
						int num10 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num10]++;
								array[num3] = 0;
							}
							num3--;
							num10--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Same walk converting double data to Dec128 through its double constructor; kind 1 elements
	/// use the int constructor with 0 or 1.
	/// </summary>
	internal unsafe static void APLDOUBFillArrayDec128(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		double* ptr = (double*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			uint num5 = num - 1;
			do
			{
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					int num8;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						num8 = 1;
					}
					else
					{
						num8 = 0;
					}
					Dec128 dec = new Dec128(num8);
					arrayPtr.SetValue(dec, array);
				}
				else
				{
					Dec128 dec2 = new Dec128((*ptr));
					ptr++;
					arrayPtr.SetValue(dec2, array);
				}
				if (num4 < num5)
				{
					int num9 = num2 - 1;
					array[num9]++;
					num3 = num9;
					if (num3 >= 0)
					{
						int num10 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num10]++;
								array[num3] = 0;
							}
							num3--;
							num10--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Same walk over 128-bit decimal-float elements, each turned into Dec128; kind 1 elements
	/// become Dec128 0 or 1.
	/// </summary>
	internal unsafe static void APLDECFFillArrayDec128(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		// Data pointer typed BID_UINT128, so each step moves 16 bytes from the same start offset
		// as the other fills.
		BID_UINT128* ptr = (BID_UINT128*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			uint num5 = num - 1;
			do
			{
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					int num8;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						num8 = 1;
					}
					else
					{
						num8 = 0;
					}
					Dec128 dec = new Dec128(num8);
					arrayPtr.SetValue(dec, array);
				}
				else
				{
					// Keeps the current element, advances ptr by one 16-byte value, then converts
					// the kept element.
					BID_UINT128* ptr4 = ptr;
					ptr = ptr4 + 1;
					Dec128 dec2 = new Dec128(*ptr4);
					arrayPtr.SetValue(dec2, array);
				}
				if (num4 < num5)
				{
					int num9 = num2 - 1;
					array[num9]++;
					num3 = num9;
					if (num3 >= 0)
					{
						int num10 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num10]++;
								array[num3] = 0;
							}
							num3--;
							num10--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Same walk over 128-bit decimal-float elements, each converted to decimal by DecfToDecimal.
	/// </summary>
	internal unsafe static void APLDECFFillArrayDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		BID_UINT128* ptr = (BID_UINT128*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			uint num5 = num - 1;
			do
			{
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					byte b;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						b = 1;
					}
					else
					{
						b = 0;
					}
					// For kind 1 the 0/1 flag goes to the bool overload of DecfToDecimal rather
					// than through a 128-bit value.
					decimal d = Module1.DecfToDecimal(b != 0);
					arrayPtr.SetValue(d, array);
				}
				else
				{
					BID_UINT128* ptr4 = ptr;
					ptr = ptr4 + 1;
					// Reads the current 128-bit element after ptr has moved past it and converts
					// it to decimal.
					decimal d2 = Module1.DecfToDecimal(*ptr4);
					arrayPtr.SetValue(d2, array);
				}
				if (num4 < num5)
				{
					int num8 = num2 - 1;
					array[num8]++;
					num3 = num8;
					if (num3 >= 0)
					{
						int num9 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num9]++;
								array[num3] = 0;
							}
							num3--;
							num9--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Same walk over 128-bit decimal-float elements, each converted to float by DecfToSingle; kind
	/// 1 uses its bool overload.
	/// </summary>
	internal unsafe static void APLDECFFillArraySingle(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		BID_UINT128* ptr = (BID_UINT128*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			uint num5 = num - 1;
			do
			{
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					byte b;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						b = 1;
					}
					else
					{
						b = 0;
					}
					arrayPtr.SetValue(Module1.DecfToSingle(b != 0), array);
				}
				else
				{
					BID_UINT128* ptr4 = ptr;
					ptr = ptr4 + 1;
					// Converts the element ptr4 kept before the advance, so ptr already points at
					// the next value.
					arrayPtr.SetValue(Module1.DecfToSingle(*ptr4), array);
				}
				if (num4 < num5)
				{
					int num8 = num2 - 1;
					array[num8]++;
					num3 = num8;
					if (num3 >= 0)
					{
						int num9 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num9]++;
								array[num3] = 0;
							}
							num3--;
							num9--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Same walk over 128-bit decimal-float elements converted to double: kind 1 goes through
	/// DecfToDouble with a bool, other kinds through decf_to_double.
	/// </summary>
	internal unsafe static void APLDECFFillArrayDouble(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		BID_UINT128* ptr = (BID_UINT128*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			uint num5 = num - 1;
			do
			{
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					byte b;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						b = 1;
					}
					else
					{
						b = 0;
					}
					arrayPtr.SetValue(Module1.DecfToDouble(b != 0), array);
				}
				else
				{
					BID_UINT128* ptr4 = ptr;
					ptr = ptr4 + 1;
					// Element values use decf_to_double, not the DecfToDouble overload used for
					// kind 1 above.
					arrayPtr.SetValue(Module1.decf_to_double(*ptr4), array);
				}
				if (num4 < num5)
				{
					int num8 = num2 - 1;
					array[num8]++;
					num3 = num8;
					if (num3 >= 0)
					{
						int num9 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num9]++;
								array[num3] = 0;
							}
							num3--;
							num9--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Same walk copying 32-bit int data into arrayPtr unchanged, with kind 1 elements as 0 or 1
	/// and kind 6 elements converted by PockToType. APLPNTRToObject and APLPNTRToDateTime both fill
	/// their arrays through this method.
	/// </summary>
	internal unsafe static void APLPNTRFillArrayint(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		int* ptr = (int*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			uint num5 = num - 1;
			do
			{
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					int num8;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						num8 = 1;
					}
					else
					{
						num8 = 0;
					}
					arrayPtr.SetValue(num8, array);
				}
				else
				{
					// Reads the next int and advances 4 bytes before storing it.
					int value = *ptr;
					ptr++;
					arrayPtr.SetValue(value, array);
				}
				if (num4 < num5)
				{
					int num9 = num2 - 1;
					array[num9]++;
					num3 = num9;
					if (num3 >= 0)
					{
						int num10 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num10]++;
								array[num3] = 0;
							}
							num3--;
							num10--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Same walk with one byte per element stored as bool; kind 1 elements come from nthint_val as
	/// in the other fills.
	/// </summary>
	internal unsafe static void APLBOOLFillArrayBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, Type t, Array arrayPtr)
	{
		int[] array = null;
		byte* ptr = (byte*)(((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12);
		uint num = Bound(p);
		int num2 = ((*(int*)((byte*)p + 8)) >> 4) & 15;
		array = new int[num2];
		int[] array2 = new int[num2];
		int num3 = 0;
		if (0 < num2)
		{
			Pocket* ptr2 = (Pocket*)((byte*)p + 12);
			do
			{
				array2[num3] = *(int*)ptr2;
				array[num3] = 0;
				num3++;
				ptr2 = (Pocket*)((byte*)ptr2 + 4);
			}
			while (num3 < num2);
		}
		uint num4 = 0;
		if (0 < num)
		{
			uint num5 = num - 1;
			do
			{
				uint num6 = *(uint*)((byte*)p + 8);
				uint num7 = (num6 >> 8) & 15;
				if (num7 == 6)
				{
					Pocket* ptr3 = (Pocket*)*(int*)((byte*)p + ((int)(((((num6 >> 4) & 15) + num4) * 4)) + 12));
					arrayPtr.SetValue(Module1.PockToType(sdyalog, ptr3, -1, Module1.GetArrayElementType(t, p)), array);
				}
				else if (num7 == 1)
				{
					byte b;
					if (Module1.IsInBounds(p, num4) && 0 != Module1.nthint_val(p, num4))
					{
						b = 1;
					}
					else
					{
						b = 0;
					}
					arrayPtr.SetValue(b != 0, array);
				}
				else
				{
					// Any nonzero byte counts as true, so a stored 2 becomes true as well as 1;
					// ptr moves one byte per element.
					byte b2 = *ptr;
					ptr++;
					byte value;
					if (b2 != 0)
					{
						value = 1;
					}
					else
					{
						value = 0;
					}
					arrayPtr.SetValue(value != 0, array);
				}
				if (num4 < num5)
				{
					int num8 = num2 - 1;
					array[num8]++;
					num3 = num8;
					if (num3 >= 0)
					{
						int num9 = num3 - 1;
						do
						{
							if (array[num3] >= array2[num3])
							{
								array[num9]++;
								array[num3] = 0;
							}
							num3--;
							num9--;
						}
						while (num3 >= 0);
					}
				}
				num4++;
			}
			while (num4 < num);
		}
	}

	/// <summary>
	/// Turns a pocket into an object for target type t. An array type gets a new Array of the
	/// pocket's shape filled by APLPNTRFillArrayint; a non-negative el picks one nested element; a
	/// negative el converts the whole pocket through PockToObject.
	/// </summary>
	internal unsafe static object APLPNTRToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object obj;
		if (t.IsArray)
		{
			Array array = Module1.CreateSimpleArray(p, t);
			obj = array;
			Module1.APLPNTRFillArrayint(sdyalog, p, t, array);
		}
		else if (el >= 0)
		{
			// Reads the el-th 32-bit pointer slot after the shape and converts that nested pocket
			// to t, passing 0 as its element index.
			obj = Module1.PockToType(sdyalog, (Pocket*)*(int*)((byte*)p + ((((((*(int*)((byte*)p + 8)) >> 4) & 15) + el) * 4) + 12)), 0, t);
		}
		else
		{
			obj = Module1.PockToObject(sdyalog, p);
		}
		return obj;
	}

	/// <summary>
	/// Builds and fills an Array only when t is an array type; for any other t it returns null, and
	/// el is not used.
	/// </summary>
	internal unsafe static object APLPNTRToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		Array array = null;
		if (t.IsArray)
		{
			Array array2 = Module1.CreateSimpleArray(p, t);
			array = array2;
			Module1.APLPNTRFillArrayint(sdyalog, p, t, array2);
		}
		return array;
	}

	/// <summary>
	/// Converts the whole pocket to one string with PockToString, ignoring el; an array target gets
	/// a one-element string array holding that string.
	/// </summary>
	internal unsafe static object APLCHARToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		string text = Module1.PockToString(p);
		object obj = text;
		if (t.IsArray)
		{
			string[] array = new string[1];
			array[0] = text;
			obj = array;
		}
		return obj;
	}

	/// <summary>
	/// Character-kind variants all forward unchanged to APLCHARToString.
	/// </summary>
	internal unsafe static object APLNCHARToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		return Module1.APLCHARToString(sdyalog, p, el, t);
	}

	internal unsafe static object APLWCHAR8ToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		return Module1.APLCHARToString(sdyalog, p, el, t);
	}

	internal unsafe static object APLWCHAR16ToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		return Module1.APLCHARToString(sdyalog, p, el, t);
	}

	internal unsafe static object APLWCHAR32ToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		return Module1.APLCHARToString(sdyalog, p, el, t);
	}

	/// <summary>
	/// Pointer-kind targets for string and enum both forward to APLPNTRToObject, so t decides the
	/// result there.
	/// </summary>
	internal unsafe static object APLPNTRToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		return Module1.APLPNTRToObject(sdyalog, p, el, t);
	}

	internal unsafe static object APLPNTRToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		return Module1.APLPNTRToObject(sdyalog, p, el, t);
	}

	/// <summary>
	/// Converts one-byte character data to char or char[]. The array path handles rank 1 directly
	/// and sends other ranks to APLCHARToObject; the scalar path picks element el, or the first
	/// element when el is negative.
	/// </summary>
	internal unsafe static object APLNCHARToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object obj;
		if (t.IsArray)
		{
			// Masking with 240 keeps the rank bits; a value of 16 means rank 1, a plain vector of
			// Bound(p) bytes.
			if ((((*(int*)((byte*)p + 8)) & 240) == 16))
			{
				int num = (int)(Module1.Bound(p));
				char[] array = new char[num];
				int num2 = 0;
				if (0 < num)
				{
					byte* ptr2 = ((((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12));
					do
					{
						// Each byte is passed through AV.ToUnicode, narrowed to ushort and then
						// stored as char.
						ushort num3 = (ushort)AV.ToUnicode((int)ptr2[num2]);
						array[num2] = (char)num3;
						num2++;
					}
					while (num2 < num);
				}
				obj = array;
			}
			else
			{
				// Any rank other than 1 is left to APLCHARToObject with the same arguments.
				obj = Module1.APLCHARToObject(sdyalog, p, el, t);
			}
		}
		else if (el >= 0)
		{
			// The el-th byte after the shape, passed through AV.ToUnicode and cast to char; el is
			// not checked against Bound.
			char c = (char)AV.ToUnicode((int)(*((byte*)p + ((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + 12 + el)));
			obj = c;
		}
		else
		{
			// A negative el falls back to the first data byte.
			char c2 = (char)AV.ToUnicode((int)(*((byte*)p + ((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + 12)));
			obj = c2;
		}
		return obj;
	}

	/// <summary>
	/// Same structure as APLNCHARToChar, but bytes become chars by plain widening with no
	/// AV.ToUnicode step, so byte 65 gives char code 65.
	/// </summary>
	internal unsafe static object APLWCHAR8ToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object obj;
		if (t.IsArray)
		{
			if ((((*(int*)((byte*)p + 8)) & 240) == 16))
			{
				int num = (int)(Module1.Bound(p));
				char[] array = new char[num];
				int num2 = 0;
				if (0 < num)
				{
					byte* ptr2 = ((((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + (byte*)p + 12));
					do
					{
						// Widening a byte gives char codes 0 through 255 only.
						array[num2] = (char)ptr2[num2];
						num2++;
					}
					while (num2 < num);
				}
				obj = array;
			}
			else
			{
				obj = Module1.APLCHARToObject(sdyalog, p, el, t);
			}
		}
		else
		{
			// A negative el is clamped to 0, so the first data byte is used.
			int num4;
			if (el >= 0)
			{
				num4 = el;
			}
			else
			{
				num4 = 0;
			}
			el = num4;
			char c = (char)(*((byte*)p + ((((*(int*)((byte*)p + 8)) >> 4) & 15) * 4) + 12 + el));
			obj = c;
		}
		return obj;
	}
}
