/*
 * Carries one database rule's schema, name, text and key for the template engine. It exposes these
 * as a name-to-value dictionary and an empty collection set, and ObjectName builds an identifier
 * such as RULE:dbo.R1.
 */
using System;
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class RulesDescriptor : IDescriptor
    {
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

        public string RuleText
        {
            get;
            set;
        }

        /// <summary>
        /// A new dictionary is built on every read, so editing it does not change the descriptor;
        /// its keys match the placeholders in RulesTemplateGenerator.
        /// </summary>
        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>()
                {
                    {"Schema", Schema},
                    {"Name", Name},
                    {"RuleText", RuleText}
                };
            }
        }

        /// <summary>
        /// Rules have no per-column lists, so this is always empty.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> Collections
        {
            get 
            {
                return new Dictionary<string, Dictionary<string, List<string>>>();
            }
        }

        public string ObjectName
        {
            get
            {
                return String.Format(TypeName + ":{0}.{1}", Schema, Name);
            }
        }

        public string TypeName
        {
            get
            {
                return "RULE";
            }
        }

        /// <summary>
        /// RulesDescriptorFactory sets this from the query's Key column.
        /// </summary>
        public String Key
        {
            get;
            set;
        }
    }
}
