using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Builds one catalog descriptor per row of the full-text catalogs query, optionally restricted
    /// by the filter's condition on Name.
    /// </summary>
    class FTCDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ExecutionGraph.ScriptFilter Filter)
        {
            string catalogNameCondition = null;
            if (Filter != null)
                catalogNameCondition = Filter.GenerateCondition("Name");
            string query = FileUtils.LoadFile("Templates\\scripts\\get_ftcs.sql", catalogNameCondition);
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
                    int accentSensitivityOrdinal = reader.GetOrdinal("AccentSensitivity");
                    int keyOrdinal = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        // GetString throws if any of these three columns is NULL.
                        result.Add(new FTCDescriptor
                        {
                            Name = reader.GetString(nameOrdinal),
                            AccentSensitivity = reader.GetString(accentSensitivityOrdinal),
                            Key = reader.GetString(keyOrdinal),
                        });
                    }
                }
            }
            return result;
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new FTCDescriptor();
        }
    }
}
