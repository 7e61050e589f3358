// SqlServerStandIn: a stand-in for SQL Server (System.Data.SqlClient and EF6's SqlProviderServices),
// with SQLite (Mono.Data.Sqlite) underneath. It is named only in Web.config.
// This file: a local transaction (connection.BeginTransaction, as EF's SaveChanges begins outside
// a TransactionScope) over the connection's own SQLite transaction.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection connection;
        private readonly IsolationLevel isolationLevel;
        private bool done;

        internal SqliteTransaction Inner { get; private set; }

        internal StandInTransaction(StandInConnection connection, IsolationLevel isolationLevel, SqliteTransaction inner)
        {
            this.connection = connection;
            this.isolationLevel = isolationLevel;
            Inner = inner;
        }

        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => isolationLevel;

        public override void Commit()
        {
            Finish(true);
        }

        public override void Rollback()
        {
            Finish(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !done)
            {
                Finish(false);
            }
            base.Dispose(disposing);
        }

        private void Finish(bool commit)
        {
            if (done)
            {
                throw new System.InvalidOperationException("The transaction has already been committed or rolled back.");
            }
            done = true;
            connection.CurrentTransaction = null;
            if (commit) Inner.Commit(); else Inner.Rollback();
            Inner.Dispose();
        }
    }
}
