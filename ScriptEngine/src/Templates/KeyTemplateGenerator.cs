/*
 * Builds the template that scripts a key constraint as an ALTER TABLE ... ADD statement. It
 * returns a single pass. The pass text is an optional Title line followed by the PRIMARYKEY
 * template, whose placeholders are KeyDescriptor's Fields and Collections keys.
 */
using System;
using System.Collections.Generic;

using ScriptEngine.ExecutionGraph;

namespace ScriptEngine.Templates
{   
    class KeyTemplateGenerator
    {
        public static List<Pass> Generate(KeyScriptOption options)
        {
            List<Pass> passes = new List<Pass>();
            

            //
            // PASS 1
            //
            Pass pass1 = new Pass();
            // The Title block is tested first and placed ahead of the constraint text, on its own
            // line.
            pass1.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" + PRIMARYKEY);
            passes.Add(pass1);

            return passes ;
        }

        /// <summary>
        /// Placeholder names must match KeyDescriptor's keys exactly: PKFields with
        /// FieldName/Order, PKName, PKProperties, PKFileGroup, and PartitionPKFields with
        /// PartitionFieldName. Renaming a key on either side breaks the output.
        /// </summary>
        private static string PRIMARYKEY = 
@"${templ::if_cont_coll(${PKFields},${ALTER TABLE [${Schema}].[${TableName}] ADD ${templ::if_cont_field_val(${PKName},${ CONSTRAINT [${PKName}] },${})}${ConstraintType} ${PKType}" +
Environment.NewLine + "(" +
Environment.NewLine + "\t${templ::for(${PKFields}, ${\t[${FieldName}] ${Order}},${," +
Environment.NewLine + "\t})} " +
Environment.NewLine + ")WITH (${PKProperties})${templ::if_cont_field_val(${PKFileGroup},${ ON [${PKFileGroup}]},${})}${templ::if_cont_coll(${PartitionPKFields},${(${templ::for(${PartitionPKFields},${[${PartitionFieldName}]},${,})})})}})}";

    }
}
