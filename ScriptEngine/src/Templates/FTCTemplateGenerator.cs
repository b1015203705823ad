using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class FTCTemplateGenerator
    {
        /// <summary>
        /// A single pass: optional Title, drop the catalog if it exists, then create it.
        /// </summary>
        public static List<Pass> Generate(FTCScriptOption options)
        {
            List<Pass> result = new List<Pass>();
            Pass p = new Pass();
            p.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" + IFEXIST_DROP + Environment.NewLine + CREATE);
            
            result.Add(p);
            return result;
        }

        static string IFEXIST_DROP = "IF  EXISTS (SELECT * FROM sysfulltextcatalogs ftc WHERE ftc.name = N'${Name}')" + Environment.NewLine +
                                     "DROP FULLTEXT CATALOG [${Name}]" + Environment.NewLine + "GO" + Environment.NewLine;

        /// <summary>
        /// Every scripted catalog is created AS DEFAULT, so when there are several catalogs the
        /// last one run becomes the default.
        /// </summary>
        static string CREATE = "CREATE FULLTEXT CATALOG [${Name}] WITH ACCENT_SENSITIVITY = ${AccentSensitivity}" +
                               Environment.NewLine + "AS DEFAULT" + Environment.NewLine +
                               "GO" + Environment.NewLine;
    }
}
