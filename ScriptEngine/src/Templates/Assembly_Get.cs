/*
 * Loads CLR assembly metadata from SQL Server and exposes each assembly as a descriptor whose
 * fields feed the assembly script template. AssemblyDescriptorFactory.Create runs a query loaded
 * from a script file, optionally narrowed by a filter condition on Name, and turns each distinct
 * assembly name into one AssemblyDescriptor. AssemblyDescriptor then maps its properties to the
 * placeholder keys that the template substitutes.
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
    /// Holds one assembly's name, content text, permission set and key, all as scalar fields with
    /// no collections.
    /// </summary>
    class AssemblyDescriptor : IDescriptor
    {
        public String Name {get;set;}
        public String Context { get; set; }
        public String AssemblyPermission { get; set; }
        



        /// <summary>
        /// The keys match the ${Assembly}, ${AssemblyText} and ${AssemblyPermission} placeholders,
        /// so Context is the text that lands after FROM in CREATE ASSEMBLY. A new dictionary is
        /// built on every read.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {

                return new Dictionary<string, string>(){{"Assembly", Name}, {"AssemblyText", Context},
                                                         {"AssemblyPermission", AssemblyPermission} };
            }
        }

        /// <summary>
        /// Returns null rather than an empty dictionary.
        /// </summary>
        public Dictionary<string, Dictionary<String, List<string>>> Collections
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// For Name "MyAsm" this yields "ASSEMBLY:MyAsm".
        /// </summary>
        public string ObjectName
        {
            get { return this.TypeName + ":" + this.Name; }
        }

        public string TypeName
        {
            get { return "ASSEMBLY"; }
        }

        public String Key { get; set; }
    }

    class AssemblyDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            String SqlQuery;
            String condition = null;
            // Without a filter, condition stays null and is passed to LoadFile as is.
            if (Filter != null)
                condition = Filter.GenerateCondition("Name");


            SqlQuery = FileUtils.LoadFile("Templates\\scripts\\get_assemblies.sql", condition);

            Dictionary<String, IDescriptor> descriptors;
            descriptors = new Dictionary<String, IDescriptor>();
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = SqlQuery;
                command.CommandType = CommandType.Text;
                // Reuses the connection's connect timeout, in seconds, as the command timeout.
                command.CommandTimeout = connection.ConnectionTimeout;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    
                    // GetOrdinal throws if any of these columns is missing from the result, before
                    // any row is read.
                    int AssemblyName = reader.GetOrdinal("Name");
                    int AssemblyContent = reader.GetOrdinal("Content");
                    int AssemblyPermission = reader.GetOrdinal("Permission");

                    int AssemblyKey = reader.GetOrdinal("Key");
                    

                    while (reader.Read())
                    {
                        String Name = reader.GetString(AssemblyName);
                        IDescriptor descriptor;
                        // Rows are grouped by Name, and only the first row for a name is read.
                        // Later rows with the same name are skipped entirely.
                        if (!descriptors.TryGetValue(Name, out descriptor))
                        {

                            descriptor = new AssemblyDescriptor();
                            descriptors.Add(Name, descriptor);

                            // GetString throws if any column read here holds NULL.
                            String content = reader.GetString(AssemblyContent);
                            String permission = reader.GetString(AssemblyPermission);

                            ((AssemblyDescriptor)descriptor).Name = Name;
                            ((AssemblyDescriptor)descriptor).Context = content;
                            ((AssemblyDescriptor)descriptor).AssemblyPermission = permission;
                            ((AssemblyDescriptor)descriptor).Key = reader.GetString(AssemblyKey);

                        }
                        
                    }
                }
            }


            // An empty result set gives an empty list.
            return descriptors.Values.ToList();
        }

        /// <summary>
        /// Returns a new, unpopulated descriptor.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new AssemblyDescriptor();
        }
    }
}
