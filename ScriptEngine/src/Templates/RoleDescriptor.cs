using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Describes a role.
    /// </summary>
    internal class RoleDescriptor : IDescriptor
    {
        /// <summary>
        /// Gets or sets the role name
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the owner
        /// </summary>
        /// <value>The Owner.</value>
        public string Owner { get; set; }

        /// <summary>
        /// Get or sets if the role is system role
        /// </summary>
        /// <value>True if the role is a system role.</value>
        public bool IsSystem { get; set; }

        /// <summary>
        /// Gets or sets the list of members.
        /// </summary>
        /// <value>The list of members (role member names).</value>
        public List<string> Members{ get; set; }

        /// <summary>
        /// Members starts empty so the factory can append without null checks.
        /// </summary>
        public RoleDescriptor()
        {
            Members = new List<string>();
        }

        /// <summary>
        /// This identifies all the fields that should be replaced in the template.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            // IsNotSystem is only present for non-system roles. The template tests for its
            // presence, not its value, to skip drop and create for system roles.
            get
            {
                Dictionary<string, string> ret = new Dictionary<string, string>();

                if (!IsSystem)
                {
                    ret.Add("IsNotSystem", "IsNotSystem");
                }

                ret.Add("Name", Name);

                ret.Add("Owner", Owner);
                return ret;
            }
        }

        /// <summary>
        /// This identifies all the collections that should be replaced in the template.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                // Members is added only when there is at least one member, so if_cont_coll in the
                // template emits nothing for an empty role.
                var ret = new Dictionary<string, Dictionary<string, List<string>>>();

                var members = new Dictionary<string, List<string>>();
                if (Members.Count > 0)
                {
                    members.Add("Member", Members);

                    ret.Add("Members", members);

                }

                return ret;
            }
        }

        public string ObjectName
        {
            get
            {
                // Example: "DATABASE_ROLE:app_reader".
                return TypeName + ":" + Name;
            }
        }


        public string TypeName
        {
            get { return "DATABASE_ROLE"; }
        }

        public string Key
        {
            get;
            set;
        }
    }
}
