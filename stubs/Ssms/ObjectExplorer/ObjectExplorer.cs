// Stand-in for SSMS (not SSMS): the Object Explorer types the add-in calls.
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    public interface IObjectExplorerService
    {
        void GetSelectedNodes(out int count, out INodeInformation[] nodes);
    }

    /// <summary>
    /// The Object Explorer of the host: its tree is the non-public Tree property the add-in reads.
    /// </summary>
    public class ObjectExplorerService : IObjectExplorerService
    {
        public ObjectExplorerService(TreeView tree)
        {
            Tree = tree;
        }

        private TreeView Tree { get; set; }

        public void GetSelectedNodes(out int count, out INodeInformation[] nodes)
        {
            var node = Tree.SelectedNode == null ? null : Tree.SelectedNode.Tag as INodeInformation;
            nodes = node == null ? new INodeInformation[0] : new[] { node };
            count = nodes.Length;
        }
    }

    public interface INodeInformation : IServiceProvider
    {
        string UrnPath { get; }
        string Name { get; }
        IDbConnection Connection { get; }
    }

    public interface IMenuHandler
    {
    }

    /// <summary>
    /// A node's context menu: the items in menuItemsInOrder.
    /// </summary>
    public class DefaultMenuHandler : IMenuHandler
    {
        private ArrayList menuItemsInOrder = new ArrayList();

        internal ArrayList Items
        {
            get { return menuItemsInOrder; }
        }
    }

    public abstract class ToolsMenuItemBase
    {
        public INodeInformation Parent { get; set; }

        protected abstract void Invoke();

        public abstract object Clone();
    }

    public interface IWinformsMenuHandler
    {
        ToolStripItem[] GetMenuItems();
    }

    public class HierarchyObject
    {
    }
}
