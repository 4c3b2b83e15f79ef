/*
 * Converts elements of native pockets into boxed .NET values or .NET arrays of a requested type.
 * The pockets handled here hold 16-bit integers, 32-bit integers, doubles, 128-bit decimal floats
 * or characters. Every direct read uses the same layout: an int header at offset 8 with the rank
 * in bits 4–7 and a type code in bits 8–11, then one 4-byte shape word per axis from offset 12,
 * then the packed data. The numeric converters read one element at index el unless the target Type
 * is an array; in that case they build a CLR array with CreateSimpleArray and fill it through a
 * matching fill helper or a bulk Marshal.Copy. The enum converters wrap the Int32 converters, and
 * the four wide and narrow character converters all forward to APLCHARToObject.
 */
using System;
using Telsalin;

internal partial class Module1
{
	/// <summary>
	/// Array targets are handed whole to APLINTGPockToBoolArray. A scalar result is true when the
	/// selected element is nonzero, and the header's type code chooses how that element is reached.
	/// </summary>
	internal unsafe static object APLINTGToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			result = APLINTGPockToBoolArray(sdyalog, p);
		}
		else
		{
			int num;
			// Zero and negative indices both select the first element, so el = -3 reads element 0.
			// The caller must keep positive indices inside the pocket's element count.
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int num2 = num;
			// Masking the header with 3840 (0xF00) isolates the type code in bits 8–11, and
			// comparing with 256 tests whether that code equals 1.
			uint num3 = (uint)(*(int*)((long)p + 8u));
			if ((num3 & 3840u) == 256u)
			{
				bool value;
				// For that type code the element is fetched through IsInBounds and nthint_val
				// rather than a direct read, and an index past the end yields false instead of
				// touching memory.
				if (IsInBounds(p, unchecked((uint)num2)))
				{
					int num4 = nthint_val(p, unchecked((uint)num2));
					if (num4 != 0)
					{
						value = true;
					}
					else
					{
						value = false;
					}
				}
				else
				{
					value = false;
				}
				result = value;
			}
			else
			{
				// Otherwise the short is read in place. ((rank*2 + el + 6)*2) equals 12 + rank*4 +
				// el*2, so with rank 1 and el 3 the value sits at byte 22 of the pocket.
				result = (byte)((*(short*)((long)((((int)((num3 >> 4 & 0xFu) * 2) + num2 + 6) * 2)) + (long)p) != 0) ? 1 : 0) != 0;
			}
		}
		return result;
	}

	internal unsafe static object APLINTGToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			// The array is created and stored in result first, and APLINTGFillArrayByte then
			// writes the pocket's values into that same instance.
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLINTGFillArrayByte(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The short is narrowed to byte with its low 8 bits kept, in C#'s default unchecked
			// context. For example, 300 (0x12C) becomes 44 and -1 becomes 255.
			result = (byte)(*(short*)((long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 2 + number + 6) * 2)) + (long)p));
		}
		return result;
	}

	internal unsafe static object APLINTGToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			// Only one-dimensional arrays take the bulk copy. Higher ranks go through the fill
			// helper, which handles the layout across several axes.
			if (array.Rank == 1)
			{
				short[] destination = array as short[];
				// The data begins after the 12-byte prefix and the shape words (rank*4 + 12).
				// Marshal.Copy moves array.Length shorts from there, so the pocket must hold at
				// least that many elements.
				System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)(long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 4 + 12)) + (long)p), destination, 0, array.Length);
			}
			else
			{
				APLINTGFillArrayInt16(sdyalog, p, t, array);
			}
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int num2 = num;
			// The scalar path reads the short at 12 + rank*4 + el*2 and boxes it with no
			// conversion.
			result = *(short*)((long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 2 + num2 + 6) * 2)) + (long)p);
		}
		return result;
	}

	internal unsafe static object APLINTGToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			if (array.Rank == 1)
			{
				short[] destination = array as short[];
				// As in APLINTGToInt16, the raw 16-bit patterns are copied in one block from the
				// start of the data.
				System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)(long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 4 + 12)) + (long)p), destination, 0, array.Length);
			}
			else
			{
				APLINTGFillArrayUInt16(sdyalog, p, t, array);
			}
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int num2 = num;
			// Reading through a ushort pointer reinterprets the stored bits, so a stored -1 comes
			// back as 65535.
			result = *(ushort*)((long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 2 + num2 + 6) * 2)) + (long)p);
		}
		return result;
	}

	internal unsafe static object APLINTGToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLINTGFillArrayInt32(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The short is sign-extended, so -1 stays -1 as an Int32.
			result = (int)(*(short*)((long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 2 + number + 6) * 2)) + (long)p));
		}
		return result;
	}

	internal unsafe static object APLINTGToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLINTGFillArrayUInt32(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The element is read as ushort before widening, so a stored -1 gives 65535, not
			// 4294967295.
			result = (uint)(*(ushort*)((long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 2 + number + 6) * 2)) + (long)p));
		}
		return result;
	}

	internal unsafe static object APLINTGToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLINTGFillArrayInt64(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The value is sign-extended from 16 bits, so negative values keep their sign as
			// Int64.
			result = (long)(*(short*)((long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 2 + number + 6) * 2)) + (long)p));
		}
		return result;
	}

	internal unsafe static object APLINTGToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLINTGFillArrayUInt64(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The widening goes ushort to uint to ulong, so -1 yields 65535.
			result = (ulong)(uint)(*(ushort*)((long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 2 + number + 6) * 2)) + (long)p));
		}
		return result;
	}

	internal unsafe static object APLINTGToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLINTGFillArrayDouble(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// Every 16-bit integer is exactly representable as a double, so this conversion never
			// rounds.
			result = (double)(*(short*)((long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 2 + number + 6) * 2)) + (long)p));
		}
		return result;
	}

	internal unsafe static object APLINTGToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLINTGFillArraySingle(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// Every 16-bit integer fits in float's 24-bit mantissa, so the result is exact.
			result = (float)(*(short*)((long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 2 + number + 6) * 2)) + (long)p));
		}
		return result;
	}

	internal unsafe static object APLINTGToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLINTGFillArrayDecimal(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The conversion from short to decimal is exact for every 16-bit value.
			result = (decimal)(*(short*)((long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 2 + number + 6) * 2)) + (long)p));
		}
		return result;
	}

	internal unsafe static object APLINTGToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLINTGFillArrayDec128(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int num2 = num;
			// The short is sign-extended to int before it is passed to the Dec128 constructor.
			Dec128 dec = new Dec128((int)(*(short*)((long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 2 + num2 + 6) * 2)) + (long)p)));
			result = dec;
		}
		return result;
	}

	/// <summary>
	/// Works like APLINTGToBoolean, but the elements are 4 bytes wide, and array targets go to
	/// APLLONGPockToBoolArray.
	/// </summary>
	internal unsafe static object APLLONGToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			result = APLLONGPockToBoolArray(sdyalog, p);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int num2 = num;
			uint num3 = (uint)(*(int*)((long)p + 8u));
			if ((num3 & 3840u) == 256u)
			{
				bool value;
				if (IsInBounds(p, unchecked((uint)num2)))
				{
					int num4 = nthint_val(p, unchecked((uint)num2));
					if (num4 != 0)
					{
						value = true;
					}
					else
					{
						value = false;
					}
				}
				else
				{
					value = false;
				}
				result = value;
			}
			else
			{
				// The address ((rank + el)*4) + 12 puts element el of a rank-2 pocket with el 5 at
				// byte 12 + 8 + 20 = 40.
				result = (byte)((*(int*)((long)(((int)(num3 >> 4 & 0xFu) + num2) * 4) + (long)p + 12u) != 0) ? 1 : 0) != 0;
			}
		}
		return result;
	}

	internal unsafe static object APLLONGToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			if (array.Rank == 1)
			{
				int[] destination = array as int[];
				// For a vector, array.Length ints are copied in one block from offset rank*4 + 12.
				System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)(long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 4 + 12)) + (long)p), destination, 0, array.Length);
			}
			else
			{
				APLLONGFillArrayInt32(sdyalog, p, t, array);
			}
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The scalar read uses the same 4-byte element offset as the Boolean converter and
			// returns the int unchanged.
			result = *(int*)((long)(((int)(*(int*)((long)p + 8u) >> 4 & 0xF) + number) * 4) + (long)p + 12u);
		}
		return result;
	}

	internal unsafe static object APLLONGToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLLONGFillArrayUInt32(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The cast to uint reinterprets the bits, so -1 becomes 4294967295.
			result = (uint)(*(int*)((long)(((int)(*(int*)((long)p + 8u) >> 4 & 0xF) + number) * 4) + (long)p + 12u));
		}
		return result;
	}

	internal unsafe static object APLLONGToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLLONGFillArrayInt64(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			result = (long)(*(int*)((long)(((int)(*(int*)((long)p + 8u) >> 4 & 0xF) + number) * 4) + (long)p + 12u));
		}
		return result;
	}

	internal unsafe static object APLLONGToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLLONGFillArrayUInt64(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The value goes through uint first, so -1 gives 4294967295 rather than the 64-bit
			// maximum.
			result = (ulong)(uint)(*(int*)((long)(((int)(*(int*)((long)p + 8u) >> 4 & 0xF) + number) * 4) + (long)p + 12u));
		}
		return result;
	}

	internal unsafe static object APLLONGToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLLONGFillArrayDouble(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// Every 32-bit int is exactly representable as a double.
			result = (double)(*(int*)((long)(((int)(*(int*)((long)p + 8u) >> 4 & 0xF) + number) * 4) + (long)p + 12u));
		}
		return result;
	}

	internal unsafe static object APLLONGToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLLONGFillArraySingle(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// Narrowing to float rounds values above 2^24. For example, 16777217 becomes 16777216.
			result = (float)(*(int*)((long)(((int)(*(int*)((long)p + 8u) >> 4 & 0xF) + number) * 4) + (long)p + 12u));
		}
		return result;
	}

	internal unsafe static object APLLONGToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLLONGFillArrayDecimal(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			result = (decimal)(*(int*)((long)(((int)(*(int*)((long)p + 8u) >> 4 & 0xF) + number) * 4) + (long)p + 12u));
		}
		return result;
	}

	internal unsafe static object APLLONGToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLLONGFillArrayDec128(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int num2 = num;
			Dec128 dec = new Dec128(*(int*)((long)(((int)(*(int*)((long)p + 8u) >> 4 & 0xF) + num2) * 4) + (long)p + 12u));
			result = dec;
		}
		return result;
	}

	internal unsafe static object APLDOUBToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			if (array.Rank == 1)
			{
				double[] destination = array as double[];
				// The doubles are copied in one block. The shape words are still 4 bytes each, so
				// the data offset is rank*4 + 12.
				System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)(long)((((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 4 + 12)) + (long)p), destination, 0, array.Length);
			}
			else
			{
				APLDOUBFillArrayDouble(sdyalog, p, t, array);
			}
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			// ((el*2 + rank)*4) + 12 equals 12 + rank*4 + el*8, so with rank 1 and el 2 the double
			// starts at byte 32.
			result = *(double*)((long)((num * 2 + (*(int*)((long)p + 8u) >> 4 & 0xF)) * 4) + (long)p + 12u);
		}
		return result;
	}

	internal unsafe static object APLDOUBToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLDOUBFillArraySingle(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int num2 = num;
			// Narrowing to float rounds the mantissa, and values beyond float's range become
			// infinity.
			result = (float)(*(double*)((long)((num2 * 2 + (*(int*)((long)p + 8u) >> 4 & 0xF)) * 4) + (long)p + 12u));
		}
		return result;
	}

	internal unsafe static object APLDOUBToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLDOUBFillArrayDecimal(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The explicit double-to-decimal conversion throws OverflowException for NaN,
			// infinities or magnitudes beyond decimal's range.
			result = (decimal)(*(double*)((long)((number * 2 + (*(int*)((long)p + 8u) >> 4 & 0xF)) * 4) + (long)p + 12u));
		}
		return result;
	}

	internal unsafe static object APLDOUBToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLDOUBFillArrayDec128(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int num2 = num;
			// The double is read at 12 + rank*4 + el*8, and its conversion is left to the Dec128
			// constructor.
			Dec128 dec = new Dec128(*(double*)((long)((num2 * 2 + (*(int*)((long)p + 8u) >> 4 & 0xF)) * 4) + (long)p + 12u));
			result = dec;
		}
		return result;
	}

	internal unsafe static object APLDECFToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLDECFFillArrayDec128(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int num2 = num;
			// Each element is 16 bytes. ((el*4 + rank)*4) + 12 equals 12 + rank*4 + el*16, so with
			// rank 1 and el 1 the value starts at byte 32.
			Dec128 dec = new Dec128(*(BID_UINT128*)((long)((num2 * 4 + (*(int*)((long)p + 8u) >> 4 & 0xF)) * 4) + (long)p + 12u));
			result = dec;
		}
		return result;
	}

	internal unsafe static object APLDECFToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLDECFFillArrayDecimal(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The element is read from the same 16-byte offset, and DecfToDecimal performs the
			// conversion.
			result = DecfToDecimal(*(BID_UINT128*)((long)((int)((number * 4 + (*(int*)((long)p + 8u) >> 4 & 0xF)) * 4) + (long)p) + 12u));
		}
		return result;
	}

	internal unsafe static object APLDECFToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLDECFFillArraySingle(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The address is computed as rank*4 + 12 + el*16, with the element scaling done in
			// long arithmetic.
			result = DecfToSingle(*(BID_UINT128*)((long)(((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 4) + (long)p + 12u + (long)number * 16L)));
		}
		return result;
	}

	internal unsafe static object APLDECFToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result;
		if (t.IsArray)
		{
			System.Array array = CreateSimpleArray(p, t);
			result = array;
			APLDECFFillArrayDouble(sdyalog, p, t, array);
		}
		else
		{
			int num;
			if (el <= 0)
			{
				num = 0;
			}
			else
			{
				num = el;
			}
			int number = num;
			// The element is read as in APLDECFToSingle, and decf_to_double converts it.
			result = decf_to_double(*(BID_UINT128*)((long)(((int)(*(int*)((long)p + 8u) >> 4 & 0xF) * 4) + (long)p + 12u + (long)number * 16L)));
		}
		return result;
	}

	/// <summary>
	/// Each enum converter first gets an Int32 result using the same el and t, then Enum.ToObject
	/// boxes it as t's enum type. Values with no named member still yield an enum value.
	/// </summary>
	internal unsafe static object APLBOOLToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object result = APLBOOLToInt32(sdyalog, p, el, t);
		// Enum.ToObject rejects a null value, so a null from the Int32 step is returned as is.
		if (result != null)
		{
			result = System.Enum.ToObject(t, result);
		}
		return result;
	}

	internal unsafe static object APLSINTToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object obj = APLSINTToInt32(sdyalog, p, el, t);
		if (obj != null)
		{
			obj = System.Enum.ToObject(t, obj);
		}
		return obj;
	}

	internal unsafe static object APLINTGToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object obj = APLINTGToInt32(sdyalog, p, el, t);
		if (obj != null)
		{
			obj = System.Enum.ToObject(t, obj);
		}
		return obj;
	}

	internal unsafe static object APLLONGToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		object obj = APLLONGToInt32(sdyalog, p, el, t);
		if (obj != null)
		{
			obj = System.Enum.ToObject(t, obj);
		}
		return obj;
	}

	/// <summary>
	/// The element index and target type are ignored here, and the whole pocket is handed to
	/// PockToObject.
	/// </summary>
	internal unsafe static object APLDECFToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		return PockToObject(sdyalog, p);
	}

	/// <summary>
	/// Character pockets become a char, a string, or a char array shaped like the pocket, depending
	/// on the rank and on whether t is System.Array.
	/// </summary>
	internal unsafe static object APLCHARToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		uint num = (uint)(*(int*)((long)p + 8u));
		uint rank = num >> 4 & 0xF;
		// A rank-0 pocket has no shape words, so its single character is at offset 12. Its type
		// code picks the storage width.
		if (rank == 0u)
		{
			switch (num >> 8 & 0xF)
			{
			case 0u:
				// Type code 0 stores bytes that are mapped through AV.ToUnicode. Codes 7, 8 and 9
				// store 1-, 2- and 4-byte values that are used directly.
				return (char)TelsalinNet.AV.ToUnicode((int)(*(byte*)((long)p + 12L)));
			case 7u:
				return (char)(*(byte*)((long)p + 12L));
			case 8u:
				return (char)(*(ushort*)((long)p + 12L));
			case 9u:
				// Casting the 32-bit value to char keeps only its low 16 bits. A rank-0 pocket
				// with any other type code falls through to the general path below.
				return (char)(*(int*)((long)p + 12L));
			}
		}
		// Scalars and vectors become a string unless the caller asked for System.Array.
		if (rank <= 1u && !TelsalinNet.Utils.Type_IsSystemArray(t))
		{
			return PockToString(p);
		}
		int num2 = *(int*)((long)p + 8u) >> 4 & 0xF;
		// Bound gives the total element count, and this count alone ends each copy loop below.
		uint num3 = Bound(p);
		int[] array = new int[num2];
		int[] array2 = new int[num2];
		// The shape words are copied into the axis lengths. array2 is the running
		// multi-dimensional index and starts at all zeros.
		if (0 < num2)
		{
			Pocket* ptr = (Pocket*)((long)p + 12L);
			int num4 = 0;
			do
			{
				array[num4] = *(int*)ptr;
				array2[num4] = 0;
				num4++;
				ptr = (Pocket*)((byte*)ptr + 4);
			}
			while (num4 < num2);
		}
		// Array.CreateInstance with the lengths array builds a char array with the pocket's exact
		// shape.
		System.Array array3 = System.Array.CreateInstance(typeof(char), array);
		num = (uint)(*(int*)((long)p + 8u));
		// The header is re-read, and its type code fixes the element width used to walk the data.
		switch (num >> 8 & 0xF)
		{
		case 0u:
		{
			// The data starts right after the shape words.
			byte* ptr3 = (byte*)((long)((num >> 4 & 0xF) * 4) + (long)p + 12L);
			uint num10 = 0u;
			if (0u < num3)
			{
				uint num11 = num3 - 1;
				while (true)
				{
					array3.SetValue((char)TelsalinNet.AV.ToUnicode((int)(*ptr3)), array2);
					ptr3 = (byte*)((byte*)ptr3 + 1);
					// The index advances only while elements remain, so the carry can never run
					// past the first axis. For shape 2×3, after (0,2) the last index becomes 3,
					// resets to 0 and carries, giving (1,0).
					if (num10 < num11)
					{
						array2[num2 - 1]++;
						int num12 = num2 - 1;
						if (num12 >= 0)
						{
							int num13 = num12 - 1;
							do
							{
								// An index that reaches its axis length is reset to 0 and
								// increments the axis to its left. Scanning from right to left
								// lets carries cascade, so the elements are visited in row-major
								// order.
								if (array2[num12] >= array[num12])
								{
									array2[num13]++;
									array2[num12] = 0;
								}
								num12--;
								num13--;
							}
							while (num12 >= 0);
						}
					}
					// The loop stops after Bound elements. When Bound is 0 the loop is skipped,
					// and the empty shaped array is returned.
					if (++num10 >= num3)
					{
						break;
					}
				}
			}
			break;
		}
		// Code 7 holds one byte per character, which is used without mapping.
		case 7u:
		{
			byte* ptr5 = (byte*)((long)((num >> 4 & 0xF) * 4) + (long)p + 12L);
			uint num16 = 0u;
			if (0u < num3)
			{
				uint num17 = num3 - 1;
				while (true)
				{
					byte b = *ptr5;
					ptr5 = (byte*)((byte*)ptr5 + 1);
					array3.SetValue((char)b, array2);
					if (num16 < num17)
					{
						array2[num2 - 1]++;
						int num18 = num2 - 1;
						if (num18 >= 0)
						{
							int num19 = num18 - 1;
							do
							{
								if (array2[num18] >= array[num18])
								{
									array2[num19]++;
									array2[num18] = 0;
								}
								num18--;
								num19--;
							}
							while (num18 >= 0);
						}
					}
					if (++num16 >= num3)
					{
						break;
					}
				}
			}
			break;
		}
		// Code 8 holds two bytes per character, which are copied straight into char.
		case 8u:
		{
			ushort* ptr4 = (ushort*)((long)((num >> 4 & 0xF) * 4) + (long)p + 12L);
			uint num13 = 0u;
			if (0u < num3)
			{
				uint num14 = num3 - 1;
				while (true)
				{
					ushort num15 = *ptr4;
					ptr4 = (ushort*)((ushort*)ptr4 + 1);
					array3.SetValue((char)num15, array2);
					if (num13 < num14)
					{
						array2[num2 - 1]++;
						int num16 = num2 - 1;
						if (num16 >= 0)
						{
							int num17 = num16 - 1;
							do
							{
								if (array2[num16] >= array[num16])
								{
									array2[num17]++;
									array2[num16] = 0;
								}
								num16--;
								num17--;
							}
							while (num16 >= 0);
						}
					}
					if (++num13 >= num3)
					{
						break;
					}
				}
			}
			break;
		}
		// Code 9 holds four bytes per character, and each value is truncated to its low 16 bits by
		// the char cast.
		case 9u:
		{
			uint* ptr2 = (uint*)((long)((num >> 4 & 0xF) * 4) + (long)p + 12L);
			uint num7 = 0u;
			if (0u < num3)
			{
				uint num8 = num3 - 1;
				while (true)
				{
					uint num9 = *ptr2;
					ptr2 = (uint*)((uint*)ptr2 + 1);
					array3.SetValue((char)num9, array2);
					if (num7 < num8)
					{
						array2[num2 - 1]++;
						int num10 = num2 - 1;
						if (num10 >= 0)
						{
							int num11 = num10 - 1;
							do
							{
								if (array2[num10] >= array[num10])
								{
									array2[num11]++;
									array2[num10] = 0;
								}
								num10--;
								num11--;
							}
							while (num10 >= 0);
						}
					}
					if (++num7 >= num3)
					{
						break;
					}
				}
			}
			break;
		}
		}
		return array3;
	}

	/// <summary>
	/// This and the three wide-character converters forward unchanged, because APLCHARToObject
	/// reads the type code itself.
	/// </summary>
	internal unsafe static object APLNCHARToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		return APLCHARToObject(sdyalog, p, el, t);
	}

	internal unsafe static object APLWCHAR8ToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		return APLCHARToObject(sdyalog, p, el, t);
	}

	internal unsafe static object APLWCHAR16ToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		return APLCHARToObject(sdyalog, p, el, t);
	}

	internal unsafe static object APLWCHAR32ToObject(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
	{
		return APLCHARToObject(sdyalog, p, el, t);
	}
}
