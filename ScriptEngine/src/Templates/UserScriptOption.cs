/*
 * Holds the ScriptDrops switch passed to UserTemplateGenerator.Generate.
 */
namespace ScriptEngine.Templates
{
    class UserScriptOption
    {
        public bool ScriptDrops
        {
            get;
            set;
        }
    }
}
