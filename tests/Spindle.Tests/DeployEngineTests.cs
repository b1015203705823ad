using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeployEngine;
using DeployEngine.ScriptGetter;
using Ionic.Zip;
using Xunit;

namespace Spindle.Tests
{
    public class DeployEngineTests : IClassFixture<SqlServerFixture>
    {
        readonly SqlServerFixture _sql;

        public DeployEngineTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        internal static readonly Dictionary<string, string> Scripts = new Dictionary<string, string>
        {
            { "Procedures/dbo.P1.sql", "CREATE PROCEDURE dbo.P1 AS SELECT a FROM dbo.V1\r\nGO\r\n" },
            { "Tables/dbo.T1.sql", "CREATE TABLE dbo.T1 (a int)\r\nGO\r\nCREATE INDEX IX_T1 ON dbo.T1 (a)\r\ngo\r\n" },
            { "Views/dbo.V1.sql", "CREATE VIEW dbo.V1 AS SELECT a FROM dbo.T1\r\n" },
        };

        const string Graph = "<Scripts><Script level=\"0\">\\Tables\\dbo.T1.sql</Script><Script level=\"1\">\\Views\\dbo.V1.sql</Script><Script level=\"2\">\\Procedures\\dbo.P1.sql</Script></Scripts>";

        internal static string Plan(string saverType, string property, string value)
        {
            return "<ScriptingPlan><Common>" +
                "<Connection server='127.0.0.1' database='Plan' integratedsecurity='false' login='sa' password='pw'/>" +
                "<SaverType>" + saverType + "</SaverType><Properties><Property name='" + property + "' value='" + value + "'/></Properties></Common>" +
                "<ScriptingItems>" +
                "<ScriptItem typename='SQL_STORED_PROCEDURE' pattern='${RootPath}\\Procedures\\${Schema}.${Procedure}.sql' usetransaction='0' deployinparallel='0'><ScriptingOptions/></ScriptItem>" +
                "<ScriptItem typename='VIEW' pattern='${RootPath}\\Views\\*.sql' deployinparallel='1'><ScriptingOptions/></ScriptItem>" +
                "<ScriptItem typename='USER_TABLE' pattern='${RootPath}\\Tables\\*.sql' usetransaction='1' deployinparallel='0'><ScriptingOptions/></ScriptItem>" +
                "</ScriptingItems></ScriptingPlan>";
        }

        internal static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "spindle-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static string WriteZip(string path, Dictionary<string, string> scripts)
        {
            using (var zip = new ZipFile())
            {
                foreach (var script in scripts)
                {
                    zip.AddEntry(script.Key, System.Text.Encoding.UTF8.GetBytes(script.Value));
                }
                zip.AddEntry("dependency_graph.xml", System.Text.Encoding.UTF8.GetBytes(Graph));
                zip.Save(path);
            }
            return path;
        }

        /// <summary>
        /// A zip of the scripts in dir and a plan that deploys it; returns the plan's path.
        /// </summary>
        internal static string ZipPlan(string dir, Dictionary<string, string> scripts)
        {
            string plan = Path.Combine(dir, "plan.xml");
            File.WriteAllText(plan, Plan("Zip", "ZipFile", WriteZip(Path.Combine(dir, "scripts.zip"), scripts)));
            return plan;
        }

        static string WriteFolder(string root, Dictionary<string, string> scripts)
        {
            foreach (var script in scripts)
            {
                string file = Path.Combine(root, script.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, script.Value);
            }
            return root;
        }

