/*
 * Builds the script template for a service message type. It returns a single pass. The pass text
 * is a conditional DROP, then a blank line, then CREATE MESSAGE TYPE, and finally GO.
 */
using System;
using System.Collections.Generic;

using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{
    class SBMessageTypeTemplateGenerator
    {
        public static List<Pass> Generate(SBMessageTypeScriptOption options)
        {
            Pass pass = new Pass();
            // There is no Title prefix here, and the drop block is written in whatever state
            // options is.
            pass.scriptTemplate = new ScriptTemplate(
                IFEXIST_DROP + Environment.NewLine +
                Environment.NewLine + 
                DEFINITION + Environment.NewLine + 
                "GO");

            return new List<Pass> { pass };
        }

        /// <summary>
        /// The existence check looks up sys.service_message_types by name only, matching the
        /// descriptor's lack of a schema.
        /// </summary>
        private static string IFEXIST_DROP =
    "IF  EXISTS (SELECT * FROM sys.service_message_types WHERE name = N'${Name}')" + Environment.NewLine +
    "DROP MESSAGE TYPE [${Name}]" + Environment.NewLine +
    "GO";


        /// <summary>
        /// Validation is inserted bare, after "VALIDATION =", without brackets or quotes.
        /// </summary>
        private static string DEFINITION =
@"CREATE MESSAGE TYPE [${Name}] AUTHORIZATION [${PrincipalName}] VALIDATION = ${Validation}";
    }
}
