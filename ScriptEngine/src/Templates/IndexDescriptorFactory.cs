/*
 * Reads index metadata from SQL Server with the get_indexes.sql script, narrowed by the filter's
 * condition on FullName when a filter is given, and builds IndexDescriptor objects from the rows.
 * A dictionary keyed by schema, table and index collects the rows while the reader streams them.
 * The first row of an index creates its descriptor and sets its index-level values, and every row
 * then adds its column to the key, include or partition lists. GetDescriptorPrototype only returns
 * an empty IndexDescriptor and never touches the database.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Each reader row is one index column; the rows are grouped into a single IndexDescriptor per
    /// schema, table and index.
    /// </summary>
    class IndexDescriptorFactory : IDescriptorFactory
    {
        /// <summary>
        /// A null Filter leaves the condition null, and LoadFile receives that null unchanged.
        /// </summary>
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string condition = null;
            if (Filter != null)
            {
                condition = Filter.GenerateCondition("FullName");
            }
            string sql = FileUtils.LoadFile(@"Templates\scripts\get_indexes.sql", condition);

            // The default string comparer is ordinal and case-sensitive, so keys that differ only
            // in letter case, such as "dbo;T;IX_a" and "dbo;T;ix_a", produce two separate
            // descriptors.
            Dictionary<string, IDescriptor> result = new Dictionary<string, IDescriptor>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = sql;
                cmd.CommandType = System.Data.CommandType.Text;
                // ConnectionTimeout is the wait for opening the connection, in seconds, and it is
                // reused here as the time limit for running the query.
                cmd.CommandTimeout = connection.ConnectionTimeout;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // GetOrdinal throws IndexOutOfRangeException for a missing column, so the
                    // script must return every column named here, even those that are looked up
                    // but never read.
                    int table = reader.GetOrdinal("TableName");
                    int index = reader.GetOrdinal("IndexName");
                    // This reads the same TableName column as table above.
                    int tabledef = reader.GetOrdinal("TableName");
                    int schema = reader.GetOrdinal("Schema");
                    int filegroup = reader.GetOrdinal("FileGroup");
                    int indextype = reader.GetOrdinal("IndexType");
                    int properties = reader.GetOrdinal("Properties");
                    int field = reader.GetOrdinal("FieldName");
                    int order = reader.GetOrdinal("Order");
                    int isinc = reader.GetOrdinal("IsIncludedColumn");
                    int Ispartition = reader.GetOrdinal("IsPartitionColumn");
                    int KeyOrdinal = reader.GetOrdinal("KeyOrdinal");
                    int quotedIdentifier = reader.GetOrdinal("QuotedIdentifier");
                    int ansiNulls = reader.GetOrdinal("AnsiNulls");
                    int ArithAbort = reader.GetOrdinal("ArithAbort");
                    int AnsiPadding = reader.GetOrdinal("AnsiPadding");
                    int FilterDefinition = reader.GetOrdinal("FilterDefinition");
                    int PrimaryXMLIndex = reader.GetOrdinal("PrimaryXMLIndex");
                    int SecondaryXMLIndex = reader.GetOrdinal("SecondaryXMLIndex");
                    int SecondaryXMLIndexType = reader.GetOrdinal("SecondaryXMLIndexType");
                    int Key = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        string indexn = reader.GetString(index);
                        string tablen = reader.GetString(table);
                        // GetString throws on DBNull, so every text column read in this loop must
                        // be non-null in every row, including FilterDefinition and the XML index
                        // columns.
                        string s = reader.GetString(schema);
                        // The key is "schema;table;index", because index names repeat across
                        // tables.
                        string key = s + ";" + tablen + ";" + indexn;
                        IDescriptor descriptor;
                        // The index-level values are taken from the first row of each index only.
                        if (!result.TryGetValue(key, out descriptor))
                        {
                            descriptor = new IndexDescriptor();
                            result.Add(key, descriptor);

                            ((IndexDescriptor)descriptor).IndexName = indexn;
                            ((IndexDescriptor)descriptor).TableName = tablen;
                            ((IndexDescriptor)descriptor).Schema = s;
                            ((IndexDescriptor)descriptor).FileGroup = reader.GetString(filegroup);
                            ((IndexDescriptor)descriptor).IndexType = reader.GetString(indextype);
                            ((IndexDescriptor)descriptor).Properties = reader.GetString(properties);
                            ((IndexDescriptor)descriptor).QuotedIdentifier = reader.GetString(quotedIdentifier);
                            ((IndexDescriptor)descriptor).AnsiNulls = reader.GetString(ansiNulls);
                            ((IndexDescriptor)descriptor).ArithAbort = reader.GetString(ArithAbort);
                            ((IndexDescriptor)descriptor).AnsiPadding = reader.GetString(AnsiPadding);
                            ((IndexDescriptor)descriptor).FilterDefinition = reader.GetString(FilterDefinition);
                            ((IndexDescriptor)descriptor).PrimaryXMLIndex = reader.GetString(PrimaryXMLIndex);
                            ((IndexDescriptor)descriptor).SecondaryXMLIndex = reader.GetString(SecondaryXMLIndex);
                            ((IndexDescriptor)descriptor).SecondaryXMLIndexType = reader.GetString(SecondaryXMLIndexType);
                            ((IndexDescriptor)descriptor).Key = reader.GetString(Key);

                        }
                        // This runs for every row, so the column lists follow the order of the
                        // rows returned by the query.
                        string fn = reader.GetString(field);
                        // Order is kept as text and added together with the field name, so
                        // FieldNames and FieldOrders always grow together and match by position.
                        string o = reader.GetString(order);
                        bool ii = reader.GetBoolean(isinc);
                        // GetInt32 and GetBoolean do not convert values, so the query must return
                        // KeyOrdinal as int and the two flags as bit.
                        int keyOrdinal = reader.GetInt32(KeyOrdinal);
                        // Routing example: a row with IsIncludedColumn false, IsPartitionColumn
                        // true and KeyOrdinal 0 lands only in PartitionFieldNames, and with
                        // KeyOrdinal 2 it is also added to FieldNames and FieldOrders. An included
                        // column that is also a partition column lands in both the include list
                        // and the partition list.
                        bool ispart = reader.GetBoolean(Ispartition);
                        // Included columns go only to the include list.
                        if (ii)
                        {
                            ((IndexDescriptor)descriptor).IncludeFieldNames.Add(fn);
                        }
                        else if (!ispart || keyOrdinal > 0)
                        {
                            ((IndexDescriptor)descriptor).FieldNames.Add(fn);
                            ((IndexDescriptor)descriptor).FieldOrders.Add(o);
                        }
                        // Partition membership is checked separately, so a key column can also be
                        // a partition column.
                        if (ispart)
                        {
                            ((IndexDescriptor)descriptor).PartitionFieldNames.Add(fn);
                        }

                    }
                }
            }

            // There is one descriptor for each distinct key, and a query with no rows gives an
            // empty list.
            return result.Values.ToList();
        }

        /// <summary>
        /// The descriptor comes back with none of its values set, for callers that need an instance
        /// without querying the database.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new IndexDescriptor();
        }
    }
}
