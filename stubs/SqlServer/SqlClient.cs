// Stand-in for SQL Server's client (System.Data.SqlClient), with the members the site calls.
// The SQL is handed on to SQLite (Mono.Data.Sqlite) on the database file that the connection
// string's AttachDbFilename names; setup.sh beside this file makes that file from a T-SQL schema.
using System;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data
{
    public enum SqlDbType { BigInt, VarBinary, VarChar }

    public enum CommandBehavior { Default, SequentialAccess, CloseConnection }
}

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : IDisposable
    {
        internal readonly SqliteConnection sqlite;

        public SqlConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
            string file = ((string)builder["AttachDbFilename"]).Replace("|DataDirectory|", dataDirectory).Replace('\\', Path.DirectorySeparatorChar);
            sqlite = new SqliteConnection("Data Source=" + Path.GetFullPath(file) + ";FailIfMissing=True");
        }

        public void Open()
        {
            sqlite.Open();
        }

        public void Close()
        {
            sqlite.Close();
        }

        public void Dispose()
        {
            sqlite.Dispose();
        }
    }

    public sealed class SqlCommand
    {
        private readonly SqliteCommand sqlite;
        private readonly SqlConnection connection;

        public SqlCommand(string commandText, SqlConnection connection)
        {
            this.connection = connection;
            sqlite = new SqliteCommand(commandText, connection.sqlite);
            Parameters = new SqlParameterCollection(sqlite);
        }

        public SqlParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return sqlite.ExecuteNonQuery();
        }

        public SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            // Only CloseConnection is honoured; SequentialAccess is not passed to SQLite, while
            // with SqlClient it makes columns readable only in order.
            return new SqlDataReader(sqlite.ExecuteReader(), behavior == CommandBehavior.CloseConnection ? connection : null);
        }
    }

    public sealed class SqlParameterCollection
    {
        private readonly SqliteCommand command;

        internal SqlParameterCollection(SqliteCommand command)
        {
            this.command = command;
        }

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType)
        {
            // sqlDbType is ignored, so the value set later decides the stored type; SqlClient
            // sends the declared type.
            SqliteParameter parameter = new SqliteParameter(parameterName);
            command.Parameters.Add(parameter);
            return new SqlParameter(parameter);
        }

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size)
        {
            // size is dropped as well; SqlClient uses it as the parameter's declared length.
            return Add(parameterName, sqlDbType);
        }
    }

    public sealed class SqlParameter
    {
        private readonly SqliteParameter sqlite;

        internal SqlParameter(SqliteParameter sqlite)
        {
            this.sqlite = sqlite;
        }

        public object Value
        {
            set { sqlite.Value = value; }
        }
    }

    public sealed class SqlDataReader
    {
        private readonly SqliteDataReader sqlite;
        private readonly SqlConnection closeWith;

        internal SqlDataReader(SqliteDataReader sqlite, SqlConnection closeWith)
        {
            this.sqlite = sqlite;
            this.closeWith = closeWith;
        }

        public object this[int i]
        {
            get { return sqlite[i]; }
        }

        public bool Read()
        {
            return sqlite.Read();
        }

        public long GetBytes(int i, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
            return sqlite.GetBytes(i, dataIndex, buffer, bufferIndex, length);
        }

        public void Close()
        {
            sqlite.Close();
            if (closeWith != null) closeWith.Close();
        }
    }
}
