namespace Moon.Orm
{
    /// <summary>
    /// The code's hidden strings. Nothing is decoded here: every call gives an empty string.
    /// </summary>
    public static class d
    {
        public static string ar(int id)
        {
            return string.Empty;
        }
    }
}
