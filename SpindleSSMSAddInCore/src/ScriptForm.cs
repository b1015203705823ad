using System;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using ScriptEngine.ExecutionGraph;
using ScriptEngine.ExecutionGraph.ScriptSaver;

namespace SpindleSSMSAddInCore
{
    /// <summary>
    /// "Script Database": scripts every type of the server's type group into a folder, a zip file
    /// or a zip in Dropbox, and saves the scripting plan beside the output for Restore Database.
    /// </summary>
    public class ScriptForm : Form
    {
        private readonly string _connectionString;
        private ExecutionGraph _graph;

        internal readonly ComboBox saverBox = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly TextBox outputBox = new TextBox { Dock = DockStyle.Top };
        internal readonly ListBox messages = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
        private readonly Button _start = new Button { Text = "Script", Dock = DockStyle.Bottom };

        public ScriptForm(string database, string connectionString)
        {
            Text = "Script Database " + database;
            Width = 640;
            _connectionString = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = database }.ConnectionString;
            saverBox.Items.AddRange(new object[] { SaverType.Files, SaverType.Zip, SaverType.DropBox });
            saverBox.SelectedIndex = 0;
            var browse = new Button { Text = "Browse...", Dock = DockStyle.Top };
            browse.Click += (sender, e) => Browse();
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
            cancel.Click += (sender, e) => { if (_graph != null) _graph.CancelExecute(); else Close(); };
            _start.Click += (sender, e) => StartScripting();
            Controls.Add(messages);
            Controls.Add(browse);
            Controls.Add(outputBox);
            Controls.Add(new Label { Text = "Output folder (Files) or zip file (Zip, DropBox):", Dock = DockStyle.Top });
            Controls.Add(saverBox);
            Controls.Add(_start);
            Controls.Add(cancel);
        }

        public string PlanPath
        {
            get
            {
                return (SaverType)saverBox.SelectedItem == SaverType.Files
                    ? Path.Combine(outputBox.Text, "scripting_plan.xml")
                    : Path.ChangeExtension(outputBox.Text, ".plan.xml");
            }
        }

        private void Browse()
        {
            if ((SaverType)saverBox.SelectedItem == SaverType.Files)
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK) outputBox.Text = dialog.SelectedPath;
                }
            }
            else
            {
                using (var dialog = new SaveFileDialog { Filter = "Zip files|*.zip", FileName = "scripts.zip" })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK) outputBox.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Runs off the UI thread; progress, errors and the log file are listed as they come.
        /// </summary>
        internal Task StartScripting()
        {
            var saverType = (SaverType)saverBox.SelectedItem;
            string output = outputBox.Text;
            string planPath = PlanPath;
            _start.Enabled = false;
            return Task.Run(() =>
            {
                try
                {
                    ScriptingPlan plan = new TypeMapper().GetTypeGroupByVersion(SqlVersion.GetSqlVersion(_connectionString)).CreateScriptingPlan();
                    plan.ConnectionString = _connectionString;
                    plan.SaverType = saverType;
                    plan.LogDir = AddinSettings.Instance.Folder;
                    plan.SetProperty("RootPath", saverType == SaverType.Files ? output : Path.GetDirectoryName(output));
                    if (saverType != SaverType.Files)
                    {
                        plan.SetProperty("ZipFile", output);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(planPath));
                    using (var writer = new StreamWriter(planPath))
                    {
                        plan.SaveToFile(writer);
                    }
                    Report("Scripting plan: " + planPath);

                    _graph = ExecutionGraphCreator.Create(plan);
                    _graph.OnItemComplete = item => Report("Done: " + item);
                    _graph.OnError = error => Report("Error: " + error);
                    _graph.OnLoggerCreate = log => Report("Log file: " + log);
                    _graph.ExecuteAsync().Wait();
                    Report("Complete.");
                }
                catch (Exception ex)
                {
                    Report("Error: " + (ex is AggregateException ? ex.InnerException.Message : ex.Message));
                }
                _graph = null;
                FormThread.Run(this, () => _start.Enabled = true);
            });
        }

        private void Report(string text)
        {
            FormThread.Run(this, () => messages.Items.Add(text));
        }
    }
}
