// Stand-in for the OleDb/Jet provider: OleDbDataAdapter fills a DataSet table from a SQLite query.
namespace System.Data.OleDb
{
    public class OleDbDataAdapter
    {
        public OleDbCommand SelectCommand;

        //填充指定表; 表已存在时追加行
        public int Fill(DataSet dataSet, string srcTable)
        {
            DataTable table = dataSet.Tables[srcTable];
            if (table == null)
                table = dataSet.Tables.Add(srcTable);
            int count = 0;
            using (Microsoft.Data.Sqlite.SqliteDataReader reader = this.SelectCommand.Prepare().ExecuteReader())
            {
                // Columns are typed object here, where the OleDb adapter types each column from
                // the reader's schema.
                for (int i = 0; i < reader.FieldCount; i++)
                    if (!table.Columns.Contains(reader.GetName(i)))
                        table.Columns.Add(reader.GetName(i), typeof(object));
                while (reader.Read())
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[reader.GetName(i)] = reader.GetValue(i);
                    table.Rows.Add(row);
                    count++;
                }
            }
            return count;
        }
    }
}
