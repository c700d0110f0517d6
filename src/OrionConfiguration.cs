using System.Configuration;

namespace ValteMex.Orion.Common
{
    /// <summary>
    /// The database connection string from the program's configuration file, read once and kept
    /// until ClearConnectionString.
    /// </summary>
    public static class OrionConfiguration
    {
        private const string ConnectionStringName = "Orion";

        private static string connectionString;

        public static string ConnectionString
        {
            get
            {
                if (connectionString == null)
                {
                    ConfigurationManager.RefreshSection("connectionStrings");
                    connectionString = ConfigurationManager.ConnectionStrings[ConnectionStringName].ConnectionString;
                }
                return connectionString;
            }
        }

        public static void ClearConnectionString()
        {
            connectionString = null;
        }
    }
}
