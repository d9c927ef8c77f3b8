// Stand-in for System.Data.OleDb, which Mono does not implement, and for the TP.net global database
// (SQL Server) behind it, which can't be had here: a connection on a folder of CSV files, one per
// table, first line the column names. It evaluates no SQL: ExecuteReader answers with the rows of the
// table that the command's first FROM names, narrowed by each parameter to the rows whose column of
// that name holds its value. An empty cell reads as DBNull.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        /// <summary>
        /// Takes a folder path, where the real class takes an OLE DB connection string.
        /// </summary>
        public OleDbConnection(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; private set; }

        public void Open()
        {
            if (!Directory.Exists(Folder))
            {
                throw new DirectoryNotFoundException("Global database folder not found: " + Folder);
            }
        }
    }

    public class OleDbParameterCollection : List<KeyValuePair<string, object>>
    {
        public void AddWithValue(string parameterName, object value)
        {
            Add(new KeyValuePair<string, object>(parameterName, value));
        }
    }

    public class OleDbCommand : IDisposable
    {
        private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbConnection Connection { get; set; }

        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Never checks that Open was called; System.Data.OleDb throws InvalidOperationException on
        /// a closed connection.
        /// </summary>
        public OleDbDataReader ExecuteReader()
        {
            string table = Regex.Match(CommandText, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            string[] lines = File.ReadAllLines(Path.Combine(Connection.Folder, table + ".csv"));
            string[] columns = lines[0].Split(',');
            List<string[]> rows = lines.Skip(1).Where(line => line.Length > 0).Select(line => line.Split(','))
                .Where(cells => parameters.All(parameter => cells[Array.IndexOf(columns, parameter.Key)] == Convert.ToString(parameter.Value)))
                .ToList();
            return new OleDbDataReader(columns, rows);
        }

        public void Dispose()
        {
        }
    }

    public class OleDbDataReader
    {
        private readonly string[] columns;
        private readonly List<string[]> rows;
        private int current = -1;

        public OleDbDataReader(string[] columns, List<string[]> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public bool Read()
        {
            return ++current < rows.Count;
        }

        public object this[string name]
        {
            get
            {
                string cell = rows[current][Array.IndexOf(columns, name)];
                return cell.Length == 0 ? (object)DBNull.Value : cell;
            }
        }
    }
}
