/*
 * Runs get_pfunctions.sql, optionally narrowed by a filter on the Name column, and folds its rows
 * into one PFunctionDescriptor per function name. Each row carries one boundary value. The first
 * row seen for a name also supplies the function's boundary side, parameter type and Key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    internal class PFunctionDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string paramCondition = null;
            if (Filter != null)
            {
                paramCondition = Filter.GenerateCondition("Name");
            }
            // With no filter, paramCondition stays null and the script runs unmodified.
            string script = FileUtils.LoadFile(@"Templates\scripts\get_pfunctions.sql", paramCondition);

            Dictionary<string, IDescriptor> descriptors = new Dictionary<string,IDescriptor>();
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = script;
                command.CommandType = System.Data.CommandType.Text;
                // Both values are in seconds, so the query may run as long as the connection is
                // allowed to take to open.
                command.CommandTimeout = connection.ConnectionTimeout;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    int NameOrd = reader.GetOrdinal("Name");
                    int BoundaryOrd = reader.GetOrdinal("Boundary");
                    int ValueOrd = reader.GetOrdinal("Value");
                    int TypeNameOrd = reader.GetOrdinal("TypeName");
                    int KeyOrd = reader.GetOrdinal("Key");

                    // GetString throws on a database NULL, so every column read here must be
                    // non-null in every row.
                    while (reader.Read())
                    {
                        string name = reader.GetString(NameOrd);
                        string boundary = reader.GetString(BoundaryOrd);
                        string typeName = reader.GetString(TypeNameOrd);
                        IDescriptor descriptor;
                        // Names are grouped with the case-sensitive default comparer. Boundary,
                        // TypeName and Key are taken from the first row for each name and ignored
                        // on later rows.
                        if (!descriptors.TryGetValue(name, out descriptor))
                        {
                            descriptor = new PFunctionDescriptor();
                            descriptors.Add(name, descriptor);
                            ((PFunctionDescriptor)descriptor).Name = name;
                            ((PFunctionDescriptor)descriptor).Boundary = boundary;
                            ((PFunctionDescriptor)descriptor).PFuncTypeName = typeName;
                            ((PFunctionDescriptor)descriptor).Key = reader.GetString(KeyOrd);
                        }

                        // Values grows in row order, so the order of boundaries in the generated
                        // script follows the order in which the query returns rows.
                        string value = reader.GetString(ValueOrd);
                        ((PFunctionDescriptor)descriptor).Values.Add(value);
                    }
                }
            }

            return descriptors.Values.ToList();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new PFunctionDescriptor();
        }
    }
}
