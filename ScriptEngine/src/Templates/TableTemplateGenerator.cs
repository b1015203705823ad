/*
 * Builds the one-pass template that scripts a user table: a guarded drop, SET statements, the
 * CREATE TABLE column list, storage and compression, then keys, change tracking, lock escalation,
 * permissions and extended properties. Per-table values come from the descriptor's ${...} fields
 * and collections. Compression, permission and extended-property lists are fetched through
 * templ::global under keys built from schema and table. Generate concatenates the static strings
 * into one template.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ScriptEngine.Templates
{
    class TableTemplateGenerator
    {
        /// <summary>
        /// Type U limits the check to user tables. There is no GO here, so the drop shares a batch
        /// with the SET ANSI_NULLS that follows.
        /// </summary>
        private static string IFEXIST_DROP = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[${Schema}].[${Table}]') AND type in (N'U'))\r\n" +
            "DROP TABLE [${Schema}].[${Table}]";

        private static string SETANSI_NULLS = "SET ANSI_NULLS ON\r\nGO\r\n";
        private static string SETQUOTED_IDENTIFIER = "SET QUOTED_IDENTIFIER ON\r\nGO\r\n";
        private static string CREATETABLE1 = "CREATE TABLE [${Schema}].[${Table}]\r\n(";

        /// <summary>
        /// Follows the column type inside an if_cont_field_val on XMLSchema with an empty
        /// alternative, giving the parenthesised document kind and schema collection reference.
        /// </summary>
        private static string XMLTYPE = "${templ::if_cont_field_val(${XMLSchema},${(${XMLDocument} [${XMLSchema}].[${XMLCollection}])},${})}";
        private static string ROWGUIDCOL = "${templ::if_cont_field_val(${RowGuidCol},${ ${RowGuidCol}},${})}";
        private static string NOTFORREPLICATION = "${templ::if_cont_field_val(${NotForReplication},${ ${NotForReplication}},${})}";
        /// <summary>
        /// Produces one line per entry of the Fields collection. A computed column gives [name] AS
        /// definition plus its Persisted text; any other gives [name] [type] followed by
        /// rowguidcol, xml, size, identity, replication, collation, default and nullability text.
        /// Entries are joined by a comma and line break. FieldSize follows the bracketed type
        /// directly, so (50) renders as [nvarchar](50).
        /// </summary>
        private static string FIELDS =
            "${templ::for(${Fields}, " +
            "${\t[${FieldName}]" +
            " ${templ::if_cont_field_val(${ComputedDefinition},${ AS ${ComputedDefinition}" +
            "${templ::if_cont_field_val(${Persisted},${ ${Persisted}},${})}},${[${FieldType}]" +
            ROWGUIDCOL + XMLTYPE +
            "${FieldSize} ${Identity}" + NOTFORREPLICATION + "${Collation} ${FieldDefault} ${Nullable}})}},${,\r\n" +
            "})}";

        /// <summary>
        /// Table-level compression entries are keyed schema;table; with an empty last part, such as
        /// dbo;Orders;, which keeps them apart from index entries such as dbo;Orders;PK_Orders.
        /// They render as a WITH ( ... ) list of DATA_COMPRESSION settings, each with an optional
        /// ON PARTITIONS clause.
        /// </summary>
        private static string TableCompression =
            "${templ::global(${Compressions},${${Schema};${Table};})}${templ::if_cont_coll(${${Schema};${Table};},${WITH\r\n(\r\n" +
            "${templ::for(${${Schema};${Table};},${DATA_COMPRESSION = ${DataCompression}${templ::if_cont_field_val(${PartitionNumber},${ ON PARTITIONS (${PartitionNumber})},${})}" +
            "},${,\r\n})}\r\n)\r\n" +
            "})}";

        /// <summary>
        /// Closes the column list and places the table on its filegroup. It then adds the partition
        /// columns in parentheses and any TextImageInfo text, followed by table compression and a
        /// GO that ends the CREATE batch.
        /// </summary>
        private static string CREATETABLE2 = ") ON [${FileGroup}]${templ::if_cont_coll(${PartitionFields},${(${templ::for(${PartitionFields},${[${PartitionFieldName}]},${,})})})}${templ::if_cont_field_val(${TextImageInfo},${ ${TextImageInfo}},${})}" +
            "\r\n" + TableCompression +
            "GO\r\n";

        private static string KEYSSeparator = "\r\n";
        /// <summary>
        /// Each entry starts with its own ", DATA_COMPRESSION", so the for separator is empty and
        /// the text appends to the PKProperties already inside WITH (...).
        /// </summary>
        private static string PKCompressionInner = "${templ::global(${Compressions},${${Schema};${Table};${PKNames}})}${templ::if_cont_coll(${${Schema};${Table};${PKNames}},${" +
                "\r\n${templ::for(${${Schema};${Table};${PKNames}},${, DATA_COMPRESSION = ${DataCompression}${templ::if_cont_field_val(${PartitionNumber},${ ON PARTITIONS (${PartitionNumber})},${})}" +
            "},${})}})}";
        private static string PKCompression = "${templ::if_cont_field_val(${PKNames},${" + PKCompressionInner + "},${})}";

        /// <summary>
        /// Writes one ALTER TABLE ... ADD per key and names the constraint only through the PKNames
        /// guard. proc_seq walks KeysSequence and FieldOrdersSequence together, split on commas,
        /// pairing each column with its order, such as [Id] ASC.
        /// </summary>
        private static string KEYSPattern =
            "ALTER TABLE [${Schema}].[${Table}] ADD ${templ::if_cont_field_val(${PKNames},${ CONSTRAINT [${PKNames}] },${})}${ConstraintTypes} ${PKTypes}\r\n(" +
            "\r\n\t${templ::proc_seq(${KeysSequence;FieldOrdersSequence},${KeySeq;FieldOrderSeq},${,},${[${KeySeq}] ${FieldOrderSeq}},${,\r\n\t})}\r\n)" +
            "WITH (${PKProperties}" +
            PKCompression +
            ")${templ::if_cont_field_val(${PKFileGroups},${ ON [${PKFileGroups}]},${})}${templ::if_cont_field_val(${PartitionFieldNamesSequence},${(${templ::proc_seq(${PartitionFieldNamesSequence},${PartitionFieldName},${,},${${templ::if_cont_field_val(${PartitionFieldName},${[${PartitionFieldName}]},${})}},${,})})},${})}\r\n" +
            "GO\r\n";

        /// <summary>
        /// Wraps every entry of Keys, separated by line breaks, inside an if_cont_coll guard with
        /// an empty alternative.
        /// </summary>
        private static string KEYS =
            "${templ::if_cont_coll(${Keys},${\r\n" +
            "${templ::for(${Keys},${" + KEYSPattern + "},${" + KEYSSeparator + "})}},${})}";

        /// <summary>
        /// The ChangeTracking value itself becomes the TRACK_COLUMNS_UPDATED setting.
        /// </summary>
        private static string CHANGETRACKING =
            "${templ::if_cont_field_val(${ChangeTracking},${\r\n" +
                "ALTER TABLE [${Schema}].[${Table}] ENABLE CHANGE_TRACKING WITH(TRACK_COLUMNS_UPDATED = ${ChangeTracking})\r\nGO\r\n" +
            "},${})}";

        private static string LOCKESCALATION =
            "${templ::if_cont_field_val(${LockEscalation},${\r\n" +
                "ALTER TABLE [${Schema}].[${Table}] SET (LOCK_ESCALATION = ${LockEscalation})\r\nGO\r\n" +
            "},${})}";

        /// <summary>
        /// Permissions are keyed by schema and table joined without a separator, such as dboOrders,
        /// unlike the semicolon keys of the other globals.
        /// </summary>
        private static string PERMISSIONS = "${templ::global(${Permissions},${${Schema}${Table}})}${templ::if_cont_coll(${${Schema}${Table}},${" +
                "\r\n${templ::for(${${Schema}${Table}},${GRANT ${PermissionName} ON [${PermissionSchema}].[${PermissionObjectName}] TO [${GranteePrincipal}] AS [${GrantorPrincipal}]" +
                  "\r\nGO\r\n" +
            "},${\r\n})}})}";

        private static string EXTENDEDPROPERTIES = "${templ::global(${ExtendedProperties},${${Schema};${Table}})}${templ::if_cont_coll(${${Schema};${Table}},${" +
                "\r\n" +
                "${templ::for(${${Schema};${Table}},${${templ::if_cont_field_val(${FullTypeName},${declare @${FieldType}_val ${FullTypeName} \r\n" +
                "set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})\r\n},${})}" +
                "EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})} , @level0type=N'${Level0Type}',@level0name=N'${Level0Value}', @level1type=N'${Level1Type}',@level1name=N'${Level1Value}'${templ::if_cont_field_val(${Level2Type},${, @level2type=N'${Level2Type}',@level2name=N'${Level2Value}'},${})}\r\nGO\r\n" +
            "},${\r\n})}})}";

        public static List<Pass> Generate(TableScriptOption options)
        {
            List<Pass> passes = new List<Pass>();
            Pass pass1 = new Pass();
            // Keys, change tracking, lock escalation, grants and extended properties all alter the
            // table, so they follow the CREATE batch. ANSI_NULLS and QUOTED_IDENTIFIER are always
            // ON here.
            pass1.scriptTemplate =
                new ScriptTemplate(
                    "${templ::if_cont_field_val(${Title},${${Title}\r\n},${})}" +
                    IFEXIST_DROP +
                    "\r\n" +
                    SETANSI_NULLS +
                    "\r\n" +
                    SETQUOTED_IDENTIFIER +
                    "\r\n" +
                    CREATETABLE1 +
                    "\r\n" +
                    FIELDS +
                    "\r\n" +
                    CREATETABLE2 +
                    KEYS +
                    CHANGETRACKING +
                    LOCKESCALATION +
                    PERMISSIONS +
                    EXTENDEDPROPERTIES
                );
            passes.Add(pass1);
            return passes;
        }
    }
}
