/*
 * Reads database users from get_users.sql into UserDescriptor objects, one per returned row.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class UserDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string sqlFilter = null;
            // Unlike the other factories, this filter condition targets the Name column instead of
            // FullName.
            if (Filter != null) sqlFilter = Filter.GenerateCondition("Name");
            string sqlCommandText = FileUtils.LoadFile("Templates\\scripts\\get_users.sql", sqlFilter);

            List<IDescriptor> result = new List<IDescriptor>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = sqlCommandText;
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = connection.ConnectionTimeout;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Each ordinal is resolved once, and a missing column makes GetOrdinal throw.
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int schemaOrdinal = reader.GetOrdinal("Schema");
                    int loginOrdinal = reader.GetOrdinal("Login");
                    int keyOrdinal = reader.GetOrdinal("Key");

                    // Rows are not merged by key, so duplicate rows become duplicate descriptors,
                    // kept in row order.
                    while (reader.Read())
                    {
                        UserDescriptor d = new UserDescriptor();
                        // GetString throws on NULL, so Name, Schema, Login and Key must each come
                        // back from the query as a non-NULL string.
                        d.Name = reader.GetString(nameOrdinal);
                        d.Schema = reader.GetString(schemaOrdinal);
                        d.Login = reader.GetString(loginOrdinal);
                        d.Key = reader.GetString(keyOrdinal);

                        result.Add(d);
                    }
                }
            }
            return result;
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new UserDescriptor();
        }
    }
}
