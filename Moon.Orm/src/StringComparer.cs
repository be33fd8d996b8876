using System;
using System.Collections.Generic;
namespace Moon.Orm
{
    /// <summary>
    /// Compararar para Keys en Mutidiccionarios. Es un comparador que no hace diferencia entre mayusculas y minusculas.
    /// </summary>
    public class StringComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            // Both methods must agree under the same rule: Compare with ignoreCase true uses the
            // current culture, matching the culture-aware hash below.
            return string.Compare(x, y, true) == 0;
        }

        /// <summary>
        /// Keys must not be null, because CurrentCultureIgnoreCase throws on a null hash input.
        /// </summary>
        public int GetHashCode(string obj)
        {
            return System.StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj);
        }
    }
}
