/*
 * Runs get_pschemas.sql, optionally narrowed by a filter on the Name column, and folds its rows
 * into one PSchemeDescriptor per scheme name. Each row adds one file group. The first row for a
 * name also sets FunctionName and Key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    internal class PSchemeDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string paramCondition = null;
            if (Filter != null)
            {
                paramCondition = Filter.GenerateCondition("Name");
            }
            string script = FileUtils.LoadFile(@"Templates\scripts\get_pschemas.sql", paramCondition);

            Dictionary<string, IDescriptor> descriptors = new Dictionary<string, IDescriptor>();
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = script;
                command.CommandType = System.Data.CommandType.Text;
                // Uses the connection timeout, in seconds, as the query timeout.
                command.CommandTimeout = connection.ConnectionTimeout;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    int NameOrd = reader.GetOrdinal("Name");
                    int FunctionNameOrd = reader.GetOrdinal("FunctionName");
                    int FileGroupOrd = reader.GetOrdinal("FileGroup");
                    int KeyOrd = reader.GetOrdinal("Key");


                    // Every column read with GetString must be non-null, or the read throws.
                    while (reader.Read())
                    {
                        string name = reader.GetString(NameOrd);
                        string functionName = reader.GetString(FunctionNameOrd);
                        IDescriptor descriptor;
                        // Names are grouped case-sensitively. FunctionName and Key from later rows
                        // of the same scheme are ignored.
                        if (!descriptors.TryGetValue(name, out descriptor))
                        {
                            descriptor = new PSchemeDescriptor();
                            descriptors.Add(name, descriptor);
                            ((PSchemeDescriptor)descriptor).Name = name;
                            ((PSchemeDescriptor)descriptor).FunctionName = functionName;
                            ((PSchemeDescriptor)descriptor).Key = reader.GetString(KeyOrd);
                        }

                        // File groups are appended in row order, which becomes their order in the
                        // TO (...) list of the generated script.
                        string fileGroup = reader.GetString(FileGroupOrd);
                        ((PSchemeDescriptor)descriptor).FileGroups.Add(fileGroup);
                    }
                }
            }

            return descriptors.Values.ToList();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new PSchemeDescriptor();
        }
    }
}
