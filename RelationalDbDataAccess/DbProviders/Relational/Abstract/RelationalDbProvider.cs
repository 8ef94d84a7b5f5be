/*
 * Turns the schema table of a data reader into an in-memory SMO table definition. GetSmoTable goes
 * through the schema rows in order and copies each row into a ColumnDefinition. It maps that
 * column's .NET type to a SQL Server data type and adds a column carrying the row's name and
 * nullability. Subclasses supply the connection, command and schema-table access for each
 * database, and they can override the virtual type mapping.
 */
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Data;
using System.Data.Common;

namespace RelationalDbDataAccess.DbProviders.Relational.Abstract
{
    /// <summary>
    /// Only the three abstract members differ between databases. The SMO output is always SQL
    /// Server types, whatever database the schema was read from.
    /// </summary>
    public abstract class RelationalDbProvider
    {
        /// <summary>
        /// The returned rows must carry the ColumnName, ColumnOrdinal, ColumnSize,
        /// NumericPrecision, NumericScale, DataType, ProviderType and AllowDBNull fields that
        /// GetColumnDefinitionFromSchemaDataRow reads.
        /// </summary>
        public abstract DataTable GetSchemaTable(IDataReader reader);

        /// <summary>
        /// Both shown subclasses treat a port of zero or less as "use the default port".
        /// </summary>
        public abstract DbConnection CreateConnection(string HostName, int ServicePort, string InitialCatalog, string User, string Password);

        public abstract DbCommand CreateDbCommand(string Text);

        /// <summary>
        /// Only builds the Table object and sends nothing to the server. If any row's type has no
        /// mapping, the exception escapes before a table is returned.
        /// </summary>
        public Table GetSmoTable(Database SmoDatabase, DataTable TableDefinition, string TableName)
        {
            // The column order follows the row order of TableDefinition.
            Table Table = new Table(SmoDatabase, TableName);

            foreach (DataRow row in TableDefinition.Rows)
            {
                ColumnDefinition ColumnDefinition = GetColumnDefinitionFromSchemaDataRow(row);

                Column Column = ColumnDefinitionToSmoColumn(Table, ColumnDefinition);

                Table.Columns.Add(Column);
            }

            return Table;
        }

        /// <summary>
        /// A typed copy of one schema-table row, which serves as the input to the type mapping and
        /// to ColumnDefinitionToSmoColumn.
        /// </summary>
        public struct ColumnDefinition
        {
            public string ColumnName { get; set; }
            public int ColumnOrdinal { get; set; }
            public int ColumnSize { get; set; }
            public short NumericPrecision { get; set; }
            public short NumericScale { get; set; }
            public Type DataType { get; set; }
            public int ProviderType { get; set; }
            public bool AllowDBNull { get; set; }
        }

        /// <summary>
        /// Compares the .NET type against a fixed list and returns the first match. A null type, or
        /// any type not listed such as double or short, falls through to the InvalidCastException
        /// at the end.
        /// </summary>
        public virtual DataType GetTypeFromSchemaColumn(ColumnDefinition columDefinition)
        {
            if (columDefinition.DataType != null)
            {
                if (columDefinition.DataType == typeof(string))
                {
                    // Sizes above 4000, nvarchar's limit, become nvarchar(max), e.g. 4001 gives
                    // max, while 255 gives nvarchar(255).
                    if (columDefinition.ColumnSize > 4000)
                    {
                        return DataType.NVarCharMax;
                    }
                    else
                    {
                        return DataType.NVarChar(columDefinition.ColumnSize);
                    }
                }
                else if (columDefinition.DataType == typeof(int))
                {
                    return DataType.Int;
                }
                else if (columDefinition.DataType == typeof(decimal))
                {
                    // Passes the row's NumericScale first and its NumericPrecision second.
                    return DataType.Numeric(columDefinition.NumericScale, columDefinition.NumericPrecision);
                }
                else if (columDefinition.DataType == typeof(DateTime))
                {
                    return DataType.DateTime;
                }
                else if (columDefinition.DataType == typeof(DateTimeOffset))
                {
                    // Uses 7 fractional-second digits, the highest precision datetimeoffset
                    // allows.
                    return DataType.DateTimeOffset(7);
                }
                else if (columDefinition.DataType == typeof(bool))
                {
                    return DataType.Bit;
                }
                else if (columDefinition.DataType == typeof(Guid))
                {
                    return DataType.UniqueIdentifier;
                }
                else if (columDefinition.DataType == typeof(long))
                {
                    return DataType.BigInt;
                }
                else if (columDefinition.DataType == typeof(byte[]))
                {
                    // varbinary's limit is 8000: larger binary columns become varbinary(max).
                    if (columDefinition.ColumnSize > 8000)
                    {
                        return DataType.VarBinaryMax;
                    }
                    else
                    {
                        return DataType.VarBinary(columDefinition.ColumnSize);
                    }
                }
                else if (columDefinition.DataType == typeof(byte))
                {
                    return DataType.TinyInt;
                }
            }

            throw new InvalidCastException("Não é possível fazer a conversão de tipos.");
        }

        /// <summary>
        /// Field&lt;T&gt; throws when a value-typed field such as ColumnSize or AllowDBNull holds
        /// DBNull, so each of these fields must be filled in every schema row.
        /// </summary>
        private static ColumnDefinition GetColumnDefinitionFromSchemaDataRow(DataRow dataRow)
        {
            return new ColumnDefinition
            {
                ColumnName = dataRow.Field<string>("ColumnName"),
                ColumnOrdinal = dataRow.Field<int>("ColumnOrdinal"),
                ColumnSize = dataRow.Field<int>("ColumnSize"),
                NumericPrecision = dataRow.Field<short>("NumericPrecision"),
                NumericScale = dataRow.Field<short>("NumericScale"),
                DataType = dataRow.Field<Type>("DataType"),
                ProviderType = dataRow.Field<int>("ProviderType"),
                AllowDBNull = dataRow.Field<bool>("AllowDBNull")
            };
        }

        /// <summary>
        /// Setting Parent ties the column to the table that GetSmoTable then adds it to. Nullable
        /// simply mirrors AllowDBNull.
        /// </summary>
        private Column ColumnDefinitionToSmoColumn(Table tb, ColumnDefinition ColumnDefinition)
        {
            return new Column
            {
                Parent = tb,
                Name = ColumnDefinition.ColumnName,
                DataType = GetTypeFromSchemaColumn(ColumnDefinition),
                Nullable = ColumnDefinition.AllowDBNull
            };
        }
    }
}
