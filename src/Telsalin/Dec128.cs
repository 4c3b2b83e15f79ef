using System;
using System.Globalization;

namespace Telsalin
{
    /// <summary>A 128-bit decimal float, the .NET form of an APL decimal float.</summary>
    public unsafe struct Dec128
    {
        public BID_UINT128 Value;

        public Dec128(BID_UINT128 value) { Value = value; }

        public Dec128(int value) { Value = Module1.decf_from_int32(value); }

        /// <summary>Takes the shortest text that reads back as the double, so 0.1 gives 0.1.</summary>
        public Dec128(double value) { Value = Parse(value.ToString("R", CultureInfo.InvariantCulture)); }

        internal static BID_UINT128 Parse(string s)
        {
            byte* buf = stackalloc byte[s.Length + 1];
            for (int i = 0; i < s.Length; i++)
                buf[i] = (byte)s[i];
            buf[s.Length] = 0;
            return Module1.bid128_strtod(buf, null);
        }

        public override string ToString() => Module1.DecfToString(Value);

        public override bool Equals(object obj) => obj is Dec128 d && Module1.decf_eq(Value, d.Value) != 0;

        public override int GetHashCode() => Module1.decf_to_double(Value).GetHashCode();
    }
}
