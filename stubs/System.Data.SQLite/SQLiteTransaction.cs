// Stands in for System.Data.SQLite's SQLiteTransaction: hands on to Microsoft.Data.Sqlite's SqliteTransaction.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteTransaction : DbTransaction
    {
        private readonly SQLiteConnection connection;
        internal readonly SqliteTransaction Inner;

        internal SQLiteTransaction(SQLiteConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        /// <summary>
        /// Connection stays set after Commit here; System.Data.SQLite's returns null then.
        /// </summary>
        public new SQLiteConnection Connection { get { return connection; } }
        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

        public override void Commit() { SQLiteException.Wrap(() => Inner.Commit()); Detach(); }
        public override void Rollback() { SQLiteException.Wrap(() => Inner.Rollback()); Detach(); }

        private void Detach() { if (connection.Transaction == this) connection.Transaction = null; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { Inner.Dispose(); Detach(); }
            base.Dispose(disposing);
        }
    }
}
