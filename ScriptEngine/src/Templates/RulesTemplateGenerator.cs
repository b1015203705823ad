/*
 * Builds the one-pass script template for a rule: a Title-dependent header, a guarded DROP RULE
 * batch, then the stored rule text.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
    class RulesTemplateGenerator
    {
        /// <summary>
        /// The IsRule check keeps a same-named object of another kind from being dropped, and the
        /// trailing GO makes the drop its own batch.
        /// </summary>
        private static string IFEXIST_DROP =
            "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[${Schema}].[${Name}]') AND OBJECTPROPERTY(object_id, N'IsRule') = 1)\r\n" +
            "DROP RULE [${Schema}].[${Name}]\r\n" +
            "GO";

        /// <summary>
        /// The rule text is inserted as is, with no GO after it.
        /// </summary>
        private static string DEFINITION = "${RuleText}";

        public static List<Pass> Generate(RulesScriptOption options)
        {
            Pass pass1 = new Pass();
            pass1.scriptTemplate =
                new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}\r\n},${})}" +
                    IFEXIST_DROP +
                    "\r\n" +
                    DEFINITION );
            return new List<Pass>() { pass1 };
        }
    }
}
