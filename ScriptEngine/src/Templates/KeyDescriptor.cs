/*
 * Holds one key constraint for the script templates. KeyDescriptorFactory fills its properties
 * from query rows. The template engine reads them back through Fields (single values) and
 * Collections (column lists). Both getters build new dictionaries on every read, but the lists
 * placed in Collections are the descriptor's own List objects, not copies.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class KeyDescriptor : IDescriptor
    {

        /// <summary>
        /// The factory leaves this null when the constraint name is system-generated. SystemName
        /// holds the name in every case.
        /// </summary>
        public string Name { get; set; }
        public string SystemName { get; set; }
        public string PKType { get; set; }
        public string Properties { get;  set; }
        public string FileGroup { get; set; }
        public string ConstraintType { get; set; }
        public string Schema { get; set; }
        public string TableName { get; set; }

        /// <summary>
        /// FieldNames and FieldOrders are parallel lists: the factory appends one entry to each per
        /// key column, so index i in both refers to the same column.
        /// </summary>
        public List<string> FieldNames { get; set; }
        public List<string> FieldOrders { get; set; }
        /// <summary>
        /// Holds only the columns whose row was flagged as a partition column. It stays empty when
        /// no row had that flag.
        /// </summary>
        public List<string> PartitionFieldNames { get; set; }

        public KeyDescriptor()
        {
            FieldNames = new List<string>();
            FieldOrders = new List<string>();
            PartitionFieldNames = new List<string>();
        }


        #region IDescriptor Members

        public Dictionary<string, string> Fields
        {
            get 
            {
                Dictionary<string, string> d = new Dictionary<string, string>();

                // PKName is added only when Name is set, so a system-named key gives the template
                // no PKName entry at all rather than an empty one.
                if (!string.IsNullOrEmpty(Name))
                {
                    d.Add("PKName", Name);
                }

                d.Add("SystemPKName", SystemName);
                d.Add("PKType", PKType);
                d.Add("PKProperties", Properties);
                d.Add("PKFileGroup", FileGroup);
                d.Add("ConstraintType", ConstraintType);
                d.Add("Schema", Schema);
                d.Add("TableName", TableName);
                return d; 
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get 
            {
                Dictionary<string, Dictionary<string, List<string>>> d = new Dictionary<string, Dictionary<string, List<string>>>();

                Dictionary <string, List<string>> f = new Dictionary<string, List<string>>();

                f = new Dictionary<string, List<string>>();
                f.Add("FieldName", FieldNames);
                f.Add("Order", FieldOrders);
                d.Add("PKFields", f);

                // PartitionPKFields is left out entirely, rather than added empty, when no
                // partition columns were recorded.
                if (PartitionFieldNames.Count > 0)
                {
                    f = new Dictionary<string, List<string>>();
                    f.Add("PartitionFieldName", PartitionFieldNames);
                    d.Add("PartitionPKFields", f);
                }

                return d;
            }
        }

        public string ObjectName
        {
            get 
            {
                // For Schema "dbo" and Name "PK_Orders" this gives
                // "PRIMARY_KEY_CONSTRAINT:dbo.PK_Orders". With Name null it ends in "dbo.".
                return string.Format(TypeName + ":{0}.{1}", Schema, Name);
            }
        }

        public string TypeName
        {
            get
            {
                return "PRIMARY_KEY_CONSTRAINT";
            }
        }

        public string Key
        {
            get;
            set;
        }
        #endregion

    }
}
