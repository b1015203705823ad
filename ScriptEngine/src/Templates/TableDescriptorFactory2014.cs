/*
 * Builds TableDescriptor2014 objects from two queries run in order on the same connection.
 * get_tables_2014.sql returns one row per table column; rows are grouped by schema and table name,
 * the first row sets the table-level values and every row appends that column's attributes.
 * get_primary_keys_2014.sql then returns one row per key column, and each row is attached to its
 * already built table, creating the KeyDescriptor2014 the first time its index name appears. The
 * key pass depends on the table pass, so the two cannot be swapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ScriptEngine.ExecutionGraph;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
    internal class TableDescriptorFactory2014 : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string paramCondition = null;
            if (Filter != null)
            {
                // Tables are filtered on FullName, while the key query later filters on
                // FullTableName. With a null Filter, both scripts run unmodified.
                paramCondition = Filter.GenerateCondition("FullName");
            }
            string script = FileUtils.LoadFile(@"Templates\scripts\get_tables_2014.sql", paramCondition);

            Dictionary<string, IDescriptor> descriptors = new Dictionary<string, IDescriptor>(); 
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = script;
                command.CommandType = System.Data.CommandType.Text;
                // Both values are in seconds, so the table query may run as long as the connection
                // timeout.
                command.CommandTimeout = connection.ConnectionTimeout;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // GetOrdinal throws IndexOutOfRangeException when a column is missing, so
                    // every column named here must be in the script's result set.
                    int NameOrd = reader.GetOrdinal("Name");
                    int SchemaOrd = reader.GetOrdinal("Schema");
                    int FileGroupOrd = reader.GetOrdinal("FileGroup");
                    int FieldNameOrd = reader.GetOrdinal("FieldName");
                    int FieldTypeOrd = reader.GetOrdinal("FieldType");
                    int FieldSizeOrd = reader.GetOrdinal("FieldSize");
                    int FieldIdentityOrd = reader.GetOrdinal("Identitiy");
                    int FieldNullableOrd = reader.GetOrdinal("Nullable");
                    int FieldCollationOrd = reader.GetOrdinal("Collation");
                    int FieldDefaultOrd = reader.GetOrdinal("ColumnDefault");
                    int IsPartitionColumnOrd = reader.GetOrdinal("IsPartitionColumn");
                    int ComputedDefinitionOrd = reader.GetOrdinal("ComputedDefinition");

                    int ChangeTrackingOrd = reader.GetOrdinal("ChangeTracking");
                    int LockEscalationOrd = reader.GetOrdinal("LockEscalation");
                    int PersistedOrd = reader.GetOrdinal("Persisted");
                    int XMLSchemaOrd = reader.GetOrdinal("XMLSchema");
                    int XMLCollectionOrd = reader.GetOrdinal("XMLCollection");
                    int XMLDocumentOrd = reader.GetOrdinal("XMLDocument");
                    int RowGuidColOrd = reader.GetOrdinal("RowGuidCol");
                    int NotForReplicationOrd = reader.GetOrdinal("NotForReplication");
                    int IsMemoryOptimizedOrd = reader.GetOrdinal("IsMemoryOptimized");
                    int DurabilityOrd = reader.GetOrdinal("Durability");
                    int KeyOrd = reader.GetOrdinal("Key");

                    // Every value is read with GetString or GetBoolean, which throw on a database
                    // NULL. The script must therefore return non-null text columns and a boolean
                    // IsPartitionColumn.
                    while (reader.Read())
                    {
                        string name = reader.GetString(NameOrd);
                        string schemaName = reader.GetString(SchemaOrd);

                        IDescriptor descriptor;

                        // The key joins schema and table with ';', e.g. 'dbo;Orders', so tables
                        // with the same name in different schemas stay apart. Matching is
                        // case-sensitive.
                        string descriptorKey = schemaName + ";" + name;
                        // Table-level values such as FileGroup, LockEscalation, Durability and Key
                        // are read only from a table's first row. Later rows for the same table
                        // contribute column data only.
                        if(!descriptors.TryGetValue( descriptorKey, out descriptor))
                        {
                            descriptor = new TableDescriptor2014();
                            descriptors.Add(descriptorKey, descriptor);

                            string fileGroup = reader.GetString(FileGroupOrd);
                            string ChangeTracking = reader.GetString(ChangeTrackingOrd);

                            ((TableDescriptor2014)descriptor).Name = name;
                            ((TableDescriptor2014)descriptor).Schema = schemaName;
                            ((TableDescriptor2014)descriptor).FileGroup = fileGroup;
                            ((TableDescriptor2014)descriptor).ChangeTracking = ChangeTracking; 
                            ((TableDescriptor2014)descriptor).LockEscalation = reader.GetString(LockEscalationOrd);
                            ((TableDescriptor2014)descriptor).IsMemoryOptimized = reader.GetString(IsMemoryOptimizedOrd);
                            ((TableDescriptor2014)descriptor).Durability = reader.GetString(DurabilityOrd);
                            ((TableDescriptor2014)descriptor).Key = reader.GetString(KeyOrd);
                        }

                        // Each row appends to all fourteen column lists, which keeps them the same
                        // length and aligned by column in row order.
                        string fieldName = reader.GetString(FieldNameOrd);
                        string fieldType = reader.GetString(FieldTypeOrd);
                        string fieldSize = reader.GetString(FieldSizeOrd);
                        string identity = reader.GetString(FieldIdentityOrd);
                        string nullable = reader.GetString(FieldNullableOrd);
                        string Collation = reader.GetString(FieldCollationOrd);
                        string FieldDefault = reader.GetString(FieldDefaultOrd);
                        string ComputedDefinition = reader.GetString(ComputedDefinitionOrd);
                        string Persisted = reader.GetString(PersistedOrd);

                        string XMLSchema = reader.GetString(XMLSchemaOrd);
                        string XMLCollection = reader.GetString(XMLCollectionOrd);
                        string XMLDocument = reader.GetString(XMLDocumentOrd);
                        string RowGuidCol = reader.GetString(RowGuidColOrd);
                        string NotForReplication = reader.GetString(NotForReplicationOrd);

                        ((TableDescriptor2014)descriptor).FieldNames.Add(fieldName);
                        ((TableDescriptor2014)descriptor).FieldTypes.Add(fieldType);
                        ((TableDescriptor2014)descriptor).FieldSizes.Add(fieldSize);
                        ((TableDescriptor2014)descriptor).Identities.Add(identity);
                        ((TableDescriptor2014)descriptor).Nullables.Add(nullable);
                        ((TableDescriptor2014)descriptor).FieldDefault.Add(FieldDefault);
                        ((TableDescriptor2014)descriptor).Collations.Add(Collation);
                        ((TableDescriptor2014)descriptor).ComputedDefinitions.Add(ComputedDefinition);
                        ((TableDescriptor2014)descriptor).Persisted.Add(Persisted);

                        ((TableDescriptor2014)descriptor).XMLSchemas.Add(XMLSchema);
                        ((TableDescriptor2014)descriptor).XMLCollections.Add(XMLCollection);
                        ((TableDescriptor2014)descriptor).XMLDocuments.Add(XMLDocument);
                        ((TableDescriptor2014)descriptor).RowGuidCols.Add(RowGuidCol);
                        ((TableDescriptor2014)descriptor).NotForReplicartions.Add(NotForReplication);

                        // A partition column is recorded twice: as an ordinary field above, and by
                        // name in PartitionFieldNames.
                        bool partitionColumn = reader.GetBoolean(IsPartitionColumnOrd);
                        if (partitionColumn)
                        {
                            ((TableDescriptor2014)descriptor).PartitionFieldNames.Add(fieldName);
                        }
                    }
                }
            }

            // When Filter is null, paramCondition keeps its earlier null value, so the key script
            // is then unfiltered too.
            if (Filter != null)
            {
                paramCondition = Filter.GenerateCondition("FullTableName");
            }
            script = FileUtils.LoadFile(@"Templates\scripts\get_primary_keys_2014.sql", paramCondition);
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = script;
                // No CommandTimeout is assigned, so this query runs under SqlCommand's default of
                // 30 seconds rather than the connection timeout.
                command.CommandType = System.Data.CommandType.Text;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    int TableNameOrd = reader.GetOrdinal("TableName");
                    int SchemaOrd = reader.GetOrdinal("Schema");
                    int FileGroupOrd = reader.GetOrdinal("FileGroup");
                    int KeyNameOrd = reader.GetOrdinal("IndexName");
                    int PKTypeOrd = reader.GetOrdinal("PKType");
                    int PropsOrd = reader.GetOrdinal("Properties");
                    int FieldNameOrd = reader.GetOrdinal("ColumnName");
                    int OrderOrd = reader.GetOrdinal("Order");
                    int IsPartitionColumnOrd = reader.GetOrdinal("IsPartitionColumn");
                    int ConstraintTypeOrd = reader.GetOrdinal("ConstraintType");
                    int IsSystemNamedOrd = reader.GetOrdinal("IsSystemNamed");
                    int BucketCountOrd = reader.GetOrdinal("BucketCount");
                    int KeyOrd = reader.GetOrdinal("Key");


                    // Each row is one key column; e.g. a primary key on Id and Date arrives as two
                    // rows with the same IndexName for that table.
                    while (reader.Read())
                    {
                        string tableName = reader.GetString(TableNameOrd);
                        string schemaName = reader.GetString(SchemaOrd);
                        string keyName = reader.GetString(KeyNameOrd);

                        IDescriptor descriptor;

                        string descriptorKey = schemaName + ";" + tableName;
                        // A key row whose table was not produced by the table query aborts the
                        // whole call with an exception naming the index and the table. Descriptors
                        // built up to that point are not returned.
                        if (!descriptors.TryGetValue(descriptorKey, out descriptor))
                        {
                            throw new Exception("for index " + keyName + " table [" + schemaName + "].[" + tableName + "] is not found");
                        }

                        IDescriptor key;
                        // key itself
                        if (!((TableDescriptor2014)descriptor).Keys.TryGetValue( keyName, out key))
                        {
                            key = new KeyDescriptor2014();
                            ((TableDescriptor2014)descriptor).Keys.Add(keyName,key);

                            bool isSystemNamed = reader.GetBoolean(IsSystemNamedOrd);
                            string fileGroup = reader.GetString(FileGroupOrd);
                            // A system-named key keeps a null Name, which TableDescriptor2014
                            // later renders as an empty PK name. SystemName always holds the
                            // database name.
                            if (!isSystemNamed)
                            {
                                ((KeyDescriptor2014)key).Name = keyName;
                            }
                            ((KeyDescriptor2014)key).FileGroup = fileGroup;
                            ((KeyDescriptor2014)key).SystemName = keyName;
                            ((KeyDescriptor2014)key).PKType = reader.GetString(PKTypeOrd);
                            ((KeyDescriptor2014)key).Properties = reader.GetString(PropsOrd);
                            ((KeyDescriptor2014)key).ConstraintType = reader.GetString(ConstraintTypeOrd);
                            ((KeyDescriptor2014)key).Schema = schemaName;
                            ((KeyDescriptor2014)key).TableName = tableName;
                            ((KeyDescriptor2014)key).BucketCount = reader.GetString(BucketCountOrd);
                            ((KeyDescriptor2014)key).Key = reader.GetString(KeyOrd);
                        }

                        // field that is included to key
                        string fieldName = reader.GetString(FieldNameOrd);
                        // FieldNames and FieldOrders grow together in row order, so the script's
                        // row order fixes the column order of the key.
                        string order = reader.GetString(OrderOrd);
                        ((KeyDescriptor2014)key).FieldNames.Add(fieldName);
                        ((KeyDescriptor2014)key).FieldOrders.Add(order);

                        // Partition columns of the key are also listed by name in its
                        // PartitionFieldNames.
                        bool partitionColumn = reader.GetBoolean(IsPartitionColumnOrd);
                        if (partitionColumn)
                        {
                            ((KeyDescriptor2014)key).PartitionFieldNames.Add(fieldName);
                        }
                    }
                }
            }
            // Tables without keys are returned too; their Keys dictionary stays empty.
            return descriptors.Values.ToList();
        }

        #region IDescriptor Members

        /// <summary>
        /// Returns an empty descriptor whose lists are empty and whose scalar fields are null.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new TableDescriptor2014();
        }

        #endregion
    }
}
