/*
 * Describes check constraints read from a SQL Server database. The factory loads a SQL template,
 * passing a condition built from the filter on "FullName" when a filter is given, runs it over the
 * given open connection and turns each result row into a CKDescriptor. A descriptor exposes its
 * values as a dictionary keyed by property name, has no collections, and names itself by type,
 * schema and constraint name.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class CKDescriptor : IDescriptor
    {
        public string Schema { get; set; }
        public string TableSchema { get; set; }
        public string TableName { get; set; }
        public string CheckName { get; set; }
        public string Definition { get; set; }

        /// <summary>
        /// A new dictionary is built on every read, so changing it does not change the properties.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>()
                {{"Schema", Schema},
                {"TableSchema", TableSchema},
                {"TableName", TableName},
                {"CheckName", CheckName},
                {"Definition", Definition}};
            }
        }

        /// <summary>
        /// Always a new, empty dictionary, because check constraints have no collections.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                return new Dictionary<string, Dictionary<string, List<string>>>();
            }
        }

        public string ObjectName
        {
            get
            {
                // Schema "dbo" with CheckName "CK_Price" gives "CHECK_CONSTRAINT:dbo.CK_Price";
                // TableSchema is not part of the name.
                return string.Format(TypeName + ":{0}.{1}", Schema, CheckName);
            }
        }

        public string TypeName
        {
            get
            {
                return "CHECK_CONSTRAINT";
            }
        }

        public string Key
        {
            get;
            set;

        }
    }

    class CKDescriptorFactory : IDescriptorFactory
    { 
		public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            // With no filter, null is passed as the condition.
            var filter = Filter == null ? null : Filter.GenerateCondition("FullName");
            string stm = FileUtils.LoadFile("Templates\\scripts\\get_check_constraints.sql", filter); 
            List<IDescriptor> result = new List<IDescriptor>();
            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = stm;
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = connection.ConnectionTimeout;

                using (var dr = cmd.ExecuteReader())
                {
                    // Column positions are looked up once before reading rows, and a column
                    // missing from the query throws IndexOutOfRangeException; the constraint name
                    // comes from the "Name" column.
                    int sctIndex = dr.GetOrdinal("Schema");
                    int tabSctIndex = dr.GetOrdinal("TableSchema");
                    int tabNameIndex = dr.GetOrdinal("TableName");
                    int ckNameIndex = dr.GetOrdinal("Name");
                    int definitionIndex = dr.GetOrdinal("Definition");
                    int keyIndex = dr.GetOrdinal("Key");

                    while (dr.Read())
                    {
                        var desc = new CKDescriptor();
                        // GetString throws on a NULL value, so the query must return non-null text
                        // in all six columns.
                        desc.Schema = dr.GetString(sctIndex);
                        desc.TableSchema = dr.GetString(tabSctIndex);
                        desc.TableName = dr.GetString(tabNameIndex);
                        desc.CheckName = dr.GetString(ckNameIndex);
                        desc.Definition = dr.GetString(definitionIndex);                        
                        desc.Key = dr.GetString(keyIndex);
                        // One descriptor is added per row, in the order the query returns them.
                        result.Add(desc);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns an empty descriptor whose properties are all null.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new CKDescriptor();
        }
    }

    class CKScriptOption
    {
        public bool ScriptDrops { get; set; }
    }
}
