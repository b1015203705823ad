// Stand-in for SSMS (not SSMS): the VSIntegration types the add-in calls. The host program of
// stubs/Ssms/SsmsStub fills ServiceCache.
using System;
using Microsoft.SqlServer.Management.UI.VSIntegration.Editors;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.SqlServer.Management.UI.VSIntegration
{
    public static class ServiceCache
    {
        public static object ExtensibilityModel { get; set; }
        public static IServiceProvider ServiceProvider { get; set; }
        public static IScriptFactory ScriptFactory { get; set; }
        public static IVsExternalFilesManager VsExternalFilesManager { get; set; }
        public static IVsMonitorSelection VSMonitorSelection { get; set; }
    }

    public static class VSITEMID_CONST
    {
        public const uint VSITEMID_ROOT = 0xFFFFFFFE;
    }
}
