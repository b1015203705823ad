/*
 * Builds the single-pass SQL template that scripts one table, including memory-optimized tables,
 * from a table descriptor's fields and collections. Generate concatenates the static fragments in
 * script order: optional title, drop-if-exists, session SET options, CREATE TABLE with columns,
 * inline keys and indexes, then storage and memory-optimized options. After that come separate
 * ALTER TABLE batches for keys, change tracking and lock escalation, then GRANT statements and
 * extended properties. Several fragments bind shared global collections under keys composed from
 * Schema and Table.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class TableTemplateGenerator2014
    {

        private static String IFEXIST_DROP =
        "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[${Schema}].[${Table}]') AND type in (N'U'))" + Environment.NewLine +
        "DROP TABLE [${Schema}].[${Table}]";

        /// <summary>
        /// Each setting ends with GO, so it runs in its own batch.
        /// </summary>
        private static String SETANSI_NULLS = "SET ANSI_NULLS ON" + Environment.NewLine + "GO" + Environment.NewLine;
        private static String SETQUOTED_IDENTIFIER = "SET QUOTED_IDENTIFIER ON" + Environment.NewLine + "GO" + Environment.NewLine;

        /// <summary>
        /// Opens the column list. CREATETABLE2 closes it after the fields, inline keys and indexes.
        /// </summary>
        private static String CREATETABLE1 = "CREATE TABLE [${Schema}].[${Table}]" + Environment.NewLine + "(";

        /// <summary>
        /// Emitted only when XMLSchema has a value, e.g. (CONTENT [dbo].[MyCollection]) after the
        /// column type.
        /// </summary>
        private static String XMLTYPE = "${templ::if_cont_field_val(${XMLSchema},${(${XMLDocument} [${XMLSchema}].[${XMLCollection}])},${})}";
        private static String ROWGUIDCOL = "${templ::if_cont_field_val(${RowGuidCol},${ ${RowGuidCol}},${})}";
        private static String NOTFORREPLICATION = "${templ::if_cont_field_val(${NotForReplication},${ ${NotForReplication}},${})}";
  

        /// <summary>
        /// Iterates the Fields collection and separates columns with a comma and a newline. A
        /// column with ComputedDefinition is written as AS definition plus optional Persisted.
        /// Otherwise the type, ROWGUIDCOL, XML schema, size, identity, NOT FOR REPLICATION,
        /// collation, default and nullability follow in that order.
        /// </summary>
        private static String FIELDS =
        "${templ::for(${Fields}, ${\t[${FieldName}] " +
            "${templ::if_cont_field_val(${ComputedDefinition},${ AS ${ComputedDefinition}${templ::if_cont_field_val(${Persisted},${ ${Persisted}},${})}},${[${FieldType}]" +
                ROWGUIDCOL +
                XMLTYPE +
                    "${FieldSize} ${Identity}" +
                NOTFORREPLICATION+ 
                    "${Collation} ${FieldDefault} ${Nullable}})}},${," + Environment.NewLine + "})}";

        /// <summary>
        /// Binds IndexesMOCollection2014 under a key such as "dbo;Orders;IndexesMOCollection2014"
        /// and writes each index inline inside CREATE TABLE. When IndexBucketCount has a value,
        /// columns are listed without sort order and followed by BUCKET_COUNT. Otherwise each
        /// column carries its FieldOrderSeq.
        /// </summary>
        private static String INDEXESFORMOTT =
        "${templ::global(${IndexesMOCollection2014},${${Schema};${Table};IndexesMOCollection2014})}${templ::if_cont_coll(${${Schema};${Table};IndexesMOCollection2014},${," + Environment.NewLine +
        "${templ::for(${${Schema};${Table};IndexesMOCollection2014},${INDEX [${IndexName}] ${IndexType}" + Environment.NewLine +
        "(" + Environment.NewLine +
        "${templ::if_cont_field_val(${IndexBucketCount},${\t${templ::proc_seq(${KeysSequence;FieldOrdersSequence},${KeySeq;FieldOrderSeq},${,},${[${KeySeq}]},${," + Environment.NewLine +
        "\t})}},${\t${templ::proc_seq(${KeysSequence;FieldOrdersSequence},${KeySeq;FieldOrderSeq},${,},${[${KeySeq}] ${FieldOrderSeq}},${," + Environment.NewLine +
        "\t})}})}" + Environment.NewLine +
        ")${templ::if_cont_field_val(${IndexBucketCount},${WITH ( BUCKET_COUNT = ${IndexBucketCount})},${})}},${," + Environment.NewLine +
        "})}},${})}";

        /// <summary>
        /// Looks up Compressions under "Schema;Table;" with an empty last part, e.g. "dbo;Orders;".
        /// Primary-key entries instead put the key name after the last semicolon, which keeps the
        /// two kinds of entry apart.
        /// </summary>
        private static String TableCompression =
        "${templ::global(${Compressions},${${Schema};${Table};})}${templ::if_cont_coll(${${Schema};${Table};},${WITH" + Environment.NewLine +
        "(" + Environment.NewLine +
        "${templ::for(${${Schema};${Table};},${DATA_COMPRESSION = ${DataCompression}${templ::if_cont_field_val(${PartitionNumber},${ ON PARTITIONS (${PartitionNumber})},${})}},${," + Environment.NewLine + "})}" + Environment.NewLine +
        ")" + Environment.NewLine +
        "})}";

        private static String CREATETABLE2 = ")";
        /// <summary>
        /// Written only when FileGroup has a value: the ON clause, optional partition columns,
        /// TEXTIMAGE information and table compression, then GO.
        /// </summary>
        private static String CREATETABLE3 =
            "${templ::if_cont_field_val(${FileGroup},${ ON [${FileGroup}]${templ::if_cont_coll(${PartitionFields},${(${templ::for(${PartitionFields},${[${PartitionFieldName}]},${,})})})}${templ::if_cont_field_val(${TextImageInfo},${ ${TextImageInfo}},${})}"  + Environment.NewLine +
                TableCompression + 
                "GO" + Environment.NewLine + 
            "},${})}";

        /// <summary>
        /// Adds MEMORY_OPTIMIZED and DURABILITY with their own GO only when IsMemoryOptimized has a
        /// value.
        /// </summary>
        private static String CREATETABLE4 =
            "${templ::if_cont_field_val(${IsMemoryOptimized},${WITH ( MEMORY_OPTIMIZED = ${IsMemoryOptimized} , DURABILITY = ${Durability} )" + Environment.NewLine +
                "GO" + Environment.NewLine +
            "},${})}";

        private static string KEYSSeparator = Environment.NewLine;
        /// <summary>
        /// Looks up a key's compression under "Schema;Table;PKName", e.g. "dbo;Orders;PK_Orders".
        /// Each entry starts with a comma so it extends the PKProperties list inside WITH (...).
        /// </summary>
        private static string PKCompressionInner =
            "${templ::global(${Compressions},${${Schema};${Table};${PKNames}})}" +
                "${templ::if_cont_coll(${${Schema};${Table};${PKNames}},${" + Environment.NewLine +
                "${templ::for(${${Schema};${Table};${PKNames}},${" +
                ", DATA_COMPRESSION = ${DataCompression}${templ::if_cont_field_val(${PartitionNumber},${ ON PARTITIONS (${PartitionNumber})},${})}},${})}})}";
        
        private static String PKCompression = "${templ::if_cont_field_val(${PKNames},${"+ PKCompressionInner + "},${})}";

        /// <summary>
        /// Shared body for a key constraint, used both inline and in ALTER TABLE. BucketCounts
        /// selects unordered columns with BUCKET_COUNT. Otherwise columns carry their order and,
        /// unless IsMemoryOptimized has a value, WITH (PKProperties plus compression) is added.
        /// Filegroup and partition columns come last.
        /// </summary>
        private static String KEYSPattern =
        "${templ::if_cont_field_val(${PKNames},${CONSTRAINT [${PKNames}] },${})}${ConstraintTypes} ${PKTypes}" + Environment.NewLine +
        "(" + Environment.NewLine +
        "${templ::if_cont_field_val(${BucketCounts},${\t${templ::proc_seq(${KeysSequence;FieldOrdersSequence},${KeySeq;FieldOrderSeq},${,},${[${KeySeq}]},${," + Environment.NewLine +
        "\t})}},${\t${templ::proc_seq(${KeysSequence;FieldOrdersSequence},${KeySeq;FieldOrderSeq},${,},${[${KeySeq}] ${FieldOrderSeq}},${," + Environment.NewLine +
        "\t})}})}" + Environment.NewLine +
        ")${templ::if_cont_field_val(${BucketCounts},${WITH ( BUCKET_COUNT = ${BucketCounts})},${${templ::if_cont_field_val(${IsMemoryOptimized},${},${WITH (${PKProperties}" + PKCompression + ")})}})}" +
"${templ::if_cont_field_val(${PKFileGroups},${ ON [${PKFileGroups}]},${})}" +
"${templ::if_cont_field_val(${PartitionFieldNamesSequence},${(${templ::proc_seq(${PartitionFieldNamesSequence},${PartitionFieldName},${,},${${templ::if_cont_field_val(${PartitionFieldName},${[${PartitionFieldName}]},${})}},${,})})},${})}"
        ;

        /// <summary>
        /// Writes the key as its own ALTER TABLE ADD batch, gated on the FileGroup field.
        /// </summary>
        private static String KEYSPatternExternal =
        "${templ::if_cont_field_val(${FileGroup},${" + Environment.NewLine +
            "ALTER TABLE [${Schema}].[${Table}] ADD " + 
                KEYSPattern + Environment.NewLine +
            "GO" +
            Environment.NewLine +
        "},${})}";


        /// <summary>
        /// Inside CREATE TABLE, each key from Keys is written only when IsMemoryOptimized has a
        /// value. Otherwise a newline stands in its place, and KEYS may write the key later.
        /// </summary>
        private static String KEYSPatternInternal = "${templ::if_cont_coll(${Keys},${," + Environment.NewLine +
        "${templ::for(${Keys},${${templ::if_cont_field_val(${IsMemoryOptimized},${" +
            KEYSPattern +
        "},${" + Environment.NewLine +
        "})}},${"  + KEYSSeparator+"})}},${" + Environment.NewLine +
        "})}"
         ;

        /// <summary>
        /// Runs every key through KEYSPatternExternal after the CREATE TABLE batch.
        /// </summary>
        private static String KEYS =
        "${templ::if_cont_coll(${Keys},${${templ::for(${Keys},${"+ KEYSPatternExternal + "},${})}},${})}"

        ;

        private static String CHANGETRACKING =
        "${templ::if_cont_field_val(${ChangeTracking},${" + Environment.NewLine +
        "ALTER TABLE [${Schema}].[${Table}] ENABLE CHANGE_TRACKING WITH(TRACK_COLUMNS_UPDATED = ${ChangeTracking})" + Environment.NewLine +
        "GO" + Environment.NewLine +
        "},${})}";


        private static String LOCKESCALATION =
        "${templ::if_cont_field_val(${LockEscalation},${" + Environment.NewLine +
        "ALTER TABLE [${Schema}].[${Table}] SET (LOCK_ESCALATION = ${LockEscalation})" + Environment.NewLine +
        "GO" + Environment.NewLine +
        "},${})}";


        /// <summary>
        /// Permissions are keyed as "SchemaTable" with no separator, e.g. "dboOrders", unlike the
        /// semicolon keys used elsewhere.
        /// </summary>
        private static String PERMISSIONS =
        "${templ::global(${Permissions},${${Schema}${Table}})}${templ::if_cont_coll(${${Schema}${Table}},${" + Environment.NewLine +
        "${templ::for(${${Schema}${Table}},${GRANT ${PermissionName} ON [${PermissionSchema}].[${PermissionObjectName}] TO [${GranteePrincipal}] AS [${GrantorPrincipal}]" + Environment.NewLine +
        "GO" + Environment.NewLine +
        "},${" + Environment.NewLine +
        "})}})}"
         ;

        private static String EXTENDEDPROPERTIES =
        "${templ::global(${ExtendedProperties},${${Schema};${Table}})}${templ::if_cont_coll(${${Schema};${Table}},${" + Environment.NewLine +
        "${templ::for(${${Schema};${Table}},${${templ::if_cont_field_val(${FullTypeName},${declare @${FieldType}_val ${FullTypeName} " + Environment.NewLine +
                                                                             "set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})" + Environment.NewLine +
                                                                             "},${})}EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})} , @level0type=N'${Level0Type}',@level0name=N'${Level0Value}', @level1type=N'${Level1Type}',@level1name=N'${Level1Value}'${templ::if_cont_field_val(${Level2Type},${, @level2type=N'${Level2Type}',@level2name=N'${Level2Value}'},${})}" + Environment.NewLine +
        "GO" + Environment.NewLine +
        "},${" + Environment.NewLine +
        "})}})}"
         ;
       
       

        /// <summary>
        /// Returns one Pass whose template is the concatenation below. The fragment order is the
        /// statement order of the generated script.
        /// </summary>
        public static List<Pass> Generate(TableScriptOption2014 options)
        {


            List<Pass> passes;

            passes = new List<Pass>();
            // output

            Pass pass = new Pass();
            pass.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${}" + ")}" +
                  IFEXIST_DROP + Environment.NewLine +
                  SETANSI_NULLS + Environment.NewLine +
                  SETQUOTED_IDENTIFIER + Environment.NewLine +
                  CREATETABLE1 + Environment.NewLine +
                  FIELDS +
                  KEYSPatternInternal +
                  INDEXESFORMOTT + Environment.NewLine +
                  CREATETABLE2 +
                  CREATETABLE3 +
                  CREATETABLE4 + KEYS + CHANGETRACKING + LOCKESCALATION + PERMISSIONS + EXTENDEDPROPERTIES
                  );
            passes.Add(pass);

            return passes;
        }
    }
}
