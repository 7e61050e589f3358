// SqlServerStandIn: a stand-in for SQL Server (System.Data.SqlClient and EF6's SqlProviderServices),
// with SQLite (Mono.Data.Sqlite) underneath. It is named only in Web.config.
// This file: the data reader. SQLite keeps integers as Int64 and decimals as REAL; the typed
// getters convert, as EF reads an int COUNT with GetInt32 and a decimal column with GetDecimal.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInDataReader : DbDataReader
    {
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        private readonly SqliteDataReader inner;
        private readonly SqliteCommand command;
        private readonly DbConnection closeWith;

        internal StandInDataReader(SqliteDataReader inner, SqliteCommand command, DbConnection closeWith)
        {
            this.inner = inner;
            this.command = command;
            this.closeWith = closeWith;
        }

        public override int Depth => 0;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read() => inner.Read();
        public override bool NextResult() => inner.NextResult();
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        // Mono answers -1 for a column the result lacks; EF expects IndexOutOfRangeException, as from SqlClient.
        public override int GetOrdinal(string name)
        {
            int i = inner.GetOrdinal(name);
            if (i < 0) throw new IndexOutOfRangeException(name);
            return i;
        }
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override object GetValue(int ordinal) => inner.GetValue(ordinal);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
            {
                values[i] = GetValue(i);
            }
            return n;
        }

        public override bool GetBoolean(int ordinal)
        {
            object v = GetValue(ordinal);
            string s = v as string;
            if (s != null)
            {
                return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
            }
            return Convert.ToInt64(v, inv) != 0;
        }

        /// <summary>
        /// On a NULL column, the Convert calls below throw InvalidCastException, except GetString,
        /// which gives an empty string. SqlDataReader throws SqlNullValueException in both cases.
        /// </summary>
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal), inv);
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal), inv);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), inv);
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), inv);
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), inv);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), inv);
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), inv);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), inv);
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal), inv);

        public override DateTime GetDateTime(int ordinal)
        {
            object v = GetValue(ordinal);
            return v is DateTime ? (DateTime)v : DateTime.Parse(Convert.ToString(v, inv), inv);
        }

        public override Guid GetGuid(int ordinal)
        {
            object v = GetValue(ordinal);
            if (v is Guid) return (Guid)v;
            byte[] bytes = v as byte[];
            return bytes != null ? new Guid(bytes) : new Guid(Convert.ToString(v, inv));
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string s = GetString(ordinal);
            if (buffer == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - dataOffset));
            s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override DataTable GetSchemaTable() => inner.GetSchemaTable();

        /// <summary>
        /// Close also disposes the command, which SqlDataReader.Close does not do. The connection
        /// is closed only when one was passed in, as SqlDataReader does only under
        /// CommandBehavior.CloseConnection.
        /// </summary>
        public override void Close()
        {
            if (!inner.IsClosed)
            {
                inner.Close();
            }
            command.Dispose();
            if (closeWith != null)
            {
                closeWith.Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }
    }
}
