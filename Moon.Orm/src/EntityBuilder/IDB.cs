/*
 * Contract with one method mapping a link string and database name to a string list.
 */
using System.Collections.Generic;

namespace Moon.Orm.EntityBuilder
{
    public interface IDB
    {
        List<string> GetDBsAllTableList(string linkString, string databaseName);
    }
}
