/*
 * Builds the schema template: an optional title, a guarded DROP SCHEMA, CREATE SCHEMA with its
 * owner, GRANT statements when the Permissions option is set, and extended properties.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    internal class SchemaTemplateGenerator
    {
        private static string IFEXIST_DROP =
"IF  EXISTS (SELECT * FROM sys.schemas WHERE name = N'${Name}')" + Environment.NewLine + 
"DROP SCHEMA [${Name}]" + Environment.NewLine + 
"GO" + Environment.NewLine;

        /// <summary>
        /// Auth becomes the AUTHORIZATION owner and is reused by the AS clause of each GRANT.
        /// </summary>
        private static string CREATE = "CREATE SCHEMA [${Name}] AUTHORIZATION [${Auth}]" + Environment.NewLine + "GO" + Environment.NewLine;

        /// <summary>
        /// One GRANT per permission, run AS the schema's owner.
        /// </summary>
        private static string GRANT =
"${templ::if_cont_coll(${Permissions},${" + Environment.NewLine +
"${templ::for(${Permissions},${GRANT ${Permission} ON SCHEMA::[${Name}] TO [${PermissionTo}] AS [${Auth}]" + Environment.NewLine 
+ "GO" + Environment.NewLine
+ "},${" + Environment.NewLine 
+ "})}})}";

        /// <summary>
        /// The text ${Name}; is the templ::global key and also the collection tested and looped
        /// over, so all three must stay identical. Schema properties carry only level0type and
        /// level0name because a schema sits at the top level.
        /// </summary>
        private static string EXTENDEDPROPERTIES = @"${templ::global(${ExtendedProperties},${${Name};})}${templ::if_cont_coll(${${Name};},${" + Environment.NewLine +
    "${templ::for(${${Name};},${" +
        "${templ::if_cont_field_val(${FullTypeName},${declare @${FieldType}_val ${FullTypeName} " + Environment.NewLine +
            "set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})" + Environment.NewLine + "},${})}" +
        "EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})} , @level0type=N'${Level0Type}',@level0name=N'${Level0Value}'" + Environment.NewLine + 
        "GO" + Environment.NewLine +
    "},${" + Environment.NewLine +
"})}})}";

        public static List<Pass> Generate(SchemaScriptOption options)
        {
            var ret = new List<Pass>();

            var pass = new Pass();

            pass.scriptTemplate = new ScriptTemplate(
"${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" +
IFEXIST_DROP + Environment.NewLine +
CREATE +
(options.Permissions ? GRANT : "") +
EXTENDEDPROPERTIES);
            
            ret.Add(pass);

            return ret;
        }
    }
}
