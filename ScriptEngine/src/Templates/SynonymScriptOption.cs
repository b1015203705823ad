namespace ScriptEngine.Templates
{
    /// <summary>
    /// ScriptDrops is not read by the synonym generator.
    /// </summary>
    internal  class SynonymScriptOption
    {
        /// <summary>
        /// Gets or sets if the drops should be generated
        /// </summary>
        /// <value>True if the drops should be generated</value>
        public bool ScriptDrops { get; set; }
    }
}
