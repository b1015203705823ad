/*
 * Describes one full-text index for the template engine. Scalar properties go out through Fields,
 * and the per-column data goes out through one collection named "Fields" that holds three lists.
 * FTIDescriptorFactory adds one entry to each list per column row, so index i of each list belongs
 * to the same indexed column.
 */
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
	class FTIDescriptor : IDescriptor
	{
		/// <summary>
		/// The lists start empty so the factory can append to them without null checks.
		/// </summary>
		public FTIDescriptor()
		{
			ColumnNames = new List<string>();
			LanguageIDs = new List<string>();
			TypeColumns = new List<string>();
		}

		#region IDescriptor Members

		public Dictionary<string, string> Fields
		{
			get
			{
				return new Dictionary<string, string>()
				{
					{"Name", Name},
					{"Schema", Schema},
					{"KeyIndex", KeyIndex},
					{"FullTextCatalogue", FullTextCatalogue}
				};
			}
		}

		public Dictionary<string, Dictionary<string, List<string>>> Collections
		{
			get
			{
				Dictionary<string, Dictionary<string, List<string>>> retval = new Dictionary<string, Dictionary<string, List<string>>>();

				// The lists are stored by reference, so the template reads whatever the properties
				// hold at render time.
				Dictionary<string, List<string>> fields = new Dictionary<string, List<string>>();

				fields.Add("ColumnName", ColumnNames);
				fields.Add("LanguageID", LanguageIDs);
				fields.Add("TypeColumn", TypeColumns);

				retval.Add("Fields", fields);

				return retval;
			}
		}

		/// <summary>
		/// Example: Schema dbo and Name Docs give FULL_TEXT_INDEX:dbo.Docs.
		/// </summary>
		public string ObjectName { get { return string.Format(TypeName + ":{0}.{1}", Schema, Name); } }
		public string TypeName { get { return "FULL_TEXT_INDEX"; } }

		public string Key { get; set; }

		#endregion

		public string Schema { get; set; }
		public string Name { get; set; }
		public string KeyIndex { get; set; }
		public string FullTextCatalogue { get; set; }
		public List<string> ColumnNames { get; set; }
		public List<string> LanguageIDs { get; set; }
		public List<string> TypeColumns { get; set; }
}
}
