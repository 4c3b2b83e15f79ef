/*
 * Exercises the decimal floating-point helpers on Module1: values are made from doubles through
 * Dec128, combined with the decf_* arithmetic and *d128 functions, and checked by converting back
 * to a double, an int or text. The rounding mode and the accrued exception flags are read and
 * changed through their own calls. The tests that change that state restore or clear it.
 */
using Telsalin;
using Xunit;

// Decimal floats through the BID library, as the bridge's decf_* and *d128 helpers call it.
public class DecimalFloatTests
{
    /// <summary>
    /// Builds the 128-bit decimal for a double through Dec128.
    /// </summary>
    static BID_UINT128 D(double d) => new Dec128(d).Value;
    static string S(BID_UINT128 x) => Module1.DecfToString(x);

    [Fact]
    public void ArithmeticIsDecimalExact()
    {
        // In decimal, 0.1 + 0.2 is exactly 0.3, which it is not with binary doubles.
        BID_UINT128 sum = Module1.decf_add(D(0.1), D(0.2));
        Assert.Equal(1u, Module1.decf_eq(sum, D(0.3)));
        Assert.Equal(0.3, Module1.decf_to_double(sum));
        Assert.Equal(6.0, Module1.decf_to_double(Module1.decf_mul(D(1.5), D(4))));
        // -7.9 converts to the int -7, so the conversion truncates toward zero.
        Assert.Equal(-7, Module1.decf_to_int32(Module1.decf_negate(D(7.9))));
        Assert.Equal(2.0, Module1.decf_to_double(Module1.fmodd128(D(8), D(3))));
        // The remainder takes the sign of the dividend: -8 = -2 × 3 - 2.
        Assert.Equal(-2.0, Module1.decf_to_double(Module1.fmodd128(D(-8), D(3))));
    }

    [Fact]
    public void RoundingFollowsTheModeAndFunction()
    {
        // round sends the halfway 2.5 away from zero to 3, rint follows the mode in force and
        // gives 2 here, and floor takes -2.5 down to -3.
        Assert.Equal(3.0, Module1.decf_to_double(Module1.roundd128(D(2.5))));
        Assert.Equal(2.0, Module1.decf_to_double(Module1.rintd128(D(2.5))));
        Assert.Equal(-3.0, Module1.decf_to_double(Module1.floord128(D(-2.5))));
        // The previous mode is saved and restored at the end, so later rint calls do not run in
        // the changed mode.
        int mode = Module1.fe_dec_getround();
        Assert.Equal(0, Module1.fe_dec_setround(2)); // upward
        Assert.Equal(3.0, Module1.decf_to_double(Module1.rintd128(D(2.1))));
        // An out-of-range mode is refused with -1, and the mode stays at the one set before.
        Assert.Equal(-1, Module1.fe_dec_setround(5));
        Assert.Equal(2, Module1.fe_dec_getround());
        Module1.fe_dec_setround(mode);
    }

    [Fact]
    public void AccruedExceptionsAreReadAndCleared()
    {
        // Reading the flags clears them, so this first call discards anything raised earlier and
        // only the division's flags are checked.
        Module1.decf_accrued_exception();
        Module1.decf_div(D(1), D(0));
        Assert.NotEqual(0u, Module1.decf_accrued_exception() & 4u); // divide by zero
        Assert.Equal(0u, Module1.decf_accrued_exception());
    }

    [Fact]
    public void TolerantComparison()
    {
        // 1/3 rounds to 34 digits, so multiplying it by 3 gives 0.999…9 rather than exactly 1.
        BID_UINT128 third = Module1.decf_div(D(1), D(3));
        BID_UINT128 back = Module1.decf_mul(third, D(3));
        Assert.Equal(0u, Module1.decf_eq(back, D(1)));
        Assert.Equal(1u, Module1.decf_eq_tolerant(back, D(1)));
        // A difference of 0.0001 lies outside the tolerance.
        Assert.Equal(0u, Module1.decf_eq_tolerant(D(1.0001), D(1)));
        // The tolerant less-or-equal accepts 1 ≤ 0.999…9 because the two are tolerantly equal.
        Assert.Equal(1u, Module1.decf_lte_tolerant(D(1), back));
        Assert.Equal(0u, Module1.decf_lte_tolerant(D(2), D(1)));
    }

    [Fact]
    public unsafe void DigitsAndCanonicalForm()
    {
        int decpt, sign;
        // -123.456 to 5 significant digits rounds to 12346, with the decimal point 3 digits in and
        // sign 1 for a negative value.
        Assert.Equal("12346", new string((sbyte*)Module1.bid128_ecvt(D(-123.456), 5, &decpt, &sign)));
        Assert.Equal((3, 1), (decpt, sign));
        // 99.96 to 3 digits rounds up to 100, and the carry moves the decimal point to 3.
        Assert.Equal("100", new string((sbyte*)Module1.bid128_ecvt(D(99.96), 3, &decpt, &sign)));
        Assert.Equal(3, decpt);
        // Canonical form pads the coefficient to 34 digits: 15 followed by 32 zeros, times 10 to
        // the -33, is 1.5.
        Assert.Equal("+1500000000000000000000000000000000E-33", S(Module1.decf_canonise(D(1.5))));
        Assert.Equal(1.25m, Module1.DecfToDecimal(D(1.25)));
    }
}
