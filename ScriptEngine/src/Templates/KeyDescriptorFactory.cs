/*
 * Reads key constraints from an open SQL Server connection and turns them into KeyDescriptor
 * objects. The query returns one row per key column. Rows that share schema, table and index name
 * are folded into a single descriptor: the first row of a group sets its single-valued properties,
 * and every row appends that row's column to the lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class KeyDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            // Groups descriptors by the composite string key built in the read loop.
            Dictionary<string, IDescriptor> desDict = new Dictionary<string, IDescriptor>();

            string cmd = FileUtils.LoadFile(@"Templates\scripts\get_primary_keys.sql");

            using (SqlCommand cm = new SqlCommand())
            {
                cm.Connection = connection;
                cm.CommandText = cmd;
                cm.CommandType = System.Data.CommandType.Text;
                // The command timeout is taken from the connection's ConnectionTimeout, so both
                // waits use the same number of seconds.
                cm.CommandTimeout = connection.ConnectionTimeout;
                using (SqlDataReader dr = cm.ExecuteReader())
                {
                    // Ordinals are resolved once before the loop. A missing column name makes
                    // GetOrdinal throw before any row is read.
                    int tableNameOrdinal = dr.GetOrdinal("TableName");
                    int schemaOrdinal = dr.GetOrdinal("Schema");
                    int fileGroupOrdinal = dr.GetOrdinal("FileGroup");
                    int indexNameOrdinal = dr.GetOrdinal("IndexName");
                    int pkTypeOrdinal = dr.GetOrdinal("PKType");
                    int propertiesOrdinal = dr.GetOrdinal("Properties");
                    int columnNameOrdinal = dr.GetOrdinal("ColumnName");
                    int orderOrdinal = dr.GetOrdinal("Order");
                    int isPartitionColumnOrdinal = dr.GetOrdinal("IsPartitionColumn");
                    int constraintTypeOrdinal = dr.GetOrdinal("ConstraintType");
                    int isSystemNamedOrdinal = dr.GetOrdinal("IsSystemNamed");
                    int keyOrdinal = dr.GetOrdinal("Key");

                    while (dr.Read())
                    {
                        // GetString and GetBoolean throw on a database NULL, so the query must
                        // return a value in every one of these columns.
                        string tableName = dr.GetString(tableNameOrdinal);
                        string schema = dr.GetString(schemaOrdinal);
                        string indexName = dr.GetString(indexNameOrdinal);
                        // For schema "dbo", table "Orders" and index "PK_Orders" the key is
                        // "dbo;Orders;PK_Orders". Every column row of that constraint maps to the
                        // same entry.
                        string key = schema + ';' + tableName + ';' + indexName;

                        IDescriptor des;
                        // Only the first row of a group creates the descriptor and reads the
                        // single-valued columns. Later rows of the same group skip this block and
                        // only add their column.
                        if (!desDict.TryGetValue(key, out des))
                        {
                            des = new KeyDescriptor();
                            desDict.Add(key, des);

                            bool isSystemNamed = dr.GetBoolean(isSystemNamedOrdinal);


                            ((KeyDescriptor)des).FileGroup = dr.GetString(fileGroupOrdinal);
                            // A system-named constraint keeps Name null, which removes PKName from
                            // Fields. SystemName is set either way.
                            if (!isSystemNamed)
                            {
                                ((KeyDescriptor)des).Name = indexName;
                            }
                            ((KeyDescriptor)des).SystemName = indexName;
                            ((KeyDescriptor)des).PKType = dr.GetString(pkTypeOrdinal);
                            ((KeyDescriptor)des).Properties = dr.GetString(propertiesOrdinal);
                            ((KeyDescriptor)des).ConstraintType = dr.GetString(constraintTypeOrdinal);
                            ((KeyDescriptor)des).Schema = schema;
                            ((KeyDescriptor)des).TableName = tableName;
                            ((KeyDescriptor)des).Key = dr.GetString(keyOrdinal);
                        }

                        // Columns are appended in the order the query returns them. Two rows,
                        // OrderId then LineNo, give FieldNames [OrderId, LineNo] with the matching
                        // orders at the same indexes.
                        string fieldName = dr.GetString(columnNameOrdinal);
                        string order = dr.GetString(orderOrdinal);

                        ((KeyDescriptor)des).FieldNames.Add(fieldName);
                        ((KeyDescriptor)des).FieldOrders.Add(order);

                        // A partition column is recorded in both FieldNames and
                        // PartitionFieldNames.
                        bool isPartitionColumn = dr.GetBoolean(isPartitionColumnOrdinal);
                        if (isPartitionColumn)
                        {
                            ((KeyDescriptor)des).PartitionFieldNames.Add(fieldName);
                        }
                    }
                }
            }
            // One descriptor per distinct schema;table;index key.
            return desDict.Values.ToList();
        }

        /// <summary>
        /// Returns an empty KeyDescriptor without touching the database.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new KeyDescriptor();
        }
    }
}
