/*
 * Builds the single-pass script template for one assembly: an optional title, a guarded DROP
 * ASSEMBLY batch that matches only a user-defined assembly of the same name, then CREATE ASSEMBLY
 * with its content and permission set. The placeholders are filled from AssemblyDescriptor.Fields.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class AssemblyScriptOption
    {
        public bool ScriptDrops { get; set; }
    }

    class AssemblyTemplateGenerator
    {
        private static String IFEXIST_DROP =
        "IF  EXISTS (SELECT * FROM sys.assemblies asms WHERE asms.name = N'${Assembly}' and is_user_defined = 1)" + Environment.NewLine +
        "DROP ASSEMBLY [${Assembly}]" + Environment.NewLine +
        "GO" + Environment.NewLine;

        private static String DEFINITION =
         "CREATE ASSEMBLY [${Assembly}]" + Environment.NewLine +
        "FROM ${AssemblyText}" + Environment.NewLine
        + "WITH PERMISSION_SET = ${AssemblyPermission}" + Environment.NewLine
 
       ;


        

        /// <summary>
        /// Returns a list holding exactly one Pass. Its title block is conditional on the Title
        /// field.
        /// </summary>
        public static List<Pass> Generate(AssemblyScriptOption options)
        {
            Pass p = new Pass();
            p.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${}" + ")}" +
                  IFEXIST_DROP + Environment.NewLine +
                  DEFINITION
                );

            return new List<Pass>(){p};
        }
    }
}
