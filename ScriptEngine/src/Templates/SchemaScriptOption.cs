namespace ScriptEngine.Templates
{
    /// <summary>
    /// Permissions decides whether GRANT statements are appended. ScriptDrops is not read by the
    /// schema generator.
    /// </summary>
    internal  class SchemaScriptOption
    {
        /// <summary> Gets or sets if the drops should be generated
        /// True if the drops should be generated</summary>        
        public bool ScriptDrops { get; set; }

        /// <summary>
        /// Gets or sets if the permissions should be scripted
        /// </summary>
        public bool Permissions { get; set; } 

    }
}
