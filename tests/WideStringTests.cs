/*
 * Checks the bridge's UTF-16 counterparts of the C string and number functions, called directly on
 * Module1 with pinned or stack buffers.
 */
using Xunit;

// The 16-bit wide-string functions of the Windows replacement, through the bridge's g* helpers.
public unsafe class WideStringTests
{
    [Fact]
    public void NumbersAreParsedFromUtf16()
    {
        fixed (char* s = "  -42.5e1xyz")
        {
            char* end;
            // Leading spaces are skipped, -42.5e1 reads as -425, and end stops at the first
            // unparsed character.
            Assert.Equal(-425.0, Module1.gstrtod(s, &end));
            Assert.Equal("xyz", new string(end));
        }
        fixed (char* s = "123abc") Assert.Equal(123, Module1.gatoi(s));
        fixed (char* s = "ff") Assert.Equal(255u, Module1.gstrtoul(s, null, 16));
    }

    [Fact]
    public void NumbersAreWrittenAsUtf16()
    {
        char* buf = stackalloc char[40];
        Assert.Equal("-1234", new string(Module1.gitoa(-1234, buf, 10)));
        Assert.Equal("ff", new string(Module1.gitoa(255, buf, 16)));
        // -1 printed in base 16 as ffffffff shows gltoa working on 32 bits.
        Assert.Equal("ffffffff", new string(Module1.gltoa(-1, buf, 16)));
    }

    [Fact]
    public void SearchingAndCopying()
    {
        fixed (char* s = "alpha;beta,gamma")
        fixed (char* set = ",;")
        {
            Assert.Equal(5u, Module1.wcscspn(s, set));
            // The last a is at index 15, so subtracting 5 gives 10; the ; at index 5 is what
            // wcscspn stopped at.
            Assert.Equal(10, (int)(Module1.wcsrchr(s, 'a') - s) - 5);
            char* copy = Module1.gstrdup(s);
            Assert.Equal("alpha;beta,gamma", new string(copy));
            Assert.True((long)copy < int.MaxValue);
        }
    }
}
