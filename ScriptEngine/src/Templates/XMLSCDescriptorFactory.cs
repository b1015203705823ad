/*
 * Reads XML schema collections from SQL Server into XMLSCDescriptor objects. Create turns the
 * filter into a condition on FullName and loads a SQL template file with that condition. It runs
 * the result on the caller's connection and copies each row's Schema, ColName, Data and Key into a
 * new descriptor. GetDescriptorPrototype returns a new empty descriptor.
 */
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class XMLSCDescriptorFactory: IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string Condition = null;
            // With a null filter the condition stays null and LoadFile gets null.
            if (Filter != null)
                Condition = Filter.GenerateCondition("FullName");
            var sql = FileUtils.LoadFile(@"Templates\scripts\get_xml_schema_collections.sql", Condition); 
            var result = new List<IDescriptor>();
             
            using (var Command = new SqlCommand())
            {
                Command.Connection = connection;
                Command.CommandText = sql;
                Command.CommandType = System.Data.CommandType.Text;
                // The query timeout reuses the connection's connect timeout in seconds. A
                // 15-second connect timeout therefore also limits the query to 15 seconds.
                Command.CommandTimeout = connection.ConnectionTimeout;
            
                // ExecuteReader needs the caller's connection to be open already; this method
                // neither opens nor closes it.
                using (var reader = Command.ExecuteReader())
                {
                    // Ordinals are looked up once before the loop; GetOrdinal throws if the query
                    // lacks a column.
                    var ordSchema = reader.GetOrdinal("Schema");
                    var ordColName = reader.GetOrdinal("ColName");
                    var ordData = reader.GetOrdinal("Data");
                    var ordKey = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        var newDesc = new XMLSCDescriptor();
                        
                        newDesc.Schema = reader.GetString(ordSchema);
                        newDesc.ColName = reader.GetString(ordColName);
                        newDesc.Data = reader.GetString(ordData);
                        newDesc.Key = reader.GetString(ordKey);
            
                        result.Add(newDesc);
                    }
                }
            }
            
            return result;
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new XMLSCDescriptor();    
        }
    
    }
}
