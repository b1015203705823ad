/*
 * Describes one Service Broker queue as flat string fields for the template engine. It has no
 * collections, so Collections returns an empty dictionary. The four activation properties stay
 * null unless the factory read a non-empty Activation for the queue.
 */
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
	class SBQueueDescriptor2008R2: IDescriptor
	{
		public string Name { get; set; }
		public string Schema { get; set; }
		public string Status { get; set; }
		public string Retention { get; set; }
		/// <summary>
		/// Whether this is empty decides if the factory reads the activation values and if the
		/// template writes the ACTIVATION block.
		/// </summary>
		public string Activation { get; set; }
		public string ActivationStatus { get; set; }
		public string ActivationProcedure { get; set; }
		public string MaxReaders { get; set; }
		public string User { get; set; }
		public string FileGroup { get; set; }
		/// <summary>
		/// This value is written into POISON_MESSAGE_HANDLING (STATUS = ...) by
		/// SBQueueTemplateGenerator2008R2.
		/// </summary>
		public string PMHE { get; set; }

		#region IDescriptor Members
		public Dictionary<string, string> Fields
		{
			get
			{
				return new Dictionary<string, string>()
				{
					{"Name", Name},
					{"Schema", Schema},
					{"Status", Status},
					{"Retention", Retention},
					{"Activation", Activation},
					{"ActivationStatus", ActivationStatus},
					{"ActivationProcedure", ActivationProcedure},
					{"MaxReaders", MaxReaders},
					{"User", User},
					{"FileGroup", FileGroup},
					{"PMHE", PMHE}
				};
			}
		}


		public Dictionary<string, Dictionary<string, List<string>>> Collections
		{
			get
			{
				Dictionary<string, Dictionary<string, List<string>>> retval = new Dictionary<string, Dictionary<string, List<string>>>();

				return retval;
			}
		}


		/// <summary>
		/// Example: Schema dbo and Name Inbox give SERVICE_QUEUE:dbo.Inbox.
		/// </summary>
		public string ObjectName { get { return string.Format(TypeName + ":{0}.{1}", Schema, Name); } }
		public string TypeName { get { return "SERVICE_QUEUE"; } }

		public string Key { get; set; }

		#endregion
	}
}
