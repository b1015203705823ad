/*
 * Reads user-defined table types from SQL Server and turns them into descriptors whose scalar
 * fields and per-column lists feed a table-type template. The factory runs a query loaded from a
 * script file, optionally narrowed by a filter condition on FullName. Each result row is one
 * column of a type, and rows are grouped by name and schema so each type yields one descriptor
 * holding all its columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// The five column lists are parallel: index i in each describes the same column, in the order
    /// its row arrived.
    /// </summary>
    class UDTTDescriptor2014 : IDescriptor
    {
        /// <summary>
        /// The lists start empty so the factory can append to them on every row.
        /// </summary>
        public UDTTDescriptor2014()
        {
            FieldNames = new List<String>();
            FieldTypes = new List<String>();
            FieldSizes = new List<String>();
            Collations = new List<String>();
            Nullables = new List<String>();
        }

        public String Schema { get; set; }
        public String Name { get; set; }



        /// <summary>
        /// Kept as text and exposed to the template only when non-empty.
        /// </summary>
        public String IsMemoryOptimized { get; set; }


        public List<String> FieldNames { get; set; }
        public List<String> FieldTypes { get; set; }
        public List<String> FieldSizes { get; set; }
        public List<String> Collations { get; set; }
        public List<String> Nullables { get; set; }




        /// <summary>
        /// A new dictionary is built on every read.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                Dictionary<String, String> fields = new Dictionary<string, string>();

                fields.Add("Schema", Schema);
                fields.Add("Name", Name);

                // A null or empty value leaves the IsMemoryOptimized key out of the dictionary
                // altogether.
                if (!String.IsNullOrEmpty(IsMemoryOptimized))
                {
                    fields.Add("IsMemoryOptimized", IsMemoryOptimized);
                }
                
                return fields;
            }
        }

        /// <summary>
        /// All column lists sit under one collection named "Fields", with item keys FieldName,
        /// FieldType, FieldSize, Collation and Nullable. The descriptor's own list instances are
        /// handed over.
        /// </summary>
        public Dictionary<string, Dictionary<String, List<string>>> Collections
        {
            get
            {
                Dictionary<string, Dictionary<string, List<String>>> c = new Dictionary<string, Dictionary<string, List<String>>>();


                Dictionary<String, List<string>> fields;

                fields = new Dictionary<string, List<string>>();
                fields.Add("FieldName", FieldNames);
                fields.Add("FieldType", FieldTypes);
                fields.Add("FieldSize", FieldSizes);
                fields.Add("Collation", Collations);
                fields.Add("Nullable", Nullables);




                c.Add("Fields", fields);

                return c;
            }
        }

        /// <summary>
        /// Schema "dbo" and Name "OrderLines" give "TABLE_TYPE:dbo.OrderLines".
        /// </summary>
        public string ObjectName
        {
            get { return string.Format(this.TypeName + ":{0}.{1}", this.Schema, this.Name); }
        }

        public string TypeName
        {
            get { return "TABLE_TYPE"; }
        }

        public string Key { get; set; }
    }

    class UDTTDescriptorFactory2014 : IDescriptorFactory
    {
        /// <summary>
        /// Expects one row per column of each type.
        /// </summary>
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter )
        {
            String SqlQuery;
            String condition = null;

            // Without a filter, condition stays null and is passed on as is.
            if (Filter != null)
            {
                condition = Filter.GenerateCondition("FullName");
            }

            SqlQuery = FileUtils.LoadFile("Templates\\scripts\\get_user_defined_table_types_2014.sql", condition);
            Dictionary<String, IDescriptor> descriptors;
            descriptors = new Dictionary<String, IDescriptor>();
            


            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = SqlQuery;
                command.CommandType = CommandType.Text;
                // Reuses the connect timeout, in seconds, as the command timeout.
                command.CommandTimeout = connection.ConnectionTimeout;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    
                    // GetOrdinal throws if any of these columns is missing, before any row is
                    // read.
                    int UDTTName = reader.GetOrdinal("Name");
                    int UDTTSchema = reader.GetOrdinal("Schema");
                    int UDTTFieldName = reader.GetOrdinal("FieldName");
                    int UDTTFieldType = reader.GetOrdinal("FieldType");
                    int UDTTFieldSize = reader.GetOrdinal("FieldSize");
                    int UDTTableFieldNullable  = reader.GetOrdinal("Nullable");
                    int UDTTableFieldCollation = reader.GetOrdinal("Collation");

                    int UDTTableIsMemoryOptimized = reader.GetOrdinal("IsMemoryOptimized");

                    int UDTTableKey = reader.GetOrdinal("Key");
                    

                    while (reader.Read())
                    {


                        string Name = reader.GetString(UDTTName);
                        string Schema = reader.GetString(UDTTSchema);

                        // Name OrderLines in schema dbo gives the key "OrderLines;dbo", so types
                        // with the same name in different schemas stay separate.
                        String TableName = Name + ";" + Schema;
                        IDescriptor descriptor;

                        // On a type's first row the descriptor is created, and its name, schema,
                        // IsMemoryOptimized and Key are taken from that row. Later rows for the
                        // same type only add columns.
                        if (descriptors.TryGetValue(TableName, out descriptor) == false)
                        {

                            descriptor = new UDTTDescriptor2014();
                            descriptors.Add(TableName, descriptor);
                            ((UDTTDescriptor2014)descriptor).Name = Name;
                            ((UDTTDescriptor2014)descriptor).Schema = Schema;
                            ((UDTTDescriptor2014)descriptor).IsMemoryOptimized = reader.GetString(UDTTableIsMemoryOptimized);
                            ((UDTTDescriptor2014)descriptor).Key = reader.GetString(UDTTableKey);
                        }

                        // Every row, including the first, appends one column. Rows (OrderLines,
                        // dbo, Id) and (OrderLines, dbo, Qty) therefore give FieldNames [Id, Qty].
                        // GetString throws if any of these values is NULL.
                        string FieldName = reader.GetString(UDTTFieldName);
                        string FieldType = reader.GetString(UDTTFieldType);
                        string FieldSize = reader.GetString(UDTTFieldSize);
                        string Nullable = reader.GetString(UDTTableFieldNullable);
                        string Collation = reader.GetString(UDTTableFieldCollation);

                        ((UDTTDescriptor2014)descriptor).FieldNames.Add(FieldName);
                        ((UDTTDescriptor2014)descriptor).FieldTypes.Add(FieldType);
                        ((UDTTDescriptor2014)descriptor).FieldSizes.Add(FieldSize);
                        ((UDTTDescriptor2014)descriptor).Nullables.Add(Nullable);
                        ((UDTTDescriptor2014)descriptor).Collations.Add(Collation);
                    }
                }
            }


            // An empty result set gives an empty list.
            return descriptors.Values.ToList();
        }

        /// <summary>
        /// Returns a new descriptor with empty, initialized lists.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new UDTTDescriptor2014();
        }
    }
}
