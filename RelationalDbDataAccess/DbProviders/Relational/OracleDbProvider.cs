/*
 * Supplies the Oracle side of the relational provider abstraction. It builds connections from
 * host, port, catalog and credentials, wraps SQL text in Oracle commands and reads schema tables
 * from Oracle readers. It then turns each schema column into a SQL Server SMO DataType. The
 * mapping first branches on the column's .NET type. For strings, decimals and dates it then
 * compares the integer ProviderType against OracleDbType values. Any type with no branch, or a
 * null type, ends in an InvalidCastException.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.SqlServer.Management.Smo;
using Oracle.ManagedDataAccess.Client;
using RelationalDbDataAccess.DbProviders.Relational.Abstract;

namespace RelationalDbDataAccess.DbProviders.Relational
{
    internal class OracleDbProvider : RelationalDbProvider
    {
        /// <summary>
        /// Builds an EZConnect-style data source "host[:port][/catalog]". For example, host "db",
        /// port 1521 and catalog "ORCL" give "db:1521/ORCL". A port of 0 is left out, and an empty
        /// or null catalog adds no slash. The connection is returned unopened.
        /// </summary>
        public override DbConnection CreateConnection(string HostName, int ServicePort, string InitialCatalog, string User, string Password)
        {
            string dataSource = HostName;
            // Only a zero port is skipped, so a negative value would still be appended.
            if(ServicePort != 0)            
                dataSource += String.Format(":{0}",ServicePort);
            if (!String.IsNullOrEmpty(InitialCatalog))
                dataSource = dataSource + "/" + InitialCatalog;

            OracleConnectionStringBuilder connectionStringBuilder = new OracleConnectionStringBuilder();
            connectionStringBuilder.DataSource = dataSource;
            connectionStringBuilder.UserID = User;
            connectionStringBuilder.Password = Password;

            return new OracleConnection(connectionStringBuilder.ConnectionString);
        }

        public override DbCommand CreateDbCommand(string Text)
        {
            return new OracleCommand(Text);
        }

        public override DataTable GetSchemaTable(IDataReader reader)
        {
            // The reader must be an OracleDataReader. Otherwise the `as` cast yields null and the
            // call throws.
            return (reader as OracleDataReader).GetSchemaTable();
        }

        /// <summary>
        /// Maps a schema column to a SQL Server type, keeping lengths and precision from the schema
        /// where the target type takes them.
        /// </summary>
        public override DataType GetTypeFromSchemaColumn(ColumnDefinition columDefinition)
        {
            if (columDefinition.DataType != null)
            {
                if (columDefinition.DataType == typeof(string))
                {
                    switch (columDefinition.ProviderType)
                    {
                        // Oracle LONG has no fixed length, so it maps to nvarchar(max) instead of
                        // a sized type.
                        case (int)OracleDbType.Long:
                            return DataType.NVarCharMax;
                        case (int)OracleDbType.Char:
                            return DataType.Char(columDefinition.ColumnSize);
                        case (int)OracleDbType.NChar:
                            return DataType.NChar(columDefinition.ColumnSize);
                        case (int)OracleDbType.NVarchar2:
                            return DataType.NVarChar(columDefinition.ColumnSize);
                        case (int)OracleDbType.Varchar2:
                            return DataType.VarChar(columDefinition.ColumnSize);
                        // String columns with any other Oracle provider type fall back to
                        // varchar(max), with no length limit.
                        default:
                            return DataType.VarCharMax;
                    }
                }
                else if (columDefinition.DataType == typeof(double))
                {
                    return DataType.Float;
                }
                else if (columDefinition.DataType == typeof(float))
                {
                    return DataType.Real;
                }
                else if (columDefinition.DataType == typeof(decimal))
                {
                    // Decimal columns of provider type Decimal become float; any other decimal
                    // uses the schema scale and precision, which must not be null.
                    return columDefinition.ProviderType switch
                    {
                        (int)OracleDbType.Decimal => DataType.Float,
                        _ => DataType.Numeric(
                                columDefinition.NumericScale,
                                columDefinition.NumericPrecision
                                ),
                    };
                }
                else if (columDefinition.DataType == typeof(Int16))
                {
                    return DataType.SmallInt;
                }
                else if (columDefinition.DataType == typeof(Int32))
                {
                    return DataType.Int;
                }
                else if (columDefinition.DataType == typeof(Int64))
                {
                    return DataType.BigInt;
                }
                else if (columDefinition.DataType == typeof(DateTime))
                {
                    // TIMESTAMP WITH TIME ZONE keeps its offset as datetimeoffset, with
                    // NumericScale as the fractional-second precision. Every other DateTime column
                    // becomes datetime2(7).
                    return columDefinition.ProviderType switch
                    {
                        (int)OracleDbType.TimeStampTZ => DataType.DateTimeOffset(columDefinition.NumericScale),
                        _ => DataType.DateTime2(7),
                    };
                }
                else if (columDefinition.DataType == typeof(byte[]))
                {
                    return DataType.VarBinaryMax;
                }
            }
            // Reached when DataType is null or is a .NET type with no branch above, such as bool
            // or Guid. The message includes the unmatched type.
            throw new InvalidCastException(String.Format("Não é possível fazer a conversão de tipos. DataType {0}", columDefinition.DataType));
        }
    }
}
