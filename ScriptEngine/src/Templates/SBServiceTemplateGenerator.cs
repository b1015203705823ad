/*
 * Builds one Pass whose template drops the service if it exists and then recreates it on its
 * queue, with each statement followed by GO.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
	class SBServiceTemplateGenerator
	{
		static string IFEXIST_DROP = 
			"IF  EXISTS (SELECT * FROM sys.services WHERE name = N'${Name}')" + Environment.NewLine + 
			"DROP SERVICE [${Name}]" + Environment.NewLine +
			"GO";

		/// <summary>
		/// AUTHORIZATION is added through if_cont_field_val on PrincipalName. The bracketed
		/// contract list, joined by commas, is added only through if_cont_coll on Contracts.
		/// </summary>
		static string DEFINITION =
			"CREATE SERVICE [${Name}] " +
			"${templ::if_cont_field_val(${PrincipalName}, ${ AUTHORIZATION [${PrincipalName}]}, ${})} " +
			" ON QUEUE [${QueueSchema}].[${QueueName}]" +
			"${templ::if_cont_coll(${Contracts}, ${ (${templ::for(${Contracts}, ${[${Contract}]},${, })})})}";

		public static List<Pass> Generate(SBServiceScriptOption options)
		{
			Pass pass = new Pass();
			pass.scriptTemplate = new ScriptTemplate(
				IFEXIST_DROP + 
				Environment.NewLine + Environment.NewLine + 
				DEFINITION +
				Environment.NewLine + 
				"GO"
			);

			return new List<Pass> { pass };
		}
	}
}
