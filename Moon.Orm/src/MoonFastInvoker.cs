/*
 * Maps the current row of a DbDataReader onto a new T. Each column name is matched to a public
 * instance property regardless of case, and the value is converted to that property's type. NULL
 * columns and columns without a property leave what T's constructor set.
 */
using System;
using System.Data.Common;
using System.Reflection;

namespace Moon.Orm
{
    /// <summary>
    /// 把数据行的列赋给实体的同名公共属性(不区分大小写)
    /// </summary>
    public static class MoonFastInvoker<T> where T : new()
    {
        /// <summary>
        /// 由当前行创建实体,为NULL的列保持属性的默认值
        /// </summary>
        public static T GetTFrom(DbDataReader reader)
        {
            T model = new T();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (!reader.IsDBNull(i))
                {
                    SetTValue(model, reader.GetName(i), reader.GetValue(i));
                }
            }
            return model;
        }

        /// <summary>
        /// 按属性名赋值,实体没有该属性时什么也不做
        /// </summary>
        public static void SetTValue(T model, string propertyName, object value)
        {
            // The property is looked up by reflection on every call; two properties differing only
            // in case make GetProperty throw AmbiguousMatchException.
            PropertyInfo pi = typeof(T).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (pi != null)
            {
                SetTValue(model, pi, value);
            }
        }

        /// <summary>
        /// 把值转换为属性的类型(含可空类型)后赋值
        /// </summary>
        public static void SetTValue(T model, PropertyInfo pi, object value)
        {
            // For an int? property the target is int, so a long 5 read from SQLite becomes int 5;
            // a value that cannot convert makes ChangeType throw.
            Type type = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
            if (value != null && !type.IsInstanceOfType(value))
            {
                value = Convert.ChangeType(value, type);
            }
            pi.SetValue(model, value, null);
        }
    }
}
