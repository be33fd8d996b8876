/*
 * Describes one table for the generators: its columns as ModelField entries keyed by name, plus
 * the primary key and its identity flag.
 */
using System.Collections.Generic;

namespace Moon.Orm.EntityBuilder
{
    public class TableStruct
    {
        public string TableName;
        public Dictionary<string, ModelField> AllFields;
        public ModelField PrimaryKey;
        public bool IsIdentityPrimaryKey;
        public TableStruct()
        {
            AllFields = new Dictionary<string, ModelField>();
        }
    }
}
