// SqlServerStandIn: a stand-in for SQL Server (System.Data.SqlClient and EF6's SqlProviderServices),
// with SQLite (Mono.Data.Sqlite) underneath. It is named only in Web.config.
// This file: one SQLite connection and transaction per System.Transactions transaction (and file),
// joined by every stand-in connection opened inside it, so two contexts in one TransactionScope
// neither wait for each other's lock nor need a distributed transaction. It is enlisted volatile:
// committed in Prepare, rolled back in Rollback.
using System;
using System.Collections.Generic;
using System.Transactions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal sealed class SharedTransaction : IEnlistmentNotification
    {
        private static readonly Dictionary<string, SharedTransaction> open = new Dictionary<string, SharedTransaction>();

        public string Key { get; private set; }
        public SqliteConnection Connection { get; private set; }
        public SqliteTransaction Transaction { get; private set; }
        public bool Ended { get; private set; }

        public static string KeyOf(System.Transactions.Transaction transaction, string file)
        {
            return transaction.TransactionInformation.LocalIdentifier + "|" + file;
        }

        /// <summary>The shared SQLite transaction of this System.Transactions transaction, begun on first use.</summary>
        public static SharedTransaction Join(System.Transactions.Transaction transaction, string file)
        {
            string key = KeyOf(transaction, file);
            SharedTransaction shared;
            lock (open)
            {
                if (open.TryGetValue(key, out shared))
                {
                    return shared;
                }
            }
            // Begun outside the lock: BEGIN IMMEDIATE may wait for another scope to finish, and
            // that scope may need the lock to join or to end.
            shared = new SharedTransaction { Key = key };
            shared.Connection = StandInConnection.OpenSqlite(file);
            // Serializable: BEGIN IMMEDIATE, the write lock is taken (or waited for) at once.
            shared.Transaction = shared.Connection.BeginTransaction(System.Data.IsolationLevel.Serializable);
            lock (open)
            {
                open.Add(key, shared);
            }
            transaction.EnlistVolatile(shared, EnlistmentOptions.None);
            return shared;
        }

        public void Prepare(PreparingEnlistment preparingEnlistment)
        {
            try
            {
                Transaction.Commit();
                End();
                preparingEnlistment.Prepared();
            }
            catch (Exception ex)
            {
                End();
                preparingEnlistment.ForceRollback(ex);
            }
        }

        public void Commit(Enlistment enlistment)
        {
            End();
            enlistment.Done();
        }

        public void Rollback(Enlistment enlistment)
        {
            if (!Ended)
            {
                try
                {
                    Transaction.Rollback();
                }
                finally
                {
                    End();
                }
            }
            enlistment.Done();
        }

        public void InDoubt(Enlistment enlistment)
        {
            End();
            enlistment.Done();
        }

        private void End()
        {
            if (Ended)
            {
                return;
            }
            Ended = true;
            lock (open)
            {
                open.Remove(Key);
            }
            Transaction.Dispose();
            Connection.Dispose();
        }
    }
}
