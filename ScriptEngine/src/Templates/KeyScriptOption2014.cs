/*
 * Option object for KeyTemplateGenerator2014.Generate, carrying one ScriptDrops flag.
 */
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class KeyScriptOption2014
    {
        public bool ScriptDrops
        {
            get;
            set;
        }
    }
}
