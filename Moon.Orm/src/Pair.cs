namespace Moon.Orm
{
    /// <summary>
    ///  A generic pair object.
    /// </summary>
    public class Pair<T1, T2>
    {
        /// <summary>A public field for the first element.</summary>
        public T1 A;

        /// <summary>A public field for the second element.</summary>
        public T2 B;
    }
}
