/*
 * Builds the synonym template: an optional title, a drop guarded by both name and schema, then
 * CREATE SYNONYM.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    internal class SynonymTemplateGenerator
    {
        private static string IFEXIST_DROP = 
"IF EXISTS (SELECT * FROM sys.synonyms WHERE name = N'${Name}' AND schema_id = SCHEMA_ID(N'${Schema}'))" + Environment.NewLine +
"DROP SYNONYM [${Schema}].[${Name}]" + Environment.NewLine +
"GO" + Environment.NewLine;

        /// <summary>
        /// BaseName is inserted without brackets, so it must already be written as a valid name,
        /// and the text ends at GO with no newline after it.
        /// </summary>
        private static string CREATEINDEX = "CREATE SYNONYM [${Schema}].[${Name}] FOR ${BaseName}" + Environment.NewLine + "GO";

        /// <summary>
        /// Generates the script text for all Synonyms
        /// </summary>
        public static List<Pass> Generate(SynonymScriptOption options)
        {
            var ret = new List<Pass>();

            var pass = new Pass();

            pass.scriptTemplate = new ScriptTemplate(
"${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" +
IFEXIST_DROP + Environment.NewLine +
CREATEINDEX);
            
            ret.Add(pass);

            return ret;
        }
    }
}
