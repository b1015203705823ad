// Stand-in for SSMS (not SSMS): the query editor and connection types the add-in calls.
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.Editors
{
    public enum ScriptType
    {
        Sql
    }

    public interface IScriptFactory
    {
        CurrentlyActiveWndConnectionInfo CurrentlyActiveWndConnectionInfo { get; }
        void CreateNewBlankScript(ScriptType scriptType, UIConnectionGroupInfo connectionGroupInfo, IDbConnection connection);
    }

    public class CurrentlyActiveWndConnectionInfo
    {
        public UIConnectionInfo UIConnectionInfo { get; set; }
        public UIConnectionGroupInfo UIConnectionGroupInfo { get; set; }
    }
}

namespace Microsoft.SqlServer.Management.UI.ConnectionDlg
{
    public interface IServerType
    {
        IDbConnection GetConnectionObject(UIConnectionInfo connectionInfo);
    }

    /// <summary>
    /// SQL Server is the only server type here: the connection is built from the server name, the
    /// login and the DATABASE advanced option.
    /// </summary>
    public static class UIConnectionInfoUtil
    {
        class SqlServerType : IServerType
        {
            public IDbConnection GetConnectionObject(UIConnectionInfo connectionInfo)
            {
                var builder = new SqlConnectionStringBuilder { DataSource = connectionInfo.ServerName, UserID = connectionInfo.UserName, Password = connectionInfo.Password };
                if (!string.IsNullOrEmpty(connectionInfo.AdvancedOptions["DATABASE"]))
                {
                    builder.InitialCatalog = connectionInfo.AdvancedOptions["DATABASE"];
                }
                return new SqlConnection(builder.ConnectionString);
            }
        }

        public static IServerType GetServerType(UIConnectionInfo connectionInfo)
        {
            return new SqlServerType();
        }
    }
}
