using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Builds one descriptor per row of the DDL triggers query, optionally restricted by the
    /// filter's condition on Name.
    /// </summary>
    class DDLTriggersDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ExecutionGraph.ScriptFilter Filter)
        {
            // A null condition is passed to LoadFile when there is no filter.
            string triggerNameCondition = null;
            if (Filter != null)
                triggerNameCondition = Filter.GenerateCondition("Name");
            string query = FileUtils.LoadFile("Templates\\scripts\\get_ddl_triggers.sql", triggerNameCondition);
            var result = new List<IDescriptor>();

            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = query;
                command.CommandType = CommandType.Text;
                command.CommandTimeout = connection.ConnectionTimeout;

                using (SqlDataReader reader = command.ExecuteReader())
                {

                    int nameOrdinal = reader.GetOrdinal("Name");
                    int definitionOrdinal = reader.GetOrdinal("Definition");
                    int ansinullsOrdinal = reader.GetOrdinal("ANSI_NULLS");
                    int quotedIdOrdinal = reader.GetOrdinal("QUOTED_IDENTIFIER");
                    int isDisabledOrdinal = reader.GetOrdinal("IS_DISABLED");
                    int keyOrdinal = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        // GetString throws on a NULL column, so every selected column must be
                        // non-null text.
                        var name = reader.GetString(nameOrdinal);
                        var definition = reader.GetString(definitionOrdinal);
                        var asnNulls = reader.GetString(ansinullsOrdinal);
                        var quotedId = reader.GetString(quotedIdOrdinal);
                        var descriptor = new DDLTriggersDescriptor();
                        descriptor.Name = name;
                        descriptor.Definition = definition;
                        descriptor.AnsiNulls = asnNulls;
                        descriptor.QuotedIdentifier = quotedId;
                        descriptor.IsDisabled = reader.GetString(isDisabledOrdinal);
                        descriptor.Key = reader.GetString(keyOrdinal);
                        result.Add(descriptor);
                    }
                }
            }
            return result;
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new DDLTriggersDescriptor();
        }
    }
}
