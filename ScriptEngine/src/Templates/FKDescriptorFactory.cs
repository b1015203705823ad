/*
 * Runs the foreign-key query loaded from the scripts folder, optionally narrowed by a filter
 * condition on the FullName column, and turns its rows into FKDescriptor objects for the template
 * engine. The query yields one row per column pair of a constraint, so rows are grouped by schema,
 * table and constraint name in a dictionary, and each row appends its column and its referenced
 * column. Create needs an open connection, and GetDescriptorPrototype returns a new empty
 * descriptor on each call.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ScriptEngine;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    internal class FKDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string conditionString = null;
            if (Filter != null)
            {
                conditionString = Filter.GenerateCondition("FullName");
            }
            string actualScript = FileUtils.LoadFile(@"Templates\scripts\get_foreign_keys.sql", conditionString);

            var ret = new Dictionary<string, IDescriptor>();
                  
            using (var query = new SqlCommand())
            {
                query.Connection = connection;
                query.CommandText = actualScript;
                query.CommandType = System.Data.CommandType.Text;
                // The query timeout follows the connection timeout in seconds, so a connection
                // timeout of 0 lifts the command limit as well.
                query.CommandTimeout = connection.ConnectionTimeout;

                using (var reader = query.ExecuteReader())
                {
                    // Ordinals are looked up once before the loop, and a column name the query
                    // does not return makes GetOrdinal throw before any row is read.
                    int fkOrd = reader.GetOrdinal("FKName");
                    int tableOrd = reader.GetOrdinal("TableName");
                    int refTableOrd = reader.GetOrdinal("RefTableName");
                    int schemaOrd = reader.GetOrdinal("Schema");
                    int refSchemaOrd = reader.GetOrdinal("RefSchema");
                    int fieldOrd = reader.GetOrdinal("FieldName");
                    int refFieldOrd = reader.GetOrdinal("RefFieldName");
                    int onDeleteOrd = reader.GetOrdinal("OnDelete");
                    int onUpdateOrd = reader.GetOrdinal("OnUpdate");
                    int keyOrd = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        //This allows for multi-column foreign keys
                        var key = reader.GetString(fkOrd);

                        var tableName = reader.GetString(tableOrd);
                        var schema = reader.GetString(schemaOrd);
                        // The dictionary key joins schema, table and constraint name with
                        // semicolons, for example dbo;Order;FK_Order_Customer, so every row with
                        // that key lands in one descriptor.
                        var fullKey = schema + ";" + tableName + ";" + key;

                        IDescriptor descriptor;
                        // Constraint-level values such as the referenced table, the delete and
                        // update actions and Key come only from the first row of each key, and
                        // later rows only add columns.
                        if (!ret.TryGetValue(fullKey, out descriptor))
                        {
                            descriptor = new FKDescriptor();
                            
                            ret.Add(fullKey, descriptor);
                            (descriptor as FKDescriptor).FKName = key;
                            (descriptor as FKDescriptor).TableName = tableName;
                            (descriptor as FKDescriptor).RefTableName = reader.GetString(refTableOrd);
                            (descriptor as FKDescriptor).Schema = schema;
                            (descriptor as FKDescriptor).RefSchema = reader.GetString(refSchemaOrd);
                            (descriptor as FKDescriptor).OnDelete = reader.GetString(onDeleteOrd);
                            (descriptor as FKDescriptor).OnUpdate = reader.GetString(onUpdateOrd);
                            (descriptor as FKDescriptor).Key = reader.GetString(keyOrd);
                        }

                        // FieldNames and RefFieldNames grow together, one entry per row, so index
                        // i pairs a column with its referenced column: rows CustId to Id and
                        // Region to Code give [CustId, Region] and [Id, Code].
                        var fieldName = reader.GetString(fieldOrd);
                        var refFieldName   = reader.GetString(refFieldOrd);

                        (descriptor as FKDescriptor).FieldNames.Add(fieldName);
                        (descriptor as FKDescriptor).RefFieldNames.Add(refFieldName);
                        
                    }
                }
            }

            return ret.Values.ToList();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new FKDescriptor();
        }
    }
}
