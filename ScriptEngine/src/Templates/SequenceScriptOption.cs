/*
 * Option object for SequenceTemplateGenerator, with ScriptDrops and Collation flags.
 */
namespace ScriptEngine.Templates
{
    class SequenceScriptOption
    {
        public bool ScriptDrops { get; set; }
        public bool Collation { get; set; }
    }
}
