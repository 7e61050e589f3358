// SqlServerStandIn: a stand-in for SQL Server (System.Data.SqlClient and EF6's SqlProviderServices),
// with SQLite (Mono.Data.Sqlite) underneath. It is named only in Web.config.
// This file: the command. Its T-SQL is rewritten for SQLite just before it runs, and the
// parameters' values are bound in the forms SQLite keeps (decimal as double, DateTime as text).
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInCommand : DbCommand
    {
        private readonly StandInParameterCollection parameters = new StandInParameterCollection();

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Cancel and Prepare do nothing in this stub, whereas SqlCommand tries to cancel a running
        /// command and prepares the statement on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }

        protected override DbParameter CreateDbParameter()
        {
            return new StandInParameter();
        }

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand command = CreateSqliteCommand())
            {
                return command.ExecuteNonQuery();
            }
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            SqliteCommand command = CreateSqliteCommand();
            try
            {
                return new StandInDataReader(command.ExecuteReader(behavior & ~CommandBehavior.CloseConnection), command,
                    (behavior & CommandBehavior.CloseConnection) != 0 ? Connection : null);
            }
            catch
            {
                command.Dispose();
                throw;
            }
        }

        private SqliteCommand CreateSqliteCommand()
        {
            StandInConnection connection = DbConnection as StandInConnection;
            if (connection == null)
            {
                throw new InvalidOperationException("The command has no open SqlServerStandIn connection.");
            }
            // SqlCommand also accepts CommandType.StoredProcedure, which this stub rejects with
            // NotSupportedException.
            if (CommandType != CommandType.Text)
            {
                throw new NotSupportedException("CommandType " + CommandType);
            }
            SqliteCommand command = connection.Inner.CreateCommand();
            command.Transaction = connection.InnerTransaction;
            command.CommandText = TSqlToSqlite.Translate(CommandText);
            command.CommandTimeout = CommandTimeout;
            foreach (DbParameter p in parameters)
            {
                command.Parameters.Add(new SqliteParameter("@" + StandInParameterCollection.BareName(p.ParameterName), ToSqlite(p.Value)));
            }
            return command;
        }

        /// <summary>A value in the form SQLite stores it.</summary>
        private static object ToSqlite(object value)
        {
            if (value == null || value == DBNull.Value) return DBNull.Value;
            // Decimals are bound as double and DateTimes as text, where SqlCommand sends them as
            // decimal and datetime values.
            if (value is decimal) return (double)(decimal)value;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is DateTimeOffset) return ((DateTimeOffset)value).ToString("yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? 1L : 0L;
            if (value is Guid) return value.ToString();
            if (value is Enum) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is char) return value.ToString();
            return value;
        }
    }
}
