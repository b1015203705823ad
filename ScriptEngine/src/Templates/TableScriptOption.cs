/*
 * Holds on/off switches for scripting tables, such as drops, indexes, triggers and extended
 * properties; each starts false.
 */
namespace ScriptEngine.Templates
{
    class TableScriptOption
    {
        public bool ScriptDrops { get;  set; }
        public bool AnsiNulls{ get;  set; }
        public bool QuotedIdentifier{ get;  set; }
        public bool Indexes{ get;  set; }
        public bool Triggers{ get;  set; }
        public bool ForeignKeys{ get;  set; }
        public bool Collation { get;  set; }
        public bool ExtendedProperties { get;  set; }
    }
}
