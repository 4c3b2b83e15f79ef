using System;
using Telsalin;

/**
 * APL conversion module
 */
partial class Module1
{
    /**
     * Convert data into a Unicode 16 string
     */
    internal unsafe static Object APLWCHAR16ToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	char[] ret;

	if ( t.IsArray )
	{
	    // The element-by-element copy is taken only when iswcuc1 holds; every other array request
	    // is handed to APLCHARToObject.
	    if ( iswcuc1(p) ) {
		int n = (int)Bound(p);
		
		ret = new char[ n ];

		ushort *base_ = (ushort*) p->d();
		

		for (int i = 0; i < n; i++) {
		    // Each 16-bit unit is copied as it stands with no validation, so a surrogate half is
		    // passed through unchanged.
		    ret[i] = (char)base_[i];
		}

        return ret;
	    } else {
        return ( APLCHARToObject(sdyalog, p, el, t) );
	    }
	}
	else
	{
	    ushort *vals;

	    // A negative el is clamped to 0, so a request for "no particular element" reads the first
	    // one.
	    el = Math.Max(el, 0);
	    vals = (ushort*) p->d(); // WCHAR arrays are aligned on 16 bit boundaries

	    return (char) vals[el];
	}
    }

    /*
     * Convert data into a Unicode 32 character
     */
    internal unsafe static Object APLWCHAR32ToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	Object retVal = null;

	if ( t.IsArray )
	{
	    // Only a one-dimensional target array is filled; any higher rank leaves retVal null.
	    if (t.GetArrayRank() == 1) {
		    retVal = APLWCHAR32ToCharVector(p);
	    } 
	}
	else
	{
	    uint *vals;

		// A negative el is clamped to 0, so the first element is read.
		el = Math.Max(el,0);
	    vals = (uint *) p->d();
	    // A char holds only values up to 0xFFFF, so a code point above that gives null rather than
	    // a truncated char; for example 0x1F600 returns null, while 0x41 returns 'A'.
	    if (vals[el] <= 0xffff) {
    	    retVal = (char)vals[el];
	    }
    }

    return retVal;
    }

    /*
     * Throw an OverflowException
     */
    internal unsafe static int overflow(Pocket* p, int el, Type t) 
    {
	throw new OverflowException();
    }

    /*
     * Convert data into an SByte
     */
    internal unsafe static Object APLNCHARToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into a Byte
     */
    internal unsafe static Object APLNCHARToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into a Boolean
     */
    internal unsafe static Object APLNCHARToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into a signed 16-bit integer
     */
    internal unsafe static Object APLNCHARToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into an unsigned 16-bit integer
     */
    internal unsafe static Object APLNCHARToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into a signed 32-bit integer
     */
    internal unsafe static Object APLNCHARToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into an unsigned 32-bit integer
     */
    internal unsafe static Object APLNCHARToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     *Convert data into a signed 64-bit integer
     */
    internal unsafe static Object APLNCHARToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into an unsigned 64-bit integer
     */
    internal unsafe static Object APLNCHARToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into a single
     */
    internal unsafe static Object APLNCHARToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into a double
     */
    internal unsafe static Object APLNCHARToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into an Enum
     */
    internal unsafe static Object APLNCHARToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into a decimal
     */
    internal unsafe static Object APLNCHARToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /// <summary>
    /// Like the other NCHAR conversions, this returns null for every input.
    /// </summary>
    internal unsafe static Object APLNCHARToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
      return null;
    }

    /*
     * Convert WCHAR data into a signed 8-bit integer
     */
    internal unsafe static Object APLWCHAR8ToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 8-bit integer
     */
    internal unsafe static Object APLWCHAR8ToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a Boolean
     */
    internal unsafe static Object APLWCHAR8ToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a signed 16-bit integer
     */
    internal unsafe static Object APLWCHAR8ToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 16-bit integer
     */
    internal unsafe static Object APLWCHAR8ToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a signed 32-bit integer
     */
    internal unsafe static Object APLWCHAR8ToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 32-bit integer
     */
    internal unsafe static Object APLWCHAR8ToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a signed 64-bit integer
     */
    internal unsafe static Object APLWCHAR8ToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 64-bit integer
     */
    internal unsafe static Object APLWCHAR8ToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a single
     */
    internal unsafe static Object APLWCHAR8ToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a double
     */
    internal unsafe static Object APLWCHAR8ToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }


    /*
     * Convert WCHAR data into an Enum
     */
    internal unsafe static Object APLWCHAR8ToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a decimal
     */
    internal unsafe static Object APLWCHAR8ToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    internal unsafe static Object APLWCHAR8ToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
      return null;
    }

    /*
     * Convert WCHAR data into a signed 8-bit integer
     */
    internal unsafe static Object APLWCHAR16ToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 8-bit integer
     */
    internal unsafe static Object APLWCHAR16ToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a Boolean
     */
    internal unsafe static Object APLWCHAR16ToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a signed 16-bit integer
     */
    internal unsafe static Object APLWCHAR16ToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 16-bit integer
     */
    internal unsafe static Object APLWCHAR16ToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a signed 32-bit integer
     */
    internal unsafe static Object APLWCHAR16ToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 32-bit integer
     */
    internal unsafe static Object APLWCHAR16ToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a signed 64-bit integer
     */
    internal unsafe static Object APLWCHAR16ToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 64-bit integer
     */
    internal unsafe static Object APLWCHAR16ToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a single
     */
    internal unsafe static Object APLWCHAR16ToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a double
     */
    internal unsafe static Object APLWCHAR16ToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }


    /*
     * Convert WCHAR data into an Enum
     */
    internal unsafe static Object APLWCHAR16ToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a decimal
     */
    internal unsafe static Object APLWCHAR16ToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    internal unsafe static Object APLWCHAR16ToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
      return null;
    }


    /*
     * Convert WCHAR data into a signed 8-bit integer
     */
    internal unsafe static Object APLWCHAR32ToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 8-bit integer
     */
    internal unsafe static Object APLWCHAR32ToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a Boolean
     */
    internal unsafe static Object APLWCHAR32ToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a signed 16-bit integer
     */
    internal unsafe static Object APLWCHAR32ToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 16-bit integer
     */
    internal unsafe static Object APLWCHAR32ToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a signed 32-bit integer
     */
    internal unsafe static Object APLWCHAR32ToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 32-bit integer
     */
    internal unsafe static Object APLWCHAR32ToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a signed 64-bit integer
     */
    internal unsafe static Object APLWCHAR32ToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into an unsigned 64-bit integer
     */
    internal unsafe static Object APLWCHAR32ToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a single
     */
    internal unsafe static Object APLWCHAR32ToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a double
     */
    internal unsafe static Object APLWCHAR32ToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }


    /*
     * Convert WCHAR data into an Enum
     */
    internal unsafe static Object APLWCHAR32ToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert WCHAR data into a decimal
     */
    internal unsafe static Object APLWCHAR32ToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    internal unsafe static Object APLWCHAR32ToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
      return null;
    }

    /*
     * Convert data into a Unicode 16 character
     */
    internal unsafe static Object APLBOOLToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert data into a 16-bit Unicode string
     */
    internal unsafe static Object APLBOOLToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /// <summary>
    /// Boolean data has no Dec128 conversion; this always returns null.
    /// </summary>
    internal unsafe static Object APLBOOLToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
      return null;
    }

    /*
     * Convert a short integer to a Unicode character
     */
    internal unsafe static Object APLSINTToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Short integer to a Unicode String
     */
    internal unsafe static Object APLSINTToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert an integer into sbyte
     */
    internal unsafe static Object APLINTGToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert an integer to a Unicode character
     */
    internal unsafe static Object APLINTGToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert an integer to a Unicode String
     */
    internal unsafe static Object APLINTGToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Long integer to a Unicode character
     */
    internal unsafe static Object APLLONGToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Long integer into a sbyte
     */
    internal unsafe static Object APLLONGToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Long integer into a byte
     */
    internal unsafe static Object APLLONGToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Long integer into an Int16
     */
    internal unsafe static Object APLLONGToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Long integer into a UInt16
     */
    internal unsafe static Object APLLONGToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Long integer to a Unicode String
     */
    internal unsafe static Object APLLONGToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float to a Unicode character
     */
    internal unsafe static Object APLDOUBToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float to a sbyte
     */
    internal unsafe static Object APLDOUBToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float to a byte
     */
    internal unsafe static Object APLDOUBToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float to a Boolean
     */
    internal unsafe static Object APLDOUBToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float into an Int16
     */
    internal unsafe static Object APLDOUBToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float into a UInt16
     */
    internal unsafe static Object APLDOUBToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float into an Int32
     */
    internal unsafe static Object APLDOUBToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float into a UInt32
     */
    internal unsafe static Object APLDOUBToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float into an Int64
     */
    internal unsafe static Object APLDOUBToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float into a UInt64
     */
    internal unsafe static Object APLDOUBToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float to a Unicode String
     */
    internal unsafe static Object APLDOUBToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Double float to an Enum
     */
    internal unsafe static Object APLDOUBToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }



    /*
     * Convert a Double float to a DateTime
     */
    internal unsafe static Object APLDOUBToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float to a Unicode character
     */
    internal unsafe static Object APLDECFToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float to a sbyte
     */
    internal unsafe static Object APLDECFToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float to a byte
     */
    internal unsafe static Object APLDECFToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float to a Boolean
     */
    internal unsafe static Object APLDECFToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float into an Int16
     */
    internal unsafe static Object APLDECFToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float into a UInt16
     */
    internal unsafe static Object APLDECFToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float into an Int32
     */
    internal unsafe static Object APLDECFToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float into a UInt32
     */
    internal unsafe static Object APLDECFToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float into an Int64
     */
    internal unsafe static Object APLDECFToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float into a UInt64
     */
    internal unsafe static Object APLDECFToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float to a Unicode String
     */
    internal unsafe static Object APLDECFToString(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a Decimal float to an Enum
     */
    internal unsafe static Object APLDECFToEnum(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }



    /*
     * Convert a Decimal float to a DateTime
     */
    internal unsafe static Object APLDECFToDateTime(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into a Unicode character
     */
    internal unsafe static Object APLPNTRToChar(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into an sbyte
     */
    internal unsafe static Object APLPNTRToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into a byte
     */
    internal unsafe static Object APLPNTRToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into a boolean
     */
    internal unsafe static Object APLPNTRToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into a short
     */
    internal unsafe static Object APLPNTRToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into a unsigned short
     */
    internal unsafe static Object APLPNTRToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into an integer
     */
    internal unsafe static Object APLPNTRToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into a unsigned integer
     */
    internal unsafe static Object APLPNTRToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into a long integer
     */
    internal unsafe static Object APLPNTRToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into a unsigned long integer
     */
    internal unsafe static Object APLPNTRToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into a single
     */
    internal unsafe static Object APLPNTRToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into a double
     */
    internal unsafe static Object APLPNTRToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /*
     * Convert a pointer into a decimal
     */
    internal unsafe static Object APLPNTRToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t)
    {
	return null;
    }

    /// <summary>
    /// Pointer data has no Dec128 conversion; this always returns null.
    /// </summary>
    internal unsafe static Object APLPNTRToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
      return null;
    }

    internal unsafe static Object APLBOOLToObject(sTelsalinInterfaces* sdyalog,Pocket *p,int el,Type t)
    {
        Object p2;
        uint _tname;

        if (t.IsArray) {
            // The target array is sized from the pocket before it is filled, so the fill call
            // writes into an array the caller already holds.
            Array retVal = CreateSimpleArray(p, t);
            p2 =  retVal;
                APLBOOLFillArrayBoolean(sdyalog,p,t,retVal);
        } else if (el >= 0) {
            _tname = PockFlags(p);
            // A value whose type code has 0x100 in the 0xf00 bits is read through wj and
            // nthint_val, not as raw bytes; the element becomes 1 only when wj holds and the value
            // is nonzero, and 0 otherwise.
            if ((_tname & 0xf00) == 0x100) {
		bool b = IsInBounds(p, (uint)el) && nthint_val(p, (uint)el) != 0;

                // The bit result is boxed as a byte, not a bool, so callers receive 0 or 1 as a
                // number.
                p2 = b ? (byte)1 : (byte)0;
            } else {
                // Otherwise the element is read as one raw byte at offset el.
                p2 = *((byte *) p->d() + el);
            }
        } else {
            p2 = PockToObject(sdyalog, p);
        }
        return (p2);
    }

    internal unsafe static Object APLSINTToObject(sTelsalinInterfaces* sdyalog,Pocket *p,int el,Type t)
    {
        Object p2;
	uint _tname;

        if (t.IsArray) {
            Array retVal = CreateSimpleArray(p, t);
            p2 =  retVal;
                APLSINTFillArrayInt16(sdyalog,p,t,retVal);
        } else if (el >= 0) {
            _tname = PockFlags(p);
            // Same type-code test as in APLBOOLToObject: when it matches, the element is reduced
            // to 1 or 0 as a short and not read from raw memory.
            if ((_tname & 0xf00) == 0x100) {
		short val = IsInBounds(p, (uint)el) && nthint_val(p, (uint)el) != 0 ? (short) 1 : (short) 0;
		p2 = val;
            } else {
                // The raw byte is read as signed and widened to short, so 0xFF becomes -1.
                p2 = (short) *((sbyte *) p->d() + el);
            }
        } else {
            p2 = PockToObject(sdyalog, p);
        }
        return (p2);
    }
    internal unsafe static Object APLINTGToObject(sTelsalinInterfaces* sdyalog,Pocket *p,int el,Type t)
    {
        Object p2;
        uint _tname;

        if (t.IsArray) {
            Array retVal = CreateSimpleArray(p, t);

            p2 =  retVal;
                APLINTGFillArrayInt16(sdyalog,p,t,retVal);

        } else if (el >= 0) {
            _tname = PockFlags(p);
            // Same type-code test: when it matches, the element is reduced to 1 or 0 as a short
            // before the raw short read is reached.
            if ((_tname & 0xf00) == 0x100) {
		short val = IsInBounds(p, (uint)el) && nthint_val(p, (uint)el) != 0 ? (short) 1 : (short) 0;

		p2 = val;
            } else {
                // The raw element is read as a 16-bit signed value, and the result is returned as
                // a short.
                p2 = *((short *) p->d() + el);
            }
        } else {
            p2 = PockToObject(sdyalog, p);
        }
        return (p2);
    }

    internal unsafe static Object APLLONGToObject(sTelsalinInterfaces* sdyalog,Pocket *p,int el,Type t)
    {
        Object p2;
        uint _tname;

        if (t.IsArray) {
            Array retVal = CreateSimpleArray(p, t);
            p2 =  retVal;
                APLLONGFillArrayInt32(sdyalog,p,t,retVal);

        } else if (el >= 0) {
            _tname = PockFlags(p);
            // Same type-code test: when it matches, the element is reduced to 1 or 0 as an int.
            if ((_tname & 0xf00) == 0x100) {
		int val = IsInBounds(p, (uint)el) && nthint_val(p, (uint)el) != 0 ? (int) 1 : (int)0;

		p2 = val;
            } else {
                // The raw element is read as a 32-bit signed value.
                p2 = *((int *) p->d() + el);
            }
        } else {
            p2 = PockToObject(sdyalog, p);
        }
        return (p2);
    }

    internal unsafe static Object APLDOUBToObject(sTelsalinInterfaces* sdyalog,Pocket *p,int el,Type t)
    {
        Object p2;
        uint _tname;

        if (t.IsArray) {
            Array retVal = CreateSimpleArray(p, t);
            p2 =  retVal;
                APLDOUBFillArrayDouble(sdyalog,p,t,retVal);

        } else if (el >= 0) {
            _tname = PockFlags(p);
            // Same type-code test: when it matches, the element is reduced to 1.0 or 0.0 as a
            // double.
            if ((_tname & 0xf00) == 0x100) {
		double val = IsInBounds(p, (uint)el) && nthint_val(p, (uint)el) != 0 ? 1 : 0;

		p2 = val;
            } else {
                // The raw element is read as a 64-bit double.
                p2 = *((double *) p->d() + el);
            }
        } else {
            p2 = PockToObject(sdyalog, p);
        }
        return (p2);
    }

    internal unsafe static Object APLSINTToBoolean(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    // An array target is built by APLSINTPockToBoolArray, not through CreateSimpleArray and a
	    // fill.
	    return APLSINTPockToBoolArray(sdyalog, p);
	} 
	// A negative el is clamped to 0, so a scalar request reads the first element.
	el = Math.Max(el,0);
	uint _tname = PockFlags(p);
	// Same type-code test as the ToObject methods: when it matches, the answer is true only when
	// wj holds and the value is nonzero.
	if ((_tname & 0xf00)==0x100) {
	    return IsInBounds(p,(uint)el) && nthint_val(p,(uint)el)!=0;
	} 
	else {
	    // Otherwise any nonzero byte is true, so -1 and 5 both give true.
	    return (*((sbyte *)p->d()+el)!=0);
	}
    }


    internal unsafe static Object APLSINTToSByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    // CreateSimpleArray shapes the result from the pocket, and the fill call below writes
	    // every element before it is returned.
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArraySByte(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    sbyte *vals;

	    vals = (sbyte *) p->d();

	    return vals[el];	    
	}
    }

    internal unsafe static Object APLSINTToByte(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArrayByte(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    byte *vals;

	    vals = (byte *) p->d();

	    // The byte is read as unsigned, so the same stored value -3 (0xFD) comes back as 253 here
	    // but as -3 from APLSINTToSByte.
	    return vals[el];	    
	}
    }

    internal unsafe static Object APLSINTToInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArrayInt16(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    sbyte *vals;

	    vals = (sbyte *) p->d();

	    // Signed read, so the value widens with its sign: 0xFE gives -2.
	    return (Int16) vals[el];	    
	}
    }

    internal unsafe static Object APLSINTToUInt16(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArrayUInt16(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    byte *vals;

	    vals = (byte *) p->d();

	    // Reading as byte instead of sbyte means negative small integers are reinterpreted rather
	    // than rejected: -1 becomes 65535.
	    return (UInt16) vals[el];	    
	}
    }

    internal unsafe static Object APLSINTToInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArrayInt32(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    sbyte *vals;

	    vals = (sbyte *) p->d();

	    // Signed read: 0xFE gives -2, matching APLSINTToInt16.
	    return (Int32) vals[el];	    
	}
    }
    internal unsafe static Object APLSINTToUInt32(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArrayUInt32(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    byte *vals;

	    vals = (byte *) p->d();

	    // Unsigned read as in APLSINTToByte: -1 becomes 255, because the byte is zero-extended
	    // before widening.
	    return (UInt32) vals[el];	    
	}
    }

    internal unsafe static Object APLSINTToInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArrayInt64(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    sbyte *vals;

	    vals = (sbyte *) p->d();

	    // Signed read: 0xFE gives -2 as an Int64.
	    return (Int64) vals[el];	    
	}
    }

    internal unsafe static Object APLSINTToUInt64(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArrayUInt64(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    byte *vals;

	    vals = (byte *) p->d();

	    // Like the other unsigned targets, the byte is read as unsigned without sign extension, so
	    // a stored -1 becomes 255, not 2^64-1.
	    return (UInt64) vals[el];	    
	}
    }

    internal unsafe static Object APLSINTToDouble(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArrayDouble(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    sbyte *vals;

	    vals = (sbyte *) p->d();

	    // Signed read: every small integer from -128 to 127 is exact as a double.
	    return (double) vals[el];	    
	}
    }

    internal unsafe static Object APLSINTToSingle(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArraySingle(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    sbyte *vals;

	    vals = (sbyte *) p->d();

	    // Signed read: every small integer from -128 to 127 is exact as a Single.
	    return (Single) vals[el];	    
	}
    }

    internal unsafe static Object APLSINTToDecimal(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArrayDecimal(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    sbyte *vals;

	    vals = (sbyte *) p->d();

	    // Signed read: the decimal holds the exact value, for example -5.
	    return (Decimal) vals[el];	    
	}
    }

    /// <summary>
    /// An array target is filled by APLSINTFillArrayDec128; a scalar request reads one signed byte.
    /// </summary>
    internal unsafe static Object APLSINTToDec128(sTelsalinInterfaces* sdyalog, Pocket* p, int el, Type t) {
	if (t.IsArray) {
	    Array retVal = CreateSimpleArray(p, t);

	    APLSINTFillArrayDec128(sdyalog, p, t, retVal);

	    return retVal;
	} else {
	    el = Math.Max(el,0);

	    sbyte *vals;

	    vals = (sbyte *) p->d();

	    // The sbyte is widened to int before reaching Dec128, so the sign is kept: a stored byte
	    // 0xFF arrives as -1.
	    return new Dec128((int) vals[el]);
	}
    }
}
