/*
 * Describes how a partition scheme is scripted as one pass. Its template emits a construct on the
 * Title field, then a DROP guarded by a lookup in sys.partition_schemes and ended with GO. It then
 * emits the CREATE PARTITION SCHEME statement, built from a descriptor's fields and its FileGroups
 * list.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    // Designer related
    internal class PSchemeScriptOption
    {
        public bool ScriptDrops { get; set; }
        public bool AnsiNulls { get; set; }
        public bool QuotedIdentifier { get; set; }
    }

    // Template related
    internal class PSchemeTemplateGenerator
    {
        private static string IFEXIST_DROP = "IF  EXISTS (SELECT * FROM sys.partition_schemes WHERE name = N'${Name}')" + Environment.NewLine +
                                  "DROP PARTITION SCHEME [${Name}]" + Environment.NewLine +
                                  "GO";
        /// <summary>
        /// The separator '], [' sits inside the outer brackets so that file groups A and B render
        /// as [A], [B].
        /// </summary>
        private static string DEFINITION = "CREATE PARTITION SCHEME [${Name}] AS PARTITION [${FunctionName}] TO ([${templ::for(${FileGroups}, ${${FileGroups}},${], [})}])";


        public static List<Pass> Generate(PSchemeScriptOption options)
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
