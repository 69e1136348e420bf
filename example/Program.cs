// The host's part: make Caxasum.mdb when missing, connect, run one import, print its result.
// Usage: dotnet run --project example -- exb|cxp|xml FILE
using System;
using System.IO;
using TellaDor;

class Program
{
    /// <summary>
    /// Exits with 2 on bad usage and 1 when the connection fails; after an import it returns 0
    /// whatever happened, so an import error shows only in the printed gErrorCode.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.WriteLine("usage: exb|cxp|xml FILE");
            return 2;
        }
        // The empty file is needed because ConnectToDb opens only an existing file; the schema is
        // then loaded only into a database this run created.
        bool fresh = !File.Exists("Caxasum.mdb");
        if (fresh)
            File.WriteAllBytes("Caxasum.mdb", new byte[0]);

        CInputData data = new CInputData();
        if (data.ConnectToDb(CInputData.gConnectionString) == 0)
        {
            Console.WriteLine("ConnectToDb failed, gErrorCode=" + data.gErrorCode);
            return 1;
        }
        if (fresh)
        {
            //由随库发布的结构创建数据库
            var schema = data.Cn.CreateCommand();
            schema.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Caxasum.sql"));
            schema.ExecuteNonQuery();
        }

        string file = Path.GetFullPath(args[1]);
        object result;
        switch (args[0])
        {
            case "exb":
                // Each import runs only if its Init call returns 1; otherwise the result is an
                // empty string, or 0 for xml.
                result = data.InitForExb() == 1 ? data.InputExbData(file, file, 1) : "";
                break;
            case "cxp":
                result = data.InitForCxp() == 1 ? data.InputCxpData(file, file, 2) : "";
                break;
            case "xml":
                result = data.InitForXMLProduct() == 1 ? data.InputXMLProduct(file) : 0;
                break;
            default:
                Console.WriteLine("usage: exb|cxp|xml FILE");
                return 2;
        }
        Console.WriteLine("result=" + result + " gErrorCode=" + data.gErrorCode);
        data.DisConnect();
        return 0;
    }
}
