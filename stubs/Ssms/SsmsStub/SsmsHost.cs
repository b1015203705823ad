// Stand-in for SSMS (not SSMS): the host window. Its Object Explorer shows the server and the
// databases given at start, each database node with the context menu of its menu handler; its
// query windows are text boxes whose context menu shows the commands placed on "SQL Files Editor
// Context". It loads the add-in as SSMS does: creates Connect and calls OnConnection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell.Interop;

namespace SsmsStub
{
    public class SsmsHost : Form, IServiceProvider, IScriptFactory
    {
        public const string ProgID = "SpindleSSMSAddIn12.Connect";

        readonly SqlConnectionStringBuilder _server;
        readonly ObjectExplorerService _objectExplorer;
        readonly Dictionary<string, Command> _commands = new Dictionary<string, Command>();
        readonly Dictionary<string, List<Command>> _commandBars = new Dictionary<string, List<Command>>();
        int _queryCount;

        public TreeView Tree { get; private set; }
        public TabControl Editors { get; private set; }

        /// <summary>
        /// The loaded add-in (IDTExtensibility2, IDTCommandTarget).
        /// </summary>
        public object AddIn { get; private set; }

        public SsmsHost(string connectionString, IEnumerable<string> databases)
        {
            Text = "SQL Server Management Studio stand-in";
            Width = 1000;
            Height = 700;
            _server = new SqlConnectionStringBuilder(connectionString);
            Tree = new TreeView { Dock = DockStyle.Left, Width = 260, HideSelection = false };
            Editors = new TabControl { Dock = DockStyle.Fill };
            Controls.Add(Editors);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(Tree);

            TreeNode serverNode = Tree.Nodes.Add(_server.DataSource);
            serverNode.Tag = new NodeInformation("Server", _server.DataSource, _server.ConnectionString);
            foreach (string database in databases)
            {
                serverNode.Nodes.Add(database).Tag = new NodeInformation("Server/Database", database, _server.ConnectionString);
            }
            serverNode.Expand();
            Tree.NodeMouseClick += (sender, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    Tree.SelectedNode = e.Node;
                    NodeMenu(e.Node).Show(Tree, e.Location);
                }
            };

            _objectExplorer = new ObjectExplorerService(Tree);
            ServiceCache.ExtensibilityModel = CreateDte();
            ServiceCache.ServiceProvider = this;
            ServiceCache.ScriptFactory = this;
            ServiceCache.VsExternalFilesManager = Proxies.Make<IVsExternalFilesManager>(new Dictionary<string, Func<object[], object>>
            {
                { "GetExternalFilesProject", a => { a[0] = Proxies.Make<IVsProject>(new Dictionary<string, Func<object[], object>>
                    {
                        { "GenerateUniqueItemName", b => { b[3] = "SQLQuery" + (_queryCount + 1) + ".sql"; return 0; } }
                    }); return 0; } }
            });
            ServiceCache.VSMonitorSelection = Proxies.Make<IVsMonitorSelection>(new Dictionary<string, Func<object[], object>>
            {
                { "GetCurrentElementValue", a => { a[1] = Proxies.Make<IVsWindowFrame>(new Dictionary<string, Func<object[], object>>
                    {
                        { "GetProperty", b => { b[1] = new DocView(ActiveEditor); return 0; } }
                    }); return 0; } }
            });

            NewQueryWindow(ConnectionInfo(databases.FirstOrDefault()));

            // Loaded as SSMS loads an add-in: by its ProgID's class, then OnConnection.
            AddIn = Activator.CreateInstance(Type.GetType(ProgID + ", SpindleSSMSAddIn12", true));
            Array custom = new object[0];
            AddIn addIn = Proxies.Make<AddIn>(new Dictionary<string, Func<object[], object>> { { "get_ProgID", a => ProgID } });
            ((IDTExtensibility2)AddIn).OnConnection(ServiceCache.ExtensibilityModel, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
        }

        public TextBox ActiveEditor
        {
            get { return Editors.SelectedTab == null ? null : (TextBox)Editors.SelectedTab.Controls[0]; }
        }

