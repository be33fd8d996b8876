/*
 * Declares two plain enums, one listing comparison kinds and one listing database kinds, with no
 * behavior.
 */
namespace Moon.Orm
{
    public enum ComparisonOperators
    {
        Equal,
        BiggerThan,
        SmallerThan,
        BiggerOrEqualThan,
        SmallerOrEqualThan
    }
    /// <summary>
    /// Members take numbers from zero in declared order, so reordering changes each member's
    /// underlying value.
    /// </summary>
    public enum DatabasesType
    {
        MSSQL,
        ACCESS,
        EXCEL,
        MYSQL,
        ORACLE,
        SQLITE,
        PostgreSql
    }
}
