/*
 * Reads synonyms from the database into descriptors. It loads the synonym query script, optionally
 * with a filter condition on FullName, runs it on the caller's open connection, and turns each
 * row's Name, Schema, BaseName and Key into a new SynonymDescriptor. GetDescriptorPrototype
 * returns an empty SynonymDescriptor.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using ScriptEngine;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    internal class SynonymDescriptorFactory : IDescriptorFactory
    {
        /// <summary>
        /// One row per synonym. The filter condition applies to FullName.
        /// </summary>
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string conditionString = null;
            // With no filter, conditionString stays null and is passed to LoadFile as is.
            if (Filter != null)
            {
                conditionString = Filter.GenerateCondition("FullName");
            }
            string actualScript = FileUtils.LoadFile(@"Templates\scripts\get_synonyms.sql", conditionString);

            var ret = new List<IDescriptor>();

            using (var query = new SqlCommand())
            {
                query.Connection = connection;
                query.CommandText = actualScript;
                query.CommandType = System.Data.CommandType.Text;
                // The connection's timeout, in seconds, is reused as the command timeout.
                query.CommandTimeout = connection.ConnectionTimeout;

                using (var reader = query.ExecuteReader())
                {
                    // Ordinals are resolved once, before any row is read; a missing column makes
                    // GetOrdinal throw here.
                    int nameOrd = reader.GetOrdinal("Name");
                    int schemaOrd = reader.GetOrdinal("Schema");
                    int baseNameOrd = reader.GetOrdinal("BaseName");
                    int keyOrd = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        var descriptor = new SynonymDescriptor();
                        // GetString throws on a database NULL, so all four columns must be
                        // non-null in every row.
                        descriptor.Name = reader.GetString(nameOrd);
                        descriptor.Schema = reader.GetString(schemaOrd);
                        // BaseName is emitted verbatim after FOR, so the query must return it
                        // already bracketed and qualified.
                        descriptor.BaseName = reader.GetString(baseNameOrd);
                        descriptor.Key = reader.GetString(keyOrd);
                        ret.Add(descriptor);

                    }
                }

            }
            return ret;
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new SynonymDescriptor();
        }
    }
}
