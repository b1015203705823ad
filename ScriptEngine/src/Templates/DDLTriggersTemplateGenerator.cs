using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class DDLTriggersTemplateGenerator
    {
        /// <summary>
        /// The order matters: disable the existing trigger, drop it, set the session options,
        /// create it, disable it, enable it again only when IsDisabled is empty, then add extended
        /// properties.
        /// </summary>
        public static List<Pass> Generate(DDLTriggersScriptOption options)
        {
            var p = new Pass();
            p.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" + DISABLE + Environment.NewLine + IFEXIST_DROP + Environment.NewLine + CREATE + Environment.NewLine +
                                                  DISABLE_ENABLE+EXTENDEDPROPERTIES);
            return new List<Pass> { p };
        }

        static string DISABLE = "IF EXISTS (SELECT * FROM sys.triggers WHERE parent_class_desc = 'DATABASE' AND name = N'${Name}')" + Environment.NewLine +
                                "DISABLE TRIGGER [${Name}] ON DATABASE" + Environment.NewLine + "GO" + Environment.NewLine;

        static string IFEXIST_DROP = "IF EXISTS (SELECT * FROM sys.triggers WHERE parent_class_desc = 'DATABASE' AND name = N'${Name}')" + Environment.NewLine +
                                     "DROP TRIGGER [${Name}] ON DATABASE" + Environment.NewLine + "GO" + Environment.NewLine;

        static string CREATE = "SET ANSI_NULLS ${AnsiNulls}" + Environment.NewLine + "GO" + Environment.NewLine + Environment.NewLine + "SET QUOTED_IDENTIFIER ${QuotedIdentifier}" + Environment.NewLine + "GO" + Environment.NewLine + Environment.NewLine + "${Definition}" + Environment.NewLine + "GO" + Environment.NewLine;

        /// <summary>
        /// The new trigger is always disabled first. The ENABLE branch runs only when IsDisabled is
        /// empty, which restores the enabled state.
        /// </summary>
        static string DISABLE_ENABLE = "DISABLE TRIGGER [${Name}] ON DATABASE" + Environment.NewLine +
                                       "GO" + Environment.NewLine + "${templ::if_cont_field_val(${IsDisabled},${},${" + Environment.NewLine + "ENABLE TRIGGER [${Name}] ON DATABASE" + Environment.NewLine + "GO" + Environment.NewLine + "})}";
        
                /// <summary>
                /// Asks global data to place this trigger's extended properties into the collection
                /// named "Name;". For a typed property a variable is declared and the value is cast
                /// before sp_addextendedproperty is called.
                /// </summary>
                static string EXTENDEDPROPERTIES = @"${templ::global(${ExtendedProperties},${${Name};})}${templ::if_cont_coll(${${Name};},${
${templ::for(${${Name};},${${templ::if_cont_field_val(${FullTypeName},${declare @${FieldType}_val ${FullTypeName} 
set @${FieldType}_val=cast(N'${PropertyValue}' as ${FullTypeName})
},${})}EXEC sys.sp_addextendedproperty @name=N'${PropertyName}', @value=${templ::if_cont_field_val(${FullTypeName},${@${FieldType}_val},${N'${PropertyValue}'})}, @level0type=N'${Level0Type}', @level0name=N'${Level0Value}'
GO
},${
})}})}";
    }
}
