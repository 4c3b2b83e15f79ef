/*
 * The decimal float functions that the bridge declares beside the BID library's (src/Module1.cs)
 * and that the library does not have: tolerant comparison and digit strings. Built into one
 * shared library with libbidgcc011.a.
 */
#include <stdint.h>
#include <string.h>

typedef struct {
    uint64_t w[2];
} BID_UINT128;

BID_UINT128 __bid128_from_int32(int);
BID_UINT128 __bid128_from_string(char *);
BID_UINT128 __bid128_sub(BID_UINT128, BID_UINT128);
BID_UINT128 __bid128_mul(BID_UINT128, BID_UINT128);
BID_UINT128 __bid128_abs(BID_UINT128);
BID_UINT128 __bid128_maxnum(BID_UINT128, BID_UINT128);
BID_UINT128 __bid128_scalbn(BID_UINT128, int);
BID_UINT128 __bid128_quantize(BID_UINT128, BID_UINT128);
BID_UINT128 __bid128_round_integral_nearest_even(BID_UINT128);
int __bid128_quiet_equal(BID_UINT128, BID_UINT128);
int __bid128_quiet_less_equal(BID_UINT128, BID_UINT128);
int __bid128_ilogb(BID_UINT128);
int __bid128_isZero(BID_UINT128);
int __bid128_isFinite(BID_UINT128);
int __bid128_isSigned(BID_UINT128);
void __bid128_to_string(char *, BID_UINT128);

/* a and b are equal within ct: |a-b| <= ct * max(|a|,|b|). */
int tolerant(BID_UINT128 a, BID_UINT128 b, BID_UINT128 ct)
{
    if (__bid128_quiet_equal(a, b))
        return 1;
    BID_UINT128 d = __bid128_abs(__bid128_sub(a, b));
    BID_UINT128 m = __bid128_maxnum(__bid128_abs(a), __bid128_abs(b));
    return __bid128_quiet_less_equal(d, __bid128_mul(ct, m)) ? 1 : 0;
}

/* x is within ct of n, and n is a whole number. */
int tolint(BID_UINT128 x, BID_UINT128 n, BID_UINT128 ct)
{
    return __bid128_quiet_equal(n, __bid128_round_integral_nearest_even(n)) && tolerant(x, n, ct);
}

/* The comparison tolerance for decimal floats, 1E-28. */
static BID_UINT128 dct(void) { return __bid128_scalbn(__bid128_from_int32(1), -28); }

int bid128_quiet_equal_tolerant(BID_UINT128 a, BID_UINT128 b) { return tolerant(a, b, dct()); }

int bid128_quiet_less_equal_tolerant(BID_UINT128 a, BID_UINT128 b)
{
    return __bid128_quiet_less_equal(a, b) || tolerant(a, b, dct());
}

/*
 * The first ndigits significant digits of x, rounded in the library's rounding mode, into buf
 * (ndigits + 1 bytes), as ecvt does: *decpt is where the decimal point falls, *sign is set for a
 * negative value. Zero gives ndigits zeros with the point after the first.
 */
void afa(BID_UINT128 x, int ndigits, int *decpt, int *sign, char *buf)
{
    char text[64];
    int n = ndigits < 1 ? 1 : ndigits > 34 ? 34 : ndigits;
    *sign = __bid128_isSigned(x) ? 1 : 0;
    if (!__bid128_isFinite(x)) {
        __bid128_to_string(text, x);
        strcpy(buf, text + 1);
        *decpt = 0;
        return;
    }
    memset(buf, '0', n);
    buf[n] = 0;
    if (__bid128_isZero(x)) {
        *decpt = 1;
        return;
    }
    int e = __bid128_ilogb(x);
    BID_UINT128 q = __bid128_quantize(x, __bid128_scalbn(__bid128_from_int32(1), e - n + 1));
    if (__bid128_ilogb(q) > e) { /* 9.99 rounded up to 10.0 */
        e++;
        q = __bid128_quantize(x, __bid128_scalbn(__bid128_from_int32(1), e - n + 1));
    }
    __bid128_to_string(text, q); /* "+ddddE-nn": the coefficient holds n digits */
    char *d = text + 1;
    while (*d == '0' && d[1] != 'E')
        d++;
    memcpy(buf, d, n);
    *decpt = e + 1;
}

char *bid128_ecvt(BID_UINT128 x, int ndigits, int *decpt, int *sign)
{
    static __thread char buf[64];
    afa(x, ndigits, decpt, sign, buf);
    return buf;
}
