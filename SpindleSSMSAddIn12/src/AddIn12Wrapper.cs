/*
 * Lets the shared Spindle core drive this SQL Server Management Studio host: it opens new SQL
 * script windows, wraps the active editor document and reports the active connection string. It
 * also shows info text over the editor control. Every connection it uses comes from the currently
 * active query window, not from stored state.
 */
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE80;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using Microsoft.SqlServer.Management.UI.ConnectionDlg;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using Microsoft.VisualStudio.Shell.Interop;
using SpindleSSMSAddInCore;

namespace SpindleSSMSAddIn12
{
    class AddIn12Wrapper : IAddInWrapper
    {
        DTE2 _dte;
        IWin32Window _parent;
        ToolTip _tt;

        public AddIn12Wrapper(DTE2 dte, IWin32Window parentWindow)
        {
            _dte = dte;
            _parent = parentWindow;
        }

        public IDocumentWrapper CreateDocument()
        {
            IVsProject project;
            // ThrowExceptionForHR turns any failing HRESULT into an exception, so a failure here
            // stops the method before any script window is opened.
            Marshal.ThrowExceptionForHR(ServiceCache.VsExternalFilesManager.GetExternalFilesProject(out project));
            string itemName;
            Marshal.ThrowExceptionForHR(project.GenerateUniqueItemName(VSITEMID_CONST.VSITEMID_ROOT, string.Empty, string.Empty, out itemName));
            IScriptFactory scriptFactory = ServiceCache.ScriptFactory;
            // The new script reuses the server connection of the active query window, so a query
            // window with a connection must be active.
            UIConnectionInfo connectionInfo = scriptFactory.CurrentlyActiveWndConnectionInfo.UIConnectionInfo;
            IDbConnection connection = UIConnectionInfoUtil.GetServerType(connectionInfo).GetConnectionObject(connectionInfo);
            scriptFactory.CreateNewBlankScript(ScriptType.Sql, scriptFactory.CurrentlyActiveWndConnectionInfo.UIConnectionGroupInfo, connection);
            // This wraps whatever DTE reports as the active document right after the script is
            // created.
            return CurrentDocument();
        }

        public IDocumentWrapper CurrentDocument()
        {
            AddIn12DocumentWrapper doc = new AddIn12DocumentWrapper(_dte.ActiveDocument);
            return doc;
        }

        public string ConnectionString
        {
            get
            {
                IScriptFactory scriptFactory = ServiceCache.ScriptFactory;
                UIConnectionInfo connectionInfo = scriptFactory.CurrentlyActiveWndConnectionInfo.UIConnectionInfo;
                // This uses the same lookup as CreateDocument, so the result follows whichever
                // window is active at the moment it is read.
                IDbConnection connection = UIConnectionInfoUtil.GetServerType(connectionInfo).GetConnectionObject(connectionInfo);
                return connection.ConnectionString;
            }
        }

        public void ShowInfo(string text)
        {
            object frameValue = null;
            ServiceCache.VSMonitorSelection.GetCurrentElementValue(1, out frameValue);
            IVsWindowFrame frame = (IVsWindowFrame)frameValue;
            object docView;
            frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out docView);
            // m_Editor is a non-public field read by reflection. If the view type lacks it,
            // GetField returns null and the GetValue call throws.
            Control editor = (Control)docView.GetType().GetField("m_Editor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(docView);
            InfoShower shower = new InfoShower();
            shower.Show(editor, text);
        }

        public string AppName
        {
            get
            {
                // Connect uses this name as the last folder of the settings path under common
                // application data.
                return "SpindleSSMSAddIn12";
            }
        }
    }
}
