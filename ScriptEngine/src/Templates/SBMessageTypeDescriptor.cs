/*
 * Holds one service message type for script templates. It exposes its name, owning principal and
 * validation setting as Fields, and it has no collections. SBMessageTypeDescriptorFactory sets the
 * properties from query rows.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class SBMessageTypeDescriptor : IDescriptor
    {

        #region IDescriptor Members

        public Dictionary<string, string> Fields
        {
            get
            { 
                // The dictionary keys here are the placeholder names that
                // SBMessageTypeTemplateGenerator uses.
                return new Dictionary<string,string>()
                {
                    {"Name", this.Name},
                    {"PrincipalName", this.PrincipalName},
                    {"Validation", this.Validation},
                }; 
            }
        }

        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get 
            { 
                // Returns an empty dictionary, because a message type has no list-valued parts.
                return new Dictionary<string, Dictionary<string, List<string>>>
                {
                    // handle no collections
                }; 
            }
        }

        public string ObjectName 
        {
            // Has no schema part: name "OrderMsg" gives "SERVICE_MESSAGE_TYPE:OrderMsg".
            get { return String.Format(this.TypeName + ":{0}", Name); }
        }

        public string TypeName
        {
            get { return "SERVICE_MESSAGE_TYPE"; }
        }

        public string Key { get; set; }

        public string Name { get; set; }
        public string PrincipalName { get; set; }
        public string Validation { get; set; }

        #endregion
    }
}
