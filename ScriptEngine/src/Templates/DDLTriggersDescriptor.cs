using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Describes a database-level DDL trigger. It has no collections; extended properties come
    /// through global data.
    /// </summary>
    class DDLTriggersDescriptor : IDescriptor
    {
        public string Name { get; set; }

        public string Definition { get; set; }
        /// <summary>
        /// These values are copied verbatim into SET ANSI_NULLS and SET QUOTED_IDENTIFIER, so they
        /// must already be ON or OFF text.
        /// </summary>
        public string AnsiNulls { get; set; }
        public string QuotedIdentifier { get; set; }
        /// <summary>
        /// An empty value keeps the trigger enabled after creation. Any non-empty value leaves it
        /// disabled.
        /// </summary>
        public string IsDisabled { get; set; }
        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>
                {
                    {"Name", Name},
                    {"Definition", Definition},
                    {"AnsiNulls", AnsiNulls},
                    {"QuotedIdentifier", QuotedIdentifier},
                    {"IsDisabled", IsDisabled},
                };
            }
        }
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                var result = new Dictionary<string, Dictionary<string, List<string>>>();
                return result;
            }
        }
        public string ObjectName
        {
            get { return string.Format("{0}:{1}", TypeName, Name); }
        }
        public string TypeName { get { return "DDL_TRIGGER"; } }
        public string Key { get; set; }
    }
}
