using System;
using System.IO;
using SqlServerStub;

namespace Spindle.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free local port with its own data folder.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        public TdsServer Server { get; private set; }

        public SqlServerFixture()
        {
            Server = new TdsServer(Path.Combine(Path.GetTempPath(), "spindle-sql-" + Guid.NewGuid().ToString("N")));
            Server.Start();
        }

        public string ConnectionString(string database)
        {
            return "Data Source=127.0.0.1," + Server.Port + ";Initial Catalog=" + database + ";User ID=sa;Password=pw;Connect Timeout=10";
        }

        public string Journal(string database)
        {
            string path = Server.JournalPath(database);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
