/*
 * Loads Service Broker contracts from the query in get_sb_contracts.sql, optionally narrowed by a
 * filter condition on Name. It merges the rows, one per message type, into one
 * SBContractDescriptor per contract name. Name, PrincipalName and Key come from the first row of a
 * contract, and each row appends its Message.
 */
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Linq;

namespace ScriptEngine.Templates
{
	class SBContractDescriptorFactory: IDescriptorFactory
	{
		public List<IDescriptor> Create(SqlConnection connection, ExecutionGraph.ScriptFilter Filter)
		{
			string where = null;
			if (Filter != null)
			{
				where = Filter.GenerateCondition("Name");
			}

			string sqlFilename = "get_sb_contracts.sql";
			string sql = FileUtils.LoadFile(@"Templates\scripts\" + sqlFilename, where);

			Dictionary<string, IDescriptor> contracts = new Dictionary<string, IDescriptor>();

			using (SqlCommand command = new SqlCommand())
			{
				command.Connection = connection;
				command.CommandText = sql;
				command.CommandType = System.Data.CommandType.Text;
				command.CommandTimeout = connection.ConnectionTimeout;
				using (SqlDataReader reader = command.ExecuteReader())
				{
					int nameOrdinal = reader.GetOrdinal("Name");
					int principalNameOrdinal = reader.GetOrdinal("PrincipalName");
					int messageOrdinal = reader.GetOrdinal("Message");
					int keyOrdinal = reader.GetOrdinal("Key");

					while(reader.Read())
					{
						string name = reader.GetString(nameOrdinal);
						string principalName = reader.GetString(principalNameOrdinal);
						// GetString expects non-NULL values, so every row must carry a message.
						string message = reader.GetString(messageOrdinal);

						IDescriptor contract;

						// Example: rows (C1, dbo, M1) and (C1, dbo, M2) give one descriptor with
						// Messages [M1, M2]. A later PrincipalName that differs from the first is
						// ignored.
						if (!contracts.TryGetValue(name, out contract))
						{
							contract = new SBContractDescriptor();
							contracts.Add(name, contract);

							((SBContractDescriptor)contract).Name = name;
							((SBContractDescriptor)contract).PrincipalName = principalName;
							((SBContractDescriptor)contract).Key = reader.GetString(keyOrdinal);
						}

						((SBContractDescriptor)contract).Messages.Add(message);
					}
				}
			}

			return contracts.Values.ToList<IDescriptor>();
		}

		public IDescriptor GetDescriptorPrototype()
		{
			return new SBContractDescriptor();
		}
	}
}
