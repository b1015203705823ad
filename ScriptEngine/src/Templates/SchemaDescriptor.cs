using System.Collections.Generic;
using ScriptEngine;

namespace ScriptEngine.Templates
{
    /// <summary>
    /// Descriptor for a schema. Permissions and PermissionsTo are parallel lists: each index pairs
    /// a permission with its grantee.
    /// </summary>
    internal class SchemaDescriptor : IDescriptor
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name of the schema.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the auth.
        /// </summary>
        /// <value>The auth for the schema.</value>
        public string Auth { get; set; }

        /// <summary>
        /// List of permissions.
        /// </summary>
        /// <value>eg CONTROL, DELETE, EXECUTE, etc..</value>
        public List<string> Permissions { get; set; }

        /// <summary>
        /// List of permission tos.
        /// </summary>
        /// <value>The principals the permissions are granted to.</value>
        public List<string> PermissionsTo { get; set; }

        /// <summary>
        /// Both lists start empty so the factory can append without null checks.
        /// </summary>
        public SchemaDescriptor()
        {
            Permissions = new List<string>();
            PermissionsTo = new List<string>();
        }

        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string> 
				{
                    {"Name", Name},
                    {"Auth", Auth}
				};
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                var ret = new Dictionary<string, Dictionary<string, List<string>>>();

                // The collection is added only when permissions exist. PermissionsTo is assumed to
                // be the same length as Permissions.
                var permissions = new Dictionary<string, List<string>>();
                if (Permissions.Count > 0)
                {
                    permissions.Add("Permission", Permissions);
                    permissions.Add("PermissionTo", PermissionsTo);

                    ret.Add("Permissions", permissions);

                }

                
                return ret;
            }
        }

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        /// <value>The name of the object.</value>
        public string ObjectName
        {
            get
            {
                // Example: "SCHEMA:sales".
                return TypeName + ":" + Name;
            }
        }

        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        /// <value>The name of the type.</value>
        public string TypeName
        {
            get { return "SCHEMA"; }
        }

        public string Key
        {
            get;
            set;
        }
    }
}
