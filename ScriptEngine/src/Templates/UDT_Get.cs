/*
 * Reads user-defined alias types from SQL Server and builds one descriptor per result row, with no
 * grouping. The factory runs a query loaded from a script file, optionally narrowed by a filter
 * condition on FullName. Each descriptor exposes name, schema, base type name, nullability, size
 * and collation as scalar template fields and has no collections.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Every value is kept as text exactly as read.
    /// </summary>
    class UDTDescriptor : IDescriptor
    {
        public String Name {get;set;}
        public String Schema { get; set; }
        public String UDTypeName { get; set; }
        public String Nullable { get; set; }
        public String FieldSize { get; set;  }
        public String Collation { get; set; }
   



        /// <summary>
        /// UDTypeName is exposed under the key "TypeName", not "UDTypeName". A new dictionary is
        /// built on every read.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {

                return new Dictionary<string, string>(){{"Name", Name}, {"Schema", Schema},
                                                         {"TypeName", UDTypeName}, {"Nullable", Nullable},
                                                         {"FieldSize", FieldSize},{"Collation", Collation} };
            }
        }

        /// <summary>
        /// Returns an empty dictionary rather than null.
        /// </summary>
        public Dictionary<string, Dictionary<String, List<string>>> Collections
        {
            get
            {
                Dictionary<string, Dictionary<string, List<String>>> c = new Dictionary<string, Dictionary<string, List<String>>>();

                return c;
            }
        }

        /// <summary>
        /// Schema "dbo" and Name "Phone" give "UDT:dbo.Phone".
        /// </summary>
        public string ObjectName
        {
            get { return string.Format(this.TypeName + ":{0}.{1}", this.Schema, this.Name); }
        }

        public string TypeName
        {
            get { return "UDT"; }
        }

        public String Key { get; set; }
    }



    class UDTDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            String SqlQuery;
            String condition = null;

            // Without a filter, condition stays null and is passed on as is.
            if (Filter != null)
            {
                condition = Filter.GenerateCondition("FullName");
            }

            SqlQuery = FileUtils.LoadFile("Templates\\scripts\\get_user_defined_types.sql", condition);
            
            // A plain list with no keying, so duplicate rows become duplicate descriptors.
            List<IDescriptor> descriptors;
            descriptors = new List<IDescriptor>();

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
                    int UDTName = reader.GetOrdinal("Name");
                    int UDTSchema = reader.GetOrdinal("Schema");
                    int UDTTypeName = reader.GetOrdinal("TypeName");
                    int UDTNullable= reader.GetOrdinal("Nullable");
                    int UDTFieldSize = reader.GetOrdinal("FieldSize");
                    int UDTableFieldCollation = reader.GetOrdinal("Collation");
                    int UDTableKey = reader.GetOrdinal("Key");
                    

                    // Each row becomes its own descriptor. GetString throws if any column read
                    // here holds NULL.
                    while (reader.Read())
                    {
                        UDTDescriptor descriptor = new UDTDescriptor();
                        descriptor.Name = reader.GetString(UDTName);
                        descriptor.Schema = reader.GetString(UDTSchema);
                        descriptor.UDTypeName = reader.GetString(UDTTypeName);
                        descriptor.Nullable = reader.GetString(UDTNullable);
                        descriptor.FieldSize = reader.GetString(UDTFieldSize);
                        descriptor.Collation = reader.GetString(UDTableFieldCollation);
                        descriptor.Key = reader.GetString(UDTableKey);
                        descriptors.Add(descriptor);
                        
                    }
                }
            }


            // Descriptors come back in row order, and an empty result gives an empty list.
            return descriptors;
        }

        /// <summary>
        /// Returns a new, unpopulated descriptor.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new UDTDescriptor();
        }
    }
}
