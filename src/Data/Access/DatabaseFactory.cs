/*
 * Returns a new Database over a new DbAccess on each call, both built from the configured section.
 */
using System.Configuration;

namespace SoldeVex.PriveBex.Data.Access
{
    public class DatabaseFactory
    {
        /// <summary>
        /// The application's database, as the "SolreraDataAccess" section names it.
        /// </summary>
        public static IDatabase Create()
        {
            return new Database(CreateAccess());
        }

        public static DbAccess CreateAccess()
        {
            // GetSection returns null when the section is not declared, and the next line then
            // throws NullReferenceException.
            DataConfigSection section = (DataConfigSection)ConfigurationManager.GetSection("SolreraDataAccess");
            return new DbAccess(section.DatabaseType, section.Server, section.Database, section.User, section.Password);
        }
    }
}
