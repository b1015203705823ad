/*
 * Holds one user table read from the database together with its columns and keys, and reshapes
 * them into the scalar fields and named string lists that table templates consume. Column data
 * lives in parallel lists that TableDescriptorFactory2014 fills with one entry per column, so
 * index i in each list describes the same column. Keys holds KeyDescriptor2014 objects keyed by
 * index name. Collections flattens them into parallel per-key lists, joining each key's columns,
 * orders and partition columns into comma-separated strings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
    internal class TableDescriptor2014 : IDescriptor
    {
        public string Schema { get; set; }
        public string Name { get; set; }
        public string ANSINULLS { get; set; }
        public string QUOTEDIDENTIFIER { get; set; }
        public string FileGroup { get; set; }
        public string TextImageInfo { get; set; }
        public string ChangeTracking { get; set; }
        public string LockEscalation { get; set; }
        public string IsMemoryOptimized { get; set; }
        public string Durability { get; set; }

        /// <summary>
        /// Every column list except PartitionFieldNames gets exactly one entry per column row from
        /// the factory, so these lists stay the same length. PartitionFieldNames holds only the
        /// names of partition columns.
        /// </summary>
        public List<string> FieldNames { get; set; }
        public List<string> FieldTypes { get; set; }
        public List<string> Identities { get; set; }
        public List<string> FieldSizes { get; set; }
        public List<string> FieldDefault { get; set; }
        public List<string> Collations { get; set; }
        public List<string> Nullables { get; set; }
        public List<string> PartitionFieldNames { get; set; }
        public List<string> ComputedDefinitions { get; set; }
        public List<string> Persisted { get; set; }
        public List<string> XMLSchemas { get; set; }
        public List<string> XMLCollections { get; set; }
        public List<string> XMLDocuments { get; set; }
        public List<string> RowGuidCols { get; set; }
        public List<string> NotForReplicartions { get; set; }

        // List of keys (Primary Keys, system primary keys, foreign keys)
        public Dictionary<string, IDescriptor> Keys { get; set; }


        /// <summary>
        /// Every list and the Keys dictionary start empty rather than null, so the getters below
        /// can enumerate them directly.
        /// </summary>
        public TableDescriptor2014()
        {
            this.FieldNames = new List<string>();
            this.FieldTypes = new List<string>();

            this.Identities = new List<string>();
            this.FieldSizes = new List<string>();
            this.FieldDefault = new List<string>();
            this.Collations = new List<string>();
            this.Nullables = new List<string>();
            this.PartitionFieldNames = new List<string>();
            this.ComputedDefinitions = new List<string>();
            this.Keys = new Dictionary<string, IDescriptor>();
            this.Persisted = new List<string>();
            this.XMLSchemas = new List<string>();
            this.XMLCollections = new List<string>();
            this.XMLDocuments = new List<string>();
            this.RowGuidCols = new List<string>();
            this.NotForReplicartions = new List<string>();
        }

        /// <summary>
        /// ChangeTracking, LockEscalation and IsMemoryOptimized are added only when non-empty, so a
        /// template can detect a missing value by the absent key. Durability is always added, even
        /// when null. The table name is exposed under 'Table', not 'Name'.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                Dictionary<string, string> fields = new Dictionary<string, string>()
                {
                    { "Schema", Schema },
                    { "Table", Name },
                    { "ANSI_NULLS", ANSINULLS },
                    { "QUOTED_IDENTIFIER", QUOTEDIDENTIFIER },
                    { "FileGroup", FileGroup },
                    { "TextImageInfo", TextImageInfo }
                };

                if(!string.IsNullOrEmpty(this.ChangeTracking))
                {
                    fields.Add("ChangeTracking", ChangeTracking);
                }

                if (!string.IsNullOrEmpty(this.LockEscalation))
                {
                    fields.Add("LockEscalation", LockEscalation);
                }

                if (!string.IsNullOrEmpty(this.IsMemoryOptimized))
                {
                    fields.Add("IsMemoryOptimized", IsMemoryOptimized);
                }

                fields.Add("Durability", Durability);
                return fields;
            }
        }

        /// <summary>
        /// Each call builds new dictionaries around the descriptor's own lists. They are grouped as
        /// 'Fields' (always), 'PartitionFields' (only when the table has a partition column) and
        /// 'Keys' (only when it has at least one key).
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                Dictionary<string, Dictionary<string, List<string>>> collections = new Dictionary<string, Dictionary<string, List<string>>>();

                // Fields
                Dictionary<string, List<string>> fields;

                fields = new Dictionary<string, List<string>>();
                fields.Add("FieldName", this.FieldNames);
                fields.Add("FieldType", this.FieldTypes);
                fields.Add("Identity", this.Identities);
                fields.Add("FieldSize", this.FieldSizes);
                fields.Add("Collation", this.Collations);
                fields.Add("FieldDefault", this.FieldDefault);
                fields.Add("Nullable", this.Nullables);
                fields.Add("ComputedDefinition", this.ComputedDefinitions);
                fields.Add("Persisted", this.Persisted);
                fields.Add("XMLSchema", this.XMLSchemas);
                fields.Add("XMLCollection", this.XMLCollections);
                fields.Add("XMLDocument", this.XMLDocuments);
                fields.Add("RowGuidCol", this.RowGuidCols);
                fields.Add("NotForReplication", this.NotForReplicartions);
                collections.Add("Fields", fields);

                // Partititon fields
                if (PartitionFieldNames.Count > 0)
                {
                    fields = new Dictionary<string, List<string>>();
                    fields.Add("PartitionFieldName", this.PartitionFieldNames);
                    collections.Add("PartitionFields", fields);
                }

                // Keys "PKName;PKType;PKProp;FgName;KeySeq;OrderSeq;PartSeq;ConstType;BucketCount"
                List<string> PKNames = new List<string>();
                List<string> SystemPKNames = new List<string>();
                List<string> PKTypes = new List<string>();
                List<string> PKProperties = new List<string>();
                List<string> PKFileGroups = new List<string>();
                List<string> ConstraintTypes = new List<string>();
                List<string> Keys = new List<string>();
                List<string> FieldSequences = new List<string>();
                List<string> PartitionFieldSequences = new List<string>();
                List<string> BucketCounts = new List<string>();
                // The local list named Keys hides the Keys property, hence this.Keys here. Each
                // iteration appends to all ten lists, so index i in each list describes the same
                // key. Each value must be a KeyDescriptor2014, or the cast throws
                // InvalidCastException.
                foreach (var item in this.Keys)
                {
                    KeyDescriptor2014 kd = (KeyDescriptor2014)item.Value;
                    // A system-named key has no Name, because the factory sets only its
                    // SystemName. It contributes an empty string here, while SystemPKNames still
                    // carries the database name.
                    if (!string.IsNullOrEmpty(kd.Name))
                    {
                        PKNames.Add(kd.Name);
                    }
                    else
                    {
                        PKNames.Add("");
                    }
                    SystemPKNames.Add(kd.SystemName);
                    PKTypes.Add(kd.PKType);
                    PKProperties.Add(kd.Properties);
                    PKFileGroups.Add(kd.FileGroup);
                    ConstraintTypes.Add(kd.ConstraintType);
                    // A null or empty bucket count becomes '', so the list keeps one slot per key.
                    if (!string.IsNullOrEmpty(kd.BucketCount))
                    {
                        BucketCounts.Add(kd.BucketCount);
                    }
                    else
                    {
                        BucketCounts.Add("");
                    }

                    // E.g. a key on columns Id and Date gives 'Id,Date' in KeysSequence, and its
                    // orders are joined the same way. A key without partition columns gives ''.
                    Keys.Add(JoinStrings(kd.FieldNames));
                    FieldSequences.Add(JoinStrings(kd.FieldOrders));
                    PartitionFieldSequences.Add(JoinStrings(kd.PartitionFieldNames));
                }
                fields = new Dictionary<string, List<string>>();
                // PKNames gets one entry per key, so this is true exactly when Keys is non-empty.
                if (PKNames.Count > 0)
                {
                    fields.Add("PKNames", PKNames);
                    fields.Add("SystemPKNames", SystemPKNames);
                    fields.Add("PKTypes", PKTypes);
                    fields.Add("PKProperties", PKProperties);
                    fields.Add("PKFileGroups", PKFileGroups);
                    fields.Add("ConstraintTypes", ConstraintTypes);
                    fields.Add("KeysSequence", Keys);
                    fields.Add("FieldOrdersSequence", FieldSequences);
                    fields.Add("PartitionFieldNamesSequence", PartitionFieldSequences);
                    fields.Add("BucketCounts", BucketCounts);
                    collections.Add("Keys", fields);
                }
                return collections;
            }
        }

        /// <summary>
        /// Joins with commas and no spaces, e.g. [a, b, c] gives 'a,b,c'. An empty list gives '',
        /// and a null list throws NullReferenceException.
        /// </summary>
        private static string JoinStrings(List<string> strings)
        {
            string result = "";
            for (int i = 0; i < strings.Count; i++)
            {
                result += strings[i];
                if (i < strings.Count - 1)
                {
                    result += ",";
                }
            }
            return result;
        }

        /// <summary>
        /// E.g. Schema 'dbo' and Name 'Orders' give 'USER_TABLE:dbo.Orders'.
        /// </summary>
        public string ObjectName
        {
            get
            {
                return string.Format(this.TypeName + ":{0}.{1}", Schema, Name);
            }
        }

        public string TypeName { get { return "USER_TABLE"; } }

        /// <summary>
        /// Set by the factory from the Key column of the table query.
        /// </summary>
        public string Key { get; set; }
    }
}
