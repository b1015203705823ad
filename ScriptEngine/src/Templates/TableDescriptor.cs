/*
 * Holds one table's metadata and presents it to the template engine as a flat field dictionary and
 * named groups of string lists. Column attributes live in separate lists that are read side by
 * side by position. Keys maps to KeyDescriptor objects, whose data Collections flattens into a
 * further set of parallel lists. Fields and Collections build new dictionaries on each read but
 * put the descriptor's own List instances into them.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class TableDescriptor : IDescriptor
    {
        /// <summary>
        /// Cache behind ObjectName, set on its first read.
        /// </summary>
        string objectName;

        public string Schema { get; set; }
        public string Name { get; set; }
        public string ANSINULLS { get; set; }
        public string QUOTEDIDENTIFIER { get; set; }
        public string FileGroup { get; set; }
        public string TextImageInfo { get; set; }
        public string ChangeTracking { get; set; }
        public string LockEscalation { get; set; }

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

        /// <summary>
        /// Values must be KeyDescriptor instances, since Collections casts each one.
        /// </summary>
        public Dictionary<string, IDescriptor> Keys { get; set; }

        /// <summary>
        /// Every list and the key dictionary start empty rather than null, so Collections can add
        /// and count them without checks.
        /// </summary>
        public TableDescriptor()
        {
            FieldNames = new List<string>();
            FieldTypes = new List<string>();
            Identities = new List<string>();
            FieldSizes = new List<string>();
            FieldDefault = new List<string>();
            Collations = new List<string>();
            Nullables = new List<string>();
            PartitionFieldNames = new List<string>();
            ComputedDefinitions = new List<string>();
            Keys = new Dictionary<string, IDescriptor>();
            Persisted = new List<string>();
            XMLSchemas = new List<string>();
            XMLCollections = new List<string>();
            XMLDocuments = new List<string>();
            RowGuidCols = new List<string>();
            NotForReplicartions = new List<string>();
        }

        /// <summary>
        /// Template names differ from property names in places: Name appears as Table, and
        /// ANSINULLS as ANSI_NULLS. ChangeTracking and LockEscalation are left out entirely when
        /// null or empty, so a template must test for their presence instead of reading an empty
        /// value.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();
                fields.Add("Schema", Schema);
                fields.Add("Table", Name);
                fields.Add("ANSI_NULLS", ANSINULLS);
                fields.Add("QUOTED_IDENTIFIER", QUOTEDIDENTIFIER);
                fields.Add("FileGroup", FileGroup);
                fields.Add("TextImageInfo", TextImageInfo);
                if (!String.IsNullOrEmpty(ChangeTracking))
                {
                    fields.Add("ChangeTracking", ChangeTracking);
                }
                if (!String.IsNullOrEmpty(LockEscalation))
                {
                    fields.Add("LockEscalation", LockEscalation);
                }
                return fields;
            }
        }
        /// <summary>
        /// Always returns the Fields group, adds PartitionFields only when there are partition
        /// columns, and adds Keys only when at least one key exists.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                Dictionary<string, Dictionary<string, List<string>>> collections = new Dictionary<string, Dictionary<string, List<string>>>();
                Dictionary<string, List<string>> fldsDict = new Dictionary<string, List<string>>();
                // These are the descriptor's own lists, not copies, so later changes to them show
                // up in the returned group; their lengths are not compared here.
                fldsDict.Add("FieldName", FieldNames);
                fldsDict.Add("FieldType", FieldTypes);
                fldsDict.Add("Identity", Identities);
                fldsDict.Add("FieldSize", FieldSizes);
                fldsDict.Add("Collation", Collations);
                fldsDict.Add("FieldDefault", FieldDefault);
                fldsDict.Add("Nullable", Nullables);
                fldsDict.Add("ComputedDefinition", ComputedDefinitions);
                fldsDict.Add("Persisted", Persisted);

                fldsDict.Add("XMLSchema", XMLSchemas);
                fldsDict.Add("XMLCollection", XMLCollections);
                fldsDict.Add("XMLDocument", XMLDocuments);
                fldsDict.Add("RowGuidCol", RowGuidCols);
                fldsDict.Add("NotForReplication", NotForReplicartions);
                
                collections.Add("Fields", fldsDict);

                if (PartitionFieldNames.Count > 0)
                {
                    Dictionary<string, List<string>> partitionDict = new Dictionary<string, List<string>>();
                    partitionDict.Add("PartitionFieldName", PartitionFieldNames);
                    collections.Add("PartitionFields", partitionDict);
                }

                List<string> pkNames = new List<string>(), systemPKNames = new List<string>(), pkTypes = new List<string>(), properties = new List<string>(), fileGroups = new List<string>(),
                    constraintTypes = new List<string>(), orderedKeys = new List<string>(), orderedOrders = new List<string>(), orderedPartitions = new List<string>();


                // Each key adds exactly one entry to every list, so index i in all nine lists
                // describes the same key. A null or empty name is stored as an empty string.
                foreach (KeyValuePair<string, IDescriptor> keyKV in Keys)
                {
                    KeyDescriptor key = (KeyDescriptor)keyKV.Value;
                    if (!String.IsNullOrEmpty(key.Name))
                    {
                        pkNames.Add(key.Name);
                    }
                    else
                    {
                        pkNames.Add("");
                    }
                    systemPKNames.Add(key.SystemName);
                    pkTypes.Add(key.PKType);
                    properties.Add(key.Properties);
                    fileGroups.Add(key.FileGroup);
                    constraintTypes.Add(key.ConstraintType);
                    // Key column names, sort orders and partition columns are flattened to comma
                    // strings; for example, Id and Date give Id,Date.
                    orderedKeys.Add(JoinStrings(key.FieldNames));
                    orderedOrders.Add(JoinStrings(key.FieldOrders));
                    orderedPartitions.Add(JoinStrings(key.PartitionFieldNames));
                }

                // Gets a fresh dictionary here, while the Fields group keeps the earlier one.
                fldsDict = new Dictionary<string, List<string>>();
                if (pkNames.Count > 0)
                {
                    fldsDict.Add("PKNames", pkNames);
                    fldsDict.Add("SystemPKNames", systemPKNames);
                    fldsDict.Add("PKTypes", pkTypes);
                    fldsDict.Add("PKProperties", properties);
                    fldsDict.Add("PKFileGroups", fileGroups);
                    fldsDict.Add("ConstraintTypes", constraintTypes);
                    fldsDict.Add("KeysSequence", orderedKeys);
                    fldsDict.Add("FieldOrdersSequence", orderedOrders);
                    fldsDict.Add("PartitionFieldNamesSequence", orderedPartitions);

                    collections.Add("Keys", fldsDict);
                }

                return collections;
            }
        }

        /// <summary>
        /// Joins with commas and no spaces. An empty list gives an empty string, and a single item
        /// comes back unchanged.
        /// </summary>
        static string JoinStrings(List<string> strings)
        {
            string joinStr = "";
            for (int i = 0; i < strings.Count; i++)
            {
                joinStr += strings[i];
                if (i < strings.Count - 1)
                {
                    joinStr += ",";
                }
            }
            return joinStr;
        }

        /// <summary>
        /// Built on first read and cached; schema dbo and name Orders give USER_TABLE:dbo.Orders.
        /// Later changes to Schema or Name are not reflected.
        /// </summary>
        public string ObjectName
        {
            get {
                if (objectName == null)
                {
                    objectName = String.Format(TypeName+":{0}.{1}", Schema, Name);
                }
                return objectName;
            }
        }

        /// <summary>
        /// Fixed type tag used as the prefix of ObjectName.
        /// </summary>
        public string TypeName
        {
            get { return "USER_TABLE"; }
        }

        public string Key { get; set; }
    }
}
