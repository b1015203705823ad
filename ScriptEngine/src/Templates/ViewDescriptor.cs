/*
 * Holds one view's schema, name, definition, ANSI_NULLS and QUOTED_IDENTIFIER settings and key for
 * the template engine, with an empty collection set.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class ViewDescriptor : IDescriptor
    {
        /// <summary>
        /// Filled on the first ObjectName read and reused afterwards, so changing Schema or Name
        /// later leaves ObjectName unchanged.
        /// </summary>
        private string objectName = null;

        public string Schema
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string ANSINULLS
        {
            get;
            set;
        }

        public string QUOTEDIDENTIFIER
        {
            get;
            set;
        }

        public string ViewText
        {
            get;
            set;
        }

        /// <summary>
        /// The name is published under the View key to match ${View} in ViewTemplateGenerator. Both
        /// settings are inserted into SET statements, so they must be text such as ON or OFF.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                return new System.Collections.Generic.Dictionary<string, string>()
                {
                    {"Schema", Schema},
                    {"View", Name},
                    {"ANSI_NULLS", ANSINULLS},
                    {"QUOTED_IDENTIFIER", QUOTEDIDENTIFIER},
                    {"ViewText", ViewText}
                };
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get
            {
                Dictionary<string, Dictionary<string, List<string>>> result = new Dictionary<string, Dictionary<string, List<string>>>();
                return result;
            }
        }

        public string ObjectName
        {
            get
            {
                // Example: schema dbo and name V1 give VIEW:dbo.V1. If this is read before Schema
                // and Name are set, String.Format turns the nulls into empty text and VIEW:. is
                // cached.
                if (objectName == null)
                {
                    objectName = String.Format(TypeName + ":{0}.{1}", Schema, Name);
                }
                return objectName;
            }
        }

        public string TypeName
        {
            get
            {
                return "VIEW";
            }
        }

        public String Key
        {
            get;
            set;
        }
    }
}
