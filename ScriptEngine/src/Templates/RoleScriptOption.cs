namespace ScriptEngine.Templates
{
    /// <summary>
    /// AddRoleMembers decides whether sp_addrolemember calls are appended. ScriptDrops is not read
    /// by the role generator.
    /// </summary>
    class RoleScriptOption
    {
        /// <summary>
        /// Gets or sets if the drops should be generated
        /// </summary>
        /// <value>True if the drops should be generated</value>
        public bool ScriptDrops { get; set; }

        /// <summary>
        /// True if the members of the roles should be scripted
        /// </summary>
        /// <value>True if the members of the roles should be scripted</value>
        public bool AddRoleMembers { get; set; }

    }
}
