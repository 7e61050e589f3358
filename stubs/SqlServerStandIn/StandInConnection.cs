// SqlServerStandIn: a stand-in for SQL Server (System.Data.SqlClient and EF6's SqlProviderServices),
// with SQLite (Mono.Data.Sqlite) underneath. It is named only in Web.config.
// This file: the connection. Connection string keys: "Data Source" (the SQLite file) and "Schema"
// (a T-SQL script that creates a missing database); either may hold |DataDirectory|.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Transaction = System.Transactions.Transaction;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>A connection to the SQLite file; inside a System.Transactions transaction it joins that transaction's shared SQLite connection.</summary>
    public sealed class StandInConnection : DbConnection
    {
        private static readonly object createLock = new object();
        private static readonly HashSet<string> checkedFiles = new HashSet<string>(StringComparer.Ordinal);

        private string connectionString = "";
        private ConnectionState state = ConnectionState.Closed;
        private SqliteConnection own;          // opened outside any System.Transactions transaction
        private SharedTransaction shared;      // joined inside one

        /// <summary>The local transaction begun on this connection, if any.</summary>
        internal StandInTransaction CurrentTransaction { get; set; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? ""; }
        }

        /// <summary>
        /// Database is always "main" and ServerVersion names SQLite, where SqlConnection reports
        /// the current database and the SQL Server version.
        /// </summary>
        public override string Database => "main";
        public override string DataSource => ResolvePath("Data Source");
        public override string ServerVersion => "SQLite " + SqliteConnection.SQLiteVersion;
        public override ConnectionState State => state;
        protected override DbProviderFactory DbProviderFactory => StandInProviderFactory.Instance;

        /// <summary>
        /// ChangeDatabase throws NotSupportedException in this stub; SqlConnection switches the
        /// current database.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("ChangeDatabase");
        }

        public override void Open()
        {
            if (state == ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            string file = DataSource;
            // Open builds the SQLite file from the Schema script when the file is missing;
            // SqlConnection never creates a database.
            EnsureDatabase(file, ResolvePath("Schema"));
            Transaction ambient = Transaction.Current;
            if (ambient != null)
            {
                shared = SharedTransaction.Join(ambient, file);
            }
            else
            {
                own = OpenSqlite(file);
            }
            state = ConnectionState.Open;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (state == ConnectionState.Closed)
            {
                return;
            }
            if (CurrentTransaction != null)
            {
                CurrentTransaction.Dispose();
            }
            if (own != null)
            {
                own.Dispose();
                own = null;
            }
            shared = null;
            state = ConnectionState.Closed;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        /// <summary>EF calls this for a connection opened before the TransactionScope began.</summary>
        public override void EnlistTransaction(Transaction transaction)
        {
            if (transaction == null || (shared != null && shared.Key == SharedTransaction.KeyOf(transaction, DataSource)))
            {
                return;
            }
            if (state != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            if (own != null)
            {
                own.Dispose();
                own = null;
            }
            shared = SharedTransaction.Join(transaction, DataSource);
        }

        /// <summary>
        /// The requested isolation level is kept on the StandInTransaction, but the SQLite
        /// transaction is always begun as Serializable, whereas SqlConnection runs the level that
        /// was asked for.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (state != ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is not open.");
            }
            if (CurrentTransaction != null)
            {
                throw new InvalidOperationException("A transaction is already in progress on this connection.");
            }
            if (shared != null && !shared.Ended)
            {
                // As SqlConnection: no local transaction on a connection enlisted in a System.Transactions one.
                throw new InvalidOperationException("The connection is enlisted in a System.Transactions transaction.");
            }
            // Serializable: BEGIN IMMEDIATE, the write lock is taken (or waited for) at once.
            CurrentTransaction = new StandInTransaction(this, isolationLevel, Inner.BeginTransaction(IsolationLevel.Serializable));
            return CurrentTransaction;
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>The SQLite connection the commands run on.</summary>
        internal SqliteConnection Inner
        {
            get
            {
                if (state != ConnectionState.Open)
                {
                    throw new InvalidOperationException("The connection is not open.");
                }
                if (shared != null && shared.Ended)
                {
                    // The transaction this connection joined is over: go on alone.
                    shared = null;
                    own = OpenSqlite(DataSource);
                }
                return shared != null ? shared.Connection : own;
            }
        }

        /// <summary>The SQLite transaction a command must run in, if any.</summary>
        internal SqliteTransaction InnerTransaction
        {
            get
            {
                if (CurrentTransaction != null)
                {
                    return CurrentTransaction.Inner;
                }
                return shared != null && !shared.Ended ? shared.Transaction : null;
            }
        }

        internal static SqliteConnection OpenSqlite(string file)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";Enlist=False");
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA busy_timeout = 5000";
                command.ExecuteNonQuery();
            }
            return connection;
        }

        private string ResolvePath(string key)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            object value;
            if (!builder.TryGetValue(key, out value) || string.IsNullOrEmpty(value as string))
            {
                return null;
            }
            string path = (string)value;
            const string token = "|DataDirectory|";
            if (path.StartsWith(token, StringComparison.OrdinalIgnoreCase))
            {
                string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
                }
                path = Path.Combine(dir, path.Substring(token.Length).TrimStart('\\', '/'));
            }
            return Path.GetFullPath(path);
        }

        /// <summary>Creates a missing database file by running the schema script, once.</summary>
        private static void EnsureDatabase(string file, string schema)
        {
            if (file == null)
            {
                throw new InvalidOperationException("The connection string has no Data Source.");
            }
            lock (createLock)
            {
                if (checkedFiles.Contains(file) && File.Exists(file))
                {
                    return;
                }
                if (!File.Exists(file) && schema != null)
                {
                    // Built under another name and moved in whole, so nobody opens a half-made file.
                    string temp = file + ".creating";
                    File.Delete(temp);
                    try
                    {
                        using (SqliteConnection connection = OpenSqlite(temp))
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        {
                            foreach (string batch in Regex.Split(File.ReadAllText(schema), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                            {
                                string sql = TSqlToSqlite.Translate(batch);
                                if (sql.Trim().Length == 0)
                                {
                                    continue;
                                }
                                using (SqliteCommand command = connection.CreateCommand())
                                {
                                    command.Transaction = transaction;
                                    command.CommandText = sql;
                                    command.ExecuteNonQuery();
                                }
                            }
                            transaction.Commit();
                        }
                        File.Move(temp, file);
                    }
                    finally
                    {
                        File.Delete(temp);
                    }
                }
                checkedFiles.Add(file);
            }
        }
    }
}
