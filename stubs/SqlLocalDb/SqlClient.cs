// Stand-in for the System.Data.SqlClient classes that DbConnection calls: the SQL goes on unchanged to MariaDB through MySqlConnector.
using MySqlConnector;

namespace System.Data.SqlClient
{
    public class SqlConnection
    {
        internal readonly MySqlConnection Inner;

        internal SqlConnection(string connectionString)
        {
            Inner = new MySqlConnection(connectionString);
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }
    }

    public class SqlCommand : IDisposable
    {
        private readonly MySqlCommand _command = new MySqlCommand();
        private SqlConnection _connection;

        public SqlCommand()
        {
            Parameters = new SqlParameterCollection(_command.Parameters);
        }

        public SqlCommand(string cmdText, SqlConnection connection) : this()
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public SqlConnection Connection
        {
            get { return _connection; }
            // Setting null throws here, because value.Inner is read; the SqlCommand of
            // System.Data.SqlClient accepts a null connection.
            set { _connection = value; _command.Connection = value.Inner; }
        }

        public string CommandText
        {
            get { return _command.CommandText; }
            set { _command.CommandText = value; }
        }

        public SqlParameterCollection Parameters { get; private set; }

        public SqlDataReader ExecuteReader()
        {
            PruefeParameter();
            return new SqlDataReader(_command.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            PruefeParameter();
            return _command.ExecuteNonQuery();
        }

        // As in SqlClient, a parameter whose value is null (not DBNull) counts as not supplied.
        private void PruefeParameter()
        {
            foreach (MySqlParameter parameter in _command.Parameters)
                if (parameter.Value == null)
                    throw new InvalidOperationException("The parameterized query expects the parameter '" + parameter.ParameterName + "', which was not supplied.");
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    public class SqlParameterCollection
    {
        private readonly MySqlParameterCollection _parameters;

        internal SqlParameterCollection(MySqlParameterCollection parameters)
        {
            _parameters = parameters;
        }

        public void AddWithValue(string parameterName, object value)
        {
            _parameters.AddWithValue(parameterName, value);
        }

        public SqlParameter this[string parameterName]
        {
            get { return new SqlParameter(_parameters[parameterName]); }
        }
    }

    public class SqlParameter
    {
        private readonly MySqlParameter _parameter;

        internal SqlParameter(MySqlParameter parameter)
        {
            _parameter = parameter;
        }

        public object Value
        {
            get { return _parameter.Value; }
            set { _parameter.Value = value; }
        }
    }

    /// <summary>
    /// Not disposable here, so it cannot sit in a using block, unlike the SqlDataReader of
    /// System.Data.SqlClient, which implements IDisposable; Close is the only way to end it.
    /// </summary>
    public class SqlDataReader
    {
        private readonly MySqlDataReader _reader;

        internal SqlDataReader(MySqlDataReader reader)
        {
            _reader = reader;
        }

        public bool HasRows
        {
            get { return _reader.HasRows; }
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public object this[string name]
        {
            get { return _reader[name]; }
        }

        public void Close()
        {
            _reader.Close();
        }
    }
}
