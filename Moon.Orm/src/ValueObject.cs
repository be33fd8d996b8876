using System.Linq;
using System;
namespace Moon.Orm
{
    /// <summary>
    /// Wrapper for any object allowing conversion an simple explicit conversion from and to any.
    /// </summary>
    public class ValueObject
    {
        private object m_value;

        /// <summary>
        /// CTOR
        /// </summary>
        public ValueObject()
        {
        }

        /// <summary>
        /// Object value access through casting.
        /// </summary>
        public object Value
        {
            get { return this.m_value; }
            set { this.m_value = value; }
        }

        /// <summary>
        /// Return value as the strong typed value requested. If the cast fails throws an InvalidCastException
        /// describing the cause.
        /// </summary>
        public T To<T>()
        {
            var obj = this.Value;
            try
            {
                // This is a plain cast, so a boxed value must match T exactly; a boxed int read as
                // long fails here.
                return (T)obj;
            }
            catch (Exception)
            {
                // A null value only reaches this point when T is a value type; for a reference
                // type the cast returns null.
                if (obj == null)
                    throw new InvalidCastException("Consulta no encontro datos.");
                // This is matched by type name only, so any type whose name contains "Enumerable"
                // gets this message.
                if (obj.GetType().Name.Contains("Enumerable"))
                    throw new InvalidCastException("Error al hacer un ToList, Objeto mal definido, no es una clase.");
                string name = obj.GetType().FullName;
                throw new InvalidCastException("must select only one column/field. objeto: " + name);
            }
        }

        /// <summary>
        /// Return String conversion.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return (this.Value != null) ? Value.ToString() : null;
        }
    }
}
