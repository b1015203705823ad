/*
 * Reads statistics objects from the connection and turns them into StatisticsDescriptor objects.
 * An optional ScriptFilter becomes a condition on the query's FullName column. The query returns
 * one row per column of each statistics object. Rows with the same schema, table and name are
 * folded into one descriptor, and each row adds its column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data.SqlClient;
using ScriptEngine.ExecutionGraph;


namespace ScriptEngine.Templates
{
    class StatisticsDescriptorFactory : IDescriptorFactory
    {

        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            string sfilter = null;
            // With a null filter, LoadFile receives a null condition.
            if (Filter != null)
            {
                sfilter = Filter.GenerateCondition("FullName");
            }

            string cmd = FileUtils.LoadFile(@"Templates\scripts\get_statistics.sql", condition: sfilter);
            Dictionary<string, IDescriptor> desDict = new Dictionary<string, IDescriptor>();


            using (SqlCommand cm = new SqlCommand())
            {
                cm.Connection = connection;
                cm.CommandText = cmd;
                cm.CommandType = System.Data.CommandType.Text;
                // The command timeout is taken from the connection's ConnectionTimeout value.
                cm.CommandTimeout = connection.ConnectionTimeout;
                using (SqlDataReader dr = cm.ExecuteReader())
                {
                    int nameOrdinal = dr.GetOrdinal("Name");
                    int schemaOrdinal = dr.GetOrdinal("Schema");
                    int tableNameOrdinal = dr.GetOrdinal("TableName");
                    int columnNameOrdinal = dr.GetOrdinal("ColumnName");
                    int keyOrdinal = dr.GetOrdinal("Key");

                    while (dr.Read())
                    {
                        // GetString throws on a database NULL, so these columns must always have
                        // values.
                        string name = dr.GetString(nameOrdinal);
                        string schema = dr.GetString(schemaOrdinal);
                        string tableName = dr.GetString(tableNameOrdinal);
                        // For schema "dbo", table "Orders" and statistics "st_Date" the key is
                        // "dbo;Orders;st_Date". The table is part of the key, so same-named
                        // statistics on different tables stay separate.
                        string key = schema + ';' + tableName + ';' + name;

                        IDescriptor des;
                        // Only the first row of each key sets Name, Schema, TableName and Key.
                        // Later rows with that key only add a column.
                        if (!desDict.TryGetValue(key, out des))
                        {
                            // make new obj
                            des = new StatisticsDescriptor();
                            desDict.Add(key, des);

                            // set non-collections fields
                            ((StatisticsDescriptor)des).Name = name;
                            ((StatisticsDescriptor)des).Schema = schema;
                            ((StatisticsDescriptor)des).TableName = tableName;

                            ((StatisticsDescriptor)des).Key = dr.GetString(keyOrdinal);
                        }

                        // create and add collections
                           
                        string columnName = dr.GetString(columnNameOrdinal);

                            // Add to the collection 
                            ((StatisticsDescriptor)des).FieldNames.Add(columnName);
                    }
                }
            }

            // Returns one descriptor per distinct schema;table;name key.
            return desDict.Values.ToList();
        }

        /// <summary>
        /// Builds an empty StatisticsDescriptor without running a query.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new StatisticsDescriptor();
        }
    }
}
