using System.Collections.Generic;
using ScriptEngine;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Descriptor for a trigger. TableName is read but not exposed in Fields, so templates cannot
    /// reference it.
    /// </summary>
    internal class TriggerDescriptor : IDescriptor
    {
        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        public string TableName { get; set; }

        /// <summary>
        /// Gets or sets the schema.
        /// </summary>
        /// <value>The schema.</value>
        public string Schema { get; set; }

        /// <summary>
        /// Gets or sets the name of the trigger.
        /// </summary>
        /// <value>The name of the trigger.</value>
        public string TriggerName { get; set; }

        /// <summary>
        /// Gets or sets the trigger text.
        /// </summary>
        /// <value>The trigger text.</value>
        public string TriggerText { get; set; }

        /// <summary>
        /// Gets or sets the ansi nulls.
        /// </summary>
        /// <value>The ansi nulls.</value>
        public string AnsiNulls { get; set; }

        /// <summary>
        /// Gets or sets the quoted identifier.
        /// </summary>
        /// <value>The quoted identifier.</value>
        public string QuotedIdentifier { get; set; }

        public Dictionary<string, string> Fields
        {
            get
            {
                // AnsiNulls and QuotedIdentifier are inserted after SET, so they must hold text
                // SET accepts, such as ON or OFF.
                return new Dictionary<string, string>
				{
                    {"TriggerText", TriggerText},
                    {"Schema", Schema},
                    {"TriggerName", TriggerName},
                    {"AnsiNulls", AnsiNulls},
                    {"QuotedIdentifier", QuotedIdentifier}
				};
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                // A trigger has no repeated parts, so the collection set is always empty.
                var ret = new Dictionary<string, Dictionary<string, List<string>>>();
                return ret;
            }
        }

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        /// <value>The name of the object.</value>
        public string ObjectName
        {
            get
            {
                // Example: "SQL_TRIGGER:dbo.trg_Audit".
                return string.Format(TypeName + ":{0}.{1}", Schema, TriggerName);
            }
        }


        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        /// <value>The name of the type.</value>
        public string TypeName
        {
            get { return "SQL_TRIGGER"; }
        }

        public string Key
        {
            get;
            set;
        }
    }
}
