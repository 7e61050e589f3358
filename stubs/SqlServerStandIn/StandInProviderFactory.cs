// SqlServerStandIn: a stand-in for SQL Server (System.Data.SqlClient and EF6's SqlProviderServices),
// with SQLite (Mono.Data.Sqlite) underneath. It is named only in Web.config.
// This file: the ADO.NET provider factory registered under the invariant name "SqlServerStandIn".
using System.Data.Common;

namespace SqlServerStandIn
{
    /// <summary>ADO.NET factory for the invariant name "SqlServerStandIn".</summary>
    public sealed class StandInProviderFactory : DbProviderFactory
    {
        // DbProviderFactories looks for this public static field.
        public static readonly StandInProviderFactory Instance = new StandInProviderFactory();

        private StandInProviderFactory() { }

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new StandInParameter();
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new DbConnectionStringBuilder();
        }
    }
}
