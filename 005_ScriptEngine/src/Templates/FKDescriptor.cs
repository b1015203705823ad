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
        public String FKName { get; set; }
        public String TableName { get; set; }
        public String Schema { get; set; }

        public String RefTableName { get; set; }
        public String RefSchema { get; set; }

        public String OnDelete { get; set; }
        public String OnUpdate { get; set; }



        public List<String> FieldNames { get; set; }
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

        public string Key { get; set; }

        #endregion
    }
}
