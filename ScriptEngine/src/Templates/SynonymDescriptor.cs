using System.Collections.Generic;
using ScriptEngine;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Descriptor for a synonym. It has no collections, and BaseName goes into the script unquoted.
    /// </summary>
    internal class SynonymDescriptor : IDescriptor
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name of the synonym.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the schema.
        /// </summary>
        /// <value>The schema.</value>
        public string Schema { get; set; }

        /// <summary>
        /// Gets or sets the base__object_name.
        /// </summary>
        /// <value>The base name.</value>
        public string BaseName { get; set; }

        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>
				{
                    {"Name", Name},
                    {"Schema", Schema},
                    {"BaseName", BaseName}
				};
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                // A synonym has no repeated parts, so the collection set is always empty.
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
                // Example: "SYNONYM:dbo.Customers".
                return string.Format(TypeName + ":{0}.{1}", Schema, Name);
            }
        }


        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        /// <value>The name of the type.</value>
        public string TypeName
        {
            get { return "SYNONYM"; }
        }

        public string Key
        {
            get;
            set;
        }
    }
}
