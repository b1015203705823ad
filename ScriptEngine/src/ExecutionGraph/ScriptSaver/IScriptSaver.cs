/*
 * Contract for a script output sink: it exposes MaxDegree and has SaveScript, Prepare and
 * CompleteAll methods.
 */
namespace ScriptEngine.ExecutionGraph.ScriptSaver
{
    public interface IScriptSaver
    {
        int MaxDegree { get; }
        void SaveScript(SaveData data);
        void CompleteAll();
        void Prepare();
    }
}
