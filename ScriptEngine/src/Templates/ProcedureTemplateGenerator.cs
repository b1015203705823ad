/*
 * Builds the SQL script template for one stored procedure out of fixed text pieces holding ${...}
 * placeholders and templ:: calls. Generate joins the pieces in a fixed order into one
 * ScriptTemplate wrapped in a single Pass. The order is an optional title, the drop-if-exists
 * block, the two SET statements, the definition, permission grants and extended properties.
 * ScriptDecrypted only changes what goes into the definition's third argument.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
	class ProcedureTemplateGenerator
	{
        /// <summary>
        /// Each of these pieces ends in GO, and Generate adds a line break after each of the first
        /// four, so every GO stands on its own line.
        /// </summary>
        static string IFEXIST_DROP = @"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[${Schema}].[${Procedure}]') AND type in (N'P', N'PC'))" + Environment.NewLine +
        @"DROP PROCEDURE [${Schema}].[${Procedure}]" + Environment.NewLine +
        @"GO";

        static string SETANSI_NULLS = @"SET ANSI_NULLS ${ANSI_NULLS}" + Environment.NewLine +
        @"GO";
        static string SETQUOTED_IDENTIFIER = @"SET QUOTED_IDENTIFIER ${QUOTED_IDENTIFIER}" + Environment.NewLine +
        @"GO";

        /// <summary>
        /// DEFINITION_B leaves the third argument of the if_cont_field_val call open with a bare
        /// ${, and DEFINITION_E closes it. Whatever Generate puts between them becomes that
        /// argument, so the two must stay paired or Parse will not find the matching braces.
        /// </summary>
        static string DEFINITION_B = @"${templ::if_cont_field_val(${ProcedureText},${${ProcedureText}}," + @"${";
        static string DEFINITION_E = @"})}"+ Environment.NewLine +
        @"GO"+ Environment.NewLine;

        /// <summary>
        /// Goes between DEFINITION_B and DEFINITION_E only when ScriptDecrypted is set; otherwise
        /// the argument is the empty ${}.
        /// </summary>
        static string DEFINITION_DECRYPTED = "${templ::global(${Decrypted},${${Schema};${Procedure}})}${DecryptedText}";

        /// <summary>
        /// The key text here joins ${Schema}${Procedure} with no separator, unlike the
        /// ${Schema};${Procedure} used by EXTENDEDPROPERTIES and DEFINITION_DECRYPTED.
        /// </summary>
        static string PERMISSIONS = @"${templ::global(${Permissions},${${Schema}${Procedure}})}"+
        @"${templ::if_cont_coll(${${Schema}${Procedure}},${"+
        @"${templ::for(${${Schema}${Procedure}},${GRANT ${PermissionName} ON [${PermissionSchema}].[${PermissionObjectName}] TO [${GranteePrincipal}] AS [${GrantorPrincipal}]" + Environment.NewLine +
        @"GO},${" + Environment.NewLine +
        @"})}})}";

        static string EXTENDEDPROPERTIES = @"${templ::global(${ExtendedProperties},${${Schema};${Procedure}})}" +
@"${templ::if_cont_coll(${${Schema};${Procedure}},${" + Environment.NewLine +
@"${templ::for(${${Schema};${Procedure}},${${templ::if_cont_field_val(${FullTypeName},${declare @${FieldType}_val ${FullTypeName} " + Environment.NewLine +
@"set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})" + Environment.NewLine +
@"},${})}"+
@"EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})}, @level0type=N'${Level0Type}', @level0name=N'${Level0Value}', @level1type=N'${Level1Type}', @level1name=N'${Level1Value}'${templ::if_cont_field_val(${Level2Type},${, @level2type=N'${Level2Type}', @level2name=N'${Level2Value}'},${})}" + Environment.NewLine +
@"GO" + Environment.NewLine +
@"},${" + Environment.NewLine +
@"})}})}";



        public static List<Pass> Generate(ProcedureScriptOption options)
        {
            Pass proc = new Pass();

            proc.scriptTemplate = new Templates.ScriptTemplate(
                @"${templ::if_cont_field_val(${Title},${${Title}"+ Environment.NewLine +
                @"},${})}" +
                Templates.ProcedureTemplateGenerator.IFEXIST_DROP + Environment.NewLine +
                Templates.ProcedureTemplateGenerator.SETANSI_NULLS + Environment.NewLine +
                Templates.ProcedureTemplateGenerator.SETQUOTED_IDENTIFIER + Environment.NewLine +
                Templates.ProcedureTemplateGenerator.DEFINITION_B +
                (options.ScriptDecrypted ? Templates.ProcedureTemplateGenerator.DEFINITION_DECRYPTED : "") +
                Templates.ProcedureTemplateGenerator.DEFINITION_E +
                Templates.ProcedureTemplateGenerator.PERMISSIONS +
                Templates.ProcedureTemplateGenerator.EXTENDEDPROPERTIES
                );

            return new List<Pass>() { proc };
        }
	}
}
