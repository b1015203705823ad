using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class DatabaseTemplateGenerator
    {
        /// <summary>
        /// Returns a single pass that prints the optional Title, then the CREATE DATABASE ON
        /// PRIMARY section, the filegroups and LOG ON. The options are ignored.
        /// </summary>
        public static List<Pass> Generate(DatabaseScriptOption options)
        {
            #region Templates
            Pass p = new Pass();
            p.scriptTemplate = new ScriptTemplate("${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" + PRIMARY + FILEGROUP + Environment.NewLine + LOG);
            return new List<Pass> { p };
        }

        static string PRIMARY = "CREATE DATABASE [${DBName}] ON  PRIMARY" + Environment.NewLine +
                                "${templ::for(${PrimaryFiles},${${PrimaryFile}},${,"+Environment.NewLine+"})}";

        static string LOG = "LOG ON" + Environment.NewLine + "${templ::for(${LogFiles},${${LogFile}},${,"+Environment.NewLine+"})}" + Environment.NewLine + "GO" + Environment.NewLine;

        /// <summary>
        /// For each filegroup name, emits "FILEGROUP name" followed by its ";"-joined files, split
        /// back apart by proc_seq and separated by commas. Groups with an empty name emit nothing.
        /// </summary>
        static string FILEGROUP = "${templ::for(${Files}, ${${templ::if_cont_field_val(${FileGroupName},${,"+Environment.NewLine+"FILEGROUP ${FileGroupName}" + Environment.NewLine + "${templ::proc_seq(${FileGroupsSequence},${FName},${;}," +
        "${${FName}},${,"+Environment.NewLine+"})}}, ${})}},${})}";


        #endregion
    }
}
