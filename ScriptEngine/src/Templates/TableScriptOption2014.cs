/*
 * Boolean switches for how a table is scripted; each one is false until set.
 */
namespace ScriptEngine.Templates
{
    internal class TableScriptOption2014
    {
        public bool ScriptDrops { get; set; }
        public bool AnsiNulls { get; set; }
        public bool QuotedIdentifier { get; set; }
        public bool Indexes { get; set; }
        public bool Triggers { get; set; }
        public bool ForeignKeys { get; set; }
        public bool Collation { get; set; }
        public bool ExtendedProperties { get; set; }
    }
}
