/*
 * Reads full-text indexes from a database and turns them into FTIDescriptor objects. Create loads
 * the query from get_ftis.sql and lets the optional filter add a condition on FullName. It runs
 * the query and folds the result rows, one per indexed column, into one descriptor per schema and
 * name. The scalar values and Key come from the first row of each index, and every row adds one
 * column entry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
	class FTIDescriptorFactory: IDescriptorFactory
	{
		#region IDescriptorFactory Members

		public List<IDescriptor> Create(SqlConnection connection, ExecutionGraph.ScriptFilter Filter)
		{
			// This stays null when no filter is given, and it is passed to FileUtils.LoadFile
			// together with the script path.
			string where = null;
			if (Filter != null)
			{
				where = Filter.GenerateCondition("FullName");
			}
				
			string sqlFilename = "get_ftis.sql";
			string sql = FileUtils.LoadFile(@"Templates\scripts\" + sqlFilename, where);

			Dictionary<string, IDescriptor> ftis = new Dictionary<string, IDescriptor>();

			using (SqlCommand command = new SqlCommand())
			{
				command.Connection = connection;
				command.CommandText = sql;
				command.CommandType = System.Data.CommandType.Text;
				// The command reuses the connection's timeout value, in seconds.
				command.CommandTimeout = connection.ConnectionTimeout;
				using (SqlDataReader reader = command.ExecuteReader())
				{
					// Ordinals are looked up once, and GetOrdinal throws if the query lacks any of
					// these columns. GetString below expects non-NULL string values in them.
					int schemaOrdinal = reader.GetOrdinal("Schema");
					int nameOrdinal = reader.GetOrdinal("Name");
					int keyIndexOrdinal = reader.GetOrdinal("KeyIndex");
					int fullTextCatalogueOrdinal = reader.GetOrdinal("FullTextCatalogue");
					int columnNameOrdinal = reader.GetOrdinal("ColumnName");
					int languageIDOrdinal = reader.GetOrdinal("LanguageID");
					int typeColumnOrdinal = reader.GetOrdinal("TypeColumn");
					int keyOrdinal = reader.GetOrdinal("Key");

					while (reader.Read())
					{
						string schema = reader.GetString(schemaOrdinal);
						string name = reader.GetString(nameOrdinal);
						// Example: rows (dbo, Docs, Title) and (dbo, Docs, Body) share the key
						// dbo;Docs and yield one descriptor with ColumnNames [Title, Body].
						string fullName = schema + ";" + name;
						
						IDescriptor fti;
						if (!ftis.TryGetValue(fullName, out fti))
						{
							fti = new FTIDescriptor();
							((FTIDescriptor)fti).Schema = schema;
							((FTIDescriptor)fti).Name = name;
							((FTIDescriptor)fti).KeyIndex = reader.GetString(keyIndexOrdinal);
							((FTIDescriptor)fti).FullTextCatalogue = reader.GetString(fullTextCatalogueOrdinal);
							((FTIDescriptor)fti).Key = reader.GetString(keyOrdinal);
							ftis.Add(fullName, fti);
						}

						string columnName = reader.GetString(columnNameOrdinal);
						string languageID = reader.GetString(languageIDOrdinal);
						string typeColumn = reader.GetString(typeColumnOrdinal);

						((FTIDescriptor)fti).ColumnNames.Add(columnName);
						((FTIDescriptor)fti).LanguageIDs.Add(languageID);
						((FTIDescriptor)fti).TypeColumns.Add(typeColumn);
					}
				}
			}

			return ftis.Values.ToList<IDescriptor>();
		}

		public IDescriptor GetDescriptorPrototype()
		{
			return new FTIDescriptor();
		}

		#endregion
	}
}
