/*
 * Loads Service Broker routes from get_sb_routes.sql, optionally narrowed by a filter condition on
 * Name, and builds one SBRouteDescriptor per route name. Every row assigns all seven values and
 * the Key, so when a name repeats, the last row's values are kept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
	class SBRouteDescriptorFactory: IDescriptorFactory
	{
		public List<IDescriptor> Create(SqlConnection connection, ExecutionGraph.ScriptFilter Filter)
		{
			string where = null;
			if (Filter != null)
			{
				where = Filter.GenerateCondition("Name");
			}

			string sqlFilename = "get_sb_routes.sql";
			string sql = FileUtils.LoadFile(@"Templates\scripts\" + sqlFilename, where);

			Dictionary<string, IDescriptor> routes = new Dictionary<string, IDescriptor>();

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
					int serviceNameOrdinal = reader.GetOrdinal("ServiceName");
					int brokerInstanceOrdinal = reader.GetOrdinal("BrokerInstance");
					int lifeTimeOrdinal = reader.GetOrdinal("LifeTime");
					int addressOrdinal = reader.GetOrdinal("Address");
					int mirrorAddressOrdinal = reader.GetOrdinal("MirrorAddress");
					// GetOrdinal throws if the query lacks any of these columns.
					int keyOrdinal = reader.GetOrdinal("Key");

					while (reader.Read())
					{
						// All seven columns go through GetString, which throws on NULL, so each
						// must hold a string on every row, even for route options that are not
						// set.
						string name = reader.GetString(nameOrdinal);
						string principalName = reader.GetString(principalNameOrdinal);
						string serviceName = reader.GetString(serviceNameOrdinal);
						string brokerInstance = reader.GetString(brokerInstanceOrdinal);
						string lifeTime = reader.GetString(lifeTimeOrdinal);
						string address = reader.GetString(addressOrdinal);
						string mirrorAddress = reader.GetString(mirrorAddressOrdinal);
						IDescriptor route;

						// Example: two rows named R1 with addresses A1 and then A2 leave one
						// descriptor whose Address is A2.
						if (!routes.TryGetValue(name, out route))
						{
							route = new SBRouteDescriptor();
							routes.Add(name, route);
						}

						((SBRouteDescriptor)route).Name = name;
						((SBRouteDescriptor)route).PrincipalName = principalName;
						((SBRouteDescriptor)route).ServiceName = serviceName;
						((SBRouteDescriptor)route).BrokerInstance = brokerInstance;
						((SBRouteDescriptor)route).LifeTime = lifeTime;
						((SBRouteDescriptor)route).Address = address;
						((SBRouteDescriptor)route).MirrorAddress = mirrorAddress;

						((SBRouteDescriptor)route).Key = reader.GetString(keyOrdinal);
					}
				}
			}

			return routes.Values.ToList<IDescriptor>();
		}

		public IDescriptor GetDescriptorPrototype()
		{
			return new SBRouteDescriptor();
		}
	}
}
