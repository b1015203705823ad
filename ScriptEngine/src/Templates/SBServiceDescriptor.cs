/*
 * Describes one Service Broker service. Name, PrincipalName and the queue's schema and name go out
 * as fields, and the contract names go out as a collection named "Contracts" whose entries carry a
 * "Contract" value.
 */
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
	class SBServiceDescriptor: IDescriptor
	{
		public SBServiceDescriptor()
		{
			Contracts = new List<string>();
		}

		#region IDescriptor Members

		public Dictionary<string, string> Fields
		{
			get
			{
				return new Dictionary<string, string>()
				{
					{"Name", Name},
					{"PrincipalName", PrincipalName},
					{"QueueSchema", QueueSchema},
					{"QueueName", QueueName}
				};
			}
		}

		public Dictionary<string, Dictionary<string, List<string>>> Collections
		{
			get
			{
				Dictionary<string, Dictionary<string, List<string>>> retval = new Dictionary<string, Dictionary<string, List<string>>>();

				Dictionary<string, List<string>> contracts = new Dictionary<string, List<string>>();
				// The collection is added only when there are contracts, and
				// SBServiceTemplateGenerator checks Contracts with if_cont_coll before it writes
				// the contract list.
				if (Contracts.Count > 0)
				{
					contracts.Add("Contract", Contracts);
					retval.Add("Contracts", contracts);
				}

				return retval;
			}
		}

		public string ObjectName { get { return string.Format(TypeName + ":{0}", Name); } }
		public string TypeName { get { return "SERVICE"; } }

		public string Key { get; set; }

		#endregion

		public string Name { get; set; }
		public string PrincipalName { get; set; }
		public string QueueSchema { get; set; }
		public string QueueName { get; set; }
		public List<string> Contracts { get; set; }

	}
}
