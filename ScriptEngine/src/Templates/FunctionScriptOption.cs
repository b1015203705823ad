/*
 * Three Boolean switches handed to FunctionTemplateGenerator.Generate; all start false.
 */
namespace ScriptEngine.Templates
{
    class FunctionScriptOption
    {
        public bool ScriptDrops { get; set; }
        public bool AnsiNulls { get; set; }
        public bool QuotedIdentifier { get; set; }
    }
}
