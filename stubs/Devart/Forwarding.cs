// Stand-in for the Devart dotConnect providers, which no registry here serves: the shared
// base of the MySQL and PostgreSQL stand-ins. Each class forwards its work to the ADO.NET
// connection, command or reader of the served provider it wraps (MySqlConnector or Npgsql).
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace Devart.Data
{
    public abstract class ForwardingConnection : DbConnection
    {
        internal readonly DbConnection Inner;

        protected ForwardingConnection(DbConnection inner) { Inner = inner; }

        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Close() => Inner.Close();
        public override void Open() => Inner.Open();
        public override Task OpenAsync(CancellationToken cancellationToken) => Inner.OpenAsync(cancellationToken);
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public abstract class ForwardingCommand : DbCommand
    {
        private readonly DbCommand _Inner;
        private ForwardingConnection _Connection;

        protected ForwardingCommand(DbCommand inner) { _Inner = inner; }

        /// <summary>
        /// Gives the served provider's reader the type of this provider's reader.
        /// </summary>
        protected abstract DbDataReader Wrap(DbDataReader reader);

        public override string CommandText { get => _Inner.CommandText; set => _Inner.CommandText = value; }
        public override int CommandTimeout { get => _Inner.CommandTimeout; set => _Inner.CommandTimeout = value; }
        public override CommandType CommandType { get => _Inner.CommandType; set => _Inner.CommandType = value; }
        public override bool DesignTimeVisible { get => _Inner.DesignTimeVisible; set => _Inner.DesignTimeVisible = value; }
        public override UpdateRowSource UpdatedRowSource { get => _Inner.UpdatedRowSource; set => _Inner.UpdatedRowSource = value; }
        protected override DbParameterCollection DbParameterCollection => _Inner.Parameters;
        protected override DbTransaction DbTransaction { get => _Inner.Transaction; set => _Inner.Transaction = value; }

        protected override DbConnection DbConnection
        {
            get => _Connection;
            set
            {
                _Connection = (ForwardingConnection)value;
                _Inner.Connection = _Connection?.Inner;
            }
        }

        public override void Cancel() => _Inner.Cancel();
        public override int ExecuteNonQuery() => _Inner.ExecuteNonQuery();
        public override object ExecuteScalar() => _Inner.ExecuteScalar();
        public override void Prepare() => _Inner.Prepare();
        protected override DbParameter CreateDbParameter() => _Inner.CreateParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Wrap(_Inner.ExecuteReader(behavior));

        protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
        {
            return Wrap(await _Inner.ExecuteReaderAsync(behavior, cancellationToken));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public abstract class ForwardingDataReader : DbDataReader
    {
        protected readonly DbDataReader Inner;

        protected ForwardingDataReader(DbDataReader inner) { Inner = inner; }

        /// <summary>
        /// The provider's own code for the column's server type.
        /// </summary>
        protected virtual int GetProviderType(int ordinal, DataRow innerSchemaRow) => Convert.ToInt32(innerSchemaRow["ProviderType"]);

        /// <summary>
        /// One row per column with exactly these types, none of them null: ColumnSize is -1 where
        /// the server sets no limit, NumericPrecision and NumericScale are 0 where it gives none.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            // This stub's schema table has only these eight columns. The schema tables of ADO.NET
            // provider readers, Devart's among them, also carry further columns such as IsKey and
            // BaseColumnName, so code reading those finds no such column here.
            DataTable Schema = new DataTable("SchemaTable");
            Schema.Columns.Add("ColumnName", typeof(string));
            Schema.Columns.Add("ColumnOrdinal", typeof(int));
            Schema.Columns.Add("ColumnSize", typeof(int));
            Schema.Columns.Add("NumericPrecision", typeof(short));
            Schema.Columns.Add("NumericScale", typeof(short));
            Schema.Columns.Add("DataType", typeof(Type));
            Schema.Columns.Add("ProviderType", typeof(int));
            Schema.Columns.Add("AllowDBNull", typeof(bool));

            foreach (DataRow Row in Inner.GetSchemaTable().Rows)
            {
                int Ordinal = Convert.ToInt32(Row["ColumnOrdinal"]);
                Schema.Rows.Add(
                    Row["ColumnName"],
                    Ordinal,
                    Row["ColumnSize"] is DBNull ? -1 : Convert.ToInt32(Row["ColumnSize"]),
                    Row["NumericPrecision"] is DBNull ? 0 : Convert.ToInt16(Row["NumericPrecision"]),
                    Row["NumericScale"] is DBNull ? 0 : Convert.ToInt16(Row["NumericScale"]),
                    GetFieldType(Ordinal),
                    GetProviderType(Ordinal, Row),
                    Row["AllowDBNull"] is DBNull || (bool)Row["AllowDBNull"]);
            }

            return Schema;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => Inner.Depth;
        public override int FieldCount => Inner.FieldCount;
        public override bool HasRows => Inner.HasRows;
        public override bool IsClosed => Inner.IsClosed;
        public override int RecordsAffected => Inner.RecordsAffected;
        public override bool GetBoolean(int ordinal) => Inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => Inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => Inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => Inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => Inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => Inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => Inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => Inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => Inner.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override Type GetFieldType(int ordinal) => Inner.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => Inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => Inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => Inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => Inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => Inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => Inner.GetName(ordinal);
        public override int GetOrdinal(string name) => Inner.GetOrdinal(name);
        public override string GetString(int ordinal) => Inner.GetString(ordinal);
        public override object GetValue(int ordinal) => Inner.GetValue(ordinal);
        public override bool IsDBNull(int ordinal) => Inner.IsDBNull(ordinal);
        public override bool NextResult() => Inner.NextResult();
        public override bool Read() => Inner.Read();
        public override void Close() => Inner.Close();

        public override int GetValues(object[] values)
        {
            int Count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < Count; i++)
            {
                values[i] = GetValue(i);
            }
            return Count;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