        public TreeNode DatabaseNode(string database)
        {
            return Tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == database);
        }

        /// <summary>
        /// The node's context menu: the items of its menu handler.
        /// </summary>
        public ContextMenuStrip NodeMenu(TreeNode node)
        {
            var menu = new ContextMenuStrip();
            var handler = (DefaultMenuHandler)((NodeInformation)node.Tag).GetService(typeof(IMenuHandler));
            foreach (IWinformsMenuHandler item in handler.Items.OfType<IWinformsMenuHandler>())
            {
                menu.Items.AddRange(item.GetMenuItems());
            }
            return menu;
        }

        UIConnectionInfo ConnectionInfo(string database)
        {
            var info = new UIConnectionInfo { ServerName = _server.DataSource, UserName = _server.UserID, Password = _server.Password };
            info.AdvancedOptions["DATABASE"] = database;
            return info;
        }

        TextBox NewQueryWindow(UIConnectionInfo info)
        {
            _queryCount++;
            var editor = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, Font = new System.Drawing.Font("Monospace", 10), HideSelection = false };
            editor.ContextMenu = EditorMenu();
            var page = new TabPage("SQLQuery" + _queryCount + ".sql - " + info.AdvancedOptions["DATABASE"]) { Tag = info };
            page.Controls.Add(editor);
            Editors.TabPages.Add(page);
            Editors.SelectedTab = page;
            return editor;
        }

        /// <summary>
        /// The commands placed on "SQL Files Editor Context", each enabled by QueryStatus and run
        /// by Exec.
        /// </summary>
        ContextMenu EditorMenu()
        {
            // A ContextMenu, since Mono's text box puts its own menu before a ContextMenuStrip.
            var menu = new ContextMenu();
            menu.Popup += (sender, e) =>
            {
                menu.MenuItems.Clear();
                List<Command> commands;
                if (!_commandBars.TryGetValue("SQL Files Editor Context", out commands))
                {
                    return;
                }
                foreach (Command command in commands)
                {
                    string name = command.Name;
                    vsCommandStatus status = 0;
                    object text = null;
                    ((IDTCommandTarget)AddIn).QueryStatus(name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
                    var item = menu.MenuItems.Add(command.LocalizedName, (s, a) =>
                    {
                        object varIn = null, varOut = null;
                        bool handled = false;
                        ((IDTCommandTarget)AddIn).Exec(name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
                    });
                    item.Enabled = (status & vsCommandStatus.vsCommandStatusEnabled) != 0;
                }
            };
            return menu;
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return serviceType == typeof(IObjectExplorerService) ? _objectExplorer : null;
        }

        CurrentlyActiveWndConnectionInfo IScriptFactory.CurrentlyActiveWndConnectionInfo
        {
            get
            {
                var info = (UIConnectionInfo)Editors.SelectedTab.Tag;
                return new CurrentlyActiveWndConnectionInfo { UIConnectionInfo = info, UIConnectionGroupInfo = new UIConnectionGroupInfo(info) };
            }
        }

        void IScriptFactory.CreateNewBlankScript(ScriptType scriptType, UIConnectionGroupInfo connectionGroupInfo, IDbConnection connection)
        {
            NewQueryWindow(connectionGroupInfo.First());
        }

        DTE2 CreateDte()
        {
            Window mainWindow = Proxies.Make<Window>(new Dictionary<string, Func<object[], object>> { { "get_HWnd", a => Handle } });
            Commands2 commands = Proxies.Make<Commands2>(new Dictionary<string, Func<object[], object>>
            {
                { "Item", a =>
                    {
                        Command command;
                        if (!_commands.TryGetValue((string)a[0], out command))
                        {
                            throw new ArgumentException("command " + a[0] + " is not found");
                        }
                        return command;
                    } },
                { "AddNamedCommand2", a => AddCommand(((AddIn)a[0]).ProgID + "." + a[1], (string)a[2]) }
            });
            CommandBars commandBars = Proxies.Make<CommandBars>(new Dictionary<string, Func<object[], object>>
            {
                { "get_Item", a => Proxies.Make<CommandBar>(new Dictionary<string, Func<object[], object>> { { "get_Name", b => a[0] } }) }
            });
            return Proxies.Make<DTE2>(new Dictionary<string, Func<object[], object>>
            {
                { "get_ActiveDocument", a => Document(ActiveEditor) },
                { "get_MainWindow", a => mainWindow },
                { "get_Commands", a => commands },
                { "get_CommandBars", a => commandBars }
            });
        }

        Command AddCommand(string name, string buttonText)
        {
            Command command = null;
            command = Proxies.Make<Command>(new Dictionary<string, Func<object[], object>>
            {
                { "get_Name", a => name },
                { "get_LocalizedName", a => buttonText },
                { "AddControl", a =>
                    {
                        string bar = ((CommandBar)a[0]).Name;
                        if (!_commandBars.ContainsKey(bar))
                        {
                            _commandBars.Add(bar, new List<Command>());
                        }
                        _commandBars[bar].Add(command);
                        return null;
                    } }
            });
            _commands.Add(name, command);
            return command;
        }

        /// <summary>
        /// The document of a query window: its selection works on the text box's text.
        /// </summary>
        static Document Document(TextBox editor)
        {
            TextSelection selection = null;
            selection = Proxies.Make<TextSelection>(new Dictionary<string, Func<object[], object>>
            {
                { "get_Text", a => editor.SelectedText },
                { "Insert", a => { editor.SelectedText = (string)a[0]; return null; } },
                { "get_ActivePoint", a => Proxies.Make<VirtualPoint>(new Dictionary<string, Func<object[], object>>
                    {
                        { "CreateEditPoint", b => EditPoint(editor, editor.SelectionStart + editor.SelectionLength) }
                    }) },
                { "MoveToPoint", a => { editor.Select(((EditPoint)a[0]).AbsoluteCharOffset - 1, 0); return null; } },
                { "WordRight", a =>
                    {
                        int start = editor.SelectionStart, end = start + editor.SelectionLength;
                        while (end < editor.TextLength && IsWordChar(editor.Text[end])) end++;
                        if ((bool)a[0]) editor.Select(start, end - start); else editor.Select(end, 0);
                        return null;
                    } }
            });
            return Proxies.Make<Document>(new Dictionary<string, Func<object[], object>> { { "get_Selection", a => selection } });
        }

        static EditPoint EditPoint(TextBox editor, int position)
        {
            return Proxies.Make<EditPoint>(new Dictionary<string, Func<object[], object>>
            {
                { "get_AbsoluteCharOffset", a => position + 1 },
                { "CharLeft", a => { position = Math.Max(0, position - 1); return null; } },
                { "GetText", a =>
                    {
                        int other = ((EditPoint)a[0]).AbsoluteCharOffset - 1;
                        return editor.Text.Substring(Math.Min(position, other), Math.Abs(position - other));
                    } },
                // As in the editor: to the start of the word before the point, past any spaces; a
                // point inside a word goes to that word's start.
                { "WordLeft", a =>
                    {
                        while (position > 0 && char.IsWhiteSpace(editor.Text[position - 1])) position--;
                        if (position > 0 && !IsWordChar(editor.Text[position - 1])) position--;
                        else while (position > 0 && IsWordChar(editor.Text[position - 1])) position--;
                        return null;
                    } }
            });
        }

        static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary>
        /// The doc view of a query window; its m_Editor is the text box.
        /// </summary>
        class DocView
        {
            private Control m_Editor;

            public DocView(Control editor)
            {
                m_Editor = editor;
            }
        }

        class NodeInformation : INodeInformation
        {
            readonly DefaultMenuHandler _menuHandler = new DefaultMenuHandler();

            public NodeInformation(string urnPath, string name, string connectionString)
            {
                UrnPath = urnPath;
                Name = name;
                Connection = new SqlConnection(connectionString);
            }

            public string UrnPath { get; private set; }
            public string Name { get; private set; }
            public IDbConnection Connection { get; private set; }

            public object GetService(Type serviceType)
            {
                return serviceType == typeof(IMenuHandler) ? _menuHandler : null;
            }
        }
    }
}
