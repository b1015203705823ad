/*
 * Holds one database user's name, schema, login text and key, exposed to templates as the Name,
 * Schema and Login fields with an empty collection set.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class UserDescriptor : IDescriptor
    {
        public string Name
        {
            get;
            set;
        }

        public string Schema
        {
            get;
            set;
        }

        public string Login
        {
            get;
            set;
        }

        /// <summary>
        /// A new dictionary is built on each read.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                return new System.Collections.Generic.Dictionary<string, string>()
                {
                    {"Name", Name},
                    {"Schema", Schema},
                    {"Login", Login},
                };
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                var result = new System.Collections.Generic.Dictionary<string, Dictionary<string, List<string>>>();

                return result;
            }
        }

        /// <summary>
        /// Uses the name alone, such as WINDOWS_USER:u1; Schema plays no part.
        /// </summary>
        public string ObjectName
        {
            get
            {
                return TypeName + ":" + Name;
            }
        }

        public string TypeName
        {
            get
            {
                return "WINDOWS_USER";
            }
        }

        public String Key
        {
            get;
            set;
        }
    }
}
