namespace ScriptEngine.Templates
{
    /// <summary>
    /// ScriptDrops is a flag the generator receives but does not read.
    /// </summary>
    class XMLSCScriptOption
    {
        public bool ScriptDrops { get; set; }
    }
}
