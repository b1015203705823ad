/*
 * Builds the trigger template: an optional title, a guarded DROP TRIGGER, the saved ANSI_NULLS and
 * QUOTED_IDENTIFIER settings, the stored trigger definition, then extended properties keyed by
 * schema and trigger name.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    internal class TriggerTemplateGenerator
    {
        /// <summary>
        /// SQL Server records these two settings when a trigger is created, so each is set in its
        /// own batch before the definition runs.
        /// </summary>
        private static string ANSINULLS =
"SET ANSI_NULLS ${AnsiNulls}" + Environment.NewLine +
"GO" + Environment.NewLine;

        private static string QUOTEDIDENTIFIER =
"SET QUOTED_IDENTIFIER ${QuotedIdentifier}" + Environment.NewLine +
"GO" + Environment.NewLine;

        private static string IFEXIST_DROP =
"IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[${Schema}].[${TriggerName}]'))" + Environment.NewLine +
"DROP TRIGGER [${Schema}].[${TriggerName}]" + Environment.NewLine +
"GO" + Environment.NewLine;

        /// <summary>
        /// The definition text is emitted as is, so it must hold the full create statement, and
        /// CREATE TRIGGER must start its own batch, which the GO lines of the preceding blocks
        /// provide.
        /// </summary>
        private static string CREATE =
"${TriggerText}" + Environment.NewLine +
"GO" + Environment.NewLine;

        /// <summary>
        /// The text ${Schema};${TriggerName} is the templ::global key and also the collection
        /// tested and looped over, so all three must match, and the level2 parameters are added
        /// only when Level2Type has a value.
        /// </summary>
        private static string EXTENDEDPROPERTIES = @"${templ::global(${ExtendedProperties},${${Schema};${TriggerName}})}${templ::if_cont_coll(${${Schema};${TriggerName}},${" + Environment.NewLine +
    "${templ::for(${${Schema};${TriggerName}},${" +
        "${templ::if_cont_field_val(${FullTypeName},${declare @${FieldType}_val ${FullTypeName} " + Environment.NewLine +
            "set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})" + Environment.NewLine + "},${})}" +
        "EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})}, @level0type=N'${Level0Type}', @level0name=N'${Level0Value}', @level1type=N'${Level1Type}', @level1name=N'${Level1Value}'${templ::if_cont_field_val(${Level2Type},${, @level2type=N'${Level2Type}', @level2name=N'${Level2Value}'},${})}" +
        Environment.NewLine + "GO" + Environment.NewLine +
    "},${" + Environment.NewLine +
"})}})}";


        /// <summary>
        /// Generates the scripts for all trigger descriptors
        /// </summary>
        public static List<Pass> Generate(TriggerScriptOption options)
        {
            var ret = new List<Pass>();

            var pass = new Pass();

            pass.scriptTemplate = new ScriptTemplate(
"${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" +
IFEXIST_DROP + Environment.NewLine
+ ANSINULLS + Environment.NewLine
+ QUOTEDIDENTIFIER + Environment.NewLine
+ CREATE
+ EXTENDEDPROPERTIES);
            
            ret.Add(pass);

            return ret;
        }
    }
}
