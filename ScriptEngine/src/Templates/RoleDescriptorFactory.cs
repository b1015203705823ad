/*
 * Loads the role query, optionally filtered on the Name column, and folds its rows into
 * RoleDescriptor objects. Each row pairs a role with one member principal, so rows are grouped by
 * role name and every non-empty member is appended to that role's Members list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ScriptEngine;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Created a RoleDescriptor 
    /// </summary>
    internal class RoleDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string conditionString = null;
            if (Filter != null)
            {
                conditionString = Filter.GenerateCondition("Name");
            }
            string actualScript = FileUtils.LoadFile(@"Templates\scripts\get_roles.sql", conditionString);

            var ret = new Dictionary<string, IDescriptor>();

            using (var query = new SqlCommand())
            {
                query.Connection = connection;
                query.CommandText = actualScript;
                query.CommandType = System.Data.CommandType.Text;
                query.CommandTimeout = connection.ConnectionTimeout;

                using (var reader = query.ExecuteReader())
                {
                    int nameOrd = reader.GetOrdinal("Name");
                    int ownerOrd = reader.GetOrdinal("Owner");
                    int isSystemOrd = reader.GetOrdinal("IsSystem");
                    int memberOrd = reader.GetOrdinal("MemberPrincipal");
                    int keyOrd = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        IDescriptor descriptor;

                        var roleName = reader.GetString(nameOrd);
                        bool isSystem;
                        // Name, owner, IsSystem and Key are read only from a role's first row, and
                        // the IsSystem column is read as an int in which only the value 1 marks a
                        // system role.
                        if (!ret.TryGetValue(roleName, out descriptor))
                        {
                            isSystem = reader.GetInt32(isSystemOrd) == 1;
                            descriptor = new RoleDescriptor();
                            (descriptor as RoleDescriptor).IsSystem = isSystem;
                            (descriptor as RoleDescriptor).Name = roleName;
                            (descriptor as RoleDescriptor).Owner = reader.GetString(ownerOrd);
                            (descriptor as RoleDescriptor).Key = reader.GetString(keyOrd);

                            // Keyed by role name alone, so all rows with the same name merge into
                            // one descriptor.
                            ret.Add(roleName, descriptor);
                        }

                        var member = reader.GetString(memberOrd);
                        // An empty member string adds nothing, so a role with no members still
                        // yields a descriptor with an empty Members list, and
                        // RoleDescriptor.Collections then leaves out the Members entry.
                        if (!String.IsNullOrEmpty(member))
                        {
                            (descriptor as RoleDescriptor).Members.Add(member);
                        }
                    }
                }
            }

            return ret.Values.ToList();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new RoleDescriptor();
        }
    }
}
