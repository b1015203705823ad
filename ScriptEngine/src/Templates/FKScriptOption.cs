/*
 * Holds the drop-scripting flag passed to FKTemplateGenerator.Generate.
 */
namespace ScriptEngine.Templates
{
    internal  class FKScriptOption
    {
        public bool ScriptDrops { get; set; }

        public FKScriptOption()
        {
        }
    
    }
}
