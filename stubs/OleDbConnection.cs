// Stand-in for the OleDb/Jet provider: OleDbConnection opens the file named by the
// Jet-style "Data source=" value as a SQLite database (Microsoft.Data.Sqlite).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        public string ConnectionString = "";

        internal SqliteConnection Inner;
        internal string DataFile = "";
        private List<string> attached = new List<string>();

        /// <summary>
        /// A missing data file makes Open throw FileNotFoundException in this stub, where the OleDb
        /// provider reports a failed open with OleDbException.
        /// </summary>
        public void Open()
        {
            this.DataFile = "";
            foreach (string part in this.ConnectionString.Split(';'))
            {
                int pos = part.IndexOf('=');
                if (pos > 0 && part.Substring(0, pos).Trim().ToLower() == "data source")
                    this.DataFile = Path.GetFullPath(part.Substring(pos + 1).Trim());
            }
            //与Jet相同: 文件不存在时不创建
            if (!File.Exists(this.DataFile))
                throw new FileNotFoundException("database file not found", this.DataFile);
            this.Inner = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = this.DataFile,
                Mode = SqliteOpenMode.ReadWrite
            }.ToString());
            this.Inner.Open();
            this.Inner.CreateFunction("Len", (string s) => s == null ? (int?)null : s.Length);
        }

        public void Close()
        {
            if (this.Inner != null)
                this.Inner.Close();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(this);
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(this.Inner.BeginTransaction());
        }

        //三部分名称 db.dbo.table: 附加同目录下的 db.mdb
        internal void Attach(string name)
        {
            if (this.attached.Contains(name.ToLower()))
                return;
            SqliteCommand attach = this.Inner.CreateCommand();
            attach.CommandText = "ATTACH DATABASE $file AS [" + name + "]";
            attach.Parameters.AddWithValue("$file", Path.Combine(Path.GetDirectoryName(this.DataFile), name + ".mdb"));
            attach.ExecuteNonQuery();
            this.attached.Add(name.ToLower());
        }
    }
}
