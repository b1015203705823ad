using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using LicenseServerStub;
using ScriptEngine.ExecutionGraph;
using ScriptEngine.ExecutionGraph.ScriptSaver;
using SpindleSSMSAddInCore;
using Xunit;

namespace Spindle.Tests
{
    [Collection("AddinSettings")]
    public class AddInCoreTests : IClassFixture<SqlServerFixture>
    {
        readonly SqlServerFixture _sql;
        readonly string _folder = DeployEngineTests.NewFolder();

        public AddInCoreTests(SqlServerFixture sql)
        {
            _sql = sql;
            AddinSettings.Init(_folder);
        }

        string ServerOnly()
        {
            // The Object Explorer node's connection names the server only.
            return "Data Source=127.0.0.1," + _sql.Server.Port + ";User ID=sa;Password=pw;Connect Timeout=10";
        }

        internal static string[] MenuTexts()
        {
            var menu = (ToolStripMenuItem)ToolStripMenuItemsFactory.GetMenuItems((s, e) => { }, (s, e) => { }, (s, e) => { }).Single();
            return menu.DropDownItems.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "-" : i.Text).ToArray();
        }

        [Fact]
        public void MenuOffersRegisterWhileUnregistered()
        {
            Assert.Equal(new[] { "Script Database", "-", "Restore Database", "-", "Register Spindle" }, MenuTexts());
        }

        [Fact]
        public void RestoreDatabaseDeploysAPlanAndReportsTheCounters()
        {
            string plan = DeployEngineTests.ZipPlan(_folder, DeployEngineTests.Scripts);

            var form = new DeployForm("RestoreDb", ServerOnly());
            form.planBox.Text = plan;
            form.Deploy().Wait();

            var messages = form.messages.Items.Cast<string>().ToList();
            Assert.Equal(3, messages.Count(m => m.StartsWith("Done: ")));
            Assert.Contains("Executed: 3, errors: 0, warnings: 0", messages);
            Assert.StartsWith("Log file: " + _folder, messages.Last());
            Assert.StartsWith("CREATE TABLE dbo.T1 (a int)", _sql.Journal("RestoreDb"));
        }

        [Fact]
        public void RegistrationIsRefusedByTheLicenceServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var licence = new LicenseServer(port);
            licence.Start();
            AddinSettings.Instance.LicenseServer = licence.Url + "register";

            var form = new RegisterForm();
            form.nameBox.Text = "Ann";
            form.emailBox.Text = "ann@example.com";
            form.keyBox.Text = "AAAA-BBBB-CCCC";
            Assert.False(form.Register());
            licence.Stop();

            Assert.Contains("Registration refused", form.status.Text);
            AddinSettings.Init(_folder);
            Assert.False(AddinSettings.Instance.IsRegistered);
        }

        [Fact]
        public void ScriptDatabaseSavesThePlanAndReportsTheArchiveError()
        {
            string zip = Path.Combine(_folder, "out", "shop.zip");
            var form = new ScriptForm("Shop", ServerOnly());
            form.saverBox.SelectedItem = SaverType.Zip;
            form.outputBox.Text = zip;
            form.StartScripting().Wait();

            ScriptingPlan plan = ScriptingPlan.ParseXML(new StreamReader(form.PlanPath));
            Assert.Equal(SaverType.Zip, plan.SaverType);
            Assert.Equal(zip, plan.GetProperty("ZipFile").Item2);
            Assert.Equal("Shop", plan.DataBase);
            Assert.Contains("USER_TABLE", plan.Items.Select(i => i.TypeName));
            Assert.Contains(form.messages.Items.Cast<string>(), m => m.StartsWith("Error: ") && m.Contains("ScriptEngineUtils.dll"));
        }

        [Fact]
        public void HintBoxesFadeAndLeaveTheirEditor()
        {
            using (var editor = new Form())
            {
                editor.Show();
                var shower = new InfoShower();
                shower.Show(editor, "Sorry, but we can't find anything");
                shower.Show(editor, "Sorry, but we can't find anything");
                Assert.Equal(2, editor.Controls.Count);
                DateTime until = DateTime.Now.AddSeconds(10);
                while (editor.Controls.Count > 0 && DateTime.Now < until)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
                Assert.Empty(editor.Controls);
            }
        }

        [Fact]
        public void PickerReturnsTheLineAsAdded()
        {
            var picker = new ScriptList();
            picker.AddText("dbo.Orders [user_table]");
            picker.AddText("dbo.Orders [view]");
            picker.Shown += (sender, e) =>
            {
                picker.list.SelectedIndex = 1;
                picker.DialogResult = DialogResult.OK;
            };
            picker.ShowDialog();
            Assert.Equal("dbo.Orders [view]", picker.SelectedName);
        }
    }
}
