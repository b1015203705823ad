/*
 * Reads rule definitions over a connection into RulesDescriptor objects. Create loads
 * get_rules.sql with an optional filter condition, runs it, and keeps one descriptor per schema
 * and name pair.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using System.Linq;

using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class RulesDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string sqlFilter = null;
            // With no filter, null is passed to LoadFile instead of a condition on the FullName
            // column.
            if (Filter != null) sqlFilter = Filter.GenerateCondition("FullName");
            string sqlCommandText = FileUtils.LoadFile("Templates\\scripts\\get_rules.sql", sqlFilter);

            Dictionary<string, IDescriptor> result = new Dictionary<string, IDescriptor>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = sqlCommandText;
                cmd.CommandType = CommandType.Text;
                // Reuses the connection's timeout, in seconds, as the command timeout.
                cmd.CommandTimeout = connection.ConnectionTimeout;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Column positions are looked up once; GetOrdinal throws if the script returns
                    // no column with that name.
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int schemaOrdinal = reader.GetOrdinal("Schema");
                    int ruleTextNameOrdinal = reader.GetOrdinal("Definition");
                    int keyOrdinal = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        // GetString throws on NULL and nothing here catches it, so one NULL name
                        // or schema stops the whole read.
                        string name = reader.GetString(nameOrdinal);
                        string schema = reader.GetString(schemaOrdinal);

                        // Example: schema dbo and name R1 give the key dbo;R1.
                        string key = schema + ";" + name;

                        IDescriptor value;
                        // Only the first row for a key is used; the Definition and Key of later
                        // duplicate rows are never read.
                        if (!result.TryGetValue(key, out value))
                        {
                            value = new RulesDescriptor();
                            result.Add(key, value);
                            ((RulesDescriptor)value).Name = name;
                            ((RulesDescriptor)value).Schema = schema;
                            ((RulesDescriptor)value).RuleText = reader.GetString(ruleTextNameOrdinal);
                            ((RulesDescriptor)value).Key = reader.GetString(keyOrdinal);
                        }
                    }
                }
            }
            // Only the descriptors are returned; the schema;name keys are discarded.
            return result.Values.ToList();
        }

        /// <summary>
        /// Returns a RulesDescriptor whose properties are all still null.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new RulesDescriptor();
        }
    }
}
