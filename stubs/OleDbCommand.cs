// Stand-in for the OleDb/Jet provider: OleDbCommand runs the Jet SQL of the caller on SQLite,
// turning the few Jet forms that SQLite lacks into their SQLite meaning.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbCommand
    {
        public string CommandText = "";
        public OleDbTransaction Transaction;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        private OleDbConnection connection;

        /// <summary>
        /// Internal here, so a command comes only from OleDbConnection.CreateCommand; the OleDb
        /// class also has public constructors.
        /// </summary>
        internal OleDbCommand(OleDbConnection connection)
        {
            this.connection = connection;
        }

        public int ExecuteNonQuery()
        {
            return this.Prepare().ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(this.Prepare().ExecuteReader());
        }

        internal SqliteCommand Prepare()
        {
            //自动编号列
            string sql = Regex.Replace(this.CommandText, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY",
                "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            //其他数据库的表: cappman.dbo.itemdetl
            sql = Regex.Replace(sql, @"\b(\w+)\.dbo\.", m =>
            {
                this.connection.Attach(m.Groups[1].Value);
                return "[" + m.Groups[1].Value + "].";
            }, RegexOptions.IgnoreCase);

            //参数: 依次对应引号与方括号以外的 ? 标记
            int n = 0;
            sql = Regex.Replace(sql, @"'[^']*'|\[[^\]]*\]|\?", m => m.Value == "?" ? "$p" + (++n) : m.Value);

            SqliteCommand inner = this.connection.Inner.CreateCommand();
            inner.CommandText = sql;
            for (int i = 0; i < this.Parameters.Values.Count; i++)
                inner.Parameters.AddWithValue("$p" + (i + 1), this.Parameters.Values[i]);
            if (this.Transaction != null)
                inner.Transaction = this.Transaction.Inner;
            return inner;
        }
    }
}
