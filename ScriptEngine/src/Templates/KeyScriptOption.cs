/*
 * Option object for KeyTemplateGenerator.Generate, carrying a single ScriptDrops flag.
 */
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class KeyScriptOption
    {
        public bool ScriptDrops
        {
            get;
            set;
        }
    }
}
