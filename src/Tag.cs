/// <summary>How an APL argument is coded, for overload matching.</summary>
internal static class Tag
{
    public enum TypeCode { flat, mixed, clr_obj }

    public static unsafe TypeCode TypeCode_(Pocket* p) => throw new System.NotImplementedException();
}
