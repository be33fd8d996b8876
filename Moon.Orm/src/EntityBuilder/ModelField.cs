namespace Moon.Orm.EntityBuilder
{
    /// <summary>
    /// Describes one column for entity generation, giving its type name, whether it accepts null
    /// and its field name.
    /// </summary>
    public class ModelField
    {
        /// <summary>
        /// 数据类别
        /// </summary>
        public string FieldType;
        /// <summary>
        /// 是否可为空
        /// </summary>
        public bool IsAllowNull;
        /// <summary>
        /// 字段名
        /// </summary>
        public string FieldName;
    }
}
