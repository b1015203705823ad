namespace ScriptEngine.Templates
{
    /// <summary>
    /// Options for full-text catalogs. ScriptDrops is not read by the generator.
    /// </summary>
    class FTCScriptOption
    {
        public bool ScriptDrops { get; set; }
    }
}
