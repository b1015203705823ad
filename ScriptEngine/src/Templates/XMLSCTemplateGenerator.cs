/*
 * Builds the script template for an XML schema collection as a single pass. The template joins a
 * conditional title line, then a DROP guarded by an existence check on sys.xml_schema_collections,
 * then the CREATE statement, then extended-property statements. Each SQL batch ends with GO.
 * ${Schema}, ${ColName} and ${Data} are descriptor fields, and the templ:: calls add conditions
 * and loops.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class XMLSCTemplateGenerator
    {
        public static List<Pass> Generate(XMLSCScriptOption options)
        {
            var passes = new List<Pass>();

            var p0 = new Pass();
            // The leading if_cont_field_val call picks either the ${Title} text followed by a
            // newline or the empty ${} branch.
            p0.scriptTemplate = new ScriptTemplate(
                "${templ::if_cont_field_val(${Title},${${Title}"
+ Environment.NewLine
+ "},${})}"
+ IFEXIST_DROP
+ Environment.NewLine
+ CREATE
+ EXTENDEDPROPERTIES
);
            passes.Add(p0);

            return passes;
        }

        /// <summary>
        /// The collection is matched by comparing quotename(schema) + '.' + quotename(name) with
        /// the bracketed [Schema].[ColName] text. The trailing GO ends this batch, so CREATE runs
        /// in a batch of its own.
        /// </summary>
        static string IFEXIST_DROP = "IF  EXISTS (SELECT * FROM sys.xml_schema_collections c, sys.schemas s WHERE c.schema_id = s.schema_id AND (quotename(s.name) + '.' + quotename(c.name)) = N'[${Schema}].[${ColName}]')"
+ Environment.NewLine
+ "DROP XML SCHEMA COLLECTION  [${Schema}].[${ColName}]"
+ Environment.NewLine
+ "GO" + Environment.NewLine;

        /// <summary>
        /// ${Data} goes inside an N'...' literal, so the collection's XML text is emitted as a
        /// Unicode string constant.
        /// </summary>
        static string CREATE = @"CREATE XML SCHEMA COLLECTION [${Schema}].[${ColName}] AS N'${Data}'" + Environment.NewLine + "GO" + Environment.NewLine;

        static string EXTENDEDPROPERTIES = "${templ::global(${ExtendedProperties},${${Schema};${ColName}})}"
                                           + "${templ::if_cont_coll(${${Schema};${ColName}},${"
                                           + Environment.NewLine
                                           + "${templ::for(${${Schema};${ColName}},${"
                                           + "${templ::if_cont_field_val(${FullTypeName},${declare @${FieldType}_val ${FullTypeName} "
                                           + Environment.NewLine
                                           + "set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})"
                                           + Environment.NewLine
                                           + "},${})}"
                                           + "EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})}, @level0type=N'${Level0Type}', @level0name=N'${Level0Value}', @level1type=N'${Level1Type}', @level1name=N'${Level1Value}'"
                                           + Environment.NewLine
                                           + "GO"
                                           + Environment.NewLine
                                           + "},${"
                                              + Environment.NewLine
                                           +"})}})}";
    }
}
