// Stands in for System.Data.SQLite's SQLiteCommand: hands on to Microsoft.Data.Sqlite's SqliteCommand. Like the
// original, it runs inside the connection's open transaction without being given it.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteCommand : DbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private readonly SQLiteParameterCollection parameters = new SQLiteParameterCollection();
        private SQLiteConnection connection;
        private SQLiteTransaction transaction;

        public SQLiteCommand() { }
        public SQLiteCommand(string commandText) { CommandText = commandText; }
        public SQLiteCommand(string commandText, SQLiteConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public override string CommandText { get { return inner.CommandText; } set { inner.CommandText = value ?? ""; } }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SQLiteConnection Connection { get { return connection; } set { connection = value; } }
        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SQLiteConnection)value; }
        }

        public new SQLiteParameterCollection Parameters { get { return parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        public new SQLiteTransaction Transaction { get { return transaction; } set { transaction = value; } }
        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SQLiteTransaction)value; }
        }

        public override void Cancel() { inner.Cancel(); }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new SQLiteParameter(); }

        private SqliteCommand Bind()
        {
            if (connection == null) throw new InvalidOperationException("No connection associated with this command.");
            inner.Connection = connection.Inner;
            SQLiteTransaction tx = transaction ?? connection.Transaction;
            inner.Transaction = tx == null ? null : tx.Inner;
            inner.Parameters.Clear();
            foreach (SQLiteParameter p in parameters)
            {
                SqliteParameter sp = new SqliteParameter(p.ParameterName, p.Value ?? DBNull.Value);
                if (p.DbTypeSet) sp.DbType = p.DbType;
                inner.Parameters.Add(sp);
            }
            return inner;
        }

        public override int ExecuteNonQuery() { return SQLiteException.Wrap(() => Bind().ExecuteNonQuery()); }
        public override object ExecuteScalar() { return SQLiteException.Wrap(() => Bind().ExecuteScalar()); }
        public new SQLiteDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }
        public new SQLiteDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new SQLiteDataReader(SQLiteException.Wrap(() => Bind().ExecuteReader(behavior)));
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
