/*
 * Reads procedure rows from a SQL Server query and turns each into a ProcedureDescriptor. Create
 * loads a query script, passing it a condition built from the filter when one is given. It then
 * runs the script and walks the rows, keeping one descriptor per schema and name.
 * GetDescriptorPrototype hands out an empty descriptor of the same type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ScriptEngine.Templates
{
	class ProcedureDescriptorFactory : IDescriptorFactory
	{
		public List<IDescriptor> Create(System.Data.SqlClient.SqlConnection connection, ExecutionGraph.ScriptFilter Filter)
		{
            // Stays null when no filter is given, and is passed to the script loader either way.
            string procCond = null;
            if (Filter != null)
            {
                procCond = Filter.GenerateCondition("FullName");
            }
            string cmdScript = FileUtils.LoadFile(@"Templates\scripts\get_procedures.sql", procCond);

            Dictionary<string, IDescriptor> procs = new Dictionary<string, IDescriptor>();


            using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand())
            {
                cmd.Connection = connection;
                cmd.CommandText = cmdScript;
                cmd.CommandType = System.Data.CommandType.Text;
                // The query uses the connection's timeout, in seconds, as its command timeout.
                cmd.CommandTimeout = connection.ConnectionTimeout;
                using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
                {
                    // A result set lacking any of these columns makes GetOrdinal throw before any
                    // row is read.
                    int nameOrd = reader.GetOrdinal("Name");
                    int schemaOrd = reader.GetOrdinal("Schema");

                    int procDefOrd = reader.GetOrdinal("Definition");
                    int ansiNullsOrd = reader.GetOrdinal("ANSI_NULLS");
                    int quotedIdentOrd = reader.GetOrdinal("QUOTED_IDENTIFIER");
                    int encryptedOrd = reader.GetOrdinal("Encrypted");
                    int keyOrd = reader.GetOrdinal("Key");
                    while (reader.Read())
                    {
                        // Only the value 1 counts as encrypted.
                        bool encrypted = reader.GetInt32(encryptedOrd) == 1;

                        string name = reader.GetString(nameOrd);
                        string schm = reader.GetString(schemaOrd);


                        // Key for spotting duplicates; for example, dbo and GetUser give
                        // dbo;GetUser.
                        string fullName = schm + ";" + name;
                        IDescriptor procedure;
                        // Only the first row for a key fills the descriptor; later rows with that
                        // key are skipped unread.
                        if (!procs.TryGetValue(fullName, out procedure))
                        {
                            procedure = new ProcedureDescriptor();
                            procs.Add(fullName, procedure);
                            ((Templates.ProcedureDescriptor)procedure).Name = name;
                            ((Templates.ProcedureDescriptor)procedure).Schema = schm;
                            // Encrypted procedures get empty text, and their Definition column is
                            // not read.
                            if (!encrypted)
                            {
                                ((Templates.ProcedureDescriptor)procedure).ProcedureText = reader.GetString(procDefOrd);
                            }
                            else
                            {
                                ((Templates.ProcedureDescriptor)procedure).ProcedureText = "";
                            }
                            ((Templates.ProcedureDescriptor)procedure).ANSINULLS = reader.GetString(ansiNullsOrd);
                            ((Templates.ProcedureDescriptor)procedure).QUOTEDIDENTIFIER = reader.GetString(quotedIdentOrd);
                            ((Templates.ProcedureDescriptor)procedure).Key = reader.GetString(keyOrd);
                        }
                    }
                }
            }

            return procs.Values.ToList();
            
		}

        /// <summary>
        /// Returns a new, unfilled descriptor on each call.
        /// </summary>
        public IDescriptor GetDescriptorPrototype()
        {
            return new ProcedureDescriptor();
        }
    }
}
