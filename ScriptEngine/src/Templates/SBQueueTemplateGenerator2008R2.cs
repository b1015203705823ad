/*
 * Builds one Pass whose template drops the queue if it exists and then recreates it with status,
 * retention, optional activation, poison message handling and file group, with each statement
 * followed by GO.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
	class SBQueueTemplateGenerator2008R2
	{
		static string IFEXIST_DROP = 
			"IF  EXISTS (SELECT * FROM sys.service_queues WHERE object_id = OBJECT_ID(N'[${Schema}].[${Name}]'))" + Environment.NewLine + 
			"DROP QUEUE [${Schema}].[${Name}]" + Environment.NewLine + 
			"GO";

		/// <summary>
		/// Status, Retention, ActivationStatus, ActivationProcedure, MaxReaders and PMHE are
		/// inserted unquoted. The activation block ends with its own comma, so
		/// POISON_MESSAGE_HANDLING follows it in either case. EXECUTE AS uses N'User' or OWNER
		/// depending on User.
		/// </summary>
		static string DEFINITION =
			"CREATE QUEUE [${Schema}].[${Name}]" +
			" WITH " +
			"STATUS = ${Status} , " +
			"RETENTION = ${Retention} , " + 
			"${templ::if_cont_field_val(${Activation},${" + 
			"ACTIVATION ( " +
			" STATUS = ${ActivationStatus} , " +
			"PROCEDURE_NAME = ${ActivationProcedure} , " +
			"MAX_QUEUE_READERS = ${MaxReaders} , EXECUTE AS " +
			"${templ::if_cont_field_val(${User},${N'${User}'},${OWNER})} " +
			" ), },${})}" +
			"POISON_MESSAGE_HANDLING (STATUS = ${PMHE}) ON [${FileGroup}]";

		public static List<Pass> Generate(SBQueueScriptOption2008R2 options)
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
