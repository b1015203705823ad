/*
 * Builds the script template for a statistics object. It returns a single pass. The pass holds an
 * optional Title line, a conditional DROP STATISTICS, a blank line and a CREATE STATISTICS
 * statement. CREATE STATISTICS lists the columns from the descriptor's "Fields" collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScriptEngine.Templates
{
    class StatisticsTemplateGenerator
    {
        /// <summary>
        /// The existence check matches by statistics name and by the object_id of the bracketed
        /// schema and table.
        /// </summary>
        private static string IFEXIST_DROP =
"if  exists (select * from sys.stats where name = N'${Name}' and object_id = object_id(N'[${Schema}].[${TableName}]'))" + Environment.NewLine +
"DROP STATISTICS [${Schema}].[${TableName}].[${Name}]" + Environment.NewLine +
"GO";

        /// <summary>
        /// The column loop names the "Fields" collection and its "FieldName" list, so these must
        /// match StatisticsDescriptor.
        /// </summary>
        private static string  CREATE =
@"CREATE STATISTICS [${Name}] ON [${Schema}].[${TableName}](${templ::for(${Fields},${[${FieldName}]},${, })})";

        public static List<Pass> Generate(StatisticsScriptOption options)
        {
            //
            // PASS 1
            //
            Pass pass1 = new Pass();
            // Unlike the sequence template, this one adds no GO after CREATE.
            pass1.scriptTemplate = new ScriptTemplate(
                    "${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" + 
                    IFEXIST_DROP + Environment.NewLine +  Environment.NewLine  + 
                    CREATE);

            return new List<Pass> { pass1 };
        }
    }
}
