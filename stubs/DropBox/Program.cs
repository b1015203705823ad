// Stand-in for the Dropbox service: starts the server of DropBoxServer.cs.
// Usage: DropBoxStub.exe [port] [folder] [access token]
using System;
using System.Threading;

namespace DropBoxStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            var server = new DropBoxServer(args.Length > 1 ? args[1] : "dropbox", args.Length > 2 ? args[2] : "stand-in-token", args.Length > 0 ? int.Parse(args[0]) : 18080);
            server.Start();
            Console.WriteLine("Dropbox stand-in at {0}, files in {1}", server.Url, server.Folder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
