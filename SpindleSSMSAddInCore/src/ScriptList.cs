using System.Windows.Forms;

namespace SpindleSSMSAddInCore
{
    /// <summary>
    /// Modal picker: the user chooses one of the added lines; SelectedName is that line as added,
    /// or empty when the dialog is cancelled.
    /// </summary>
    public class ScriptList : Form
    {
        internal readonly ListBox list = new ListBox { Dock = DockStyle.Fill };

        public string SelectedName { get; private set; }

        public ScriptList()
        {
            Text = "SPINDLE - choose an object";
            StartPosition = FormStartPosition.Manual;
            SelectedName = "";
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(list);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            list.DoubleClick += (sender, e) => { DialogResult = DialogResult.OK; };
            FormClosed += (sender, e) =>
            {
                SelectedName = DialogResult == DialogResult.OK && list.SelectedItem != null ? (string)list.SelectedItem : "";
            };
        }

        public void AddText(string text)
        {
            list.Items.Add(text);
        }
    }
}
