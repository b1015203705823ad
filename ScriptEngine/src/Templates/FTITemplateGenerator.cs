/*
 * Builds the script template for a full-text index as a single Pass. The template holds an
 * optional Title line, a guarded DROP, and then the CREATE FULLTEXT INDEX statement, with each
 * batch closed by GO.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
	class FTITemplateGenerator
	{
		static string IFEXIST_DROP = 
			"IF  EXISTS (SELECT * FROM sys.fulltext_indexes WHERE OBJECT_ID = OBJECT_ID(N'[${Schema}].[${Name}]'))" + Environment.NewLine +
			"DROP FULLTEXT INDEX ON [${Schema}].[${Name}]" + Environment.NewLine +
			"GO" + Environment.NewLine;

		/// <summary>
		/// TYPE COLUMN is added only through if_cont_field_val on TypeColumn, whose third argument
		/// is empty.
		/// </summary>
		static string COLUMNTYPE = "${templ::if_cont_field_val(${TypeColumn},${ TYPE COLUMN [${TypeColumn}]},${})}";

		/// <summary>
		/// The for loop walks the Fields collection and writes one bracketed column with its
		/// LANGUAGE per entry, joining entries with a newline, a tab and a comma.
		/// </summary>
		static string CREATE = 
			"CREATE FULLTEXT INDEX ON [${Schema}].[${Name}]" + Environment.NewLine +
			"\t(${templ::for(${Fields},${\t[${ColumnName}]" + COLUMNTYPE + " LANGUAGE ${LanguageID}},${" + Environment.NewLine + "\t, })})" + Environment.NewLine +
			"\tKEY INDEX [${KeyIndex}]" + Environment.NewLine +
			"\tON [${FullTextCatalogue}];" + Environment.NewLine +
			"GO" + Environment.NewLine;

		public static List<Pass> Generate(FTIScriptOption options)
		{
			List<Pass> retVal = new List<Pass>();

			Pass pass1 = new Pass();
			pass1.scriptTemplate = new ScriptTemplate
			(
				"${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" + 
				IFEXIST_DROP + Environment.NewLine +
				CREATE
			);

			retVal.Add(pass1);
			return retVal;
		}
	}
}
