namespace ScriptEngine.Templates
{
    /// <summary>
    /// Options for DDL triggers. None of these are read by the shown generator.
    /// </summary>
    class DDLTriggersScriptOption
    {
        public bool ScriptDrops { get; set; }
        public bool AnsiNulls { get; set; }
        public bool QuotedIdentifier { get; set; }
    }
}
