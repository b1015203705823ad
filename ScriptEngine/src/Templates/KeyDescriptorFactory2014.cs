/*
 * Reads key constraints for the 2014 templates and returns them as KeyDescriptor2014 objects. It
 * runs get_primary_keys_2014.sql, which yields one row per key column and also carries a
 * BucketCount column. Rows with the same schema, table and index name are folded into one
 * descriptor. The first such row sets the single-valued properties, including BucketCount, and
 * every row appends its column name, sort order and, when flagged, its partition column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class KeyDescriptorFactory2014 : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            // Maps the composite key "schema;table;index" to the descriptor built for it.
            Dictionary<string, IDescriptor> desDict = new Dictionary<string, IDescriptor>();

            string cmd = FileUtils.LoadFile(@"Templates\scripts\get_primary_keys_2014.sql");

            using (SqlCommand cm = new SqlCommand())
            {
                cm.Connection = connection;
                cm.CommandText = cmd;
                cm.CommandType = System.Data.CommandType.Text;
                // Uses the connection's ConnectionTimeout value as the command timeout as well.
                cm.CommandTimeout = connection.ConnectionTimeout;
                using (SqlDataReader dr = cm.ExecuteReader())
                {
                    int tableNameOrdinal = dr.GetOrdinal("TableName");
                    int schemaOrdinal = dr.GetOrdinal("Schema");
                    int fileGroupOrdinal = dr.GetOrdinal("FileGroup");
                    int indexNameOrdinal = dr.GetOrdinal("IndexName");
                    int pkTypeOrdinal = dr.GetOrdinal("PKType");
                    int propertiesOrdinal = dr.GetOrdinal("Properties");
                    int columnNameOrdinal = dr.GetOrdinal("ColumnName");
                    int orderOrdinal = dr.GetOrdinal("Order");
                    // The partition flag is read with GetBoolean, so the query must return it as a
                    // bit.
                    int isPartitionColumnOrdinal = dr.GetOrdinal("IsPartitionColumn");
                    int constraintTypeOrdinal = dr.GetOrdinal("ConstraintType");
                    int isSystemNamedOrdinal = dr.GetOrdinal("IsSystemNamed");
                    // This column must exist in the 2014 query, or GetOrdinal throws before any
                    // row is read.
                    int bucketCountOrdinal = dr.GetOrdinal("BucketCount");
                    int keyOrdinal = dr.GetOrdinal("Key");

                    while (dr.Read())
                    {
                        // GetString throws on a database NULL, so these columns must never be NULL
                        // in the result set.
                        string tableName = dr.GetString(tableNameOrdinal);
                        string schema = dr.GetString(schemaOrdinal);
                        string indexName = dr.GetString(indexNameOrdinal);
                        // For schema "sales", table "Cart" and index "PK_Cart" this builds
                        // "sales;Cart;PK_Cart". All rows for that key share one descriptor.
                        string key = schema + ';' + tableName + ';' + indexName;

                        IDescriptor des;
                        // Single-valued properties come from the first row of each group only.
                        // Differing values on later rows of the same key are not read.
                        if (!desDict.TryGetValue(key, out des))
                        {
                            des = new KeyDescriptor2014();
                            desDict.Add(key, des);

                            bool isSystemNamed = dr.GetBoolean(isSystemNamedOrdinal);


                            ((KeyDescriptor2014)des).FileGroup = dr.GetString(fileGroupOrdinal);
                            // Name stays null for system-named constraints, so Fields leaves out
                            // PKName. SystemName is set either way.
                            if (!isSystemNamed)
                            {
                                ((KeyDescriptor2014)des).Name = indexName;
                            }
                            ((KeyDescriptor2014)des).SystemName = indexName;
                            ((KeyDescriptor2014)des).PKType = dr.GetString(pkTypeOrdinal);
                            ((KeyDescriptor2014)des).Properties = dr.GetString(propertiesOrdinal);
                            ((KeyDescriptor2014)des).ConstraintType = dr.GetString(constraintTypeOrdinal);
                            ((KeyDescriptor2014)des).Schema = schema;
                            ((KeyDescriptor2014)des).TableName = tableName;
                            ((KeyDescriptor2014)des).BucketCount = dr.GetString(bucketCountOrdinal);
                            ((KeyDescriptor2014)des).Key = dr.GetString(keyOrdinal);
                        }

                        // Each row adds exactly one entry to FieldNames and one to FieldOrders, in
                        // the order the reader returns rows.
                        string fieldName = dr.GetString(columnNameOrdinal);
                        string order = dr.GetString(orderOrdinal);

                        ((KeyDescriptor2014)des).FieldNames.Add(fieldName);
                        ((KeyDescriptor2014)des).FieldOrders.Add(order);

                        // Flagged columns are added to PartitionFieldNames on top of FieldNames.
                        bool isPartitionColumn = dr.GetBoolean(isPartitionColumnOrdinal);
                        if (isPartitionColumn)
                        {
                            ((KeyDescriptor2014)des).PartitionFieldNames.Add(fieldName);
                        }
                    }
                }
            }
            // Returns one KeyDescriptor2014 per distinct key built above.
            return desDict.Values.ToList();
        }

        /// <summary>
        /// Builds an empty KeyDescriptor2014 without running any query.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new KeyDescriptor2014();
        }
    }
}
