using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Describes one foreign key. FieldNames and RefFieldNames are paired by index: entry i
    /// references entry i.
    /// </summary>
    class FKDescriptor : IDescriptor
    {
        #region Properties
        /// <summary>
        /// The name of the foreign key
        /// </summary>
        public String FKName { get; set; }
        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        public String TableName { get; set; }
        /// <summary>
        /// Gets or sets the schema.
        /// </summary>
        /// <value>The schema.</value>
        public String Schema { get; set; }

        /// <summary>
        /// Gets or sets the name of the ref table.
        /// </summary>
        /// <value>The name of the ref table.</value>
        public String RefTableName { get; set; }
        /// <summary>
        /// Gets or sets the ref schema.
        /// </summary>
        /// <value>The ref schema.</value>
        public String RefSchema { get; set; }

        /// <summary>
        /// What to do when deleting
        /// </summary>
        public String OnDelete { get; set; }
        /// <summary>
        /// What to do when updating
        /// </summary>
        public String OnUpdate { get; set; }



        /// <summary>
        /// List of referenced fields
        /// </summary>
        public List<String> FieldNames { get; set; }
        /// <summary>
        /// List of referencing fields
        /// </summary>
        public List<String> RefFieldNames { get; set; }


        #endregion

        #region Constructors
        public FKDescriptor()
        {
            FieldNames = new List<String>();
            RefFieldNames = new List<String>();

        }
        #endregion

        #region IDescriptor Members

        /// <summary>
        /// This identifies all the fields that should be replaced in the template.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                Dictionary<String, String> fields = new Dictionary<string, string>();

                fields.Add("FKName", FKName);
                fields.Add("TableName", TableName);
                fields.Add("Schema", Schema);

                fields.Add("RefTableName", RefTableName);
                fields.Add("RefSchema", RefSchema);

                // OnDelete and OnUpdate are left out when they are null or empty, so the template
                // omits those clauses and the server defaults apply.
                if (!String.IsNullOrEmpty(OnDelete))
                {
                    fields.Add("OnDelete", OnDelete);
                }

                if (!String.IsNullOrEmpty(OnUpdate))
                {
                    fields.Add("OnUpdate", OnUpdate);
                }


                return fields;
            }
        }

        /// <summary>
        /// This identifies all the collections that should be replaced in the template.
        /// </summary>
        public Dictionary<string, Dictionary<String, List<string>>> Collections
        {
            get
            {
                Dictionary<string, Dictionary<string, List<String>>> c = new Dictionary<string, Dictionary<string, List<String>>>();


                Dictionary<String, List<string>> fields;

                fields = new Dictionary<string, List<string>>();
                fields.Add("FieldName", FieldNames);
                fields.Add("RefFieldName", RefFieldNames);


                c.Add("Fields", fields);

                return c;
            }
        }

        public string ObjectName
        {
            // Named by schema and constraint name only, so two foreign keys with the same name in
            // one schema would get the same ObjectName.
            get { return string.Format(this.TypeName + ":{0}.{1}", this.Schema, this.FKName); }
        }

        public string TypeName
        {
            get { return "FOREIGN_KEY_CONSTRAINT"; }
        }

        /// <summary>
        /// Set by the factory from the query's Key column.
        /// </summary>
        public string Key { get; set; }

        #endregion
    }
}
