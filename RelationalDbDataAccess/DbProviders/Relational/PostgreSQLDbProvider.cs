/*
 * Supplies the PostgreSQL side of the relational provider abstraction, using the Devart PgSql
 * classes. It builds connections, wraps SQL text in commands and reads schema tables from PgSql
 * readers. It then converts each schema column into a SQL Server SMO DataType. The conversion
 * first branches on the column's .NET type. For decimals and DateTime values it also branches on
 * the PgSqlType held in ProviderType. Unlike the Oracle mapping, it also handles TimeSpan, Boolean
 * and Guid. A null type or any unhandled type throws InvalidCastException.
 */
using System;
using System.Data;
using System.Data.Common;
using Devart.Data.PostgreSql;
using Microsoft.SqlServer.Management.Smo;
using RelationalDbDataAccess.DbProviders.Relational.Abstract;

namespace RelationalDbDataAccess.DbProviders.Relational
{
    internal class PostgreSQLDbProvider : RelationalDbProvider
    {   public override DbCommand CreateDbCommand(string Text)
        {
            return new PgSqlCommand(Text);
        }

        /// <summary>
        /// Host, database and credentials go straight into the builder. The connection is returned
        /// unopened.
        /// </summary>
        public override DbConnection CreateConnection(String HostName, Int32 ServicePort, String InitialCatalog, String User, String Password)
        {
            var connectionStringBuilder = new PgSqlConnectionStringBuilder()
            {
                Host = HostName,
                Database = InitialCatalog,
                UserId = User,
                Password = Password
            };
            // Only a positive port is set, so 0 or a negative value leaves the builder's default
            // port in place.
            if(ServicePort > 0)
                connectionStringBuilder.Port = ServicePort;

            return new PgSqlConnection(connectionStringBuilder.ConnectionString);
        }

        public override DataTable GetSchemaTable(IDataReader reader)
        {
            // The reader must be a PgSqlDataReader. Otherwise the `as` cast yields null and the
            // call throws.
            return (reader as PgSqlDataReader).GetSchemaTable();
        }

        public override DataType GetTypeFromSchemaColumn(ColumnDefinition columDefinition)
        {
            if (columDefinition.DataType != null)
            {
                if (columDefinition.DataType == typeof(string))
                {
                    // A ColumnSize of -1 marks a string with no length limit, which becomes
                    // varchar(max), as does a size above varchar's limit of 8000; any other size
                    // is kept as given.
                    if (columDefinition.ColumnSize == -1 || columDefinition.ColumnSize > 8000)
                        return DataType.VarCharMax;
                    else
                        return DataType.VarChar(columDefinition.ColumnSize);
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
                    // Decimal columns reported as Double become float and Money becomes money. Any
                    // other decimal becomes numeric built from the schema's scale and precision.
                    return columDefinition.ProviderType switch
                    {
                        (int)PgSqlType.Double => DataType.Float,
                        (int)PgSqlType.Money => DataType.Money,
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
                else if (columDefinition.DataType == typeof(TimeSpan))
                {
                    // Interval and time columns surface as TimeSpan. They become SQL Server time,
                    // with NumericScale as the fractional-second precision.
                    return DataType.Time(columDefinition.NumericScale);
                }
                else if (columDefinition.DataType == typeof(DateTime))
                {
                    // ProviderType is cast to PgSqlType before matching. TimeStamp maps to the
                    // older datetime type. TimeStampTZ maps to datetime2(7), which has no offset,
                    // so the zone is not kept. Date maps to date, and anything else falls back to
                    // datetime2(7).
                    return (PgSqlType)columDefinition.ProviderType switch
                    {
                        PgSqlType.TimeStamp => DataType.DateTime,
                        PgSqlType.TimeStampTZ => DataType.DateTime2(7),
                        PgSqlType.Date => DataType.Date,
                        _ => DataType.DateTime2(7),
                    };
                }
                else if (columDefinition.DataType == typeof(Boolean))
                {
                    return DataType.Bit;
                }
                else if (columDefinition.DataType == typeof(Guid))
                {
                    return DataType.UniqueIdentifier;
                }
                else if (columDefinition.DataType == typeof(byte[]))
                {
                    return DataType.VarBinaryMax;
                }
            }
            // Reached for a null DataType or any .NET type with no branch above. The message names
            // that type.
            throw new InvalidCastException(String.Format("Não é possível fazer a conversão de tipos. DataType {0}", columDefinition.DataType));
        }
    }
}
