/// <summary>How an APL argument is coded, for overload matching.</summary>
internal static class Tag
{
    public enum TypeCode { flat, mixed, clr_obj }

    /// <summary>An object reference (also enclosed), a scalar, or an array of several items.</summary>
    public static unsafe TypeCode TypeCode_(Pocket* p)
    {
        uint h = p->pData;
        if ((h & 15) == 5 || (h & 0xff) == 7 && (((Pocket*)p->Val[0])->pData & 15) == 5)
            return TypeCode.clr_obj;
        return (h & 0xf0) == 0 ? TypeCode.flat : TypeCode.mixed;
    }
}
