/*
 * Option object for SBMessageTypeTemplateGenerator, holding a ScriptDrops flag.
 */
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class SBMessageTypeScriptOption
    {
        public bool ScriptDrops
        {
            get;
            set;
        }
    }
}
