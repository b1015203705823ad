using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using SpindleSSMSAddInCore;
using SsmsStub;
using Xunit;

namespace Spindle.Tests
{
    [Collection("AddinSettings")]
    public class AddInTests : IClassFixture<SqlServerFixture>, IDisposable
    {
        const string ScriptObject = SsmsHost.ProgID + ".SPINDLESINGLESCRIPTER";
        readonly SqlServerFixture _sql;
        readonly SsmsHost _host;

        public AddInTests(SqlServerFixture sql)
        {
            _sql = sql;
            _host = new SsmsHost("Data Source=127.0.0.1," + sql.Server.Port + ";User ID=sa;Password=pw;Connect Timeout=10", new[] { "Shop", "Restored" });
            _host.Show();
        }

        public void Dispose()
        {
            _host.Close();
        }

        /// <summary>
        /// Runs action on the first modal form of type T that opens while show runs, then closes it.
        /// </summary>
        static void OnModal<T>(Action show, Action<T> action) where T : Form
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => !(f is SsmsHost));
                if (form != null)
                {
                    timer.Stop();
                    action(form);
                }
            };
            timer.Start();
            show();
            timer.Dispose();
        }

        ToolStripMenuItem SpindleMenu(string database)
        {
            _host.Tree.SelectedNode = _host.DatabaseNode(database);
            return (ToolStripMenuItem)_host.NodeMenu(_host.DatabaseNode(database)).Items.Cast<ToolStripItem>().Single();
        }

        [Fact]
        public void SelectingADatabaseAddsTheSpindleMenuOnce()
        {
            SpindleMenu("Shop");
            _host.Tree.SelectedNode = _host.Tree.Nodes[0];
            ToolStripMenuItem menu = SpindleMenu("Shop");

            Assert.Equal("SPINDLE Scripting Tools", menu.Text);
            Assert.Equal(AddInCoreTests.MenuTexts(), menu.DropDownItems.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "-" : i.Text));
        }

        [Fact]
        public void RestoreDatabaseFromTheMenuDeploysIntoTheServer()
        {
            string plan = DeployEngineTests.ZipPlan(DeployEngineTests.NewFolder(), DeployEngineTests.Scripts);
            ToolStripItem restore = SpindleMenu("Restored").DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Restore Database");

            string[] messages = null;
            OnModal<DeployForm>(restore.PerformClick, form =>
            {
                form.planBox.Text = plan;
                form.Deploy().ContinueWith(t => form.BeginInvoke(new Action(() =>
                {
                    messages = form.messages.Items.Cast<string>().ToArray();
                    form.Close();
                })));
            });

            Assert.Contains("Executed: 3, errors: 0, warnings: 0", messages);
            Assert.StartsWith("CREATE TABLE dbo.T1 (a int)", _sql.Journal("Restored"));
        }

        [Fact]
        public void ExecRunsScriptObjectOnTheWordAtTheCaret()
        {
            TextBox editor = _host.ActiveEditor;
            editor.Text = "SELECT * FROM dbo.Orders WHERE 1 = 1";
            var target = (IDTCommandTarget)_host.AddIn;
            object varIn = null, varOut = null;
            bool handled = false;

            // The caret inside the word, then at its start.
            foreach (int offset in new[] { 2, 0 })
            {
                editor.Select(editor.Text.IndexOf("Orders") + offset, 0);
                string shown = null;
                OnModal<Form>(() => target.Exec(ScriptObject, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled), box =>
                {
                    shown = box.GetType().Name;
                    box.Close();
                });

                Assert.True(handled);
                Assert.Equal("Orders", editor.SelectedText);
                // Scripting the object needs the hidden script archive; its error is shown in a message box.
                Assert.Contains("MessageBox", shown);
            }

            target.Exec(SsmsHost.ProgID + ".Other", vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            Assert.False(handled);
        }

        [Fact]
        public void QueryStatusEnablesOnlyTheAddInsCommands()
        {
            var target = (IDTCommandTarget)_host.AddIn;
            object text = null;
            vsCommandStatus status = 0;
            target.QueryStatus(ScriptObject, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled, status);

            status = 0;
            target.QueryStatus("Edit.Copy", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            Assert.Equal((vsCommandStatus)0, status);
        }
    }
}
