/*
 * Describes one database function for the templates. Fields builds a new dictionary on each read,
 * with keys that match template placeholders such as ${Function} and ${FunctionText}. Collections
 * always returns a new empty dictionary.
 */
using System.Collections.Generic;

namespace ScriptEngine.Templates
{
    class FunctionDescriptor : IDescriptor
    {
        public string Schema { get; set; }
        public string Name { get; set; }
        public string ANSINULLS { get; set; }
        public string QUOTEDIDENTIFIER { get; set; }
        public string FunctionType { get; set; }
        public string FunctionText { get; set; }
        public Dictionary<string, string> Fields
        {
            get
            {
                return new Dictionary<string, string>()
                {
                    {"Schema", Schema},
                    {"Function", Name},
                    {"ANSI_NULLS", ANSINULLS},
                    {"QUOTED_IDENTIFIER", QUOTEDIDENTIFIER},
                    {"FunctionType", FunctionType},
                    {"FunctionText", FunctionText},


                };
            }
        }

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

                // With Schema "dbo" and Name "fnA" this gives "FUNCTION:dbo.fnA"; the name is
                // recomputed on every read.
                return string.Format(TypeName + ":{0}.{1}", Schema, Name);
            }
        }

        public string TypeName
        {
            get { return "FUNCTION"; }
        }
        /// <summary>
        /// The factory sets this from the query's Key column, which is separate from its grouping
        /// key.
        /// </summary>
        public string Key { get; set; }
    }
}
