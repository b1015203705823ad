/*
 * Loads Service Broker services from get_sb_services.sql, optionally narrowed by a filter
 * condition on Name. It merges the rows, one per contract, into one SBServiceDescriptor per
 * service name. Name, PrincipalName, the queue and Key come from the first row of a service, and
 * each later row only adds its contract.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Linq;

namespace ScriptEngine.Templates
{
	class SBServiceDescriptorFactory: IDescriptorFactory
	{
		public List<IDescriptor> Create(SqlConnection connection, ExecutionGraph.ScriptFilter Filter)
		{
			string where = null;
			if (Filter != null)
			{
				where = Filter.GenerateCondition("Name");
			}

			string sqlFilename = "get_sb_services.sql";
			string sql = FileUtils.LoadFile(@"Templates\scripts\" + sqlFilename, where);

			Dictionary<string, IDescriptor> services = new Dictionary<string, IDescriptor>();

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
					int principalNameOrdinal = reader.GetOrdinal("PrincipalName");
					int queueSchemaOrdinal = reader.GetOrdinal("QueueSchema");
					int queueNameOrdinal = reader.GetOrdinal("QueueName");
					int contractNameOrdinal = reader.GetOrdinal("ContractName");
					// GetOrdinal throws if the query lacks any of these columns, and GetString
					// below throws on NULL values.
					int keyOrdinal = reader.GetOrdinal("Key");

					while(reader.Read())
					{
						string name = reader.GetString(nameOrdinal);
						string principalName = reader.GetString(principalNameOrdinal);
						string queueSchema = reader.GetString(queueSchemaOrdinal);
						string queueName = reader.GetString(queueNameOrdinal);
						string contractName = reader.GetString(contractNameOrdinal);

						IDescriptor service;

						if (!services.TryGetValue(name, out service))
						{
							service = new SBServiceDescriptor();
							services.Add(name, service);

							((SBServiceDescriptor)service).Name = name;
							((SBServiceDescriptor)service).PrincipalName = principalName;
							((SBServiceDescriptor)service).QueueName = queueName;
							((SBServiceDescriptor)service).QueueSchema = queueSchema;
							((SBServiceDescriptor)service).Key = reader.GetString(keyOrdinal);
						}

						// An empty contract name adds nothing, so a service whose only row has an
						// empty ContractName ends with no contracts. Example: rows (S1, C1) and
						// (S1, '') give Contracts [C1].
						if (!String.IsNullOrEmpty(contractName))
						{
							((SBServiceDescriptor)service).Contracts.Add(contractName);
						}
					}
				}
			}

			return services.Values.ToList<IDescriptor>();
		}

		public IDescriptor GetDescriptorPrototype()
		{
			return new SBServiceDescriptor();
		}
	}
}
