/*
 * Builds the single-pass template for database roles: an optional title, then a drop-and-create
 * block wrapped in a condition on the IsNotSystem field, and one sp_addrolemember call per member
 * when AddRoleMembers is set. RoleDescriptor supplies IsNotSystem only for roles whose IsSystem
 * flag is false.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    internal class RoleTemplateGenerator
    {
        /// <summary>
        /// These are the opening and closing halves of one if_cont_field_val call: the text
        /// Generate places between them is its then-branch, and the closing half supplies an empty
        /// else-branch.
        /// </summary>
        private static string isnotsystemrolecreate = "${templ::if_cont_field_val(${IsNotSystem}, ${";
        private static string isnotsystemrolecreateEnd = "}, ${})}";

        /// <summary>
        /// SQL Server will not drop a role that still has members, so a cursor first runs
        /// sp_droprolemember for each current member, and the role itself is dropped only after the
        /// GO.
        /// </summary>
        private static string IFEXIST_DROP =
"DECLARE @RoleName sysname" + Environment.NewLine +
"set @RoleName = N'${Name}'" + Environment.NewLine +
"IF  EXISTS (SELECT * FROM sys.database_principals WHERE name = @RoleName AND type = 'R')" + Environment.NewLine +
"Begin" + Environment.NewLine +
    "\tDECLARE @RoleMemberName sysname" + Environment.NewLine +
    "\tDECLARE Member_Cursor CURSOR FOR" + Environment.NewLine +
    "\tselect [name]" + Environment.NewLine +
    "\tfrom sys.database_principals " + Environment.NewLine +
    "\twhere principal_id in ( " + Environment.NewLine +
    "\t\tselect member_principal_id " + Environment.NewLine +
    "\t\tfrom sys.database_role_members " + Environment.NewLine +
    "\t\twhere role_principal_id in (" + Environment.NewLine +
    "\t\t\tselect principal_id" + Environment.NewLine +
    "\t\t\tFROM sys.database_principals where [name] = @RoleName  AND type = 'R' ))" + Environment.NewLine + Environment.NewLine +
    "\tOPEN Member_Cursor;" + Environment.NewLine +
    "\tFETCH NEXT FROM Member_Cursor" + Environment.NewLine +
    "\tinto @RoleMemberName" + Environment.NewLine +
    "\tWHILE @@FETCH_STATUS = 0" + Environment.NewLine +
    "\tBEGIN" + Environment.NewLine + Environment.NewLine +
    "\t\texec sp_droprolemember @rolename=@RoleName, @membername= @RoleMemberName" + Environment.NewLine + Environment.NewLine +
    "\t\tFETCH NEXT FROM Member_Cursor" + Environment.NewLine +
    "\t\tinto @RoleMemberName" + Environment.NewLine +
    "\tEND;" + Environment.NewLine + Environment.NewLine +
    "\tCLOSE Member_Cursor;" + Environment.NewLine +
    "\tDEALLOCATE Member_Cursor;" + Environment.NewLine +
"End" + Environment.NewLine + Environment.NewLine +
"GO" + Environment.NewLine + Environment.NewLine +
"IF  EXISTS (SELECT * FROM sys.database_principals WHERE name = N'${Name}' AND type = 'R')" + Environment.NewLine +
"DROP ROLE [${Name}]" + Environment.NewLine +
"GO" + Environment.NewLine;

        private static string CREATEINDEX =
"CREATE ROLE [${Name}] AUTHORIZATION [${Owner}]" + Environment.NewLine +
"GO" + Environment.NewLine;

        /// <summary>
        /// Uses the Members collection with its Member entries, which RoleDescriptor.Collections
        /// adds only when the role has at least one member, and tests it with if_cont_coll before
        /// looping.
        /// </summary>
        private static string MEMBERS =
"${templ::if_cont_coll(${Members},${${templ::for(${Members},${EXEC sp_addrolemember '${Name}', '${Member}'" + Environment.NewLine +
"GO" + Environment.NewLine + "},${})}})}";

        /// <summary>
        /// Genrates the script for the role descriptors.
        /// </summary>
        /// <returns>A list with the scripts to run</returns>
        public static List<Pass> Generate(RoleScriptOption options)
        {
            var ret = new List<Pass>();

            var pass = new Pass();

            // The member block sits outside the IsNotSystem condition, so with AddRoleMembers set
            // it is emitted for system roles too.
            pass.scriptTemplate = new ScriptTemplate(
"${templ::if_cont_field_val(${Title},${${Title}" + Environment.NewLine + "},${})}" +
isnotsystemrolecreate +
IFEXIST_DROP + Environment.NewLine +
 
CREATEINDEX +
isnotsystemrolecreateEnd +
 
(options.AddRoleMembers ? MEMBERS : ""));

            ret.Add(pass);

            return ret;
        }
    }
}
