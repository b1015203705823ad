/*
 * Adds a Spindle entry to the Object Explorer context menu of database nodes. Connect sets Parent
 * to the selected node. GetMenuItems hands three click handlers to the core factory, and each
 * handler reads the database name and connection from Parent and opens a modal form.
 */
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using SpindleSSMSAddInCore;

namespace SpindleSSMSAddIn12
{
    class SpindleMenuItem : ToolsMenuItemBase, IWinformsMenuHandler
    {
        public SpindleMenuItem() { }

        /// <summary>
        /// This is empty because the entry acts only through the submenu items from GetMenuItems.
        /// </summary>
        protected override void Invoke()
        {
        }

        /// <summary>
        /// The clone is a new item without the original's Parent. Connect assigns Parent only on
        /// the item kept in the menu list.
        /// </summary>
        public override object Clone()
        {
            return new SpindleMenuItem();
        }

        public ToolStripItem[] GetMenuItems()
        {
            return ToolStripMenuItemsFactory.GetMenuItems(ScriptDatabaseTo, DeployDatabaseFrom, RegisterSpindle);
        }

        private void ScriptDatabaseTo(object sender, EventArgs e)
        {
            // Parent is the database node selected last, set by Connect on every selection of a
            // Server/Database node.
            string database = Parent.Name;
            string connectionString = Parent.Connection.ConnectionString;
            
            var scriptForm = new ScriptForm(database, connectionString);
            scriptForm.ShowDialog();
            scriptForm.Dispose();
            scriptForm = null;
        }

        private void DeployDatabaseFrom(object sender, EventArgs e)
        {
            string database = Parent.Name;
            string connectionString = Parent.Connection.ConnectionString;

            var deployForm = new DeployForm(database, connectionString);
            deployForm.ShowDialog();
            deployForm.Dispose();
            deployForm = null;
        }

        private void RegisterSpindle(object sender, EventArgs e)
        {
            // The form opens only while the settings report the add-in as not yet registered.
            // Otherwise the click does nothing.
            if (!AddinSettings.Instance.IsRegistered)
            {
                RegisterForm frm = new RegisterForm();
                frm.ShowDialog();
                frm.Dispose();
                frm = null;
            }
        }
    }
}
