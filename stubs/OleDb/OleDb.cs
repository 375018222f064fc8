// Stand-in for the Jet OLE DB provider, which Mono does not have: the System.Data.OleDb classes that
// MDBData calls, with only those members, handing on to SQLite (Mono.Data.Sqlite). The connection
// string's "Data Source" names a SQLite file in place of the .mdb; '?' parameters bind by position,
// as in Jet. Compiled into CDView when not building on Windows (see src/CDView.csproj).
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal readonly SqliteConnection sqlite;

        public OleDbConnection(string connectionString)
        {
            string file = Regex.Match(connectionString, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            sqlite = new SqliteConnection("Data Source=" + file);
        }

        public void Open() { sqlite.Open(); }

        public void Close() { sqlite.Close(); }
    }

    public class OleDbCommand : IDisposable
    {
        internal readonly SqliteCommand sqlite = new SqliteCommand();

        public OleDbCommand() { }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            sqlite.CommandText = commandText;
            sqlite.Connection = connection.sqlite;
        }

        public OleDbParameterCollection Parameters { get { return new OleDbParameterCollection(sqlite); } }

        public OleDbDataReader ExecuteReader() { return new OleDbDataReader(sqlite.ExecuteReader()); }

        public void Dispose() { sqlite.Dispose(); }
    }

    public class OleDbParameterCollection
    {
        readonly SqliteCommand command;

        internal OleDbParameterCollection(SqliteCommand command) { this.command = command; }

        // The name is not used: the value binds to the next '?'.
        public void AddWithValue(string parameterName, object value)
        {
            command.Parameters.Add(new SqliteParameter { Value = value });
        }
    }

    public class OleDbDataReader : IDisposable
    {
        readonly SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader) { this.reader = reader; }

        public bool Read() { return reader.Read(); }

        public object GetValue(int ordinal) { return reader.GetValue(ordinal); }

        public void Close() { reader.Close(); }

        public void Dispose() { reader.Dispose(); }
    }

    public class OleDbDataAdapter
    {
        public OleDbCommand SelectCommand;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public int Fill(DataSet dataSet) { return new SqliteDataAdapter(SelectCommand.sqlite).Fill(dataSet); }

        public int Fill(DataSet dataSet, string srcTable) { return new SqliteDataAdapter(SelectCommand.sqlite).Fill(dataSet, srcTable); }
    }
}
