using System.Xml.XPath;
using ScriptEngine.Log;
using System.Security.Policy;

namespace DeployEngine
{
    public interface IDeployer
    {
        /// <summary>
        /// Выполняет деплой всех скриптов для всех баз, на которых настроено обновление
        /// последнего
        /// </summary>
        void DeployAll(string scriptingPlanPath, string otherConnectionString = null);

        /// <summary>
        /// Counters from the last deploy run.
        /// </summary>
        int Numerrors { get; }
        int ExecCnt { get; }
        int NumWarnings { get; }
    }
}
