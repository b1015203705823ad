/*
 * Builds the single-pass script template for foreign keys: an optional title, a guarded drop of
 * the constraint, the ALTER TABLE that adds it, and any extended properties. The ${...}
 * placeholders are filled per descriptor by the template engine.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class FKTemplateGenerator
    {
        /// <summary>
        /// The existence check matches both the constraint and its parent table, so only the
        /// constraint on this table is dropped and a rerun does not fail on an existing constraint
        /// name.
        /// </summary>
        private static string IFEXIST_DROP =
"IF  EXISTS (SELECT * FROM sys.foreign_keys WHERE object_id = OBJECT_ID(N'[${Schema}].[${FKName}]') AND parent_object_id = OBJECT_ID(N'[${Schema}].[${TableName}]'))" + Environment.NewLine
+ "ALTER TABLE [${Schema}].[${TableName}] DROP CONSTRAINT [${FKName}]" + Environment.NewLine 
+ "GO" + Environment.NewLine;

        /// <summary>
        /// Both column lists come from a templ::for over Fields that joins bracketed names with
        /// commas, and the ON DELETE and ON UPDATE lines are each wrapped in a check on their own
        /// field.
        /// </summary>
        private static string CREATEINDEX =
"ALTER TABLE [${Schema}].[${TableName}]  WITH CHECK ADD  CONSTRAINT [${FKName}] FOREIGN KEY(${templ::for(${Fields},${[${FieldName}]},${, })})" + Environment.NewLine +
"REFERENCES [${RefSchema}].[${RefTableName}] (${templ::for(${Fields},${[${RefFieldName}]}, ${, })})" + Environment.NewLine +
"${templ::if_cont_field_val(${OnDelete}, ${ON DELETE ${OnDelete}" + Environment.NewLine + "}, ${})}${templ::if_cont_field_val(${OnUpdate}, ${ON UPDATE ${OnUpdate}" + Environment.NewLine + "}, ${})}GO" + Environment.NewLine;

        private static string EXTENDEDPROPERTIES = @"${templ::global(${ExtendedProperties},${${Schema}.${TableName};${FKName}})}${templ::if_cont_coll(${${Schema}.${TableName};${FKName}},${" + Environment.NewLine +
    "${templ::for(${${Schema}.${TableName};${FKName}},${" +
        "${templ::if_cont_field_val(${FullTypeName},${declare @${FieldType}_val ${FullTypeName} " + Environment.NewLine +
            "set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})" + Environment.NewLine + "},${})}" +
        "EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})}, @level0type=N'${Level0Type}', @level0name=N'${Level0Value}', @level1type=N'${Level1Type}', @level1name=N'${Level1Value}'${templ::if_cont_field_val(${Level2Type},${, @level2type=N'${Level2Type}', @level2name=N'${Level2Value}'},${})}" +
        Environment.NewLine + "GO" + Environment.NewLine +
    "},${" + Environment.NewLine + "})}})}";

        /// <summary>
        /// Generates the script text
        /// </summary>
        public static List<Pass> Generate(FKScriptOption options)
        {
            var ret = new List<Pass>();

            var pass = new Pass();
            
            // Drop comes before add so the emitted script can run against a database that already
            // has the constraint.
            pass.scriptTemplate = new ScriptTemplate(
"${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" + 
IFEXIST_DROP + Environment.NewLine +
CREATEINDEX + 
EXTENDEDPROPERTIES);
            
            ret.Add(pass);

            return ret;
        }
    }
}
