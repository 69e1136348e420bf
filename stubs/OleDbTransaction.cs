// Stand-in for the OleDb/Jet provider: OleDbTransaction is a SQLite transaction.
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbTransaction
    {
        internal SqliteTransaction Inner;

        internal OleDbTransaction(SqliteTransaction inner)
        {
            this.Inner = inner;
        }

        public void Commit()
        {
            this.Inner.Commit();
        }

        public void Rollback()
        {
            this.Inner.Rollback();
        }
    }
}
