/*
 * Describes how a partition function is scripted as a single pass. Its template, filled from a
 * descriptor's fields and its Values collection, emits a construct on the Title field, then a DROP
 * guarded by a lookup in sys.partition_functions and ended with GO, then the CREATE PARTITION
 * FUNCTION statement. PFunctionScriptOption carries the switches for this object type.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    // Designer related
    internal class PFunctionScriptOption
    {
        public bool ScriptDrops { get; set; }
        public bool AnsiNulls { get; set; }
        public bool QuotedIdentifier { get; set; }
    }

    // Template related
    internal class PFunctionTemplateGenerator
    {
        /// <summary>
        /// The existence check lets the script run whether or not the function already exists, and
        /// GO closes that batch before the CREATE.
        /// </summary>
        private static string IFEXIST_DROP = "IF  EXISTS (SELECT * FROM sys.partition_functions WHERE name = N'${Name}')" + Environment.NewLine +
                                  "DROP PARTITION FUNCTION [${Name}]" + Environment.NewLine +
                                  "GO";
        private static string DEFINITION = "CREATE PARTITION FUNCTION [${Name}](${TypeName}) AS RANGE ${Boundary} FOR VALUES (${templ::for(${Values}, ${${Values}},${, })})";

        public static List<Pass> Generate(PFunctionScriptOption options)
        {
            Pass pass = new Pass();
            pass.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine +
                                                                                        "},${})}" +
                                                 IFEXIST_DROP + Environment.NewLine +
                                                 DEFINITION);
            // Passes
            var passes = new List<Pass>() 
						{ 
							pass
                        };

            return passes;
        }
    }
}
