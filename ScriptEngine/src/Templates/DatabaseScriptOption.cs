namespace ScriptEngine.Templates
{
    /// <summary>
    /// Options for database scripting. ScriptDrops is not read by the shown generator.
    /// </summary>
    class DatabaseScriptOption
    {
        public bool ScriptDrops { get; set; }
    }
}
