using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeployEngine;
using DropBoxStub;
using Ionic.Zip;
using ScriptEngine.ExecutionGraph;
using ScriptEngine.ExecutionGraph.ScriptSaver;
using Xunit;

namespace Spindle.Tests
{
    public class DropBoxTests : IClassFixture<SqlServerFixture>, IDisposable
    {
        readonly SqlServerFixture _sql;
        readonly DropBoxServer _dropBox;

        public DropBoxTests(SqlServerFixture sql)
        {
            _sql = sql;
            _dropBox = new DropBoxServer(DeployEngineTests.NewFolder(), "test-token");
            _dropBox.Start();
            DropBoxClient.DropBoxClient.Instance.ContentUrl = _dropBox.Url;
            DropBoxClient.DropBoxClient.Instance.AccessToken = "test-token";
        }

        public void Dispose()
        {
            _dropBox.Stop();
        }

        [Fact]
        public void DeploysFromDropBoxZip()
        {
            DeployEngineTests.WriteZip(Path.Combine(_dropBox.Folder, "scripts.zip"), DeployEngineTests.Scripts);
            string dir = DeployEngineTests.NewFolder();
            string plan = Path.Combine(dir, "plan.xml");
            File.WriteAllText(plan, DeployEngineTests.Plan("DropBox", "ZipFile", "scripts.zip"));

            var deployer = new SpindleDeployer2(dir, "dropbox");
            deployer.DeployAll(plan, _sql.ConnectionString("DropBoxDb"));

            Assert.Equal(3, deployer.ExecCnt);
            Assert.Equal(0, deployer.Numerrors);
            Assert.StartsWith("CREATE TABLE dbo.T1 (a int)", _sql.Journal("DropBoxDb"));
        }

        [Fact]
        public void ZipDropBoxScriptSaverUploadsTheZip()
        {
            string root = DeployEngineTests.NewFolder();
            var saver = new ZipDropBoxScriptSaver(Path.Combine(root, "shop.zip"), true);
            saver.Prepare();
            saver.SaveScript(new SaveData { FileName = Path.Combine(root, "Tables", "dbo.T1.sql"), Scripts = new List<string> { "CREATE TABLE T1 (a int)" } });
            saver.SaveScript(new SaveData { FileName = Path.Combine(root, "Views", "dbo.V1.sql"), Scripts = new List<string> { "CREATE VIEW V1 AS SELECT 1 a" } });
            saver.CompleteAll();

            using (ZipFile zip = ZipFile.Read(Path.Combine(_dropBox.Folder, "shop.zip")))
            {
                Assert.Equal(new[] { "Tables/dbo.T1.sql", "Views/dbo.V1.sql" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
            }
        }

        [Fact]
        public void MissingDropBoxFileFailsWithTheServiceMessage()
        {
            string dir = DeployEngineTests.NewFolder();
            string plan = Path.Combine(dir, "plan.xml");
            File.WriteAllText(plan, DeployEngineTests.Plan("DropBox", "ZipFile", "absent.zip"));

            var ex = Assert.Throws<Exception>(() => new SpindleDeployer2(dir, "absent").DeployAll(plan, _sql.ConnectionString("AbsentDb")));
            Assert.Contains("path/not_found", ex.Message);
        }
    }
}
