/*
 * Loads Service Broker queues from get_sb_queue_2008r2.sql, optionally narrowed by a filter
 * condition on FullName, and builds one SBQueueDescriptor2008R2 per schema and name. Unlike the
 * contract and service factories, each row overwrites every scalar value and the Key, so when one
 * queue has several rows the last row wins. Activation details are read and stored only for rows
 * whose Activation value is non-empty.
 */
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Linq;

namespace ScriptEngine.Templates
{
	class SBQueueDescriptorFactory2008R2: IDescriptorFactory
	{
		public List<IDescriptor> Create(SqlConnection connection, ExecutionGraph.ScriptFilter Filter)
		{
			string where = null;
			if (Filter != null)
			{
				where = Filter.GenerateCondition("FullName");
			}

			string sqlFilename = "get_sb_queue_2008r2.sql";
			string sql = FileUtils.LoadFile(@"Templates\scripts\" + sqlFilename, where);

			// Queues are keyed by schema and name, so rows of one queue merge into one descriptor.
			Dictionary<string, IDescriptor> queues = new Dictionary< string, IDescriptor>();

			using (SqlCommand command = new SqlCommand())
			{
				command.Connection = connection;
				command.CommandText = sql;
				command.CommandType = System.Data.CommandType.Text;
				// The command reuses the connection's timeout value, in seconds.
				command.CommandTimeout = connection.ConnectionTimeout;
				using (SqlDataReader reader = command.ExecuteReader())
				{
					int nameOrdinal = reader.GetOrdinal("Name");
					int schemaOrdinal = reader.GetOrdinal("Schema");
					int statusOrdinal = reader.GetOrdinal("Status");
					int retentionOrdinal = reader.GetOrdinal("Retention");
					int activationOrdinal = reader.GetOrdinal("Activation");
					int fileGroupOrdinal = reader.GetOrdinal("FileGroup");
					int pmheOrdinal = reader.GetOrdinal("PMHE");
					int activationStatusOrdinal = reader.GetOrdinal("ActivationStatus");
					int activationProcedureOrdinal = reader.GetOrdinal("ActivationProcedure");
					int maxReadersOrdinal = reader.GetOrdinal("MaxReaders");
					int userOrdinal = reader.GetOrdinal("User");
					// GetOrdinal throws if the query lacks any of these columns. GetString below
					// throws on NULL, so the columns read on every row must be non-NULL.
					int keyOrdinal = reader.GetOrdinal("Key");

					while(reader.Read())
					{
						string name = reader.GetString(nameOrdinal);
						string schema = reader.GetString(schemaOrdinal);
						string status = reader.GetString(statusOrdinal);
						string retention = reader.GetString(retentionOrdinal);
						string activation = reader.GetString(activationOrdinal);
						string fileGroup = reader.GetString(fileGroupOrdinal);
						string pmhe = reader.GetString(pmheOrdinal);

						// These are the defaults for a row without activation, and in that case
						// they are never written to the descriptor.
						string activationStatus = null;
						string activationProcedure = null;
						string maxReaders = null;
						string user = null;
						// These four columns are read only when Activation is non-empty, so they
						// may be NULL on rows without activation.
						if (!string.IsNullOrEmpty(activation))
						{
							activationStatus = reader.GetString(activationStatusOrdinal);
							activationProcedure = reader.GetString(activationProcedureOrdinal);
							maxReaders = reader.GetString(maxReadersOrdinal);
							user = reader.GetString(userOrdinal);
						}

						IDescriptor queue;
						if (!queues.TryGetValue(schema + ";" + name, out queue))
						{
							queue = new SBQueueDescriptor2008R2();
							queues.Add(schema + ";" + name, queue);
						}

						((SBQueueDescriptor2008R2)queue).Name = name;
						((SBQueueDescriptor2008R2)queue).Schema = schema;
						((SBQueueDescriptor2008R2)queue).Status = status;
						((SBQueueDescriptor2008R2)queue).Retention = retention;
						((SBQueueDescriptor2008R2)queue).Activation = activation;
						((SBQueueDescriptor2008R2)queue).PMHE = pmhe;
						((SBQueueDescriptor2008R2)queue).FileGroup = fileGroup;
						((SBQueueDescriptor2008R2)queue).Key = reader.GetString(keyOrdinal);

						// This write is guarded the same way, so a row with an empty Activation
						// keeps activation values set by an earlier row of the same queue.
						// Example: row 1 has Activation ON and MaxReaders 5, and row 2 has an
						// empty Activation. The result has an empty Activation but MaxReaders is
						// still 5.
						if (!string.IsNullOrEmpty(activation))
						{
							((SBQueueDescriptor2008R2)queue).ActivationStatus = activationStatus;
							((SBQueueDescriptor2008R2)queue).ActivationProcedure = activationProcedure;
							((SBQueueDescriptor2008R2)queue).MaxReaders = maxReaders;
							((SBQueueDescriptor2008R2)queue).User = user;
						}
					}
				}
			}

			return queues.Values.ToList<IDescriptor>();
		}

		public IDescriptor GetDescriptorPrototype()
		{
			return new SBQueueDescriptor2008R2();
		}
	}
}
