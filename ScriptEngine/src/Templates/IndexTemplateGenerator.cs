/*
 * Assembles the script template for one index as a single Pass. The template holds an optional
 * title, a drop guarded by a sys.indexes check, optional SET statements, the CREATE INDEX
 * statement and extended-property calls. The CREATE part is built from small fragments, each
 * wrapped in if_cont_field_val or if_cont_coll, so a clause whose field or collection is missing
 * renders as nothing.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class IndexTemplateGenerator
    {
        static string IFEXIST_DROP =
@"IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[${Schema}].[${Table}]') AND name = N'${IndexName}')" + Environment.NewLine +
@"DROP INDEX [${IndexName}] ON [${Schema}].[${Table}] WITH ( ONLINE = OFF )" + Environment.NewLine +
@"GO" + Environment.NewLine;

        /// <summary>
        /// Each SET block renders only when its field is present, and IndexDescriptor omits these
        /// fields when they are empty.
        /// </summary>
        static string SET =
@"${templ::if_cont_field_val(${QuotedIdentifier}, ${SET QUOTED_IDENTIFIER ${QuotedIdentifier}" + Environment.NewLine +
@"GO" + Environment.NewLine +
@"}, ${})}" +
@"${templ::if_cont_field_val(${AnsiNulls}, ${SET ANSI_NULLS ${AnsiNulls}" + Environment.NewLine +
@"GO" + Environment.NewLine +
@"}, ${})}" +
@"${templ::if_cont_field_val(${ArithAbort}, ${SET ARITHABORT ${ArithAbort}" + Environment.NewLine +
@"GO" + Environment.NewLine +
Environment.NewLine +
@"}, ${})}" +
@"${templ::if_cont_field_val(${AnsiPadding}, ${SET ANSI_PADDING ${AnsiPadding}" + Environment.NewLine +
@"GO" + Environment.NewLine +
Environment.NewLine +
@"}, ${})}";
        /// <summary>
        /// Compression rows are keyed by "schema;table;index". Each row renders as ",
        /// DATA_COMPRESSION = X" with an optional ON PARTITIONS list, and rows are joined with no
        /// separator, since the text follows ${Properties} inside WITH ( ).
        /// </summary>
        static string CompressionInner = @"${templ::global(${Compressions},${${Schema};${Table};${IndexName}})}${templ::if_cont_coll(${${Schema};${Table};${IndexName}},${${templ::for(${${Schema};${Table};${IndexName}},${, DATA_COMPRESSION = ${DataCompression}${templ::if_cont_field_val(${PartitionNumber},${ ON PARTITIONS (${PartitionNumber})},${})}},${})}})}";

        static string Compression = @"${templ::if_cont_field_val(${IndexName},${" + CompressionInner +
@"},${})}";

        static string PrimaryXMLIndex = @"${templ::if_cont_field_val(${PrimaryXMLIndex},${ ${PrimaryXMLIndex}},${})}";

        static string SecondaryXMLIndex = @"${templ::if_cont_field_val(${SecondaryXMLIndex},${" + Environment.NewLine +
                                          @"USING XML INDEX [${SecondaryXMLIndex}] FOR ${SecondaryXMLIndexType} },${})}";


        static string FileGroup =
@"${templ::if_cont_field_val(${FileGroup},${ ON [${FileGroup}]},${})}";
        /// <summary>
        /// Key columns are joined by "," with one per line, and INCLUDE columns by "," plus a new
        /// line. When FilterDefinition is absent, a single space is written only if IncludeFields
        /// exists. The partition columns follow the filegroup clause, so FileGroup "ps" with
        /// PartitionFields [d] gives " ON [ps]([d])".
        /// </summary>
        static string CREATEINDEX =
            @"CREATE" +
            PrimaryXMLIndex +
             @" ${IndexType} INDEX [${IndexName}] ON [${Schema}].[${Table}]" + Environment.NewLine +
@"(${templ::for(${Fields},${" + Environment.NewLine +
"\t[${FieldName}] ${Order}},${,})}" + Environment.NewLine + ")" +
@"${templ::if_cont_coll(${IncludeFields},${" + Environment.NewLine +
            @"INCLUDE ( ${templ::for(${IncludeFields},${[${IncludeFieldName}]},${," + Environment.NewLine +
            @"})})})}${templ::if_cont_field_val(${FilterDefinition},${" + Environment.NewLine +
            @"WHERE ${FilterDefinition}" + Environment.NewLine + "}, ${${templ::if_cont_coll(${IncludeFields},${ },${})}})}" +
            SecondaryXMLIndex +
            @"WITH (${Properties}" +
            Compression +
            @")" + FileGroup +
            @"${templ::if_cont_coll(${PartitionFields},${(${templ::for(${PartitionFields},${[${PartitionFieldName}]},${,})})})}" + Environment.NewLine +
@"GO" + Environment.NewLine;

        /// <summary>
        /// Extended properties use the key "schema.table;index", such as "dbo.T;IX_A", which must
        /// match the key the property rows are stored under.
        /// </summary>
        static string EXTENDEDPROPERTIES = @"${templ::global(${ExtendedProperties},${${Schema}.${Table};${IndexName}})}" +
              @"${templ::if_cont_coll(${${Schema}.${Table};${IndexName}},${" + Environment.NewLine +
              @"${templ::for(" +
@"${${Schema}.${Table};${IndexName}}" +
@",${" +

@"${templ::if_cont_field_val(${FullTypeName},${declare @${FieldType}_val ${FullTypeName} " + Environment.NewLine +
@"set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})" + Environment.NewLine + "},${})}" +
@"EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})}, @level0type=N'${Level0Type}', @level0name=N'${Level0Value}', @level1type=N'${Level1Type}', @level1name=N'${Level1Value}'${templ::if_cont_field_val(${Level2Type},${, @level2type=N'${Level2Type}', @level2name=N'${Level2Value}'},${})}" + Environment.NewLine + "GO" + Environment.NewLine +
              @"},${" + Environment.NewLine +
@"})}})}";

        public static List<Pass> Generate(IndexScriptOption options)
        {
            List<Pass> result = new List<Pass>();

            Pass b = new Pass();
            // The title line renders only when a Title field is present; the fragments follow in
            // statement order.
            b.scriptTemplate = new ScriptTemplate(
@"${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}"
+ IFEXIST_DROP + Environment.NewLine +
SET +
CREATEINDEX +
EXTENDEDPROPERTIES);
            result.Add(b);

            return result;
        }
    }
}
