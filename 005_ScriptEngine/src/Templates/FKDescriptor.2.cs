using System.Collections.Generic;
using System.Data.SqlClient;
using ScriptEngine;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Descriptor for one foreign key, possibly spanning several columns. FieldNames and
    /// RefFieldNames are parallel lists: the entry at each index pairs a referencing column with
    /// its referenced column.
    /// </summary>
    public class FKDescriptor : IDescriptor
    {
        /// <summary>
        /// The name of the foreign key
        /// </summary>
        public string FKName { get; set; }

        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        public string TableName { get; set; }

        /// <summary>
        /// Gets or sets the name of the ref table.
        /// </summary>
        /// <value>The name of the ref table.</value>
        public string RefTableName { get; set; }

        /// <summary>
        /// Gets or sets the schema.
        /// </summary>
        /// <value>The schema.</value>
        public string Schema { get; set; }

        /// <summary>
        /// Gets or sets the ref schema.
        /// </summary>
        /// <value>The ref schema.</value>
        public string RefSchema { get; set; }

        /// <summary>
        /// What to do when deleting
        /// </summary>
        public string OnDelete { get; set; }

        /// <summary>
        /// What to do when updating
        /// </summary>
        public string OnUpdate { get; set; }

        /// <summary>
        /// List of referenced fields
        /// </summary>
        public List<string> FieldNames { get; set; }

        /// <summary>
        /// List of referencing fields
        /// </summary>
        public List<string> RefFieldNames { get; set; }

        public FKDescriptor()
        {
            // Both lists start empty so the factory can append one column pair per result row
            // without null checks.
            FieldNames = new List<string>();
            RefFieldNames = new List<string>();
        }

        /// <summary>
        /// This identifies all the fields that should be replaced in the template.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                // Keys must match the ${...} placeholders in the FK template. A new dictionary is
                // built on every read, so edits to it are not kept.
                return new Dictionary<string, string>
				{
                    {"FKName", FKName},
                    {"TableName", TableName},
                    {"RefTableName", RefTableName},
                    {"Schema", Schema},
                    {"RefSchema", RefSchema},
                    {"OnDelete", OnDelete},
                    {"OnUpdate", OnUpdate}
				};
            }
        }

        /// <summary>
        /// This identifies all the collections that should be replaced in the template.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                // The template iterates over "Fields" and reads FieldName and RefFieldName at the
                // same position. The two lists must therefore stay the same length.
                var ret = new Dictionary<string, Dictionary<string, List<string>>>();
                ret["Fields"] = new Dictionary<string, List<string>>
				{
					{"FieldName", FieldNames},
                    {"RefFieldName", RefFieldNames}
				};

                return ret;
            }
        }

        public string ObjectName
        {
            get
            { 
                // Example: "FOREIGN_KEY:FK_Order_Customer". The table name is not included, so two
                // tables with a key of the same name give the same ObjectName.
                return TypeName + ":" + FKName;
            }
        }


        public string TypeName
        {
            get { return "FOREIGN_KEY"; }
        }

        /// <summary>
        /// Set by the factory from the query's Key column.
        /// </summary>
        public string Key
        {
            get;
            set;
        }
    }
}
