/*
 * Maps the section element's attributes onto typed properties that DatabaseFactory hands to
 * DbAccess; every attribute is required, so loading the section fails if any is absent.
 */
using SoldeVex.PriveBex.Data.Core.Enum;
using System.Configuration;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// The "SolreraDataAccess" configuration section: the server that holds the application's database.
    /// </summary>
    public class DataConfigSection : ConfigurationSection
    {
        /// <summary>
        /// The attribute text is converted to the enum by name, so it must be SqlServer or
        /// PostgreSQL; any other value makes reading the section fail.
        /// </summary>
        [ConfigurationProperty("databaseType", IsRequired = true)]
        public DatabaseType DatabaseType
        {
            get { return (DatabaseType)this["databaseType"]; }
        }

        [ConfigurationProperty("server", IsRequired = true)]
        public string Server
        {
            get { return (string)this["server"]; }
        }

        [ConfigurationProperty("database", IsRequired = true)]
        public string Database
        {
            get { return (string)this["database"]; }
        }

        [ConfigurationProperty("user", IsRequired = true)]
        public string User
        {
            get { return (string)this["user"]; }
        }

        [ConfigurationProperty("password", IsRequired = true)]
        public string Password
        {
            get { return (string)this["password"]; }
        }
    }
}
