namespace SoldeVex.PriveBex.Data.Core.Enum
{
    /// <summary>
    /// The database servers the data layer talks to.
    /// </summary>
    public enum DatabaseType
    {
        SqlServer,
        PostgreSQL
    }
}
