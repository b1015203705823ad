/*
 * Describes one Service Broker contract. Name and PrincipalName go out as fields, and the message
 * types go out as a collection named "Messages" whose entries carry a "MessageTypes" value.
 * SBContractDescriptorFactory appends one message per result row.
 */
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
	class SBContractDescriptor: IDescriptor
	{
		public SBContractDescriptor()
		{
			// The list starts empty so the factory can append to it without a null check.
			Messages = new List<string>();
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
				};
			}
		}

		public Dictionary<string, Dictionary<string, List<string>>> Collections
		{
			get
			{
				Dictionary<string, Dictionary<string, List<string>>> retval = new Dictionary<string, Dictionary<string, List<string>>>();
				Dictionary<string, List<string>> messages = new Dictionary<string, List<string>>();
				messages.Add("MessageTypes", Messages);
				retval.Add("Messages", messages);

				return retval;
			}
		}

		/// <summary>
		/// Example: a contract named Orders gives CONTRACT:Orders.
		/// </summary>
		public string ObjectName { get { return string.Format(TypeName + ":{0}", Name); } }
		public string TypeName { get { return "CONTRACT"; } }

		public string Key { get; set; }

		#endregion

		public string Name { get; set; }
		public string PrincipalName { get; set; }
		public List<string> Messages { get; set; }

	}
}
