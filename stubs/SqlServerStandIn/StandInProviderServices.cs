// SqlServerStandIn: a stand-in for SQL Server (System.Data.SqlClient and EF6's SqlProviderServices),
// with SQLite (Mono.Data.Sqlite) underneath. It is named only in Web.config.
// This file: the EF6 provider. EF still writes SQL Server SQL (the manifest and the command
// definitions are SqlProviderServices' own); the stand-in's command rewrites it for SQLite.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.SqlServer;

namespace SqlServerStandIn
{
    /// <summary>EF6 provider services for the invariant name "SqlServerStandIn".</summary>
    public sealed class StandInProviderServices : DbProviderServices
    {
        public static StandInProviderServices Instance { get; } = new StandInProviderServices();

        private StandInProviderServices() { }

        /// <summary>SQL Server 2008 SQL, without opening the connection.</summary>
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "2008";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest(manifestToken);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            DbCommandDefinition sqlDefinition = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree);
            return new StandInCommandDefinition(sqlDefinition.CreateCommand());
        }
    }

    /// <summary>A command definition that gives the stand-in's command with the SQL Server text and parameters.</summary>
    internal sealed class StandInCommandDefinition : DbCommandDefinition
    {
        private readonly string commandText;
        private readonly DbParameter[] parameters;

        public StandInCommandDefinition(DbCommand sqlCommand)
        {
            commandText = sqlCommand.CommandText;
            parameters = new DbParameter[sqlCommand.Parameters.Count];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = sqlCommand.Parameters[i];
            }
        }

        public override DbCommand CreateCommand()
        {
            StandInCommand command = new StandInCommand { CommandText = commandText };
            foreach (DbParameter p in parameters)
            {
                command.Parameters.Add(new StandInParameter
                {
                    ParameterName = p.ParameterName,
                    DbType = p.DbType,
                    Direction = p.Direction,
                    Size = p.Size,
                    IsNullable = p.IsNullable,
                    Value = p.Value
                });
            }
            return command;
        }
    }
}
