/*
 * Reads schemas from the schema query, optionally filtered on Name, and groups the rows by schema
 * name into SchemaDescriptor objects. Each row with a Permission adds that permission and its
 * grantee to the schema's descriptor, and a row whose Permission is null contributes only the
 * schema itself.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ScriptEngine;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    internal class SchemaDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string conditionString = null;
            if (Filter != null)
            {
                conditionString = Filter.GenerateCondition("Name");
            }
            
            string actualScript = FileUtils.LoadFile(@"Templates\scripts\get_schemas.sql", conditionString);

            var ret = new Dictionary<string, IDescriptor>();
           
            using (var query = new SqlCommand())
            {
                query.Connection = connection;
                query.CommandText = actualScript;
                query.CommandType = System.Data.CommandType.Text;
                // As in the other factories, the command timeout copies the connection timeout.
                query.CommandTimeout = connection.ConnectionTimeout;

                using (var reader = query.ExecuteReader())
                {
                    int nameOrd = reader.GetOrdinal("Name");
                    int authOrd = reader.GetOrdinal("Auth");
                    int permOrd = reader.GetOrdinal("Permission");
                    int permToOrd = reader.GetOrdinal("PermissionTo");
                    int keyOrd = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        var name = reader.GetString(nameOrd);

                        IDescriptor descriptor;                        
                        
                        // Auth and Key come only from the first row seen for a schema name.
                        if (!ret.TryGetValue(name, out descriptor))
                        {
                            descriptor = new SchemaDescriptor();
                            ret.Add(name, descriptor);

                            (descriptor as SchemaDescriptor).Name = name;
                            (descriptor as SchemaDescriptor).Auth = reader.GetString(authOrd);                            
                            (descriptor as SchemaDescriptor).Key = reader.GetString(keyOrd);

                        }

                        // Permission and PermissionTo are appended together so their lists stay
                        // index-aligned, and SchemaDescriptor.Collections hands both lists to the
                        // template, which reads them as pairs in the GRANT loop.
                        if (!reader.IsDBNull(permOrd))
                        {
                            (descriptor as SchemaDescriptor).Permissions.Add(reader.GetString(permOrd));
                            (descriptor as SchemaDescriptor).PermissionsTo.Add(reader.GetString(permToOrd));
                        }       
                    }
                }
            }
            return ret.Values.ToList();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new SchemaDescriptor();
        }
    }
}
