/*
 * Holds the Unbind and ScriptDrops switches passed to RulesTemplateGenerator.Generate.
 */
namespace ScriptEngine.Templates
{
    class RulesScriptOption
    {
        public bool Unbind
        {
            get;
            set;
        }

        public bool ScriptDrops
        {
            get;
            set;
        }
    }
}
