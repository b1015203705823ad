/*
 * Builds the one-pass template that scripts a view. It writes a Title-dependent header, a guarded
 * DROP VIEW batch, the view's own ANSI_NULLS and QUOTED_IDENTIFIER settings and the stored
 * definition. Grants and extended properties follow, fetched from global collections by keys built
 * from schema and view.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
    class ViewTemplateGenerator
    {
        /// <summary>
        /// Checking sys.views means only a view of that name is dropped.
        /// </summary>
        private static string IFEXIST_DROP =
            "IF  EXISTS (SELECT * FROM sys.views WHERE object_id = OBJECT_ID(N'[${Schema}].[${View}]'))\r\n" +
            "DROP VIEW [${Schema}].[${View}]\r\n" +
            "GO";

        /// <summary>
        /// SQL Server records both settings when a view is created, so the descriptor's values are
        /// set in their own batches ahead of the definition.
        /// </summary>
        private static string SETANSI_NULLS = "SET ANSI_NULLS ${ANSI_NULLS}\r\nGO";
        private static string SETQUOTED_IDENTIFIER = "SET QUOTED_IDENTIFIER ${QUOTED_IDENTIFIER}\r\nGO";
        private static string DEFINITION = "${ViewText}\r\nGO\r\n";
        /// <summary>
        /// Permissions come from the Permissions global keyed by schema and view without a
        /// separator, such as dboV1, and each GRANT ends in its own GO.
        /// </summary>
        private static string PERMISSIONS = "${templ::global(${Permissions},${${Schema}${View}})}${templ::if_cont_coll(${${Schema}${View}},${" +
                "${templ::for(${${Schema}${View}},${GRANT ${PermissionName} ON [${PermissionSchema}].[${PermissionObjectName}] TO [${GranteePrincipal}] AS [${GrantorPrincipal}]" +
                  "\r\nGO\r\n" +
            "},${\r\n})}})}";

        /// <summary>
        /// Extended properties use a semicolon key such as dbo;V1. A typed value is cast into a
        /// variable named after FieldType before sp_addextendedproperty, and the level 2 pair
        /// appears only through the Level2Type guard.
        /// </summary>
        private static string EXTENDEDPROPERTIES = "${templ::global(${ExtendedProperties},${${Schema};${View}})}${templ::if_cont_coll(${${Schema};${View}},${" +
                "\r\n" +
                "${templ::for(${${Schema};${View}},${${templ::if_cont_field_val(${FullTypeName},${declare @${FieldType}_val ${FullTypeName} \r\n" +
                "set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})\r\n},${})}" +
                "EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})}, @level0type=N'${Level0Type}', @level0name=N'${Level0Value}',"+
                " @level1type=N'${Level1Type}', @level1name=N'${Level1Value}'${templ::if_cont_field_val(${Level2Type},${, @level2type=N'${Level2Type}', @level2name=N'${Level2Value}'},${})}\r\nGO\r\n" +
            "},${\r\n})}})}";

        public static List<Pass> Generate(ViewScriptOption options)
        {
            Pass pass1 = new Pass();
            pass1.scriptTemplate =
                new ScriptTemplate(
                    "${templ::if_cont_field_val(${Title},${${Title}\r\n},${})}" +
                    IFEXIST_DROP +
                    "\r\n" +
                    SETANSI_NULLS +
                    "\r\n" +
                    SETQUOTED_IDENTIFIER +
                    "\r\n" +
                    DEFINITION +
                    PERMISSIONS +
                    EXTENDEDPROPERTIES
                );
            return new List<Pass>() { pass1 };
        }
    }
}
