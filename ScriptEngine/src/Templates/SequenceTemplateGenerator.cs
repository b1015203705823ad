/*
 * Builds the script template for a sequence. The template starts with an optional Title line and a
 * conditional DROP SEQUENCE. Then comes CREATE SEQUENCE, whose placeholders are
 * SequenceDescriptor's Fields keys. The Cycle and Cache clauses appear only when those fields have
 * values.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class SequenceTemplateGenerator
    {
        /// <summary>
        /// The existence check joins sys.schemas, so a sequence of the same name in another schema
        /// does not trigger the drop.
        /// </summary>
        private static string IFEXIST_DROP =
"IF  EXISTS (SELECT * FROM sys.sequences s JOIN sys.schemas ss ON s.schema_id = ss.schema_id WHERE s.name = N'${Name}' AND ss.name = N'${Schema}')" + Environment.NewLine +
"DROP SEQUENCE [${Schema}].[${Name}]" + Environment.NewLine +
"GO" + Environment.NewLine;

        /// <summary>
        /// CacheSize is nested inside the Cache condition, so it is written only when Cache is also
        /// set.
        /// </summary>
        private static string CREATE =
"CREATE SEQUENCE [${Schema}].[${Name}]" + Environment.NewLine +
" AS [${TypeName}]${FieldSize}" + Environment.NewLine +
" START WITH ${Start}" + Environment.NewLine +
" INCREMENT BY ${Increment}" + Environment.NewLine +
" MINVALUE ${MinValue}" + Environment.NewLine +
" MAXVALUE ${MaxValue}" + Environment.NewLine +
"${templ::if_cont_field_val(${Cycle},${ ${Cycle}" + Environment.NewLine +
"},${})}${templ::if_cont_field_val(${Cache},${ ${Cache}${templ::if_cont_field_val(${CacheSize},${ ${CacheSize}},${})}" + Environment.NewLine +
"},${})}GO";

        /// <summary>
        /// Returns one pass: the Title block, the drop block, a blank line, then the CREATE text
        /// ending in GO.
        /// </summary>
        public static List<Pass> Generate(SequenceScriptOption options)
        {
            List<Pass> passes = new List<Pass>();
            Pass pass = new Pass();
            pass.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" +
                IFEXIST_DROP + Environment.NewLine +
                CREATE +
                Environment.NewLine);
            passes.Add(pass);
            return passes;
        }
    }
}
