/*
 * Base class for the database tests: each instance gets its own temporary folder holding a
 * Caxasum.mdb built from the shipped Caxasum.sql and a CInputData connected to it, plus helpers to
 * run SQL, query into a DataTable, count rows and write GB2312 input files. xUnit makes a new
 * instance for each test and calls Dispose after it, which disconnects, clears the SQLite
 * connection pool and deletes the folder.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using TellaDor;
using Xunit;

namespace TellaDor.Tests
{
    // A temporary database made from src/Caxasum.sql, and a CInputData connected to it as the host does.
    public abstract class DbTest : IDisposable
    {
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "telladortest-" + Guid.NewGuid().ToString("N"));
        protected readonly CInputData Data = new CInputData();

        protected DbTest()
        {
            Directory.CreateDirectory(this.Dir);
            // Connects with the Jet-style connection string that MakeDb returns.
            Assert.Equal(1, this.Data.ConnectToDb(this.MakeDb("Caxasum")));
        }

        protected string MakeDb(string name)
        {
            string path = Path.Combine(this.Dir, name + ".mdb");
            // The empty file must exist first, since opening does not create one.
            File.WriteAllBytes(path, new byte[0]);
            OleDbConnection cn = new OleDbConnection();
            cn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0; Data source= " + path;
            cn.Open();
            // Any name gets the same schema, so MakeDb also makes side databases such as
            // cappman.mdb next to Caxasum.mdb.
            this.Exec(cn, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Caxasum.sql")));
            cn.Close();
            return cn.ConnectionString;
        }

        protected void Exec(OleDbConnection cn, string sql)
        {
            OleDbCommand cmd = cn.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        protected void Exec(string sql)
        {
            this.Exec(this.Data.Cn, sql);
        }

        protected DataTable Query(string sql)
        {
            OleDbDataAdapter da = new OleDbDataAdapter();
            da.SelectCommand = this.Data.Cn.CreateCommand();
            da.SelectCommand.CommandText = sql;
            DataSet ds = new DataSet();
            da.Fill(ds, "t");
            return ds.Tables["t"];
        }

        protected int Count(string table, string where = "1=1")
        {
            // where is pasted into the SQL text, so apostrophes in its literals must be doubled.
            return this.Query("select * from [" + table + "] where " + where).Rows.Count;
        }

        // an input file in GB2312, as the host's exports are
        protected string Write(string name, string text)
        {
            string path = Path.Combine(this.Dir, name);
            File.WriteAllText(path, text, CodePagesEncodingProvider.Instance.GetEncoding("gb2312"));
            return path;
        }

        public void Dispose()
        {
            this.Data.DisConnect();
            // Pooled SQLite connections would keep the files open, which can stop the folder from
            // being deleted.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(this.Dir, true);
        }
    }
}
