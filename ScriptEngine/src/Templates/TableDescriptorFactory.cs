/*
 * Builds one table descriptor per database table from two SQL scripts loaded from files, with an
 * optional filter turned into a condition for each script. The first query returns one row per
 * table column. Rows are grouped by schema and table name in a dictionary, and each row appends to
 * the descriptor's parallel field lists. The second query returns one row per key column and uses
 * the same dictionary to attach key descriptors to tables already loaded, so it must run after the
 * first. The descriptors are returned as a list once both readers have been disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ScriptEngine.Templates
{
	/// <summary>
	/// Reads tables with one row per column, then attaches index and key columns from a second
	/// query.
	/// </summary>
	class TableDescriptorFactory : IDescriptorFactory
	{
		/// <summary>
		/// Runs both queries on the caller's connection, which must already be open because the
		/// code never opens it. The tables dictionary is the only state shared between the two
		/// passes.
		/// </summary>
		public List<IDescriptor> Create(System.Data.SqlClient.SqlConnection connection, ExecutionGraph.ScriptFilter Filter)
		{
            // Stays null when no filter is given, and that null is passed on to the script loader
            // as it is.
            string tablesCond = null;
            if (Filter != null)
            {
                // The condition is built against the FullName column that the tables script
                // exposes.
                tablesCond = Filter.GenerateCondition("FullName");
            }
            string cmdScript = FileUtils.LoadFile(@"Templates\scripts\get_tables.sql", tablesCond);



            // Keyed by "schema;table", e.g. "dbo;Orders", so all rows of one table land on one
            // descriptor and the key pass can find it by the same key.
            Dictionary<string, IDescriptor> tables = new Dictionary<string,IDescriptor>();

            using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = cmdScript;
                cmd.CommandType = System.Data.CommandType.Text;
                // Reuses the connection's timeout, in seconds, as the command timeout. A value of
                // 0 there would let the command run with no time limit.
                cmd.CommandTimeout = connection.ConnectionTimeout;
                using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Ordinals are looked up once before any row is read. GetOrdinal throws if the
                    // script returns no column of that name, so renaming a column in the script
                    // breaks this code before the first row.
                    int nameOrd = reader.GetOrdinal("Name");
                    int schemaOrd = reader.GetOrdinal("Schema");
                    int fileGroupOrd = reader.GetOrdinal("FileGroup");

                    int fieldNameOrd = reader.GetOrdinal("FieldName"); 
                    int fieldTypeOrd = reader.GetOrdinal("FieldType"); 
                    int fieldSizeOrd = reader.GetOrdinal("FieldSize");
                    // "Identitiy" must match the spelling of the column in get_tables.sql.
                    int identityOrd = reader.GetOrdinal("Identitiy");
                    int nullableOrd = reader.GetOrdinal("Nullable");
                    int collationOrd = reader.GetOrdinal("Collation");
                    int colDefOrd = reader.GetOrdinal("ColumnDefault");
                    int isPartOrd = reader.GetOrdinal("IsPartitionColumn");
                    int colComputedOrd = reader.GetOrdinal("ComputedDefinition");
                    int changeTrackingOrd = reader.GetOrdinal("ChangeTracking");
                    int lockEscOrd = reader.GetOrdinal("LockEscalation");
                    int persOrd = reader.GetOrdinal("Persisted");
                    int xmlschemaOrd = reader.GetOrdinal("XMLSchema");
                    int xmlcollectionOrd = reader.GetOrdinal("XMLCollection");
                    int xmldocOrd = reader.GetOrdinal("XMLDocument");
                    int rowGuidOrd = reader.GetOrdinal("RowGuidCol");
                    int notForReplOrd = reader.GetOrdinal("NotForReplication");

                    // This Key is a table-level value. It is not the Key column of the key query,
                    // which belongs to each key.
                    int keyOrd = reader.GetOrdinal("Key");

                    // Example: a table dbo.Orders with columns Id and Name arrives as two rows.
                    // The first row creates the descriptor under "dbo;Orders", and both rows
                    // append, giving FieldNames [Id, Name].
                    while(reader.Read())
                    { 
                        string tblName = reader.GetString(nameOrd);
                        string tblSchema = reader.GetString(schemaOrd);
                        IDescriptor table;
                        string fullName = tblSchema + ";" + tblName;
                        // Table-level values are taken from the first row of each table; later
                        // rows only add columns.
                        if (!tables.TryGetValue(fullName, out table))
                        {
                            table = new TableDescriptor();
                            tables.Add(fullName, table);
                            // GetString throws on NULL, so the query must return non-null strings
                            // in these columns.
                            string fileGroup = reader.GetString(fileGroupOrd);
                            string chgTracking = reader.GetString(changeTrackingOrd);


                            ((Templates.TableDescriptor)table).Name = tblName;
                            ((Templates.TableDescriptor)table).Schema = tblSchema;
                            ((Templates.TableDescriptor)table).FileGroup = fileGroup;
                            ((Templates.TableDescriptor)table).ChangeTracking = chgTracking;
                            ((Templates.TableDescriptor)table).LockEscalation = reader.GetString(lockEscOrd);
                            ((Templates.TableDescriptor)table).Key = reader.GetString(keyOrd);
                        }

                        // Every per-column value is also read with GetString, so none of these
                        // columns may be NULL, and sizes and identity flags arrive as text.
                        // Position i in each field list describes the same column, so all the
                        // lists must be appended together for every row.
                        string fieldName = reader.GetString(fieldNameOrd);
                        string fieldType = reader.GetString(fieldTypeOrd);
                        string fieldSize = reader.GetString(fieldSizeOrd);
                        string fieldIdentity = reader.GetString(identityOrd);
                        string nullable = reader.GetString(nullableOrd);
                        string collation = reader.GetString(collationOrd);
                        string fieldDef = reader.GetString(colDefOrd);
                        string computedDef = reader.GetString(colComputedOrd);
                        string persd = reader.GetString(persOrd);
                        string xmlschema = reader.GetString(xmlschemaOrd);
                        string xmlcollection = reader.GetString(xmlcollectionOrd);
                        string xmldoc = reader.GetString(xmldocOrd);
                        string rowguid = reader.GetString(rowGuidOrd);
                        string notForRepl = reader.GetString(notForReplOrd);


                        ((Templates.TableDescriptor)table).FieldNames.Add(fieldName);
                        ((Templates.TableDescriptor)table).FieldTypes.Add(fieldType);
                        ((Templates.TableDescriptor)table).FieldSizes.Add(fieldSize);
                        ((Templates.TableDescriptor)table).Identities.Add(fieldIdentity);
                        ((Templates.TableDescriptor)table).Nullables.Add(nullable);
                        ((Templates.TableDescriptor)table).FieldDefault.Add(fieldDef);
                        ((Templates.TableDescriptor)table).Collations.Add(collation);
                        ((Templates.TableDescriptor)table).ComputedDefinitions.Add(computedDef);
                        ((Templates.TableDescriptor)table).Persisted.Add(persd);

                        ((Templates.TableDescriptor)table).XMLSchemas.Add(xmlschema);
                        ((Templates.TableDescriptor)table).XMLCollections.Add(xmlcollection);
                        ((Templates.TableDescriptor)table).XMLDocuments.Add(xmldoc);
                        ((Templates.TableDescriptor)table).RowGuidCols.Add(rowguid);
                        ((Templates.TableDescriptor)table).NotForReplicartions.Add(notForRepl);

                        

                        // Partition columns are also kept in the full field list, so they appear
                        // in both.
                        bool isPartition = reader.GetBoolean(isPartOrd);
                        // The flag above comes from GetBoolean, which needs a non-null bit value
                        // in the script's result.
                        if (isPartition)
                        {
                            ((Templates.TableDescriptor)table).PartitionFieldNames.Add(fieldName);
                        }
                    }
                }
            }

            // The key query filters on a different column name, so its condition is generated
            // again.
            if (Filter != null)
            {
                // When no filter is given, tablesCond is still null, so both scripts run without a
                // condition together.
                tablesCond = Filter.GenerateCondition("FullTableName");
            }

            cmdScript = FileUtils.LoadFile(@"Templates\scripts\get_primary_keys.sql", tablesCond);

            // Unlike the first query, this command keeps the default command timeout.
            using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = cmdScript;
                cmd.CommandType = System.Data.CommandType.Text;
                using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
                {
                    // As in the first pass, every ordinal must exist in the key script's result.
                    // FileGroup and Key here describe the key, not the table.
                    int tableOrd = reader.GetOrdinal("TableName");
                    int schemaOrd = reader.GetOrdinal("Schema");
                    int fileGroupOrd = reader.GetOrdinal("FileGroup");
                    int keyOrd = reader.GetOrdinal("IndexName");
                    int pktypeOrd = reader.GetOrdinal("PKType");
                    int propOrd = reader.GetOrdinal("Properties");

                    int columnOrd = reader.GetOrdinal("ColumnName");
                    int orderOrd = reader.GetOrdinal("Order");
                    int partitionOrd = reader.GetOrdinal("IsPartitionColumn");
                    int constraintOrd = reader.GetOrdinal("ConstraintType");
                    int systemNamedOrd = reader.GetOrdinal("IsSystemNamed");
                    int keyOnlyOrd = reader.GetOrdinal("Key");


                    // Each row is one column of one index. Rows of the same index on the same
                    // table are merged into one key descriptor by name.
                    while (reader.Read())
                    {
                        string tableName = reader.GetString(tableOrd);
                        string schemaName = reader.GetString(schemaOrd);
                        string index = reader.GetString(keyOrd);

                        IDescriptor table;
                        // Uses the same "schema;table" form as the first pass, so the lookup only
                        // succeeds when both scripts return identical schema and table text.
                        string fullName = schemaName + ";" + tableName;
                        // Every key row must belong to a table loaded by the first query, so both
                        // filters must select the same tables.
                        if (!tables.TryGetValue(fullName, out table))
                        {
                            throw new Exception("for index " + index + " table [" + schemaName + "].[" + tableName + "] is not found");
                        }
                        IDescriptor key;

                        // Keys are looked up per table by index name, so two tables may each have
                        // an index with the same name without clashing.
                        if (!((Templates.TableDescriptor)table).Keys.TryGetValue(index, out key))
                        {
                            key = new KeyDescriptor();
                            ((Templates.TableDescriptor)table).Keys.Add(index, key);
                                                
                            // Like the table-level values, key-level values come only from the
                            // first row of each index, and GetString and GetBoolean need them
                            // non-null.
                            bool isSystemNamed = reader.GetBoolean(systemNamedOrd);
                            string fileGroup = reader.GetString(fileGroupOrd);
                            string pktype = reader.GetString(pktypeOrd);
                            string prop = reader.GetString(propOrd);
                            string constraintType = reader.GetString(constraintOrd);
                            string key_only = reader.GetString(keyOnlyOrd);

                            ((Templates.KeyDescriptor)key).FileGroup = fileGroup;
                            // Name stays unset for system-generated names so they are not scripted
                            // explicitly; SystemName always holds the real index name.
                            if (!isSystemNamed)
                            {
                                ((Templates.KeyDescriptor)key).Name = index;
                            }
                            ((Templates.KeyDescriptor)key).SystemName = index;
                            ((Templates.KeyDescriptor)key).PKType = pktype;
                            ((Templates.KeyDescriptor)key).Properties = prop;
                            ((Templates.KeyDescriptor)key).ConstraintType = constraintType;
                            ((Templates.KeyDescriptor)key).Schema = schemaName;
                            ((Templates.KeyDescriptor)key).TableName = tableName;
                            ((Templates.KeyDescriptor)key).Key = key_only;
                        }
                        // Key columns are added in row order, so the query's ordering sets the
                        // column order of each key.
                        string column = reader.GetString(columnOrd);
                        // For a two-column key (CustomerId, OrderDate), two rows arrive and give
                        // FieldNames [CustomerId, OrderDate], with the matching entries of
                        // FieldOrders at the same positions.
                        string order = reader.GetString(orderOrd);


                        ((Templates.KeyDescriptor)key).FieldNames.Add(column);
                        ((Templates.KeyDescriptor)key).FieldOrders.Add(order);
                        // Partition key columns also stay in FieldNames, as in the table pass.
                        bool isPartition = reader.GetBoolean(partitionOrd);
                        if (isPartition)
                        {
                            ((Templates.KeyDescriptor)key).PartitionFieldNames.Add(column);
                        }
                    }
                }
            }

            // Tables with no rows in the key query are still returned, just without key
            // descriptors added here. The list follows the dictionary's enumeration order, which
            // .NET does not promise to match insertion order.
            return tables.Values.ToList();
            
		}

        /// <summary>
        /// Returns a new empty TableDescriptor on every call, without touching the database.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new TableDescriptor();
        }
    }
}
