/*
 * Runs the trigger query, optionally filtered on FullName, and builds one TriggerDescriptor per
 * row with its table, schema, definition text, ANSI_NULLS and QUOTED_IDENTIFIER settings and Key.
 * Unlike the other factories it does not group rows, so duplicate rows give duplicate descriptors.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using ScriptEngine;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    internal class TriggerDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string conditionString = null;
            if (Filter != null)
            {
                conditionString = Filter.GenerateCondition("FullName");
            }
            string actualScript = FileUtils.LoadFile(@"Templates\scripts\get_triggers.sql", conditionString);

            var ret = new List<IDescriptor>();

            using (var query = new SqlCommand())
            {
                query.Connection = connection;
                query.CommandText = actualScript;
                query.CommandType = System.Data.CommandType.Text;
                // The timeout in seconds is copied from the connection.
                query.CommandTimeout = connection.ConnectionTimeout;

                using (var reader = query.ExecuteReader())
                {
                    int tableNameOrd = reader.GetOrdinal("TableName");
                    int schemaOrd = reader.GetOrdinal("Schema");
                    int triggerTextOrd = reader.GetOrdinal("TriggerText");
                    int triggerNameOrd = reader.GetOrdinal("TriggerName");
                    // The two setting columns are read as strings because the template pastes them
                    // after SET ANSI_NULLS and SET QUOTED_IDENTIFIER, so the query must return
                    // words those statements accept, such as ON or OFF.
                    int ansiNullsOrd = reader.GetOrdinal("ANSI_NULLS");
                    int quotedIdentifierOrd = reader.GetOrdinal("QUOTED_IDENTIFIER");
                    int keyOrd = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        var descriptor = new TriggerDescriptor();
                        descriptor.TableName = reader.GetString(tableNameOrd);
                        descriptor.Schema = reader.GetString(schemaOrd);
                        // TriggerText is kept whole and later emitted verbatim as the create step.
                        descriptor.TriggerText = reader.GetString(triggerTextOrd);
                        descriptor.TriggerName = reader.GetString(triggerNameOrd);
                        descriptor.AnsiNulls = reader.GetString(ansiNullsOrd);
                        descriptor.QuotedIdentifier = reader.GetString(quotedIdentifierOrd);
                        descriptor.Key = reader.GetString(keyOrd);
                        
                        ret.Add(descriptor);
                    }
                }

            }
            return ret;
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new TriggerDescriptor();
        }
    }
}
