// Stand-in for the OleDb/Jet provider: OleDbParameterCollection holds the values of the
// positional ? markers of a command, in order.
using System.Collections.Generic;

namespace System.Data.OleDb
{
    public class OleDbParameterCollection
    {
        internal List<object> Values = new List<object>();

        public void AddWithValue(string parameterName, object value)
        {
            this.Values.Add(value);
        }

        public void Clear()
        {
            this.Values.Clear();
        }
    }
}
