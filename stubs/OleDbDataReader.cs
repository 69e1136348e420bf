// Stand-in for the OleDb/Jet provider: OleDbDataReader reads the rows of a SQLite query.
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbDataReader
    {
        internal SqliteDataReader Inner;

        internal OleDbDataReader(SqliteDataReader inner)
        {
            this.Inner = inner;
        }

        public object this[string name]
        {
            get { return this.Inner[name]; }
        }

        public bool Read()
        {
            return this.Inner.Read();
        }

        public string GetString(int i)
        {
            return this.Inner.GetString(i);
        }

        public bool IsDBNull(int i)
        {
            return this.Inner.IsDBNull(i);
        }

        public void Close()
        {
            this.Inner.Close();
        }
    }
}
