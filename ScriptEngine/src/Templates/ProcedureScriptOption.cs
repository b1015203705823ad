/*
 * Boolean switches for scripting a procedure; the constructor turns ScriptDecrypted on, while the
 * other three start false.
 */
namespace ScriptEngine.Templates
{
    class ProcedureScriptOption
    {
        public ProcedureScriptOption()
        {
            ScriptDecrypted = true;
        }
        public bool ScriptDrops { get; set; }
        public bool AnsiNulls { get; set; }
        public bool QuotedIdentifier { get; set; }
        public bool ScriptDecrypted { get; set; }
    }
}
