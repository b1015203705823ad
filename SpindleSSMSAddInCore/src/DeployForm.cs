using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows.Forms;
using DeployEngine;

namespace SpindleSSMSAddInCore
{
    /// <summary>
    /// "Restore Database": deploys the scripts of a scripting plan into the database.
    /// </summary>
    public class DeployForm : Form
    {
        private readonly string _connectionString;
        private SpindleDeployer2 _deployer;

        internal readonly TextBox planBox = new TextBox { Dock = DockStyle.Top };
        internal readonly ListBox messages = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
        private readonly Button _deploy = new Button { Text = "Deploy", Dock = DockStyle.Bottom };

        public DeployForm(string database, string connectionString)
        {
            Text = "Restore Database " + database;
            Width = 640;
            _connectionString = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = database }.ConnectionString;
            var browse = new Button { Text = "Browse...", Dock = DockStyle.Top };
            browse.Click += (sender, e) =>
            {
                using (var dialog = new OpenFileDialog { Filter = "Scripting plans|*.xml" })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK) planBox.Text = dialog.FileName;
                }
            };
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
            cancel.Click += (sender, e) => { if (_deployer != null) _deployer.CancelDeploy(); else Close(); };
            _deploy.Click += (sender, e) => Deploy();
            Controls.Add(messages);
            Controls.Add(browse);
            Controls.Add(planBox);
            Controls.Add(new Label { Text = "Scripting plan:", Dock = DockStyle.Top });
            Controls.Add(_deploy);
            Controls.Add(cancel);
        }

        /// <summary>
        /// Runs off the UI thread with a new deployer; each item is listed as done or failed, then
        /// the counters and the log file.
        /// </summary>
        internal Task Deploy()
        {
            string planPath = planBox.Text;
            _deploy.Enabled = false;
            var deployer = new SpindleDeployer2(AddinSettings.Instance.Folder, "deploy", item => Report("Done: " + item), item => Report("Failed: " + item));
            _deployer = deployer;
            return Task.Run(() =>
            {
                try
                {
                    deployer.DeployAll(planPath, _connectionString);
                    Report(string.Format("Executed: {0}, errors: {1}, warnings: {2}", deployer.ExecCnt, deployer.Numerrors, deployer.NumWarnings));
                }
                catch (Exception ex)
                {
                    Report("Error: " + ex.Message);
                }
                Report("Log file: " + deployer.LogFileName);
                _deployer = null;
                FormThread.Run(this, () => _deploy.Enabled = true);
            });
        }

        private void Report(string text)
        {
            FormThread.Run(this, () => messages.Items.Add(text));
        }
    }
}
