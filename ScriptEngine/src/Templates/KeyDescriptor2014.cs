/*
 * Holds one key constraint for the 2014 templates. It has the same shape as KeyDescriptor plus a
 * BucketCount value. KeyDescriptorFactory2014 fills the properties from query rows, and the
 * template engine reads them through Fields and Collections. Each read of those getters builds new
 * dictionaries, but the column lists inside are the descriptor's own List objects.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class KeyDescriptor2014 : IDescriptor
    {

        /// <summary>
        /// Stays null for system-named constraints; SystemName always carries the name.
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
        /// Kept as text exactly as the query returned it. It is only passed on to Fields when it is
        /// non-empty.
        /// </summary>
        public string BucketCount { get; set; }

        /// <summary>
        /// The factory appends one name and one order per row, so FieldNames and FieldOrders stay
        /// the same length and line up by index.
        /// </summary>
        public List<string> FieldNames { get; set; }
        public List<string> FieldOrders { get; set; }
        public List<string> PartitionFieldNames { get; set; }

        public KeyDescriptor2014()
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

                // PKName is omitted, not added empty, for a system-named key.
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
                // An empty or null BucketCount leaves the key out of Fields, the same way as
                // PKName.
                if (!string.IsNullOrEmpty(BucketCount)) {
                    d.Add("BucketCount", BucketCount);
                }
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

                // PartitionPKFields appears only when at least one partition column was recorded.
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
                // "PRIMARY_KEY_CONSTRAINT:dbo.PK_Orders"; the TypeName prefix does not depend on
                // ConstraintType.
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
