/*
 * Assembles the script template for one function as a single Pass. The template holds an optional
 * title line, a drop guarded by an existence check, SET ANSI_NULLS and QUOTED_IDENTIFIER, and the
 * stored definition. It then adds GRANT statements and extended-property calls, and each ${Name}
 * placeholder is filled from the descriptor's fields.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class FunctionTemplateGenerator
    {
        /// <summary>
        /// The type codes cover scalar, inline, multi-statement and CLR functions, so any kind of
        /// function with this name is dropped.
        /// </summary>
        static string IFEXIST_DROP = @"IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[${Schema}].[${Function}]') AND type in (N'FN', N'IF', N'TF', N'FS', N'FT'))" + Environment.NewLine +
            @"DROP FUNCTION [${Schema}].[${Function}]" + Environment.NewLine +
@"GO";

        static string SETANSI_NULLS =
@"SET ANSI_NULLS ${ANSI_NULLS}" + Environment.NewLine +
@"GO";

        static string SETQUOTED_IDENTIFIER =
@"SET QUOTED_IDENTIFIER ${QUOTED_IDENTIFIER}" + Environment.NewLine +
@"GO";

        static string DEFINITION =
@"${FunctionText}" + Environment.NewLine +
@"GO" + Environment.NewLine;

        /// <summary>
        /// Permission rows are keyed by schema and name joined with no separator, such as "dbofnA",
        /// while extended properties below use "dbo;fnA". if_cont_coll skips the block when no such
        /// collection exists, and for emits one GRANT plus GO per row, with rows separated by a new
        /// line.
        /// </summary>
        static string PERMISSIONS =
@"${templ::global(${Permissions},${${Schema}${Function}})}" +
@"${templ::if_cont_coll(${${Schema}${Function}},${" +
@"${templ::for(${${Schema}${Function}},${" +
@"GRANT ${PermissionName} ON [${PermissionSchema}].[${PermissionObjectName}] TO [${GranteePrincipal}] AS [${GrantorPrincipal}]" + Environment.NewLine +
@"GO" +
@"},${" + Environment.NewLine +
@"})}})}";

        static string EXTENDEDPROPERTIES = @"${templ::global(${ExtendedProperties},${${Schema};${Function}})}" +
              @"${templ::if_cont_coll(${${Schema};${Function}},${" + Environment.NewLine +
              @"${templ::for(" +
@"${${Schema};${Function}}" +
@",${" +

@"${templ::if_cont_field_val(${FullTypeName},${declare @${FieldType}_val ${FullTypeName} " + Environment.NewLine +
@"set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})" + Environment.NewLine + "},${})}" +
@"EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})}, @level0type=N'${Level0Type}', @level0name=N'${Level0Value}', @level1type=N'${Level1Type}', @level1name=N'${Level1Value}'${templ::if_cont_field_val(${Level2Type},${, @level2type=N'${Level2Type}', @level2name=N'${Level2Value}'},${})}" + Environment.NewLine + "GO" + Environment.NewLine +
              @"},${" + Environment.NewLine +
@"})}})}";
        public static List<Pass> Generate(FunctionScriptOption options)
        {

            Pass b = new Pass();
            b.scriptTemplate = new ScriptTemplate(
@"${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" +
                IFEXIST_DROP + Environment.NewLine +
                SETANSI_NULLS + Environment.NewLine +
                SETQUOTED_IDENTIFIER + Environment.NewLine +
                DEFINITION +
                PERMISSIONS +
                EXTENDEDPROPERTIES);
            var result = new List<Pass>() { b };
            return result;
        }
    }
}
