/*
 * Builds one top-level menu item whose drop-down holds Script Database and Restore Database
 * entries wired to the caller's click handlers. A Register Spindle entry is added only while
 * AddinSettings reports the add-in as unregistered. The menu is returned in a one-element array so
 * the caller can add it to a tool strip directly.
 */
using System;
using System.Windows.Forms;

namespace SpindleSSMSAddInCore
{
    public class ToolStripMenuItemsFactory
    {
        public static ToolStripItem[] GetMenuItems(Action<object, EventArgs> scriptDBTo, 
                                                    Action<object, EventArgs> deployDBFrom,
                                                    Action<object, EventArgs> registerSpindleAction)
        {
            var spindleMenu = new ToolStripMenuItem("SPINDLE Scripting Tools");

            var item = new ToolStripMenuItem("Script Database");
            // Every created menu item gets Tag set to false; nothing here reads it.
            item.Tag = false;
            item.Click += new EventHandler(scriptDBTo);
            // Explicit indexes follow append order: 0 script, 1 separator, 2 restore, then 3 and 4
            // only when unregistered.
            spindleMenu.DropDownItems.Insert(0, item);

            spindleMenu.DropDownItems.Insert(1, new ToolStripSeparator());
            item = new ToolStripMenuItem("Restore Database");
            item.Tag = false;
            item.Click += new EventHandler(deployDBFrom);
            spindleMenu.DropDownItems.Insert(2, item);

            // Registration is checked only while building, so a returned menu keeps or lacks the
            // register entry regardless of later changes.
            if (!AddinSettings.Instance.IsRegistered)
            {
                spindleMenu.DropDownItems.Insert(3, new ToolStripSeparator());
                var registerSpindle = new ToolStripMenuItem("Register Spindle");
                registerSpindle.Tag = false;
                registerSpindle.Click += new EventHandler(registerSpindleAction);
                spindleMenu.DropDownItems.Insert(4, registerSpindle);
            }

            return new ToolStripItem[] { spindleMenu };
        }
    }
}
