/*
 * Builds the one-pass template for a user-defined table type: a Title-dependent header, a guarded
 * DROP TYPE batch, then CREATE TYPE ... AS TABLE with one line per column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
    class UDTTTemplateGenerator
    {
        /// <summary>
        /// Finds the type by name and schema in sys.types joined to sys.schemas; the trailing GO
        /// separates the drop from CREATE TYPE.
        /// </summary>
        private static string IFEXIST_DROP =
            "IF  EXISTS (SELECT * FROM sys.types st JOIN sys.schemas ss ON st.schema_id = ss.schema_id WHERE st.name = N'${Name}' AND ss.name = N'${Schema}')\r\n" +
            "DROP TYPE [${Schema}].[${Name}]\r\nGO\r\n";

        private static string CREATE = "CREATE TYPE [${Schema}].[${Name}] AS TABLE(";
        /// <summary>
        /// FieldSize follows the bracketed type with no space, so (50) yields [varchar](50);
        /// entries are joined by a comma and line break.
        /// </summary>
        private static string FIELDS = "${templ::for(${Fields}, ${\t[${FieldName}] [${FieldType}]${FieldSize} ${Collation} ${Nullable}},${," + "\r\n})}";
        private static string CREATETABLE2 = ")\r\nGO";

        public static List<Pass> Generate(UDTTScriptOption options)
        {
            List<Pass> passes = new List<Pass>();
            Pass pass1 = new Pass();
            pass1.scriptTemplate =
                new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}\r\n},${})}" +
                    IFEXIST_DROP +
                    "\r\n" +
                    CREATE +
                    "\r\n" +
                    FIELDS +
                    "\r\n" +
                    CREATETABLE2
                );
            passes.Add(pass1);
            return passes;
        }
    }
}
