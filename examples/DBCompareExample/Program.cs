using System;
using System.Data.SqlClient;
using System.IO;
using DBCompareEngine;
using ScriptEngine.ExecutionGraph;

namespace DBCompareExample
{
    /// <summary>
    /// Compares the databases of two scripting plans and prints the path of the HTML report.
    /// Usage: DBCompareExample.exe source-plan.xml target-plan.xml
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: DBCompareExample <source plan> <target plan>");
                return 2;
            }
            ScriptingPlan source = ScriptingPlan.ParseXML(new StreamReader(args[0]));
            ScriptingPlan target = ScriptingPlan.ParseXML(new StreamReader(args[1]));
            var sourceInfo = new SqlConnectionStringBuilder(source.ConnectionString);
            var targetInfo = new SqlConnectionStringBuilder(target.ConnectionString);
            var generator = new HTMLCompareDocGenerator(sourceInfo.DataSource + ":" + sourceInfo.InitialCatalog, targetInfo.DataSource + ":" + targetInfo.InitialCatalog);

            string report = null;
            DBComparer.Compare(source, target, generator, ref report);
            Console.WriteLine(report);
            return 0;
        }
    }
}
