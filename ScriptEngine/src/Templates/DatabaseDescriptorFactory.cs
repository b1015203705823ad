using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Builds a single DatabaseDescriptor from the rows of the database files query. The filter
    /// argument is not used.
    /// </summary>
    class DatabaseDescriptorFactory : IDescriptorFactory
    {
        public List<IDescriptor> Create(SqlConnection connection, ExecutionGraph.ScriptFilter Filter)
        {
            String query = FileUtils.LoadFile("Templates\\scripts\\get_database_files.sql");

            Dictionary<String, IDescriptor> result = new Dictionary<String, IDescriptor>();

            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = query;
                command.CommandType = CommandType.Text;
                // The connection timeout is reused as the command timeout.
                command.CommandTimeout = connection.ConnectionTimeout;

                using (SqlDataReader reader = command.ExecuteReader())
                {

                    // A missing column makes GetOrdinal throw before any row is read.
                    int nameFileGroupOrdinal = reader.GetOrdinal("NameFileGroup");
                    int logOrdinal = reader.GetOrdinal("Log");
                    int primaryOrdinal = reader.GetOrdinal("Primary");
                    int fileGroupOrdinal = reader.GetOrdinal("FileGroup");
                    int fileAttrOrdinal = reader.GetOrdinal("FileAttr");
                    int keyOrdinal = reader.GetOrdinal("Key");

                    while (reader.Read())
                    {
                        // GetString throws on a NULL value, so the query must return strings,
                        // possibly empty, in every column.
                        String fileGroup = reader.GetString(nameFileGroupOrdinal);
                        String fileLog = reader.GetString(logOrdinal);
                        String filePrimary = reader.GetString(primaryOrdinal);
                        String fileFileGroup = reader.GetString(fileGroupOrdinal);
                        String fileAttr = reader.GetString(fileAttrOrdinal);


                        // Every row goes to the same fixed key, so at most one descriptor is
                        // returned, and none when the query returns no rows.
                        String databaseKey = "SpindleDatabase";
                        IDescriptor es;

                        // Key is taken only from the first row. Later rows never change it.
                        if (!result.TryGetValue(databaseKey, out es))
                        {
                            es = new DatabaseDescriptor();
                            result.Add(databaseKey, es);
                            (es as DatabaseDescriptor).Key = reader.GetString(keyOrdinal);
                        }

                        // The precedence is Primary, then FileGroup, then Log. A row that is empty
                        // in all three is dropped.
                        if (!String.IsNullOrEmpty(filePrimary))
                            (es as DatabaseDescriptor).FilesPrimary.Add(fileAttr);
                        else
                            if (!String.IsNullOrEmpty(fileFileGroup))
                            {
                                List<String> files;
                                // Files are grouped by NameFileGroup, not by the FileGroup column
                                // that decided the branch.
                                if (!(es as DatabaseDescriptor).FileGroupFiles.TryGetValue(fileGroup, out files))
                                {
                                    //this is first element
                                    files = new List<String>();
                                    files.Add(fileAttr);
                                    (es as DatabaseDescriptor).FileGroupFiles.Add(fileGroup, files);
                                    //add it to the file groups sequence because we need to preserve it during group files concatenations
                                    (es as DatabaseDescriptor).FileGroupNames.Add(fileGroup);
                                }
                                else
                                    files.Add(fileAttr);
                            }
                            else if (!String.IsNullOrEmpty(fileLog))
                                (es as DatabaseDescriptor).FilesLogs.Add(fileAttr);
                    }
                }
            }
            // The list is empty when the reader returned no rows.
            return result.Values.ToList();
        }

        public IDescriptor GetDescriptorPrototype()
        {
            return new DatabaseDescriptor();
        }


    }
}
