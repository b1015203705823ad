/*
 * Turns the rows of get_user_defined_table_types.sql, one row per column, into one UDTTDescriptor
 * per table type. Rows that share a name and schema are merged. The first row fills the
 * descriptor's identity and key, and every row, the first included, appends its column attributes
 * to the parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;

using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class UDTTDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string sqlFilter = null;
            // The filter condition targets the FullName column; null means no condition.
            if (Filter != null) sqlFilter = Filter.GenerateCondition("FullName");
            string sqlCommandText = FileUtils.LoadFile("Templates\\scripts\\get_user_defined_table_types.sql", sqlFilter);

            Dictionary<string, IDescriptor> result = new Dictionary<string, IDescriptor>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = sqlCommandText;
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = connection.ConnectionTimeout;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    int nameOrdinal = reader.GetOrdinal("Name");
                    int schemaOrdinal = reader.GetOrdinal("Schema");
                    int fieldNameOrdinal = reader.GetOrdinal("FieldName");
                    int fieldTypeOrdinal = reader.GetOrdinal("FieldType");
                    int fieldSizeOrdinal = reader.GetOrdinal("FieldSize");
                    int nullableOrdinal = reader.GetOrdinal("Nullable");
                    int collationOrdinal = reader.GetOrdinal("Collation");
                    // GetOrdinal throws if the result set lacks any of these eight columns.
                    int keyOrdinal = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        // Every value, FieldSize, Nullable and Collation included, is read with
                        // GetString, which throws for NULL or non-string data and ends Create
                        // uncaught.
                        string name = reader.GetString(nameOrdinal);
                        string schema = reader.GetString(schemaOrdinal);
                        string fieldName = reader.GetString(fieldNameOrdinal);
                        string fieldType = reader.GetString(fieldTypeOrdinal);
                        string fieldSize = reader.GetString(fieldSizeOrdinal);
                        string nullable = reader.GetString(nullableOrdinal);
                        string collation = reader.GetString(collationOrdinal);

                        // Example: type T1 in schema dbo gives T1;dbo, with the name first, the
                        // reverse of the schema;name keys in the rule and view factories.
                        string key = name + ";" + schema;

                        IDescriptor value;
                        // Example: rows (dbo, T1, Id) then (dbo, T1, Name) give one descriptor
                        // whose FieldNames is [Id, Name]. Column order in the script follows the
                        // query's row order.
                        if (!result.TryGetValue(key, out value))
                        {
                            value = new UDTTDescriptor();
                            result.Add(key, value);
                            ((UDTTDescriptor)value).Name = name;
                            ((UDTTDescriptor)value).Schema = schema;
                            ((UDTTDescriptor)value).Key = reader.GetString(keyOrdinal);
                        }

                        ((UDTTDescriptor)value).FieldNames.Add(fieldName);
                        ((UDTTDescriptor)value).FieldTypes.Add(fieldType);
                        ((UDTTDescriptor)value).FieldSizes.Add(fieldSize);
                        ((UDTTDescriptor)value).Nullables.Add(nullable);
                        ((UDTTDescriptor)value).Collations.Add(collation);
                    }
                }
            }
            // Returns one descriptor per distinct key.
            return result.Values.ToList();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new UDTTDescriptor();
        }
    }
}
