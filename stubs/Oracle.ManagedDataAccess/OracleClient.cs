// Stand-in for the Oracle client (ODP.NET): no Oracle server can run here, so these classes,
// only the members that BatchRestartStatus calls, hand on to PostgreSQL through Npgsql.
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Reads Data Source as Oracle's Easy Connect name, host[:port]/service, where the service
    /// names the PostgreSQL database; User ID and Password pass through for the server to check.
    /// </summary>
    public class OracleConnection
    {
        private readonly NpgsqlConnection connection;

        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder oracle = new DbConnectionStringBuilder();
            oracle.ConnectionString = connectionString;
            string[] source = oracle["Data Source"].ToString().Split('/');
            string[] server = source[0].Split(':');
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = server[0];
            if (server.Length > 1)
            {
                builder.Port = int.Parse(server[1]);
            }
            builder.Database = source[1];
            builder.Username = oracle["User ID"].ToString();
            builder.Password = oracle["Password"].ToString();
            connection = new NpgsqlConnection(builder.ConnectionString);
        }

        public void Open()
        {
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand(connection);
        }
    }

    /// <summary>
    /// Npgsql takes Oracle's :name placeholders as they stand.
    /// </summary>
    public class OracleCommand : NpgsqlCommand
    {
        public OracleCommand(NpgsqlConnection connection) : base(null, connection)
        {
        }

        public new OracleDataReader ExecuteReader()
        {
            return new OracleDataReader(base.ExecuteReader());
        }
    }

    /// <summary>
    /// A named value for an OracleCommand.
    /// </summary>
    public class OracleParameter : NpgsqlParameter
    {
        public OracleParameter(string parameterName, object value) : base(parameterName, value)
        {
        }
    }

    /// <summary>
    /// The rows of an OracleCommand, read forward.
    /// </summary>
    public class OracleDataReader
    {
        private readonly NpgsqlDataReader reader;

        public OracleDataReader(NpgsqlDataReader reader)
        {
            this.reader = reader;
        }

        public bool HasRows
        {
            get { return reader.HasRows; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }
    }
}
