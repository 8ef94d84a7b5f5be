// Stand-in for Devart.Data.MySql, which no registry here serves: the members that
// MySqlDbProvider uses, handing the work on to MySqlConnector.
using System.Data.Common;

namespace Devart.Data.MySql
{
    public class MySqlConnection : ForwardingConnection
    {
        public MySqlConnection(string connectionString) : base(new MySqlConnector.MySqlConnection(connectionString)) { }

        protected override DbCommand CreateDbCommand() => new MySqlCommand(null) { Connection = this };
    }

    public class MySqlCommand : ForwardingCommand
    {
        public MySqlCommand(string text) : base(new MySqlConnector.MySqlCommand(text)) { }

        protected override DbDataReader Wrap(DbDataReader reader) => new MySqlDataReader(reader);
    }

    public class MySqlDataReader : ForwardingDataReader
    {
        internal MySqlDataReader(DbDataReader inner) : base(inner) { }
    }

    /// <summary>
    /// Only these five settings exist here. Devart's builder also offers others, such as pooling
    /// and connection timeout.
    /// </summary>
    public class MySqlConnectionStringBuilder
    {
        private readonly MySqlConnector.MySqlConnectionStringBuilder _Inner = new MySqlConnector.MySqlConnectionStringBuilder();

        public string Server { get => _Inner.Server; set => _Inner.Server = value; }
        public string Database { get => _Inner.Database; set => _Inner.Database = value; }
        public string UserId { get => _Inner.UserID; set => _Inner.UserID = value; }
        public string Password { get => _Inner.Password; set => _Inner.Password = value; }
        public int Port { get => (int)_Inner.Port; set => _Inner.Port = (uint)value; }
        public string ConnectionString => _Inner.ConnectionString;
    }
}
