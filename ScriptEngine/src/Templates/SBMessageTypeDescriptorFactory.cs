/*
 * Reads service message types from the connection and turns them into SBMessageTypeDescriptor
 * objects. An optional ScriptFilter becomes a condition on the Name column, which
 * FileUtils.LoadFile takes together with the query file. The query rows are then read one by one.
 * The first row for each name creates that name's descriptor and sets all of its properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data.SqlClient;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class SBMessageTypeDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string sfilter = null;
            // With no filter, sfilter stays null and LoadFile receives a null condition.
            if (Filter != null)
            {
                // The condition is generated against the "Name" column of the query.
                sfilter = Filter.GenerateCondition("Name");
            }
            

            string sqlStr = FileUtils.LoadFile(@"Templates\scripts\get_sb_messagetypes.sql", condition: sfilter);
            {
                Dictionary<string, IDescriptor> descriptors = new Dictionary<string, IDescriptor>();

                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = connection;
                    command.CommandText = sqlStr;
                    command.CommandType = System.Data.CommandType.Text;
                    command.CommandTimeout = connection.ConnectionTimeout;

                    // GetString throws on a database NULL, so Name, PrincipalName, Validation and
                    // Key must all be non-NULL.
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        int nameOrd = reader.GetOrdinal("Name");
                        int principalNameOrd = reader.GetOrdinal("PrincipalName");
                        int validationOrd = reader.GetOrdinal("Validation");
                        int keyOrd = reader.GetOrdinal("Key");


                        while (reader.Read())
                        {
                            string name = reader.GetString(nameOrd);
                            string principalName = reader.GetString(principalNameOrd);
                            string validation = reader.GetString(validationOrd);

                          
                                IDescriptor descriptor;
                                // Descriptors are keyed by name alone. If the query returns the
                                // same name twice, only the first row is kept and the later rows
                                // are skipped.
                                if (!descriptors.TryGetValue(name, out descriptor))
                                {
                                    // make new obj
                                    descriptor = new SBMessageTypeDescriptor();
                                    descriptors.Add(name, descriptor);

                                    // set non-collections fields
                                    ((SBMessageTypeDescriptor)descriptor).Name = name;
                                    ((SBMessageTypeDescriptor)descriptor).PrincipalName = principalName;
                                    ((SBMessageTypeDescriptor)descriptor).Validation = validation;
                                    ((SBMessageTypeDescriptor)descriptor).Key = reader.GetString(keyOrd);
                                }
                        }
                    }
                }
                // Returns one descriptor per distinct message type name.
                return descriptors.Values.ToList();
            }
        }


        /// <summary>
        /// Returns an empty SBMessageTypeDescriptor without querying the database.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new SBMessageTypeDescriptor();
        }
    }
}
