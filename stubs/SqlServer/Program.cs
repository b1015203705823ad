// Stand-in for SQL Server (not a database engine): starts the TDS server of TdsServer.cs.
// Usage: SqlServerStub.exe [port] [data folder] [@@VERSION text]
using System;
using System.Threading;

namespace SqlServerStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
            string dataFolder = args.Length > 1 ? args[1] : "data";
            var server = new TdsServer(dataFolder, port);
            if (args.Length > 2)
            {
                server.Version = args[2];
            }
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, journals in {1}", server.Port, server.DataFolder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
