/*
 * Option object for StatisticsTemplateGenerator with ScriptDrops, AnsiNulls and QuotedIdentifier
 * flags.
 */
namespace ScriptEngine.Templates
{
    class StatisticsScriptOption
    {
        public bool ScriptDrops { get; set; }
        public bool AnsiNulls { get; set; }
        public bool QuotedIdentifier { get; set; }
    }
}
