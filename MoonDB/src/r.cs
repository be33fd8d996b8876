/// <summary>
/// The code's hidden strings. Nothing is decoded here: every call gives an empty string.
/// </summary>
public static class r
{
    public static string ij(int id)
    {
        return string.Empty;
    }
}
