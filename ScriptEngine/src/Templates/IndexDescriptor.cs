/*
 * Describes one index for the index template. Fields always holds nine keys, possibly with null
 * values, but adds QuotedIdentifier, AnsiNulls, ArithAbort, AnsiPadding and FilterDefinition only
 * when they are non-empty, so template tests on those keys find them absent. Collections exposes
 * the key columns as a two-column row set. The include and partition columns are one-column sets,
 * added only when they have entries.
 */
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class IndexDescriptor : IDescriptor
    {
        public string IndexName { get; set; }
        public string TableName { get; set; }
        public string Schema { get; set; }
        public string FileGroup { get; set; }
        public string IndexType { get; set; }
        public string Properties { get; set; }
        public string QuotedIdentifier { get; set; }
        public string AnsiNulls { get; set; }
        public string ArithAbort { get; set; }
        public string AnsiPadding { get; set; }
        public string FilterDefinition { get; set; }
        public string PrimaryXMLIndex { get; set; }
        public string SecondaryXMLIndex { get; set; }
        public string SecondaryXMLIndexType { get; set; }
        public List<string> FieldNames { get; set; }
        public List<string> FieldOrders { get; set; }
        public List<string> IncludeFieldNames { get; set; }
        public List<string> PartitionFieldNames { get; set; }

        /// <summary>
        /// The lists start empty, so Collections can read Count and add them without null checks.
        /// </summary>
        public IndexDescriptor()
        {
            FieldNames = new List<string>();
            FieldOrders = new List<string>();
            IncludeFieldNames = new List<string>();
            PartitionFieldNames = new List<string>();
        }

        public Dictionary<string, string> Fields
        {
            get
            {
                // A new dictionary is built on each read. None of these names clash with the row
                // names FieldName, Order, IncludeFieldName or PartitionFieldName, which the for
                // function would reject as duplicates.
                Dictionary<string, string> result = new Dictionary<string, string>();
                result.Add("Schema", Schema);
                result.Add("Table", TableName);
                result.Add("IndexName", IndexName);
                result.Add("FileGroup", FileGroup);
                result.Add("IndexType", IndexType);
                result.Add("Properties", Properties);
                result.Add("PrimaryXMLIndex", PrimaryXMLIndex);
                result.Add("SecondaryXMLIndex", SecondaryXMLIndex);
                result.Add("SecondaryXMLIndexType", SecondaryXMLIndexType);
                if (!string.IsNullOrEmpty(QuotedIdentifier))
                {
                    result.Add("QuotedIdentifier", QuotedIdentifier);
                }
                if (!string.IsNullOrEmpty(AnsiNulls))
                {
                    result.Add("AnsiNulls", AnsiNulls);
                }
                if (!string.IsNullOrEmpty(ArithAbort))
                {
                    result.Add("ArithAbort", ArithAbort);
                }
                if (!string.IsNullOrEmpty(AnsiPadding))
                {
                    result.Add("AnsiPadding", AnsiPadding);
                }
                if (!string.IsNullOrEmpty(FilterDefinition))
                {
                    result.Add("FilterDefinition", FilterDefinition);
                }
                return result;
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                Dictionary<string, Dictionary<string, List<string>>> result = new Dictionary<string, Dictionary<string, List<string>>>();
                {
                    Dictionary<string, List<string>> fields = new Dictionary<string, List<string>>();
                    // These are the descriptor's own list objects, not copies. for takes one
                    // list's count and indexes both by position, so the two lists must be the same
                    // length; for example, names [a, b] with orders [ASC, DESC] give the rows "a
                    // ASC" and "b DESC".
                    fields.Add("FieldName", FieldNames);
                    fields.Add("Order", FieldOrders);
                    result.Add("Fields", fields);
                }
                // Leaving IncludeFields and PartitionFields out when empty makes the template's
                // if_cont_coll checks drop the INCLUDE and partition clauses.
                if (IncludeFieldNames.Count > 0)
                {
                    Dictionary<string, List<string>> includeFields = new Dictionary<string, List<string>>();
                    includeFields.Add("IncludeFieldName", IncludeFieldNames);
                    result.Add("IncludeFields", includeFields);
                }
                if (PartitionFieldNames.Count > 0)
                {
                    Dictionary<string, List<string>> partitionFields = new Dictionary<string, List<string>>();
                    partitionFields.Add("PartitionFieldName", PartitionFieldNames);
                    result.Add("PartitionFields", partitionFields);
                }
                return result;
            }
        }

        public string ObjectName
        {
            get
            {
                // The table is not part of the name: IndexName "IX_A" in schema "dbo" gives
                // "INDEX:dbo.IX_A".
                return string.Format(TypeName + ":{0}.{1}", Schema, IndexName);
            }
        }

        public string TypeName
        {
            get { return "INDEX"; }
        }
        public string Key { get; set; }
    }
}
