/*
 * Converts APL pocket values into .NET values, and supplies C-style helpers for 16-bit and 32-bit
 * character strings and raw memory. PockToSimpleValueType first works out which pocket to read,
 * switching to an element pocket when an index applies. It then offers that pocket to the custom
 * converters in Telsalin.TypeConverters and, if none takes it, dispatches on the pocket's ntype
 * and the caller's t_index to a per-type conversion helper. The other methods stand alone: one
 * decodes UTF-8 bytes from unmanaged memory, one reads a text file that starts with a byte order
 * mark into a char array, and the rest reimplement or forward to wide-string and memory routines
 * for lengths, copies, comparisons, searches, fills and case mapping. The string helpers share one
 * rule: a zero code unit ends a string, and lengths and counts are in code units, not bytes.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using Telsalin;
using Telsalin.APL;
using Telsalin.Tokens;

using System.IO;


internal partial class Module1
{
    /// <summary>
    /// Returns the value of pocket p, or of its element at index, as the .NET type that t_index
    /// selects; it returns null when no conversion exists for that pair. t is passed to every
    /// helper and is the enum type used for t_index 12. An index of -1 means the pocket as a whole.
    /// </summary>
    internal static unsafe object
    PockToSimpleValueType(sTelsalinInterfaces* sdyalog, Pocket* p, int index,
                     Type t, int t_index)
    {
        // Stays null for every unsupported ntype/t_index pair and for pockets that fail either
        // vtype check, so null also stands for "no conversion".
        object value = null;
        // i is the element index passed to the helpers. It is reset to -1 when p is replaced by
        // the element pocket itself.
        int i = index;
        // Custom converters only see whole pockets. They are skipped when the helpers must pick an
        // element out by i.
        bool run_converters = true;

        // Only the Simple and ElementValPocket vtypes are converted. Any other vtype goes straight
        // to the final return with null.
        if (APLvtype(p) == Vtype.Simple || (APLvtype(p) == Vtype.ElementValPocket))
        {
            // When the vtype masked with 3840 equals 1500+36 and index is not negative, the
            // element is stored as its own pocket, so p is swapped for that pocket. Example: index
            // 3 reads ElementVal[3] and continues with i set to -1.
            if ((((*p).vtype) & 3840) == (1500 + 36) && (index >= 0))
            {
                p = (Pocket*)((*p).val.ElementVal[index]);
                // From here on the helpers read the new pocket as a whole rather than an element
                // of it.
                i = -1;
            }
            else if (index != -1) /* index is only used with PointerToPocket */
                run_converters = false;

            // A custom converter that handles type t wins, and its value is returned before the
            // built-in table is used. Trace: index -1 arrives here with run_converters true. Index
            // 3 on a pocket without the masked vtype has run_converters false and skips this step,
            // as does any other negative index such as -2.
            if (run_converters && Telsalin.TypeConverters.Converters.RunCustomConvertFromPocket(sdyalog, t, ref value, p))
                return value;
        

            // Checked again because p may now be the element pocket, whose vtype can differ from
            // its container's. An element that is neither kind yields null.
            if ((APLvtype(p) == Vtype.Simple) || (APLvtype(p) == Vtype.ElementValPocket))
            {
                // Each outer case is one ntype, and each inner switch maps t_index 0 to 17 onto a
                // helper. An ntype outside 0 to 9 and 14 matches no case and leaves value null.
                switch (APLntype(p))
                {
                    // Character pockets support only t_index 0, 10, 11 and 17. Every numeric
                    // target yields null.
                    case 0: // NCHAR
                        switch (t_index)
                        {
                            case 0: value = APLNCHARToChar(sdyalog, p, i, t);
                                    break;
                            case 1: value = null;
                                    break;
                            case 2: value = null;
                                    break;
                            case 3: value = null;
                                    break;
                            case 4: value = null;
                                    break;
                            case 5: value = null;
                                    break;
                            case 6: value = null;
                                    break;
                            case 7: value = null;
                                    break;
                            case 8: value = null;
                                    break;
                            case 9: value = null;
                                    break;
                            // The string and object targets share APLCHARToString and
                            // APLCHARToObject across all character ntypes, while the char and
                            // DateTime targets use a helper specific to the character width.
                            case 10: value = APLCHARToString(sdyalog, p, i, t);
                                    break;
                            case 11: value = APLCHARToObject(sdyalog, p, i, t);
                                    break;
                            case 12: value = null;
                                    break;
                            case 13: value = null;
                                    break;
                            case 14: value = null;
                                    break;
                            case 15: value = null;
                                    break;
                            case 16: value = null;
                                    break;
                            case 17: value = APLNCHARToDateTime(sdyalog, p, i, t);
                                    break;
                        }
                        break;
                    // Boolean pockets convert to every numeric target and to object, enum and
                    // DateTime. Only t_index 0, 10 and 14 are unsupported.
                    case 1: // BOOL
                        switch (t_index)
                        {
                            case 0: value = null;
                                    break;
                            case 1: value = APLBOOLToSByte(sdyalog, p, i, t);
                                    break;
                            case 2: value = APLBOOLToByte(sdyalog, p, i, t);
                                    break;
                            case 3: value = APLBOOLToBoolean(sdyalog, p, i, t);
                                    break;
                            case 4: value = APLBOOLToInt16(sdyalog, p, i, t);
                                    break;
                            case 5: value = APLBOOLToUInt16(sdyalog, p, i, t);
                                    break;
                            case 6: value = APLBOOLToInt32(sdyalog, p, i, t);
                                    break;
                            case 7: value = APLBOOLToUInt32(sdyalog, p, i, t);
                                    break;
                            case 8: value = APLBOOLToSingle(sdyalog, p, i, t);
                                    break;
                            case 9: value = APLBOOLToDouble(sdyalog, p, i, t);
                                    break;
                            case 10: value = null;
                                    break;
                            case 11: value = APLBOOLToObject(sdyalog, p, i, t);
                                    break;
                            // Enum targets are read as Int32 first and then boxed to enum type t
                            // by Enum.ToObject, which throws if t is not an enum type. A null from
                            // the helper passes through untouched.
                            case 12: value = APLBOOLToInt32(sdyalog, p, i, t);
                                     if (value != null)
                                         value = Enum.ToObject(t, value);
                                     break;
                            case 13: value = APLBOOLToDecimal(sdyalog, p, i, t);
                                    break;
                            case 14: value = null;
                                    break;
                            case 15: value = APLBOOLToInt64(sdyalog, p, i, t);
                                    break;
                            case 16: value = APLBOOLToUInt64(sdyalog, p, i, t);
                                    break;
                            case 17: value = APLBOOLToDateTime(sdyalog, p, i, t);
                                    break;
                        }
                        break;
                    // Supports the same targets as the boolean case and adds t_index 14 through
                    // APLSINTToDec128.
                    case 2: // SINT
                        switch (t_index)
                        {
                            case 0: value = null;
                                    break;
                            case 1: value = APLSINTToSByte(sdyalog, p, i, t);
                                    break;
                            case 2: value = APLSINTToByte(sdyalog, p, i, t);
                                    break;
                            case 3: value = APLSINTToBoolean(sdyalog, p, i, t);
                                    break;
                            case 4: value = APLSINTToInt16(sdyalog, p, i, t);
                                    break;
                            case 5: value = APLSINTToUInt16(sdyalog, p, i, t);
                                    break;
                            case 6: value = APLSINTToInt32(sdyalog, p, i, t);
                                    break;
                            case 7: value = APLSINTToUInt32(sdyalog, p, i, t);
                                    break;
                            case 8: value = APLSINTToSingle(sdyalog, p, i, t);
                                    break;
                            case 9: value = APLSINTToDouble(sdyalog, p, i, t);
                                    break;
                            case 10: value = null;
                                    break;
                            case 11: value = APLSINTToObject(sdyalog, p, i, t);
                                    break;
                            // Same Int32-then-Enum.ToObject path as the boolean case.
                            case 12: value = APLSINTToInt32(sdyalog, p, i, t);
                                     if (value != null)
                                         value = Enum.ToObject(t, value);
                                     break;
                            case 13: value = APLSINTToDecimal(sdyalog, p, i, t);
                                    break;
                            case 14: value = APLSINTToDec128(sdyalog, p, i, t);
                                    break;
                            case 15: value = APLSINTToInt64(sdyalog, p, i, t);
                                    break;
                            case 16: value = APLSINTToUInt64(sdyalog, p, i, t);
                                    break;
                            case 17: value = APLSINTToDateTime(sdyalog, p, i, t);
                                    break;
                        }
                        break;
                    // Differs from the SINT case only at t_index 1, which yields null here.
                    case 3: // INTG
                        switch (t_index)
                        {
                            case 0: value = null;
                                    break;
                            case 1: value = null;
                                    break;
                            case 2: value = APLINTGToByte(sdyalog, p, i, t);
                                    break;
                            case 3: value = APLINTGToBoolean(sdyalog, p, i, t);
                                    break;
                            case 4: value = APLINTGToInt16(sdyalog, p, i, t);
                                    break;
                            case 5: value = APLINTGToUInt16(sdyalog, p, i, t);
                                    break;
                            case 6: value = APLINTGToInt32(sdyalog, p, i, t);
                                    break;
                            case 7: value = APLINTGToUInt32(sdyalog, p, i, t);
                                    break;
                            case 8: value = APLINTGToSingle(sdyalog, p, i, t);
                                    break;
                            case 9: value = APLINTGToDouble(sdyalog, p, i, t);
                                    break;
                            case 10: value = null;
                                    break;
                            case 11: value = APLINTGToObject(sdyalog, p, i, t);
                                    break;
                            // Same Int32-then-Enum.ToObject path as the boolean case.
                            case 12: value = APLINTGToInt32(sdyalog, p, i, t);
                                     if (value != null)
                                         value = Enum.ToObject(t, value);
                                     break;
                            case 13: value = APLINTGToDecimal(sdyalog, p, i, t);
                                    break;
                            case 14: value = APLINTGToDec128(sdyalog, p, i, t);
                                    break;
                            case 15: value = APLINTGToInt64(sdyalog, p, i, t);
                                    break;
                            case 16: value = APLINTGToUInt64(sdyalog, p, i, t);
                                    break;
                            case 17: value = APLINTGToDateTime(sdyalog, p, i, t);
                                    break;
                        }
                        break;
                    // Only t_index 3 and 6 through 17 (except 10) have helpers. Indices 0, 1, 2,
                    // 4, 5 and 10 give null.
                    case 4: // LONG
                        switch (t_index)
                        {
                            case 0: value = null;
                                    break;
                            case 1: value = null;
                                    break;
                            case 2: value = null;
                                    break;
                            case 3: value = APLLONGToBoolean(sdyalog, p, i, t);
                                    break;
                            case 4: value = null;
                                    break;
                            case 5: value = null;
                                    break;
                            case 6: value = APLLONGToInt32(sdyalog, p, i, t);
                                    break;
                            case 7: value = APLLONGToUInt32(sdyalog, p, i, t);
                                    break;
                            case 8: value = APLLONGToSingle(sdyalog, p, i, t);
                                    break;
                            case 9: value = APLLONGToDouble(sdyalog, p, i, t);
                                    break;
                            case 10: value = null;
                                    break;
                            case 11: value = APLLONGToObject(sdyalog, p, i, t);
                                    break;
                            // Enum conversion again goes through the Int32 helper, so the value
                            // must fit the Int32 path for the enum to be built.
                            case 12: value = APLLONGToInt32(sdyalog, p, i, t);
                                     if (value != null)
                                         value = Enum.ToObject(t, value);
                                     break;
                            case 13: value = APLLONGToDecimal(sdyalog, p, i, t);
                                    break;
                            case 14: value = APLLONGToDec128(sdyalog, p, i, t);
                                    break;
                            case 15: value = APLLONGToInt64(sdyalog, p, i, t);
                                    break;
                            case 16: value = APLLONGToUInt64(sdyalog, p, i, t);
                                    break;
                            case 17: value = APLLONGToDateTime(sdyalog, p, i, t);
                                    break;
                        }
                        break;
                    // Floating values convert only to t_index 8, 9, 11, 13 and 14. Integer, enum
                    // and DateTime targets give null.
                    case 5: // DOUB
                        switch (t_index)
                        {
                            case 0: value = null;
                                    break;
                            case 1: value = null;
                                    break;
                            case 2: value = null;
                                    break;
                            case 3: value = null;
                                    break;
                            case 4: value = null;
                                    break;
                            case 5: value = null;
                                    break;
                            case 6: value = null;
                                    break;
                            case 7: value = null;
                                    break;
                            case 8: value = APLDOUBToSingle(sdyalog, p, i, t);
                                    break;
                            case 9: value = APLDOUBToDouble(sdyalog, p, i, t);
                                    break;
                            case 10: value = null;
                                    break;
                            case 11: value = APLDOUBToObject(sdyalog, p, i, t);
                                    break;
                            case 12: value = null;
                                    break;
                            case 13: value = APLDOUBToDecimal(sdyalog, p, i, t);
                                    break;
                            case 14: value = APLDOUBToDec128(sdyalog, p, i, t);
                                    break;
                            case 15: value = null;
                                    break;
                            case 16: value = null;
                                    break;
                            case 17: value = null;
                                    break;
                        }
                        break;
                    // t_index 10, 11 and 12 all go to APLPNTRToObject, so a string or enum target
                    // receives whatever that helper builds. t_index 17 goes to a DateTime helper.
                    case 6: // PNTR
                        switch (t_index)
                        {
                            case 0: value = null;
                                    break;
                            case 1: value = null;
                                    break;
                            case 2: value = null;
                                    break;
                            case 3: value = null;
                                    break;
                            case 4: value = null;
                                    break;
                            case 5: value = null;
                                    break;
                            case 6: value = null;
                                    break;
                            case 7: value = null;
                                    break;
                            case 8: value = null;
                                    break;
                            case 9: value = null;
                                    break;
                            case 10: value = APLPNTRToObject(sdyalog, p, i, t);
                                    break;
                            case 11: value = APLPNTRToObject(sdyalog, p, i, t);
                                    break;
                            case 12: value = APLPNTRToObject(sdyalog, p, i, t);
                                    break;
                            case 13: value = null;
                                    break;
                            case 14: value = null;
                                    break;
                            case 15: value = null;
                                    break;
                            case 16: value = null;
                                    break;
                            case 17: value = APLPNTRToDateTime(sdyalog, p, i, t);
                                    break;
                        }
                        break;
                    // Same layout as the NCHAR case, using the helpers for 8-bit characters.
                    case 7: // CHAR8
                        switch (t_index)
                        {
                            case 0: value = APLWCHAR8ToChar(sdyalog, p, i, t);
                                    break;
                            case 1: value = null;
                                    break;
                            case 2: value = null;
                                    break;
                            case 3: value = null;
                                    break;
                            case 4: value = null;
                                    break;
                            case 5: value = null;
                                    break;
                            case 6: value = null;
                                    break;
                            case 7: value = null;
                                    break;
                            case 8: value = null;
                                    break;
                            case 9: value = null;
                                    break;
                            case 10: value = APLCHARToString(sdyalog, p, i, t);
                                    break;
                            case 11: value = APLCHARToObject(sdyalog, p, i, t);
                                    break;
                            case 12: value = null;
                                    break;
                            case 13: value = null;
                                    break;
                            case 14: value = null;
                                    break;
                            case 15: value = null;
                                    break;
                            case 16: value = null;
                                    break;
                            case 17: value = APLWCHAR8ToDateTime(sdyalog, p, i, t);
                                    break;
                        }
                        break;
                    // Same layout as the NCHAR case, using the helpers for 16-bit characters.
                    case 8: // CHARW
                        switch (t_index)
                        {
                            case 0: value = APLWCHAR16ToChar(sdyalog, p, i, t);
                                    break;
                            case 1: value = null;
                                    break;
                            case 2: value = null;
                                    break;
                            case 3: value = null;
                                    break;
                            case 4: value = null;
                                    break;
                            case 5: value = null;
                                    break;
                            case 6: value = null;
                                    break;
                            case 7: value = null;
                                    break;
                            case 8: value = null;
                                    break;
                            case 9: value = null;
                                    break;
                            case 10: value = APLCHARToString(sdyalog, p, i, t);
                                    break;
                            case 11: value = APLCHARToObject(sdyalog, p, i, t);
                                    break;
                            case 12: value = null;
                                    break;
                            case 13: value = null;
                                    break;
                            case 14: value = null;
                                    break;
                            case 15: value = null;
                                    break;
                            case 16: value = null;
                                    break;
                            case 17: value = APLWCHAR16ToDateTime(sdyalog, p, i, t);
                                    break;
                        }
                        break;
                     // Same layout as the NCHAR case, using the helpers for 32-bit characters.
                     case 9: // CHAR32
                        switch (t_index)
                        {
                            case 0: value = APLWCHAR32ToChar(sdyalog, p, i, t);
                                    break;
                            case 1: value = null;
                                    break;
                            case 2: value = null;
                                    break;
                            case 3: value = null;
                                    break;
                            case 4: value = null;
                                    break;
                            case 5: value = null;
                                    break;
                            case 6: value = null;
                                    break;
                            case 7: value = null;
                                    break;
                            case 8: value = null;
                                    break;
                            case 9: value = null;
                                    break;
                            case 10: value = APLCHARToString(sdyalog, p, i, t);
                                    break;
                            case 11: value = APLCHARToObject(sdyalog, p, i, t);
                                    break;
                            case 12: value = null;
                                    break;
                            case 13: value = null;
                                    break;
                            case 14: value = null;
                                    break;
                            case 15: value = null;
                                    break;
                            case 16: value = null;
                                    break;
                            case 17: value = APLWCHAR32ToDateTime(sdyalog, p, i, t);
                                    break;
                        }
                        break;
                    // Supports only t_index 8, 9, 11, 13 and 14.
                    case 14: // DECF
                        switch (t_index)
                        {
                            case 0: value = null;
                                    break;
                            case 1: value = null;
                                    break;
                            case 2: value = null;
                                    break;
                            case 3: value = null;
                                    break;
                            case 4: value = null;
                                    break;
                            case 5: value = null;
                                    break;
                            case 6: value = null;
                                    break;
                            case 7: value = null;
                                    break;
                            case 8: value = APLDECFToSingle(sdyalog, p, i, t);
                                    break;
                            case 9: value = APLDECFToDouble(sdyalog, p, i, t);
                                    break;
                            case 10: value = null;
                                    break;
                            // Unlike every other branch, this passes only the pocket to
                            // PockToObject, without i or t, so an element index still held in i is
                            // not applied here.
                            case 11: value = PockToObject(sdyalog, p);
                                    break;
                            case 12: value = null;
                                    break;
                            case 13: value = APLDECFToDecimal(sdyalog, p, i, t);
                                    break;
                            case 14: value = APLDECFToDec128(sdyalog, p, i, t);
                                    break;
                            case 15: value = null;
                                    break;
                            case 16: value = null;
                                    break;
                            case 17: value = null;
                                    break;
                        }
                        break;
                }
            }
        }
        // Reached after a built-in conversion, after an unsupported pair, or after a rejected
        // vtype. The caller sees null in the last two cases and cannot tell them apart.
        return value;
    }
    /// <summary>
    /// Decodes exactly len bytes at ptr as UTF-8. It does not stop at a zero byte, so len must be
    /// the byte count to keep; len 0 gives an empty string.
    /// </summary>
    internal static unsafe string
    PtrToStringUTF8(byte* ptr, int len)
    {
   
        // The bytes are copied to a managed array first because the GetString overload used below
        // takes a byte[].
        byte[] _trg = new byte[len];
        Marshal.Copy((IntPtr)(ptr), _trg, 0, len);

        // Constructs a new encoding class instance by calling the UTF8Encoding class constructor.
        UTF8Encoding _enc = new System.Text.UTF8Encoding();
        
        // Uses the encoding class to decode the _trg byte[] into a string.
        string st=_enc.GetString(_trg, 0, len);
        
        // The default UTF8Encoding replaces invalid byte sequences with U+FFFD instead of
        // throwing.
        return st;
    }

    /// <summary>
    /// Reads a text file that starts with a UTF-8 mark (EF BB, then one more byte) or a UTF-16
    /// little-endian mark (FF FE) and returns its characters. bytes_to_read of -1 means everything
    /// after the mark. Any other file, a file under two bytes, or any exception yields null.
    /// </summary>
    internal static char[]
    __ReadUnicodeFile(string file, int bytes_to_read)
        {
            System.IO.Stream stream = null;
            byte[] buffer = null;
            	// Remains null unless one of the two byte-order-mark branches completes.
            	char[] ret_value = null;
            // Zero-filled, so a file shorter than two bytes matches neither mark.
            byte[] preamble_bytes = new byte[2];

            // Every exception is caught and discarded, whether from a missing file, a denied open
            // or a bad count, and the method then returns null.
            try
            {
       			// Open a stream
                stream = System.IO.File.Open(file, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                if (stream != null)
                {
                    int len;
                    int chars;
                
                    // len becomes the payload size once the mark's bytes are subtracted below.
                    len=(int)stream.Length;

                    /* read Byte Order Marks if available */
                    if(2 <= len)
                       stream.Read(preamble_bytes, 0, 2);

                    // Only the first two UTF-8 mark bytes are compared. The third byte is then
                    // read into preamble_bytes and not examined.
                    if (preamble_bytes[0] == 0xEF && preamble_bytes[1] == 0xBB)
                    {
                        stream.Read(preamble_bytes, 0, 1);

                        // Example: a 10-byte file with a UTF-8 mark leaves len at 7, so a
                        // bytes_to_read of -1 becomes 7.
                        len = len - 3;

                        bytes_to_read = (bytes_to_read == -1) ? len : bytes_to_read;

                        buffer = new byte[bytes_to_read];
                        stream.Read(buffer, 0, bytes_to_read);
                        // Constructs a new encoding class instance by calling the UTF8Encoding class constructor.
                        System.Text.UTF8Encoding utf8_enc = new System.Text.UTF8Encoding();
        
                        // Counting first sizes ret_value exactly. Multi-byte sequences make chars
                        // smaller than bytes_to_read.
                        chars = utf8_enc.GetCharCount(buffer, 0, bytes_to_read);

                        ret_value = new char[chars];
                        utf8_enc.GetChars(buffer, 0, bytes_to_read, ret_value, 0);
                    }
                    else if (preamble_bytes[0] == 0xFF && preamble_bytes[1] == 0xFE)
                    {
                        // Example: a 12-byte file starting with FF FE gives len 10, which is five
                        // UTF-16 code units.
                        len = len - 2;
                        bytes_to_read = (bytes_to_read == -1) ? len : bytes_to_read;
                        buffer = new byte[bytes_to_read];

                        stream.Read(buffer, 0, bytes_to_read);
                        // The parameterless UnicodeEncoding is little-endian, matching the FF FE
                        // mark.
                        System.Text.UnicodeEncoding uni_enc = new System.Text.UnicodeEncoding();
                        chars = uni_enc.GetCharCount(buffer, 0, bytes_to_read);
                        ret_value = new char[chars];
                        uni_enc.GetChars(buffer, 0, bytes_to_read, ret_value, 0);
                    }
               }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Runs on success and on failure, so the file handle is released either way.
                if (stream != null)
                    stream.Close();
            }

            return ret_value;

        }

    /// <summary>
    /// Forwards its arguments unchanged to FormatMessageW, so the flags, the buffer and the return
    /// value follow that Win32 function.
    /// </summary>
    internal static unsafe uint
    FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, char* lpBuffer, uint nSize,
                             byte** Arguments)
    {
       return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize,
                             Arguments);
    }

    /// <summary>
    /// Returns a pointer to the first of the first _N 16-bit units that equals _C, or null. Trace:
    /// searching "abc" for 'c' with _N 2 checks 'a', then 'b', reaches _N 0 and returns null
    /// without looking at 'c'.
    /// </summary>
    internal static unsafe char*
    wmemchr(char* _S, [MarshalAs(UnmanagedType.U2)] char _C, uint _N)
    {
        if (0 < _N)
        {
            // Steps two bytes per unit. The unit is read as a ushort, so _C is matched as an
            // unsigned code unit.
            for (; *((ushort*)_S) != _C; _S = (char*)((nint)_S + 2))
                if (--_N <= 0)
                    return (null);

            return ((char*)(_S));
        }

        return (null);
    }

    /// <summary>
    /// Writes _C into _N consecutive chars and returns the original start. _N 0 writes nothing.
    /// </summary>
    internal static unsafe char*
    wmemset(char* _S, [MarshalAs(UnmanagedType.U2)] char _C, uint _N)
    {
        // A separate cursor keeps _S unchanged for the return value.
        char* _Su = _S;

        if (0 < _N)
            do
            {
                *_Su = _C; ++_Su;
            }
            while (0 < --_N);

        return (_S);
    }

    /// <summary>
    /// Fills count 32-bit slots with c, writing from the last slot back to the first. The result
    /// equals a forward fill, and dest is returned.
    /// </summary>
    internal static unsafe void*
    amemset(uint* dest, uint c, uint count)
    {
       uint* p = dest + count;
       while (count-- != 0)
       {
           *(--p) = c;
       }
       return dest;
    }

    /// <summary>
    /// Fills count 16-bit units, not bytes, with the low 16 bits of c. Example: c 0x12345 stores
    /// 0x2345 in each unit.
    /// </summary>
    internal static unsafe void*
    gmemset(void* dest, int c, uint count)
    {
        uint _N=count;
        char* _Su = (char*)(dest);

        if (0 < count)
        {
            var _C = (ushort)c;
            do
            {
               *((ushort*)_Su) = _C;
               _Su=(char*)((nint)_Su+2);
            }
            while (0 < --_N);
        }

        return (dest);
    }

    /// <summary>
    /// Counts the 32-bit units before the first zero. An empty string returns 0 without advancing.
    /// </summary>
    internal static unsafe uint
    astrlen(uint* cp)
    {
    	uint retval = 0;
    	if(0 != *cp)
    	{
    		do{
    			cp = cp + 1;
    			retval++;
    			}
    		while ( *cp != 0 );
    	}
    	return retval;
    }

    /// <summary>
    /// Like astrlen, but never reads more than count units. It returns the offset of the
    /// terminator, or count when none is found. Example: units 7, 0 with count 5 return 1; five
    /// non-zero units return 5.
    /// </summary>
    internal static unsafe uint
    astrnlen(uint* cp, uint count)
    {
     	uint* _Sc;
     	uint _N = count;
     	// The pointer difference is measured in uint elements, so the result is a count of units.
     	for (_Sc = cp; 0 < _N; ++_Sc, --_N)
        if (*_Sc == 0)
            return ((uint)(_Sc - cp));
   
       return (count);
    }
    
    /// <summary>
    /// Same algorithm as astrlen, over 32-bit units.
    /// </summary>
    internal static unsafe uint
    g32strlen(uint* cp)
    {
    	uint retval = 0;
    	if(0 != *cp)
    	{
    		do{
    			cp = cp + 1;
    			retval++;
    			}
    		while ( *cp != 0 );
    	}

    	return retval;

    }

    /// <summary>
    /// The 16-bit form of the same count, stepping one ushort per unit.
    /// </summary>
    internal static unsafe uint
    sstrlen(ushort* cp)
    {
    	uint retval = 0;
    	if(0 != *cp)
    	{
    		do{
    			cp = cp + 1;
    			retval++;
    			}
    		while ( *cp != 0 );
    	}

    	return retval;
    }

      /// <summary>
      /// Same backward fill as amemset.
      /// </summary>
      internal static unsafe void*
      u32memset(uint* dest, uint c, uint count)
      {
         uint* p = dest + count;
         while (count-- != 0)
         {
             *(--p) = c;
         }
         return dest;
      }

      /// <summary>
      /// Counts the 16-bit units up to the terminator by halving the byte distance between the end
      /// and start pointers. Example: "abc" ends 6 bytes on, which gives 3.
      /// </summary>
      internal static unsafe uint
      gstrlen(char* cp)
      {
      	 char* n;
     	 for (n = cp; *((short*)n) != 0; n = (char*)((nint)n + 2)) ;
     	 return (uint)(((long)((nint)n - (nint)cp)) >> 1);

      }

    /// <summary>
    /// The argument is cut to 16 bits before iswalpha, so 0x10041 is tested as 0x0041.
    /// </summary>
    internal static Int32
    gisalpha(Int32 c)
    {
        return iswalpha((ushort)c);
    }

      /// <summary>
      /// Only the ASCII characters '0' to '9' count as digits; other Unicode digits return 0.
      /// </summary>
      internal static Int32
      gisdigit(Int32 c)
      {
          return (c >= '0' && c <= '9') ? 1 : 0;
      }

    /// <summary>
    /// Case mapping goes through towlower or towupper on the low 16 bits of c.
    /// </summary>
    internal static Int32
    gtolower(Int32 c)
    {
        return towlower((ushort)c);
    }

    internal static Int32
    gtoupper(Int32 c)
    {
        return towupper((ushort)c);
    }

    /// <summary>
    /// Converts the zero-terminated string to lower case in place, one 16-bit unit at a time, so
    /// the buffer must be writable.
    /// </summary>
    internal static unsafe void
    gstrtolower(char* cp)
    {
        while (*((ushort*)cp) != 0)
        {
            *((ushort*)cp) = (ushort)towlower(*((ushort*)cp));
            cp = (char*)((nint)cp + 2);
        }
    }

    /// <summary>
    /// Upper-case counterpart of gstrtolower, also working in place.
    /// </summary>
    internal static unsafe void
    gstrtoupper(char* cp)
    {
        while (*((ushort*)cp) != 0)
        {
            *((ushort*)cp) = (ushort)towupper(*((ushort*)cp));
            cp = (char*)((nint)cp + 2);
        }
    }

    /// <summary>
    /// Case-insensitive compare returning -1, 0 or 1. Characters are lowered only when they differ,
    /// so equal pairs skip the call. Trace: "ab" against "AB" lowers 'a'/'A' to equal, then 'b'/'B'
    /// likewise, then both reach zero and 0 is returned.
    /// </summary>
    internal static unsafe int
    gstricmp(char* s0, char* s1)
    {
        char c0, c1;
        do
        {
            c0 = *s0++;
            c1 = *s1++;
            // Stops at either terminator before lowering, so a shorter string ranks below a longer
            // one whose next unit is not zero. Example: "ab" against "abc" gives -1.
            if (c0 == 0 || c1 == 0)
                break;
            if (c0 != c1)
            {
                c0 = (char)towlower(c0);
                c1 = (char)towlower(c1);
            }
        }
        while (c0 == c1);

        if (c0 == 0 && c1 == 0)
            return 0;

        // After a stop at zero, c0 and c1 are the raw units; after a mismatch they are the lowered
        // ones.
        return (c0 < c1) ? -1 : 1;
    }

    /// <summary>
    /// Forwards to wcsnicmp, which compares at most count units, ignoring case.
    /// </summary>
    internal static unsafe int
    gstrnicmp(char* s0, char* s1, uint count)
    {
        return wcsnicmp(s0, s1, count);
    }

    /// <summary>
    /// Forwards to wcsncmp, which compares at most count units, case-sensitive.
    /// </summary>
    internal static unsafe int
    gstrncmp(char* s1, char* s2, uint count)
    {
        return wcsncmp(s1, s2, count);
    }

    /// <summary>
    /// Ordinal compare of zero-terminated 16-bit strings, returning -1, 0 or 1. Units are read as
    /// signed shorts, so code units from 0x8000 upward compare below 0x7FFF and below ASCII.
    /// </summary>
    internal static unsafe int
    gstrcmp(char* s1, char* s2)
    {
        short c1 = *((short*)s1);
        short c2 = *((short*)s2);

        // The loop runs only while the unit from s1 is not below the one from s2. A greater unit
        // returns 1, a shared zero returns 0, and a smaller unit leaves the loop and returns -1.
        // Example: "ab" against "ac" steps past 'a', then 'b' < 'c' leaves the loop.
        while (c1 >= c2)
        {
            if (c1 > c2)
                return 1;
            if (c1 == 0)
                return 0;
            s1 = (char*)((nint)s1 + 2);
            s2 = (char*)((nint)s2 + 2);
            c1 = *((short*)s1);
            c2 = *((short*)s2);
        }

        return -1;
    }

    /// <summary>
    /// Forwards to wcschr: first occurrence of ch, or null.
    /// </summary>
    internal static unsafe char*
    gstrchr(char* s1, [MarshalAs(UnmanagedType.U2)] char ch)
    {
        return wcschr(s1, ch);
    }

    /// <summary>
    /// Searches count 16-bit units for the low 16 bits of ch and returns a pointer to the first
    /// match, or null. count 0 returns null.
    /// </summary>
    internal static unsafe void*
    gmemchr(void* buf, int ch, uint count)
    {
        uint _N = count;
        char* _Su = (char*)(buf);

        if (0 < count)
        {
            var _C = (ushort)ch;
            do
            {
                if (*((ushort*)_Su) == _C)
                    return (_Su);
                _Su = (char*)((nint)_Su + 2);
            }
            while (0 < --_N);
        }

        return (null);
    }

    /// <summary>
    /// 32-bit form: compares whole uint values across count slots and returns the first match or
    /// null.
    /// </summary>
    internal static unsafe void*
    amemchr(uint* buf, uint ch, uint count)
    {
        uint* p = buf;
        while (count-- != 0)
        {
            if (*p == ch)
                return p;
            p++;
        }
        return null;
    }

    /// <summary>
    /// 16-bit form taking a ushort key, so no truncation is involved.
    /// </summary>
    internal static unsafe void*
    smemchr(ushort* buf, ushort ch, uint count)
    {
        ushort* p = buf;
        while (count-- != 0)
        {
            if (*p == ch)
                return p;
            p++;
        }
        return null;
    }

    /// <summary>
    /// Forwards to wcsrchr: last occurrence of ch, or null.
    /// </summary>
    internal static unsafe char*
    gstrrchr(char* s1, [MarshalAs(UnmanagedType.U2)] char ch)
    {
        return wcsrchr(s1, ch);
    }

    /// <summary>
    /// Forwards to wcsspn: length of the leading run made only of characters from s2.
    /// </summary>
    internal static unsafe uint
    gstrspn(char* s1, char* s2)
    {
        return wcsspn(s1, s2);
    }

    /// <summary>
    /// Forwards to wcscspn: length of the leading run containing none of the characters in s2.
    /// </summary>
    internal static unsafe uint
    gstrcspn(char* s1, char* s2)
    {
        return wcscspn(s1, s2);
    }

    /// <summary>
    /// Forwards to wcspbrk: pointer to the first character of s1 that appears in s2, or null.
    /// </summary>
    internal static unsafe char*
    gstrpbrk(char* s1, char* s2)
    {
        return wcspbrk(s1, s2);
    }

    /// <summary>
    /// Forwards to wcsstr: pointer to the first occurrence of s2 within s1, or null.
    /// </summary>
    internal static unsafe char*
    gstrstr(char* s1, char* s2)
    {
        return wcsstr(s1, s2);
    }

    /// <summary>
    /// Forwards to wcstok with an explicit context pointer ptr, so tokenising state lives in the
    /// caller's variable.
    /// </summary>
    internal static unsafe char*
    gstrtok(char* s1, char* s2, char** ptr)
    {
        return wcstok(s1, s2, ptr);
    }

    /// <summary>
    /// Forwards to wcsncat, which appends at most count units of s2 and then a terminator.
    /// </summary>
    internal static unsafe char*
    gstrncat(char* s1, char* s2, uint count)
    {
        return wcsncat(s1, s2, count);
    }

    /// <summary>
    /// Copies src including its terminator and returns the number of units written, terminator
    /// included. Example: "ab" returns 3.
    /// </summary>
    internal static unsafe uint
    astrcpy(uint* dst, uint* src)
    {
        uint* p = dst;
        while (*src != 0)
            *p++ = *src++;
        *p = 0;
        return (uint)(p - dst + 1);
    }

    /// <summary>
    /// Appends src after the end of dst. The return is dst's total length plus one. Example: "ab"
    /// plus "cd" returns 5.
    /// </summary>
    internal static unsafe uint
    astrcat(uint* dst, uint* src)
    {
        uint* p = dst + astrlen(dst);
        while (*src != 0)
            *p++ = *src++;
        *p = 0;
        return (uint)(p - dst + 1);
    }

    /// <summary>
    /// Finds the terminator of s1, then copies s2 through its own terminator, so s1 must have room
    /// for both strings.
    /// </summary>
    internal static unsafe char*
    gstrcat(char* s1, char* s2)
    {
        char* d = s1;
        short ch;

        while (*((short*)d) != 0)
            d = (char*)((nint)d + 2);

        // The do-while copies before testing, which is what carries the terminator over.
        do
        {
            ch = *((short*)s2);
            *((short*)d) = ch;
            s2 = (char*)((nint)s2 + 2);
            d = (char*)((nint)d + 2);
        }
        while (ch != 0);

        return s1;
    }

    /// <summary>
    /// Copies s2 into s1 unit by unit, terminator included, and returns s1.
    /// </summary>
    internal static unsafe char*
    gstrcpy(char* s1, char* s2)
    {
        char* d = s1;
        short ch;

        do
        {
            ch = *((short*)s2);
            *((short*)d) = ch;
            s2 = (char*)((nint)s2 + 2);
            d = (char*)((nint)d + 2);
        }
        while (ch != 0);

        return s1;
    }

    /// <summary>
    /// Forwards to wcsncpy, which pads with zeros up to count but leaves s1 unterminated when s2
    /// has count or more units.
    /// </summary>
    internal static unsafe char*
    gstrncpy(char* s1, char* s2, uint count)
    {
        return wcsncpy(s1, s2, count);
    }

    /// <summary>
    /// Copies with wcsncpy, then forces the last slot to zero, so the result always ends within len
    /// units. Example: "hello" with len 4 copies "hell", then overwrites the final 'l', leaving
    /// "hel".
    /// </summary>
    internal static unsafe char*
    gstrncpy0(char* dst, char* src, uint len)
    {
        wcsncpy(dst, src, len);
        dst[len - 1] = (char)0;
        return dst;
    }

    /// <summary>
    /// Counts every '%' in the string, so an escaped "%%" adds 2 and "%d%%" gives 3.
    /// </summary>
    internal static unsafe uint
    gcountformatspecs(char* fmt)
    {
        uint count = 0;
        while (*((ushort*)fmt) != 0)
        {
            if (*((ushort*)fmt) == '%')
                count++;
            fmt = (char*)((nint)fmt + 2);
        }
        return count;
    }
}
