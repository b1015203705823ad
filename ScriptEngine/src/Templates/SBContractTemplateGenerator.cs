/*
 * Builds one Pass whose template drops the contract if it exists and then creates it with its
 * message types, with each statement followed by GO.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
	class SBContractTemplateGenerator
	{
		static string IFEXIST_DROP = 
			"IF  EXISTS (SELECT * FROM sys.service_contracts WHERE name = N'${Name}')" + Environment.NewLine + 
			"DROP CONTRACT [${Name}]" + Environment.NewLine + 
			"GO";

		static string DEFINITION =
			"CREATE CONTRACT [${Name}]" +
			" AUTHORIZATION [${PrincipalName}] " +
			"(${templ::for(${Messages}, ${${MessageTypes}},${, })})";

		public static List<Pass> Generate(SBContractScriptOption options)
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
