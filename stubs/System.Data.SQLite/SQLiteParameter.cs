// Stands in for System.Data.SQLite's SQLiteParameter and SQLiteParameterCollection: plain holders of name, type
// and value that SQLiteCommand hands on to Microsoft.Data.Sqlite when it runs.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.SQLite
{
    public sealed class SQLiteParameter : DbParameter
    {
        private DbType dbType = DbType.String;
        internal bool DbTypeSet;

        public SQLiteParameter() { }
        public SQLiteParameter(string name, object value) { ParameterName = name; Value = value; }
        public SQLiteParameter(string name, DbType type) { ParameterName = name; DbType = type; }

        public override DbType DbType { get { return dbType; } set { dbType = value; DbTypeSet = true; } }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { dbType = DbType.String; DbTypeSet = false; }
    }

    public sealed class SQLiteParameterCollection : DbParameterCollection
    {
        private readonly List<SQLiteParameter> items = new List<SQLiteParameter>();

        public SQLiteParameter AddWithValue(string parameterName, object value)
        {
            SQLiteParameter p = new SQLiteParameter(parameterName, value);
            items.Add(p);
            return p;
        }

        public SQLiteParameter Add(string parameterName, DbType type)
        {
            SQLiteParameter p = new SQLiteParameter(parameterName, type);
            items.Add(p);
            return p;
        }

        public new SQLiteParameter this[string parameterName]
        {
            get { return items[IndexOfChecked(parameterName)]; }
            set { items[IndexOfChecked(parameterName)] = value; }
        }

        public new SQLiteParameter this[int index] { get { return items[index]; } set { items[index] = value; } }

        private int IndexOfChecked(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0) throw new IndexOutOfRangeException("No parameter named " + parameterName);
            return i;
        }

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return ((ICollection)items).SyncRoot; } }
        public override int Add(object value) { items.Add((SQLiteParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains(value as SQLiteParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf(value as SQLiteParameter); }
        public override int IndexOf(string parameterName)
        {
            return items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) { items.Insert(index, (SQLiteParameter)value); }
        public override void Remove(object value) { items.Remove((SQLiteParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOfChecked(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return this[parameterName]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (SQLiteParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { this[parameterName] = (SQLiteParameter)value; }
    }
}
