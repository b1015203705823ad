using System;
using System.Collections;
using System.Linq;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using System.Reflection;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using SpindleSSMSAddInCore;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;

namespace SpindleSSMSAddIn12
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    public partial class Connect : IDTExtensibility2, IDTCommandTarget, IWin32Window
    {
        private HierarchyObject _dbMenu;

        /// <summary>
        /// Matches an object-explorer URN for a database node, e.g. Server[x]/Database[y], with no
        /// further path segments.
        /// </summary>
        private readonly Regex _dbRegex = 
            new Regex(@"^Server\[[^\]]*\]/Database\[[^\]]*\]$");

        private IAddInWrapper _addinwrapper;
        private DTE2 _applicationObject;
        private AddIn _addInInstance;

        public Connect()
        {
        }

        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
        /// <param term='application'>Root object of the host application.</param>
        /// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
        /// <param term='addInInst'>Object representing this Add-in.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // Errors during load are only shown in a message box so a failure does not stop the
            // host from starting.
            try
            {
                _addInInstance = (AddIn)addInInst;
                // The DTE comes from ServiceCache, not the application argument; the wrapper needs
                // it for the active document and the main window handle.
                _applicationObject = (DTE2)ServiceCache.ExtensibilityModel;
                _addinwrapper = new AddIn12Wrapper(_applicationObject, this);
                AddinSettings.Init(Path.Combine(
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        "Spindle"), _addinwrapper.AppName));

                if (ServiceCache.ServiceProvider != null)
                {
                    IObjectExplorerService oe = (IObjectExplorerService)ServiceCache.ServiceProvider.GetService(typeof(IObjectExplorerService));

                    if (oe != null)
                    {
                        // The explorer's tree is a non-public property, read by reflection; if it
                        // is missing, the handler and menu item are never set up and loading
                        // continues silently.
                        System.Reflection.PropertyInfo prop = oe.GetType().GetProperty("Tree", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (prop != null)
                        {
                            TreeView tree = (TreeView)prop.GetValue(oe, null);
                            if (tree != null)
                            {
                                // The database menu is patched each time the selection changes,
                                // because the context menu's item list belongs to the selected
                                // node's handler.
                                tree.AfterSelect += new TreeViewEventHandler((sender, e) => CreateMenuHandler());
                                CreateSingleScripterMenuItem();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Adds the Spindle item to a selected database node's context menu, at most once per menu
        /// handler, and points it at the current node.
        /// </summary>
        private static void CreateMenuHandler()
        {
            try
            {
                IObjectExplorerService oe = (IObjectExplorerService)ServiceCache.ServiceProvider.GetService(typeof(IObjectExplorerService));

                INodeInformation[] objects;
                int count;
                oe.GetSelectedNodes(out count, out objects);
                // Only the first selected node is used; with no selection nothing happens.
                INodeInformation info = count > 0 ? objects[0] : null;

                if (info != null && info.UrnPath == "Server/Database")
                {
                    SpindleMenuItem objSpindleMenuItem = new SpindleMenuItem();

                    var menuHandler = info.GetService(typeof(IMenuHandler));
                    // The handler's item list is private, so it is reached by reflection on the
                    // ObjectExplorer assembly; a renamed type or field makes this throw into the
                    // message box.
                    Assembly oeAssemb = Assembly.Load("ObjectExplorer");
                    Type oeType = oeAssemb.GetType("Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.DefaultMenuHandler");
                    System.Reflection.FieldInfo fi = oeType.GetField("menuItemsInOrder", BindingFlags.Instance | BindingFlags.NonPublic);

                    ArrayList list = (ArrayList)fi.GetValue(menuHandler);

                    // Reuses an item already added to this handler so repeated selections do not
                    // add duplicate entries.
                    SpindleMenuItem btn = list.ToArray().OfType<SpindleMenuItem>().FirstOrDefault();
                    if (btn == null)
                    {
                        btn = objSpindleMenuItem;
                        list.Add(objSpindleMenuItem);
                    }
                    // Set on every selection so the menu actions act on the database just
                    // selected, not the one the item was first created for.
                    btn.Parent = info;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
        /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />		
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref Array custom)
        {
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref Array custom)
        {
        }

        /// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
        /// <param term='commandName'>The name of the command to execute.</param>
        /// <param term='executeOption'>Describes how the command should be run.</param>
        /// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
        /// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
        /// <param term='handled'>Informs the caller if the command was handled or not.</param>
        /// <seealso class='Exec' />
        public void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled)
        {
            // Left false for command names this add-in does not own, so the host can route them
            // elsewhere.
            Handled = false;
            if (ExecuteOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
            {
                foreach (SpindleCommand cmd in SpindleCommandsFactory.Commands)
                {
                    // Command names arrive qualified by the add-in's ProgID, e.g. ProgID.Name, so
                    // the prefix is rebuilt before comparing.
                    if (CmdName == _addInInstance.ProgID + "." + cmd.Name)
                    {
                        try
                        {
                            cmd.Exec(_addinwrapper);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message + ex.StackTrace);
                        }
                        // Set even when the command threw, since the error has already been shown.
                        Handled = true;
                        return;
                    }
                }
            }
        }

        /// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
        /// <param term='commandName'>The name of the command to determine state for.</param>
        /// <param term='neededText'>Text that is needed for the command.</param>
        /// <param term='status'>The state of the command in the user interface.</param>
        /// <param term='commandText'>Text requested by the neededText parameter.</param>
        /// <seealso class='Exec' />
        public void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText)
        {
            if (NeededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                foreach (SpindleCommand cmd in SpindleCommandsFactory.Commands)
                {
                    if (CmdName == _addInInstance.ProgID + "." + cmd.Name)
                    {
                        // Every own command is always enabled; other names leave the status
                        // untouched.
                        StatusOption = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Lets the add-in act as owner window for dialogs, using the host's main window.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return _applicationObject.MainWindow.HWnd;
            }
        }
    }
}
