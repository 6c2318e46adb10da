namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// Queries handed out as text for GetDataSetByQuery, which takes no parameters.
    /// </summary>
    public interface IQueryString
    {
        string QueryGetMaxID(string userName, string password);
        string QueryGetMaxLogID(string userName);
    }

    public class QueryFactory
    {
        public static IQueryString Get()
        {
            return new QueryString();
        }
    }

    /// <summary>
    /// The password-history queries, in SQL that SQL Server and PostgreSQL both take. The values go into the
    /// text as quoted literals with embedded quotes doubled.
    /// </summary>
    public class QueryString : IQueryString
    {
        public string QueryGetMaxID(string userName, string password)
        {
            return string.Format("SELECT MAX(LogID) AS Column1 FROM PCMEPLOGPASSWORD WHERE UserID = {0} AND Password = {1}", Quote(userName), Quote(password));
        }

        public string QueryGetMaxLogID(string userName)
        {
            return string.Format("SELECT MAX(LogID) AS ID FROM PCMEPLOGPASSWORD WHERE UserID = {0}", Quote(userName));
        }

        private static string Quote(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }
    }
}
