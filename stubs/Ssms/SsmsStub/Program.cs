// Stand-in for SSMS (not SSMS): starts the host window with the add-in loaded.
// Usage: SsmsStub.exe "<server connection string>" <database> [<database> ...]
using System;
using System.Linq;
using System.Windows.Forms;

namespace SsmsStub
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string connectionString = args.Length > 0 ? args[0] : "Data Source=127.0.0.1,14330;User ID=sa;Password=pw";
            string[] databases = args.Length > 1 ? args.Skip(1).ToArray() : new[] { "Shop" };
            Application.EnableVisualStyles();
            Application.Run(new SsmsHost(connectionString, databases));
        }
    }
}
