/*
 * Runs the function-listing SQL script on an open connection and turns its rows into
 * FunctionDescriptor objects. An optional filter adds a condition on the FullName column to the
 * loaded script. The reader's column positions are looked up once, and rows are grouped by schema
 * and name so that each function yields one descriptor.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class FunctionDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string condition = null;
            if (Filter != null)
            {
                // With no filter the condition stays null and is passed to LoadFile as null.
                condition = Filter.GenerateCondition("FullName");
            }
            string sql = FileUtils.LoadFile(@"Templates\scripts\get_functions.sql", condition);

            Dictionary<string, IDescriptor> result = new Dictionary<string, IDescriptor>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = sql;
                cmd.CommandType = System.Data.CommandType.Text;
                // The command timeout reuses the connection's ConnectionTimeout, both in seconds.
                cmd.CommandTimeout = connection.ConnectionTimeout;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // GetOrdinal throws if the script's result lacks any of these columns, so the
                    // names here and in the SQL must match.
                    int nameIndex = reader.GetOrdinal("Name");
                    int schemaIndex = reader.GetOrdinal("Schema");
                    int defIndex = reader.GetOrdinal("Definition");
                    int typeIndex = reader.GetOrdinal("Type");
                    int ansinullIndex = reader.GetOrdinal("ANSI_NULLS");
                    int quotedIndex = reader.GetOrdinal("QUOTED_IDENTIFIER");
                    int keyIndex = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        string name = reader.GetString(nameIndex);
                        string schema = reader.GetString(schemaIndex);
                        // Rows sharing a schema and name map to one key, such as "dbo;fnA". Only
                        // the first such row fills the descriptor, and later ones are skipped
                        // without their other columns being read.
                        string key = schema + ";" + name;
                        IDescriptor descriptor;
                        if (!result.TryGetValue(key, out descriptor))
                        {
                            descriptor = new FunctionDescriptor();
                            result.Add(key, descriptor);

                            // GetString throws on a database NULL, so these columns must be
                            // non-null in the first row of each function.
                            string definition = reader.GetString(defIndex);
                            string type = reader.GetString(typeIndex);
                            string ansiNull = reader.GetString(ansinullIndex);
                            string quotedIdentifier = reader.GetString(quotedIndex);

                            ((FunctionDescriptor)descriptor).Name = name;
                            ((FunctionDescriptor)descriptor).Schema = schema;
                            ((FunctionDescriptor)descriptor).FunctionText = definition;
                            ((FunctionDescriptor)descriptor).FunctionType = type;
                            ((FunctionDescriptor)descriptor).ANSINULLS = ansiNull;
                            ((FunctionDescriptor)descriptor).QUOTEDIDENTIFIER = quotedIdentifier;
                            ((FunctionDescriptor)descriptor).Key = reader.GetString(keyIndex);
                        }
                    }

                }
            }

            return result.Values.ToList();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new FunctionDescriptor();
        }
    }
}
