/*
 * Builds one Pass whose template drops the route if it exists and then recreates it with its
 * optional authorization and options, with each statement followed by GO.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
	class SBRouteTemplateGenerator
	{
		static string IFEXIST_DROP = 
			"IF  EXISTS (SELECT * FROM sys.routes WHERE name = N'${Name}')" + Environment.NewLine + 
			"DROP ROUTE [${Name}]" + Environment.NewLine + 
			"GO";

		/// <summary>
		/// Each optional setting carries its own trailing comma, so ADDRESS always comes last in
		/// the WITH list and MIRROR_ADDRESS follows it with a leading comma. For example, if only
		/// ServiceName S is set, the result is WITH SERVICE_NAME = N'S' , followed by the ADDRESS
		/// clause.
		/// </summary>
		static string DEFINITION =
			"CREATE ROUTE [${Name}] " +
			"${templ::if_cont_field_val(${PrincipalName}, ${  AUTHORIZATION [${PrincipalName}]}, ${})} " +
			" WITH " +
			"${templ::if_cont_field_val(${ServiceName}, ${SERVICE_NAME  = N'${ServiceName}' , }, ${})}" +
			"${templ::if_cont_field_val(${BrokerInstance}, ${BROKER_INSTANCE = N'${BrokerInstance}' , }, ${})}" + 
			"${templ::if_cont_field_val(${LifeTime}, ${LIFETIME  = ${LifeTime} , }, ${})} " +
			"ADDRESS  = N'${Address}'" +
			"${templ::if_cont_field_val(${MirrorAddress}, ${ , MIRROR_ADDRESS = N'${MirrorAddress}'}, ${})}";

		public static List<Pass> Generate(SBRouteScriptOption options)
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
