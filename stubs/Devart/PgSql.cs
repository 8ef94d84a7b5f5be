// Stand-in for Devart.Data.PostgreSql, which no registry here serves: the members that
// PostgreSQLDbProvider uses, handing the work on to Npgsql. Npgsql gives date and time columns
// as DateOnly and TimeOnly; this provider gives them as DateTime and TimeSpan.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;
using Npgsql.Schema;

namespace Devart.Data.PostgreSql
{
    /// <summary>
    /// The server type of a column, reported as the schema table's ProviderType.
    /// </summary>
    public enum PgSqlType
    {
        Boolean = 1,
        SmallInt,
        Int,
        BigInt,
        Real,
        Double,
        Numeric,
        Money,
        Char,
        VarChar,
        Text,
        Date,
        Time,
        TimeStamp,
        TimeStampTZ,
        ByteA,
        Uuid
    }

    public class PgSqlConnection : ForwardingConnection
    {
        public PgSqlConnection(string connectionString) : base(new NpgsqlConnection(connectionString)) { }

        protected override DbCommand CreateDbCommand() => new PgSqlCommand(null) { Connection = this };
    }

    public class PgSqlCommand : ForwardingCommand
    {
        public PgSqlCommand(string text) : base(new NpgsqlCommand(text)) { }

        protected override DbDataReader Wrap(DbDataReader reader) => new PgSqlDataReader((NpgsqlDataReader)reader);
    }

    public class PgSqlDataReader : ForwardingDataReader
    {
        // Keyed by the server's internal type name; a type not listed reports 0.
        private static readonly Dictionary<string, PgSqlType> _ServerTypes = new Dictionary<string, PgSqlType>
        {
            ["bool"] = PgSqlType.Boolean, ["int2"] = PgSqlType.SmallInt, ["int4"] = PgSqlType.Int,
            ["int8"] = PgSqlType.BigInt, ["float4"] = PgSqlType.Real, ["float8"] = PgSqlType.Double,
            ["numeric"] = PgSqlType.Numeric, ["money"] = PgSqlType.Money, ["bpchar"] = PgSqlType.Char,
            ["varchar"] = PgSqlType.VarChar, ["text"] = PgSqlType.Text, ["date"] = PgSqlType.Date,
            ["time"] = PgSqlType.Time, ["timestamp"] = PgSqlType.TimeStamp,
            ["timestamptz"] = PgSqlType.TimeStampTZ, ["bytea"] = PgSqlType.ByteA, ["uuid"] = PgSqlType.Uuid
        };

        // Read once, when the schema table first asks for a column's server type.
        private IReadOnlyList<NpgsqlDbColumn> _Columns;

        internal PgSqlDataReader(NpgsqlDataReader inner) : base(inner) { }

        protected override int GetProviderType(int ordinal, DataRow innerSchemaRow)
        {
            _Columns ??= ((NpgsqlDataReader)Inner).GetColumnSchema();
            return _ServerTypes.TryGetValue(_Columns[ordinal].PostgresType.InternalName, out PgSqlType Type) ? (int)Type : 0;
        }

        public override Type GetFieldType(int ordinal)
        {
            Type FieldType = Inner.GetFieldType(ordinal);
            return FieldType == typeof(DateOnly) ? typeof(DateTime) : FieldType == typeof(TimeOnly) ? typeof(TimeSpan) : FieldType;
        }

        public override object GetValue(int ordinal)
        {
            return Inner.GetValue(ordinal) switch
            {
                DateOnly Date => Date.ToDateTime(TimeOnly.MinValue),
                TimeOnly Time => Time.ToTimeSpan(),
                object Value => Value
            };
        }
    }

    public class PgSqlConnectionStringBuilder
    {
        private readonly NpgsqlConnectionStringBuilder _Inner = new NpgsqlConnectionStringBuilder();

        public string Host { get => _Inner.Host; set => _Inner.Host = value; }
        public string Database { get => _Inner.Database; set => _Inner.Database = value; }
        public string UserId { get => _Inner.Username; set => _Inner.Username = value; }
        public string Password { get => _Inner.Password; set => _Inner.Password = value; }
        public int Port { get => _Inner.Port; set => _Inner.Port = value; }
        public string ConnectionString => _Inner.ConnectionString;
    }
}
