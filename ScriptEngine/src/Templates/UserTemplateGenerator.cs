/*
 * Builds the one-pass template for a database user: a Title-dependent header, a guarded DROP USER
 * batch, and a CREATE USER statement.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
    class UserTemplateGenerator
    {
        /// <summary>
        /// Looks up the user by name only in sys.database_principals.
        /// </summary>
        private static string IFEXIST_DROP =
            "IF  EXISTS (SELECT * FROM sys.database_principals WHERE name = N'${Name}')\r\n" +
            "DROP USER [${Name}]\r\n" +
            "GO";

        /// <summary>
        /// The Login text is placed verbatim after the bracketed name, and DEFAULT_SCHEMA goes
        /// through an if_cont_field_val guard on Schema. No GO follows the statement.
        /// </summary>
        private static string CREATEUSER =
            "CREATE USER [${Name}] ${Login}${templ::if_cont_field_val(${Schema},${ WITH DEFAULT_SCHEMA=[${Schema}]},${})}";

        public static List<Pass> Generate(UserScriptOption options)
        {
            List<Pass> passes = new List<Pass>();
            Pass pass1 = new Pass();
            pass1.scriptTemplate =
                new ScriptTemplate(
                    "${templ::if_cont_field_val(${Title},${${Title}\r\n},${})}" +
                    IFEXIST_DROP +
                    "\r\n" +
                    CREATEUSER + "");
            passes.Add(pass1);
            return passes;
        }
    }
}
