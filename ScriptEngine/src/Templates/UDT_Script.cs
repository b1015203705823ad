/*
 * Builds a one-pass script template for an alias type. The template has an optional title, a drop
 * of the type matched by schema and name, then a CREATE TYPE ... FROM statement on its base type.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class UDTScriptOption
    {
        public bool ScriptDrops { get; set; }
        public bool Collation { get; set; }
    }

    class UDTTemplateGenerator
    {
        private static String IFEXIST_DROP =
        "IF  EXISTS (SELECT * FROM sys.types st JOIN sys.schemas ss ON st.schema_id = ss.schema_id WHERE st.name = N'${Name}' AND ss.name = N'${Schema}')" + Environment.NewLine +
        "DROP TYPE [${Schema}].[${Name}]" + Environment.NewLine +
        "GO" + Environment.NewLine;


        /// <summary>
        /// FieldSize and Nullable are taken directly from the query, for example "(50)" and "NOT
        /// NULL". An empty size yields just "[type]".
        /// </summary>
        private static String CREATE =
        "CREATE TYPE [${Schema}].[${Name}] FROM [${TypeName}]${FieldSize} ${Nullable}" + Environment.NewLine +
        "GO";

        
        

        public static List<Pass> Generate(UDTScriptOption options)
        {


            List<Pass> passes;

            passes = new List<Pass>();
            // output

            Pass pass = new Pass();
            // The drop precedes CREATE and ends its own batch with GO, so re-running the script
            // replaces an existing type of the same schema and name.
            pass.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${}" + ")}" +
                  IFEXIST_DROP + Environment.NewLine +
                  CREATE);
            passes.Add(pass);

            return passes;
        }
    }
}