        static string[] Batches(string journal)
        {
            return journal.Split(new[] { Environment.NewLine + "GO" + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        static readonly string[] Expected = { "CREATE TABLE dbo.T1 (a int)", "CREATE INDEX IX_T1 ON dbo.T1 (a)", "CREATE VIEW dbo.V1 AS SELECT a FROM dbo.T1", "CREATE PROCEDURE dbo.P1 AS SELECT a FROM dbo.V1" };

        void AssertDeployed(SpindleDeployer2 deployer, string database, List<string> completed)
        {
            Assert.Equal(Expected, Batches(_sql.Journal(database)));
            Assert.Equal(3, deployer.ExecCnt);
            Assert.Equal(0, deployer.Numerrors);
            Assert.Equal(3, completed.Count);
            string log = File.ReadAllText(deployer.LogFileName);
            Assert.Contains("Number of objects deployed: 3", log);
            Assert.Contains("Number of errors: 0", log);
        }

        [Fact]
        public void DeploysZipInDependencyOrder()
        {
            string dir = NewFolder();
            string plan = ZipPlan(dir, Scripts);

            var completed = new List<string>();
            var deployer = new SpindleDeployer2(dir, "zip", s => { lock (completed) completed.Add(s); });
            deployer.DeployAll(plan, _sql.ConnectionString("ZipDb"));

            AssertDeployed(deployer, "ZipDb", completed);

            // The same deployer runs again, with its counters and its log.
            completed.Clear();
            deployer.DeployAll(plan, _sql.ConnectionString("ZipDbAgain"));
            AssertDeployed(deployer, "ZipDbAgain", completed);
        }

        [Fact]
        public void DeploysFolderInDependencyOrder()
        {
            string dir = NewFolder();
            string root = WriteFolder(Path.Combine(dir, "scripts"), Scripts);
            // Mono's Directory.GetFiles joins a folder and a name with '/', so the keys of found files
            // read "\Tables\/dbo.T1.sql" here.
            File.WriteAllText(Path.Combine(root, "dependency_graph.xml"), Graph.Replace("\\dbo.", "\\/dbo."));
            string plan = Path.Combine(dir, "plan.xml");
            // The plan's paths are Windows paths; MONO_IOMAP=all maps them here.
            File.WriteAllText(plan, Plan("Files", "RootPath", root.Replace('/', '\\')));

            var completed = new List<string>();
            var deployer = new SpindleDeployer2(dir, "files", s => { lock (completed) completed.Add(s); });
            deployer.DeployAll(plan, _sql.ConnectionString("FolderDb"));

            AssertDeployed(deployer, "FolderDb", completed);
        }
    
        [Fact]
        public void BrokenScriptIsCountedRetriedAndRolledBack()
        {
            string dir = NewFolder();
            var scripts = new Dictionary<string, string>(Scripts);
            scripts["Tables/dbo.T2.sql"] = "CREATE TABLE dbo.T2 (a int)\r\nGO\r\nCREATE TABLE ( a int\r\nGO\r\n";
            string plan = ZipPlan(dir, scripts);

            var failed = new List<string>();
            var deployer = new SpindleDeployer2(dir, "broken", null, s => failed.Add(s));
            deployer.DeployAll(plan, _sql.ConnectionString("BrokenDb"));

            Assert.Equal(Expected, Batches(_sql.Journal("BrokenDb")));
            Assert.Equal(4, deployer.ExecCnt);
            Assert.Equal(1, deployer.Numerrors);
            Assert.Equal(new[] { "USER_TABLE" }, failed);
            string log = File.ReadAllText(deployer.LogFileName);
            Assert.Contains("\\Tables\\dbo.T2.sql:Incorrect syntax near", log);
            Assert.Contains("deploy second chance files", log);
            Assert.Contains("Number of errors: 1", log);
        }

        [Fact]
        public void SplitCommandNewSplitsAtGoLinesOutsideBlockComments()
        {
            Assert.Equal(new[] { "SELECT 1", "SELECT 'GO'\r\nGOTO x", "SELECT 3" },
                SqlScriptHelper.SplitCommandNew("SELECT 1\r\n  go  \r\nSELECT 'GO'\r\nGOTO x\r\nGO\r\n\r\nGO\r\nSELECT 3"));
            Assert.Equal(new[] { "/* a\r\nGO" + Environment.NewLine + "b */ SELECT 1", "SELECT 2" },
                SqlScriptHelper.SplitCommandNew("/* a\r\nGO\r\nb */ SELECT 1\r\nGO\r\nSELECT 2\r\nGO\r\n"));
        }

        [Fact]
        public void GettersFindFilesByMask()
        {
            string dir = NewFolder();
            var scripts = new Dictionary<string, string>(Scripts);
            scripts["Tables/Archive/dbo.T9.sql"] = "SELECT 9";
            var zip = new FileZipScriptGetter(WriteZip(Path.Combine(dir, "s.zip"), scripts));
            bool needsort, isRelative;
            Assert.Equal(new[] { "\\Tables\\dbo.T1.sql" }, zip.GetFilesByMask("\\Tables\\*.sql", out needsort, out isRelative));
            Assert.Empty(zip.GetFilesByMask("\\tables\\*.sql", out needsort, out isRelative));
            Assert.Equal(3, zip.GetFilesByMask("\\*\\*.sql", out needsort, out isRelative).Count);
            Assert.Equal(Scripts["Views/dbo.V1.sql"], zip.GetScript("\\Views\\dbo.V1.sql"));

            string root = WriteFolder(Path.Combine(dir, "scripts"), scripts).Replace('/', '\\');
            var files = new FileScriptGetter(root);
            Assert.Single(files.GetFilesByMask(root + "\\Tables\\*.sql", out needsort, out isRelative));
            var all = files.GetFilesByMask(root + "\\*\\*.sql", out needsort, out isRelative);
            Assert.Equal(3, all.Count);
            Assert.Equal(Scripts["Tables/dbo.T1.sql"], files.GetScript(all.Single(f => f.EndsWith("dbo.T1.sql"))));
        }

        [Fact]
        public void ZipGetterReadsEntriesConcurrently()
        {
            // The deployer's serial and level readers call GetScript on one getter at the same time.
            var scripts = Enumerable.Range(0, 20).ToDictionary(i => "Tables/dbo.T" + i + ".sql", i => "CREATE TABLE dbo.T" + i + " (a int)");
            var zip = new FileZipScriptGetter(WriteZip(Path.Combine(NewFolder(), "s.zip"), scripts));
            System.Threading.Tasks.Parallel.For(0, 400, new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = 4 }, i =>
                Assert.Equal(scripts["Tables/dbo.T" + i % 20 + ".sql"], zip.GetScript("\\Tables\\dbo.T" + i % 20 + ".sql")));
        }
    }
}
