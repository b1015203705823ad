/*
 * Runs the sequence query read from a script file, optionally narrowed by a filter condition, and
 * turns each result row into a SequenceDescriptor. Create runs the command on the caller's
 * connection, looks up column ordinals once, then copies every column of every row as a string.
 * GetDescriptorPrototype returns an empty descriptor of the same type. Create neither opens nor
 * closes the connection, so it must already be open.
 */
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Builds one descriptor per row and does not group or remove duplicates.
    /// </summary>
    class SequenceDescriptorFactory : IDescriptorFactory
    {
        #region IDescriptorFactory Members

        public List<IDescriptor> Create(SqlConnection connection, ScriptFilter Filter)
        {
            // Stays null when no filter is given, and that null is what LoadFile receives as the
            // condition.
            string sfilter = null;
            if (Filter != null)
            {
                // The filter applies to FullName, so the query must expose that column.
                sfilter = Filter.GenerateCondition("FullName");
            }

            string cmdStr = FileUtils.LoadFile(@"Templates\scripts\get_sequences.sql", condition: sfilter);

            List<IDescriptor> descriptors = new List<IDescriptor>();

            using (SqlCommand cmd = new SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = cmdStr;
                cmd.CommandType = System.Data.CommandType.Text;
                // The query limit reuses the connection's timeout in seconds, so a 15-second
                // connection timeout gives the query 15 seconds, and 0 means no limit.
                cmd.CommandTimeout = connection.ConnectionTimeout;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // get ordinals
                    int name = reader.GetOrdinal("Name");
                    // GetOrdinal throws if a column is missing, so a query lacking any of these
                    // names fails before any row is read.
                    int schema = reader.GetOrdinal("Schema");
                    int type = reader.GetOrdinal("TypeName");
                    int size = reader.GetOrdinal("FieldSize");
                    int coll = reader.GetOrdinal("Collation");
                    int start = reader.GetOrdinal("Start");
                    int inc = reader.GetOrdinal("Increment");
                    int min = reader.GetOrdinal("MinValue");
                    int max = reader.GetOrdinal("MaxValue");
                    int cycle = reader.GetOrdinal("Cycle");
                    int cache = reader.GetOrdinal("Cache");
                    int cacheSize = reader.GetOrdinal("CacheSize");
                    int key = reader.GetOrdinal("Key");
 
                    while (reader.Read())
                    {
                        SequenceDescriptor scriptObject = new SequenceDescriptor();

                        // set non-collection fields
                        scriptObject.Name = reader.GetString(name);
                        // Every column, even numeric-looking ones such as Start or CacheSize, is
                        // read with GetString, so the query must return non-null text for each one
                        // or the read throws.
                        scriptObject.Schema = reader.GetString(schema);
                        scriptObject.SeqTypeName = reader.GetString(type);
                        scriptObject.FieldSize = reader.GetString(size);
                        scriptObject.Collation = reader.GetString(coll);
                        scriptObject.Start = reader.GetString(start);
                        scriptObject.Increment = reader.GetString(inc);
                        scriptObject.MinValue = reader.GetString(min);
                        scriptObject.MaxValue = reader.GetString(max);
                        scriptObject.Cycle = reader.GetString(cycle);
                        scriptObject.Cache = reader.GetString(cache);
                        scriptObject.CacheSize = reader.GetString(cacheSize);
                        scriptObject.Key = reader.GetString(key);

                        descriptors.Add(scriptObject);
                    }
                }
            }
            // A query with no rows returns an empty list, not null.
            return descriptors;
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new SequenceDescriptor();
        }

        #endregion
    }
}
