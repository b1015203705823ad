/*
 * Reads view definitions and their creation settings from get_views.sql into ViewDescriptor
 * objects, keeping one descriptor per schema and name pair. A given filter becomes a condition on
 * the FullName column inserted into the script.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using System.Linq;

using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class ViewDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string sqlFilter = null;
            if (Filter != null) sqlFilter = Filter.GenerateCondition("FullName");
            string sqlCommandText = FileUtils.LoadFile("Templates\\scripts\\get_views.sql", sqlFilter);

            Dictionary<string, IDescriptor> result = new Dictionary<string, IDescriptor>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = sqlCommandText;
                cmd.CommandType = CommandType.Text;
                // The command timeout is copied from the connection timeout, in seconds.
                cmd.CommandTimeout = connection.ConnectionTimeout;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int schemaOrdinal = reader.GetOrdinal("Schema");
                    int viewTextNameOrdinal = reader.GetOrdinal("Definition");
                    // ANSI_NULLS and QUOTED_IDENTIFIER are read with GetString, so the script must
                    // return them as text, not bit values.
                    int ansiNullsOrdinal = reader.GetOrdinal("ANSI_NULLS");
                    int quotedIdentifierOrdinal = reader.GetOrdinal("QUOTED_IDENTIFIER");
                    int keyOrdinal = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        string name = reader.GetString(nameOrdinal);
                        string schema = reader.GetString(schemaOrdinal);

                        // Example: schema dbo and name V1 give the key dbo;V1.
                        string key = schema + ";" + name;

                        IDescriptor value;
                        // Later rows with the same key are skipped, so their definition and
                        // settings are never read.
                        if (!result.TryGetValue(key, out value))
                        {
                            value = new ViewDescriptor();
                            result.Add(key, value);
                            ((ViewDescriptor)value).Name = name;
                            ((ViewDescriptor)value).Schema = schema;
                            ((ViewDescriptor)value).ViewText = reader.GetString(viewTextNameOrdinal);
                            ((ViewDescriptor)value).ANSINULLS = reader.GetString(ansiNullsOrdinal);
                            ((ViewDescriptor)value).QUOTEDIDENTIFIER = reader.GetString(quotedIdentifierOrdinal);
                            ((ViewDescriptor)value).Key = reader.GetString(keyOrdinal);
                        }
                    }
                }
            }
            // Returns the descriptors only; the keys are dropped.
            return result.Values.ToList();
        }

        /// <summary>
        /// Returns a ViewDescriptor whose strings are all still null.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new ViewDescriptor();
        }
    }
}
