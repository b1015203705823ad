/*
 * A single Boolean switch handed to IndexTemplateGenerator.Generate; false by default.
 */
namespace ScriptEngine.Templates
{
    class IndexScriptOption
    {
        public bool ScriptDrops { get; set; }
    }
}
