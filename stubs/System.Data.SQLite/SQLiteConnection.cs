// Stands in for System.Data.SQLite's SQLiteConnection: hands on to Microsoft.Data.Sqlite's SqliteConnection
// (SQLitePCLRaw bundle_sqlite3, the system's libsqlite3). The connection string is translated: Data Source, New=False,
// Read Only and FailIfMissing are kept, pooling is off (as in System.Data.SQLite), other keys are dropped.
// No enlisting in System.Transactions: callers that share one connection in a transaction keep working.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    public sealed class SQLiteConnection : DbConnection
    {
        static SQLiteConnection() { SQLitePCL.Batteries_V2.Init(); }

        internal readonly SqliteConnection Inner = new SqliteConnection();
        internal SQLiteTransaction Transaction;
        private string connectionString = "";

        public SQLiteConnection() { }
        public SQLiteConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? "";
                DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = connectionString };
                SqliteConnectionStringBuilder cs = new SqliteConnectionStringBuilder { Pooling = false };
                object v;
                if (given.TryGetValue("Data Source", out v) || given.TryGetValue("DataSource", out v)) cs.DataSource = v.ToString();
                if (given.TryGetValue("New", out v) && !bool.Parse(v.ToString())) cs.Mode = SqliteOpenMode.ReadWrite;
                if (given.TryGetValue("FailIfMissing", out v) && bool.Parse(v.ToString())) cs.Mode = SqliteOpenMode.ReadWrite;
                if (given.TryGetValue("Read Only", out v) && bool.Parse(v.ToString())) cs.Mode = SqliteOpenMode.ReadOnly;
                Inner.ConnectionString = cs.ToString();
            }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }

        public override void Open() { SQLiteException.Wrap(() => Inner.Open()); }
        public override void Close() { Transaction = null; Inner.Close(); }

        public new SQLiteTransaction BeginTransaction() { return BeginTransaction(IsolationLevel.Unspecified); }
        public new SQLiteTransaction BeginTransaction(IsolationLevel level)
        {
            return Transaction = new SQLiteTransaction(this, SQLiteException.Wrap(() => Inner.BeginTransaction(level)));
        }
        protected override DbTransaction BeginDbTransaction(IsolationLevel level) { return BeginTransaction(level); }

        public new SQLiteCommand CreateCommand() { return new SQLiteCommand(null, this); }
        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        /// <summary>Only the "Tables" collection: TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE.</summary>
        public override DataTable GetSchema(string collectionName)
        {
            // GetSchema() with no arguments and the overload with restrictions fall through to
            // DbConnection and throw NotSupportedException, where System.Data.SQLite returns the
            // MetaDataCollections list and filters by the restrictions.
            if (!string.Equals(collectionName, "Tables", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Schema collection not supported: " + collectionName);
            DataTable table = new DataTable("Tables");
            foreach (string c in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" })
                table.Columns.Add(c, typeof(string));
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", this))
            using (SQLiteDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                    table.Rows.Add("main", "sqlite_default_schema", reader.GetString(0), "table");
            return table;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { Transaction = null; Inner.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
