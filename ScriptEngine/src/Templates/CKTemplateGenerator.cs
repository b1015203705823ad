using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
    internal class CKTemplateGenerator
    {
        private static string IFEXIST_DROP = "IF  EXISTS (SELECT * FROM sys.check_constraints WHERE object_id = OBJECT_ID(N'[${Schema}].[${CheckName}]') AND parent_object_id = OBJECT_ID(N'[${TableSchema}].[${TableName}]'))"+Environment.NewLine
        +"ALTER TABLE [${TableSchema}].[${TableName}] DROP CONSTRAINT [${CheckName}]"+Environment.NewLine
        +"GO"+Environment.NewLine;
        /// <summary>
        /// WITH CHECK validates existing rows when the constraint is added. The second ALTER ...
        /// CHECK CONSTRAINT explicitly leaves the constraint enabled and trusted.
        /// </summary>
        private static string CREATE = "ALTER TABLE [${TableSchema}].[${TableName}]  WITH CHECK ADD  CONSTRAINT [${CheckName}] CHECK  (${Definition})"+Environment.NewLine
        + "GO" + Environment.NewLine + Environment.NewLine
        + "ALTER TABLE [${TableSchema}].[${TableName}] CHECK CONSTRAINT [${CheckName}]" + Environment.NewLine
        + "GO" + Environment.NewLine; 
        
        /// <summary>
        /// First registers the ExtendedProperties global under the key "Schema;CheckName", then
        /// emits one sp_addextendedproperty per entry only when that collection exists. A property
        /// with a FullTypeName is first cast into a declared variable so its value keeps that SQL
        /// type; one without it is passed as an N'' string.
        /// </summary>
        private static string EXTENDEDPROPERTIES = "${templ::global(${ExtendedProperties},${${Schema};${CheckName}})}" +
                                                   "${templ::if_cont_coll(${${Schema};${CheckName}},${" + Environment.NewLine
                                                   + "${templ::for(${${Schema};${CheckName}},${" +
                                                        "${templ::if_cont_field_val(${FullTypeName},${" +
                                                            "declare @${FieldType}_val ${FullTypeName} " + Environment.NewLine +
                                                            "set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})"+Environment.NewLine +
                                                        "},${})}" +
                                                        "EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})} , @level0type=N'${Level0Type}',@level0name=N'${Level0Value}', @level1type=N'${Level1Type}',@level1name=N'${Level1Value}', @level2type=N'${Level2Type}',@level2name=N'${Level2Value}'"+Environment.NewLine
                                                        +"GO"+Environment.NewLine
                                                   +"},${" + Environment.NewLine
                                                   + "})}})}";
        
        /// <summary>
        /// Emits the optional title, a guarded drop of the constraint, the create, and then any
        /// extended properties recorded for "Schema;CheckName".
        /// </summary>
        public static List<Pass> Generate(CKScriptOption options)
        {
            List<Pass> result = new List<Pass>();
            Pass p = new Pass();
            p.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + System.Environment.NewLine
                                                  + "},${})}"
                                                  + CKTemplateGenerator.IFEXIST_DROP + System.Environment.NewLine
                                                  + CKTemplateGenerator.CREATE
                                                  + CKTemplateGenerator.EXTENDEDPROPERTIES);
            result.Add(p);
            return result;
        }
    }
}
