// Stands in for System.Data.SQLite's SQLiteException: carries the error of Microsoft.Data.Sqlite's SqliteException.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SQLite
{
    [Serializable]
    public class SQLiteException : DbException
    {
        public SQLiteException() { }
        public SQLiteException(string message) : base(message) { }
        public SQLiteException(string message, Exception innerException) : base(message, innerException) { }
        public SQLiteException(string message, int errorCode, Exception innerException) : base(message, innerException)
        {
            HResult = errorCode;
        }

        /// <summary>
        /// There is no ResultCode property as in System.Data.SQLite; read the SQLite code from
        /// ErrorCode.
        /// </summary>
        public override int ErrorCode { get { return HResult; } }

        internal static void Wrap(Action action)
        {
            try { action(); }
            catch (SqliteException e) { throw new SQLiteException(e.Message, e.SqliteErrorCode, e); }
        }

        internal static T Wrap<T>(Func<T> func)
        {
            try { return func(); }
            catch (SqliteException e) { throw new SQLiteException(e.Message, e.SqliteErrorCode, e); }
        }
    }
}
