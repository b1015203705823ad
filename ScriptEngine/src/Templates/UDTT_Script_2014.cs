/*
 * Builds a one-pass script template for a table type. The template has an optional title, a drop
 * of the existing type, then a CREATE TYPE ... AS TABLE statement. Generate joins the static
 * fragments in a fixed order: columns from the Fields collection, then indexes, then the closing
 * parenthesis with an optional memory-optimized clause.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class UDTTScriptOption2014
    {
        public bool ScriptDrops { get; set; }
        public bool Collation { get; set; }
    }

    class UDTTTemplateGenerator2014
    {
        /// <summary>
        /// The existence check matches on both type name and schema name, so a same-named type in
        /// another schema is left alone; GO ends the batch before CREATE.
        /// </summary>
        private static String IFEXIST_DROP =
        "IF  EXISTS (SELECT * FROM sys.types st JOIN sys.schemas ss ON st.schema_id = ss.schema_id WHERE st.name = N'${Name}' AND ss.name = N'${Schema}')" + Environment.NewLine +
        "DROP TYPE [${Schema}].[${Name}]" + Environment.NewLine +
        "GO" + Environment.NewLine;


        /// <summary>
        /// The column list is left open here and closed by CREATETABLE2, after the fields and any
        /// index entries.
        /// </summary>
        private static String CREATE =
        "CREATE TYPE [${Schema}].[${Name}] AS TABLE(";

        /// <summary>
        /// The Collation and Nullable values are inserted as given, so the query must return
        /// complete SQL fragments, or empty strings.
        /// </summary>
        private static String FIELDS =
        "${templ::for(${Fields}, ${\t[${FieldName}] [${FieldType}]${FieldSize} ${Collation} ${Nullable}},${," + Environment.NewLine +
        "})}";

        /// <summary>
        /// The index collection is first stored under a key built from schema and name, then used
        /// only if it has entries. Each index begins with its own comma and newline, so a type with
        /// no indexes gets no trailing comma after the last column. When IndexBucketCount has a
        /// value, keys are listed without sort order and BUCKET_COUNT follows; otherwise each key
        /// from KeysSequence is paired with its entry in FieldOrdersSequence.
        /// </summary>
        private static String INDEXESFORMOTT =
        "${templ::global(${IndexesMOCollection2014},${${Schema};${Name};IndexesMOCollection2014})}${templ::if_cont_coll(${${Schema};${Name};IndexesMOCollection2014},${," + Environment.NewLine +
        "${templ::for(${${Schema};${Name};IndexesMOCollection2014},${\tINDEX [${IndexName}] ${IndexType}" + Environment.NewLine +
        "(" + Environment.NewLine +
        "${templ::if_cont_field_val(${IndexBucketCount},${\t${templ::proc_seq(${KeysSequence;FieldOrdersSequence},${KeySeq;FieldOrderSeq},${,},${[${KeySeq}]},${," + Environment.NewLine +
        "\t})}},${\t${templ::proc_seq(${KeysSequence;FieldOrdersSequence},${KeySeq;FieldOrderSeq},${,},${[${KeySeq}] ${FieldOrderSeq}},${," + Environment.NewLine +
        "\t})}})}" + Environment.NewLine +
        ")${templ::if_cont_field_val(${IndexBucketCount},${WITH ( BUCKET_COUNT = ${IndexBucketCount})},${})}},${," + Environment.NewLine +
        "})}},${})}";
     


            /// <summary>
            /// IsMemoryOptimized is inserted as given, and the WITH clause appears only when that
            /// field has a value.
            /// </summary>
            private static String MEMORYOPTIMIZED =
            "${templ::if_cont_field_val(${IsMemoryOptimized},${" + Environment.NewLine +
                "WITH ( MEMORY_OPTIMIZED = ${IsMemoryOptimized} )},${})}";



            private static String CREATETABLE2 =
                ")" + MEMORYOPTIMIZED + Environment.NewLine +
                "GO";

           
        
        

        public static List<Pass> Generate(UDTTScriptOption2014 options)
        {


            List<Pass> passes;

            passes = new List<Pass>();
            // output

            Pass pass = new Pass();
            pass.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${}" + ")}" +
                  IFEXIST_DROP + Environment.NewLine +
                  CREATE + Environment.NewLine +
                  FIELDS +
                  INDEXESFORMOTT + Environment.NewLine +
                  CREATETABLE2);
            passes.Add(pass);

            return passes;
        }
    }
}
